/*
 * Translatable outcomes of a composition change: update, add, no action, remove, replace, or
 * replace and add to, with typed lookup wrappers.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  /// <summary>
  /// Declares six static instances, each with only a default translation and no DisplaySequence
  /// attribute.
  /// </summary>
  public class BestmixChangeCompositionResult : NorrorelEnum, IHasTranslateToken
  {
    #region Translatable Properties

    [DefaultTranslation("Update")]
    public static BestmixChangeCompositionResult Update;
    [DefaultTranslation("Add")]
    public static BestmixChangeCompositionResult Add;
    [DefaultTranslation("No action")]
    public static BestmixChangeCompositionResult NoAction;
    [DefaultTranslation("Remove")]
    public static BestmixChangeCompositionResult Remove;
    [DefaultTranslation("Replace")]
    public static BestmixChangeCompositionResult Replace;
    [DefaultTranslation("Replace and add to")]
    public static BestmixChangeCompositionResult ReplaceAndAddTo;

    #endregion

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    /// <summary>
    /// Typed wrapper over the base GetByName for this class.
    /// </summary>
    public static BestmixChangeCompositionResult GetByName(string name)
    {
      return GetByName<BestmixChangeCompositionResult>(name);
    }

    /// <summary>
    /// Typed wrapper over the base GetAll; the list order is whatever the base class yields.
    /// </summary>
    public static List<BestmixChangeCompositionResult> GetAll()
    {
      return GetAll<BestmixChangeCompositionResult>();
    }
  }
}
