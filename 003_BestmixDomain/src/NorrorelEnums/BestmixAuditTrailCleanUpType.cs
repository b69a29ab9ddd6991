/*
 * Selects which kind of audit trail entries a clean up targets, ingredient or recipe, as
 * translatable instances with display ordering.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  public class BestmixAuditTrailCleanUpType : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
  {
    #region Translatable Properties

    [DefaultTranslation("Ingredient"), DisplaySequence(1)]
    public static BestmixAuditTrailCleanUpType Ingredient;
    [DefaultTranslation("Recipe"), DisplaySequence(2)]
    public static BestmixAuditTrailCleanUpType Recipe;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }
    /// <summary>
    /// Required by IHasDisplaySequence and nullable; the attributes above rank Ingredient 1 and
    /// Recipe 2, so Ingredient comes first when items are ordered by that rank.
    /// </summary>
    public double? DisplaySequence { get; set; }

    #endregion

    public static BestmixAuditTrailCleanUpType GetByName(string name)
    {
      return GetByName<BestmixAuditTrailCleanUpType>(name);
    }

    public static List<BestmixAuditTrailCleanUpType> GetAll()
    {
      return GetAll<BestmixAuditTrailCleanUpType>();
    }
  }
}
