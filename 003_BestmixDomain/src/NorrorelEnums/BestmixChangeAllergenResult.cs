/*
 * Translatable outcomes of changing an allergen entry, update, add or no action, with typed lookup
 * and enumeration wrappers.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  public class BestmixChangeAllergenResult : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    [DefaultTranslation("Update")]
    public static BestmixChangeAllergenResult Update;
    [DefaultTranslation("Add")]
    public static BestmixChangeAllergenResult Add;
    [DefaultTranslation("No action")]
    public static BestmixChangeAllergenResult NoAction;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    public static BestmixChangeAllergenResult GetByName(string name)
    {
      return GetByName<BestmixChangeAllergenResult>(name);
    }

    /// <summary>
    /// Returns the base GetAll result typed as a list of BestmixChangeAllergenResult, so no cast is
    /// needed.
    /// </summary>
    public static List<BestmixChangeAllergenResult> GetAll()
    {
      return GetAll<BestmixChangeAllergenResult>();
    }
  }
}
