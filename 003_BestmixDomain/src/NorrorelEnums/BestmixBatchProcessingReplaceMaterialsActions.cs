/*
 * Lists the ways a replaced material can be handled during batch processing: taking over the
 * amount, replacing without amount, or replacing on top or as part with five adjustment variants.
 * Two overloads of IsReplaceOnTopOrReplaceAsPart test membership in those five variants, one for
 * an instance and one for a name, and a filtered list drops the total weight variant.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;
  using System.Linq;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;

  public sealed class BestmixBatchProcessingReplaceMaterialsActions : NorrorelEnum, IHasTranslateToken
  {
    [DefaultTranslation("Take over amount")]
    public static BestmixBatchProcessingReplaceMaterialsActions TakeOverAmount;
    [DefaultTranslation("Replace without amount")]
    public static BestmixBatchProcessingReplaceMaterialsActions ReplaceWithoutAmount;
    [DefaultTranslation("Replace on top - batch weight is adjusted")]
    public static BestmixBatchProcessingReplaceMaterialsActions ReplaceOnTopBatchWeightIsAdjusted;
    [DefaultTranslation("Replace on top - total weight is adjusted")]
    public static BestmixBatchProcessingReplaceMaterialsActions ReplaceOnTopTotalWeightIsAdjusted;
    [DefaultTranslation("Replace as part - materials are proportionally adjusted")]
    public static BestmixBatchProcessingReplaceMaterialsActions ReplaceAsPartMaterialsAreProportionallyAdjusted;
    [DefaultTranslation("Replace as part - highest amount material is adjusted")]
    public static BestmixBatchProcessingReplaceMaterialsActions ReplaceAsPartHighestAmountMaterialIsAdjusted;
    [DefaultTranslation("Replace as part - floater material is adjusted")]
    public static BestmixBatchProcessingReplaceMaterialsActions ReplaceAsPartFloaterMaterialIsAdjusted;

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    /// <summary>
    /// True for the five on-top and as-part actions; TakeOverAmount, ReplaceWithoutAmount and null
    /// give false, and the || chain stops at the first match.
    /// </summary>
    public static bool IsReplaceOnTopOrReplaceAsPart(BestmixBatchProcessingReplaceMaterialsActions action)
    {
      return action == ReplaceOnTopBatchWeightIsAdjusted ||
             action == ReplaceOnTopTotalWeightIsAdjusted ||
             action == ReplaceAsPartMaterialsAreProportionallyAdjusted ||
             action == ReplaceAsPartHighestAmountMaterialIsAdjusted ||
             action == ReplaceAsPartFloaterMaterialIsAdjusted;
    }

    /// <summary>
    /// Calls GetByName once per comparison, up to five times. Because || stops at the first match,
    /// a name resolving to ReplaceOnTopBatchWeightIsAdjusted costs one lookup, while a name
    /// matching none of the five costs all five. The base lookup decides what happens with an
    /// unknown name.
    /// </summary>
    public static bool IsReplaceOnTopOrReplaceAsPart(string actionName)
    {
      return GetByName(actionName) == ReplaceOnTopBatchWeightIsAdjusted ||
             GetByName(actionName) == ReplaceOnTopTotalWeightIsAdjusted ||
             GetByName(actionName) == ReplaceAsPartMaterialsAreProportionallyAdjusted ||
             GetByName(actionName) == ReplaceAsPartHighestAmountMaterialIsAdjusted ||
             GetByName(actionName) == ReplaceAsPartFloaterMaterialIsAdjusted;
    }

    public static BestmixBatchProcessingReplaceMaterialsActions GetByName(string name)
    {
      return GetByName<BestmixBatchProcessingReplaceMaterialsActions>(name);
    }

    public static List<BestmixBatchProcessingReplaceMaterialsActions> GetAll()
    {
      return GetAll<BestmixBatchProcessingReplaceMaterialsActions>();
    }

    /// <summary>
    /// Removes ReplaceOnTopTotalWeightIsAdjusted with != and returns a new list from ToList.
    /// </summary>
    public static List<BestmixBatchProcessingReplaceMaterialsActions> GetAllWithoutTotalWeightIsAdjusted()
    {
      return GetAll<BestmixBatchProcessingReplaceMaterialsActions>().Where(x => x != ReplaceOnTopTotalWeightIsAdjusted).ToList();
    }
  }
}
