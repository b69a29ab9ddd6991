/*
 * Lists the ways materials added during batch processing can affect a composition: no adjustment,
 * adding on top with the batch or total weight adjusted, or adding as part with proportional,
 * highest amount or floater adjustment. Besides typed lookup, it offers two filtered lists built
 * from GetAll, one dropping the total weight variant and one holding only the no adjustment
 * option.
 */
namespace Bestmix.Domain.NorrorelEnums
{
  using System.Collections.Generic;
  using System.Linq;

  using Norrorel.Framework.NorrorelEnums;
  using Norrorel.Framework.Attributes.EnumFieldAttributes;
  using Norrorel.Framework.DomainObjectInterfaces;
 
  public sealed class BestmixBatchProcessingAddMaterialsActions : NorrorelEnum, IHasTranslateToken
  {
    [DefaultTranslation("No composition adjustment")]
    public static BestmixBatchProcessingAddMaterialsActions NoCompositionAdjustment;
    [DefaultTranslation("Add on top - batch weight is adjusted")]
    public static BestmixBatchProcessingAddMaterialsActions AddOnTopBatchWeightIsAdjusted;
    [DefaultTranslation("Add on top - total weight is adjusted")]
    public static BestmixBatchProcessingAddMaterialsActions AddOnTopTotalWeightIsAdjusted;
    [DefaultTranslation("Add as part - materials are proportionally adjusted")]
    public static BestmixBatchProcessingAddMaterialsActions AddAsPartMaterialsAreProportionallyAdjusted;
    [DefaultTranslation("Add as part - highest amount material is adjusted")]
    public static BestmixBatchProcessingAddMaterialsActions AddAsPartHighestAmountMaterialIsAdjusted;
    [DefaultTranslation("Add as part - floater material is adjusted")]
    public static BestmixBatchProcessingAddMaterialsActions AddAsPartFloaterMaterialIsAdjusted;

    #region Properties

    public NorrorelTranslateToken TranslateToken { get; set; }

    #endregion

    public static BestmixBatchProcessingAddMaterialsActions GetByName(string name)
    {
      return GetByName<BestmixBatchProcessingAddMaterialsActions>(name);
    }

    public static List<BestmixBatchProcessingAddMaterialsActions> GetAll()
    {
      return GetAll<BestmixBatchProcessingAddMaterialsActions>();
    }

    /// <summary>
    /// Filters GetAll with != against AddOnTopTotalWeightIsAdjusted and builds a new list with
    /// ToList, so the caller can change it without touching the base result.
    /// </summary>
    public static List<BestmixBatchProcessingAddMaterialsActions> GetAllWithoutTotalWeightIsAdjusted()
    {
      return GetAll<BestmixBatchProcessingAddMaterialsActions>().Where(x => x != AddOnTopTotalWeightIsAdjusted).ToList();
    }

    /// <summary>
    /// Filters instead of building the list directly, so the result holds NoCompositionAdjustment
    /// only if GetAll includes it, and is empty otherwise.
    /// </summary>
    public static List<BestmixBatchProcessingAddMaterialsActions> GetOnlyNoCompositionAdjustment()
    {
      return GetAll<BestmixBatchProcessingAddMaterialsActions>().Where(x => x == NoCompositionAdjustment).ToList();
    }
  }
}
