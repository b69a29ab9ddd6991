/*
 * Chooses whether constraint changes target the composition or the consolidated composition, as
 * two translatable instances with typed lookup wrappers.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  public class BestmixChangeConstraintsForOption : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    [DefaultTranslation("Composition")]
    public static BestmixChangeConstraintsForOption Composition;
    [DefaultTranslation("Consolidated composition")]
    public static BestmixChangeConstraintsForOption ConsolidatedComposition;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    /// <summary>
    /// Typed wrapper over the base GetByName, returning a BestmixChangeConstraintsForOption.
    /// </summary>
    public static BestmixChangeConstraintsForOption GetByName(string name)
    {
      return GetByName<BestmixChangeConstraintsForOption>(name);
    }

    public static List<BestmixChangeConstraintsForOption> GetAll()
    {
      return GetAll<BestmixChangeConstraintsForOption>();
    }
  }
}
