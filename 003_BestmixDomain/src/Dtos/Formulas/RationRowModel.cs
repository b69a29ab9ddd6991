using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

/// <summary>
/// Integral view of entire Ration row in [dbo].[Formula]
/// </summary>
public class RationRowModel :
    FormulaRowModel
{
    /// <summary>
    /// Becomes FormulaIngredientOverlays on the Ration; a null value gives an empty
    /// EntityIngredientOverlaysCollection.
    /// </summary>
    public string FormulaIngredientOverlaysJson { get; set; }

    /// <summary>
    /// The feeding and loading sheet settings below are nullable and copied to the Ration
    /// unchanged, so an unset value stays null there rather than becoming zero or false.
    /// </summary>
    public int? FeedingSheetParameterId { get; set; }
    public double? FeedingSheetFrom { get; set; }
    public double? FeedingSheetTill { get; set; }
    public double? FeedingSheetStep { get; set; }
    public string LoadingSheetCompositionByName { get; set; }
    public double? LoadingSheetAmountFed { get; set; }
    public double? LoadingSheetRefusal { get; set; }
    public int? LoadingSheetNumberOfAnimals { get; set; }
    public int? LoadingSheetNumberOfAnimalsFrom { get; set; }
    public int? LoadingSheetNumberOfAnimalsTill { get; set; }
    public int? LoadingSheetNumberOfAnimalsStep { get; set; }
    public double? LoadingSheetBatchWeight { get; set; }
    public double? LoadingSheetBatchWeightFrom { get; set; }
    public double? LoadingSheetBatchWeightTill { get; set; }
    public double? LoadingSheetBatchWeightStep { get; set; }
    public bool? LoadingSheetPrintAmounts { get; set; }
    public bool? LoadingSheetPrintAccumulatedAmounts { get; set; }
    public bool? LoadingSheetPrintTotals { get; set; }

    /// <summary>
    /// A plain bool, so it always carries true or false to the Ration, unlike the nullable sheet
    /// flags above.
    /// </summary>
    public bool FormulateAsConcentrate { get; set; }
    public string OptimizationOnName { get; set; }
    public int? FormulaConcentrateIngredientPricelistId { get; set; }
    public int? ConcentrateIngredientPricelistIdOverride { get; set; }

    /// <summary>
    /// Resolution order: an override of exactly 0 yields null; otherwise the result is the first
    /// non-null of ConcentrateIngredientPricelistIdOverride, the inherited
    /// IngredientPricelistIdOverride and FormulaConcentrateIngredientPricelistId. The conditional
    /// binds more loosely than ??, and a null override compares unequal to 0, so a null override
    /// falls through to the chain. Examples: override 0 with the others 5 and 7 gives null; null,
    /// 5, 7 gives 5; null, null, 7 gives 7; override 3 gives 3.
    /// </summary>
    [JsonIgnore]
    public int? ConcentrateIngredientPricelistId =>
        ConcentrateIngredientPricelistIdOverride == 0 ?
            null :
            ConcentrateIngredientPricelistIdOverride
            ??
            IngredientPricelistIdOverride
            ??
            FormulaConcentrateIngredientPricelistId;

    public int? ConcentrateRecipeId { get; set; }
    public string FormulaBasisNutrientConstraintsJson { get; set; }
    public string FormulaConcentrateNutrientConstraintsJson { get; set; }
    public string FormulaGeneralConstraintsJson { get; set; }
    public double? AddedCostConcentrate { get; set; }
    public string FormulaReferenceValuesOnTopJson { get; set; }
    public string ReferencePricesOnTopJson { get; set; }
    /// <summary>
    /// TotalWeight and the balanced and robot feeding bounds below are nullable doubles copied
    /// across as is.
    /// </summary>
    public double? TotalWeight { get; set; }
    public double? TotalBalancedMinimum { get; set; }
    public double? TotalBalancedMaximum { get; set; }
    public string TotalBalancedConstraintTypeName { get; set; }
    public int? LivestockStageId { get; set; }
    /// <summary>
    /// Deserialized into a MainMaterialInfoCollection, which is empty when the column is null.
    /// </summary>
    public string MainMaterialInfosJson { get; set; }
    public double? RobotFeedingMinimum { get; set; }
    public double? RobotFeedingMaximum { get; set; }
    public double? RobotFeedingTotalMinimum { get; set; }
    public double? RobotFeedingTotalMaximum { get; set; }

    public int? SaveAsIngredientId { get; set; }

    public bool ApplyFactor100ToCompositionTemplateSetting { get; set; }

    /// <summary>
    /// Returns a `DomainObject` having all properties from this `Dto` deserialized into a `Ration`
    /// </summary>
    /// <returns>A `Ration`, the `DomainObject` corresponding with this `Dto`</returns>
    public Ration ToDomainObject()
    {
        // StatusId, which this class does not declare, is set here alongside the ration-specific
        // columns. The computed ConcentrateIngredientPricelistId is not passed on; the Ration
        // receives the formula price list id and the override separately.
        Ration retRation =
            new Ration
            {
                SaveAsIngredientId = this.SaveAsIngredientId,
                FormulaIngredientOverlays = (FormulaIngredientOverlaysJson != null) ? FormulaIngredientOverlaysJson.FromJson<EntityIngredientOverlaysCollection>() : new EntityIngredientOverlaysCollection(),
                FeedingSheetParameterId = FeedingSheetParameterId,
                FeedingSheetFrom = FeedingSheetFrom,
                FeedingSheetTill = FeedingSheetTill,
                FeedingSheetStep = FeedingSheetStep,
                LoadingSheetCompositionByName = LoadingSheetCompositionByName,
                LoadingSheetAmountFed = LoadingSheetAmountFed,
                LoadingSheetRefusal = LoadingSheetRefusal,
                LoadingSheetNumberOfAnimals = LoadingSheetNumberOfAnimals,
                LoadingSheetNumberOfAnimalsFrom = LoadingSheetNumberOfAnimalsFrom,
                LoadingSheetNumberOfAnimalsTill = LoadingSheetNumberOfAnimalsTill,
                LoadingSheetNumberOfAnimalsStep = LoadingSheetNumberOfAnimalsStep,
                LoadingSheetBatchWeight = LoadingSheetBatchWeight,
                LoadingSheetBatchWeightFrom = LoadingSheetBatchWeightFrom,
                LoadingSheetBatchWeightTill = LoadingSheetBatchWeightTill,
                LoadingSheetBatchWeightStep = LoadingSheetBatchWeightStep,
                LoadingSheetPrintAmounts = LoadingSheetPrintAmounts,
                LoadingSheetPrintAccumulatedAmounts = LoadingSheetPrintAccumulatedAmounts,
                LoadingSheetPrintTotals = LoadingSheetPrintTotals,
                FormulateAsConcentrate = FormulateAsConcentrate,
                OptimizationOnName = OptimizationOnName,
                FormulaConcentrateIngredientPricelistId = FormulaConcentrateIngredientPricelistId,
                ConcentrateIngredientPricelistIdOverride = ConcentrateIngredientPricelistIdOverride,
                ConcentrateRecipeId = ConcentrateRecipeId,
                FormulaBasisNutrientConstraints = (FormulaBasisNutrientConstraintsJson != null) ? FormulaBasisNutrientConstraintsJson.FromJson<NutrientConstraintCollection>() : new NutrientConstraintCollection(),
                FormulaConcentrateNutrientConstraints = (FormulaConcentrateNutrientConstraintsJson != null) ? FormulaConcentrateNutrientConstraintsJson.FromJson<NutrientConstraintCollection>() : new NutrientConstraintCollection(),
                FormulaGeneralConstraints = (FormulaGeneralConstraintsJson != null) ? FormulaGeneralConstraintsJson.FromJson<GeneralConstraintCollection>() : new GeneralConstraintCollection(),
                AddedCostConcentrate = AddedCostConcentrate,
                FormulaReferenceValuesOnTop = (FormulaReferenceValuesOnTopJson != null) ? FormulaReferenceValuesOnTopJson.FromJson<FormulaReferenceValuesOnTop>() : new FormulaReferenceValuesOnTop(),
                ReferencePricesOnTop = (ReferencePricesOnTopJson != null) ? ReferencePricesOnTopJson.FromJson<FormulaReferencePricesOnTop>() : new FormulaReferencePricesOnTop(),
                TotalWeight = TotalWeight,
                TotalBalancedMinimum = TotalBalancedMinimum,
                TotalBalancedMaximum = TotalBalancedMaximum,
                TotalBalancedConstraintTypeName = TotalBalancedConstraintTypeName,
                LivestockStageId = LivestockStageId,
                MainMaterialInfos = (MainMaterialInfosJson != null) ? MainMaterialInfosJson.FromJson<MainMaterialInfoCollection>() : new MainMaterialInfoCollection(),
                RobotFeedingMinimum = RobotFeedingMinimum,
                RobotFeedingMaximum = RobotFeedingMaximum,
                RobotFeedingTotalMinimum = RobotFeedingTotalMinimum,
                RobotFeedingTotalMaximum = RobotFeedingTotalMaximum,
                StatusId = StatusId,
                ApplyFactor100ToCompositionTemplateSetting = ApplyFactor100ToCompositionTemplateSetting
            };

        // Runs after the initializer, so whatever the base method assigns on the Ration takes
        // precedence over a value set above for the same property.
        base.HydrateDomainObject(retRation);

        // This is the same instance built above, now also hydrated by the base.
        return retRation;
    }
}
