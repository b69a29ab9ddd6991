/*
 * Computes the calculated weight of each loading sheet row of a formula and its display value. The
 * public method first builds a unit converter and stores it in a field, then takes one of two
 * paths. By number of animals, it multiplies per-animal weights or feeding rates by the animal
 * count, rounds each row and puts the remaining difference on the largest row. By batch weight, it
 * scales absolute weights up to the batch weight, rounds each row and puts the remainder on a
 * floater row. Both paths end by converting the weights into the unit system for display, using
 * the stored converter.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

public class FormulaCalculateLoadingSheetCompositionWeightsHelper(IBestmixSharedBusinessServices businessServices)
{
    private readonly IBestmixSharedBusinessServices _businessServices = businessServices;

    /// <summary>
    /// Assigned at the start of every CalculateLoadingSheetCompositionWeights call; the correction
    /// and display steps read it, so they must run after that assignment.
    /// </summary>
    private UnitConverterComposition _unitSystemCompositionCalculator;

    #region Composition Weight Calculation

    public async Task CalculateLoadingSheetCompositionWeights(Formula formula)
    {
        _unitSystemCompositionCalculator = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);

        // True only for a Recipe that both uses the feeding rate on the loading sheet and has a
        // feeding rate value; every other formula is calculated from absolute weights.
        var isFeedingRateCalculation = formula is Recipe { LoadingSheetUseFeedingRate: true, FeedingRateValue: not null };

        // Any composition-by name other than NumberOfAnimals takes the batch weight path.
        if (formula.LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name)
        {
            CalculateCompositionByNumberOfAnimals(formula, isFeedingRateCalculation);
        }
        else
        {
            CalculateCompositionByBatchWeight(formula);
        }
    }

    private void CalculateCompositionByNumberOfAnimals(Formula formula, bool useFeedingRate)
    {
        var loadingSheetNumberOfAnimals = formula.LoadingSheetNumberOfAnimals;

        var formulaCalculateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(_businessServices, formula, formula);

        foreach (var compositionRow in formula.LoadingSheetComposition.Where(c => !c.ManualInputByUser))
        {
            // Example: a weight of 2.5 per animal with 40 animals gives 100 before the amount-fed
            // adjustment; a null weight or animal count gives a null result.
            var weightPerAnimal = useFeedingRate ? compositionRow.FeedingRate : compositionRow.WeightAbsolute;
            var result = weightPerAnimal * loadingSheetNumberOfAnimals;

            result = FormulaLoadingSheetHelper.ApplyAmountFedAndRestFeed(formula, result);
            // The factor 100 applies only in absolute-weight mode and only after the amount-fed
            // adjustment.
            if (!useFeedingRate && formula.ApplyFactor100ToComposition)
            {
                result *= 100;
            }

            ApplyWeightWithRoundingFactorCorrection(formulaCalculateProductionPropertiesHelper, compositionRow, result);
        }

        // Runs after all rows are rounded, so the largest row also absorbs the rounding
        // differences.
        ApplyWeightCorrectionOnHighestMaterial(formula, useFeedingRate);

        double? dmFactor = 1;
        // Only a DM feeding rate type changes the factor, and the sums are taken over the recipe's
        // Composition rather than the loading sheet rows.
        if (useFeedingRate && formula is Recipe recipe && recipe.FeedingRateTypeName == BestmixFormulaFeedingRateType.DM.Name)
        {
            var compositionDMSum = recipe.Composition.Sum(x => x.VisualAmountAbsoluteDMMain);
            var compositionSum = recipe.Composition.Sum(x => x.VisualAmountAbsoluteMain);

            // Ratio of dry matter to total composition weight; displayed weights are divided by
            // it. It falls back to 1 when the dry matter sum is zero.
            dmFactor = compositionDMSum != 0 ? compositionDMSum / compositionSum : 1;
        }

        VisualizeWeightCalculated(formula, false, dmFactor);
    }

    private void CalculateCompositionByBatchWeight(Formula formula)
    {
        // Null absolute weights count as zero. The scale factor is batch weight over total:
        // weights 60 and 40 with a batch of 500 give a factor of 5, so the rows become 300 and
        // 200.
        var totalAbsoluteWeight = formula.LoadingSheetComposition.Sum(c => c.WeightAbsolute ?? 0);
        // This is the heaviest row with a weight, used when no row is flagged as floater; with
        // tied weights the stable sort makes the later row in list order win.
        var restComponent = formula.LoadingSheetComposition.Where(c => c.WeightAbsolute != null).OrderBy(c => c.WeightAbsolute).LastOrDefault();
        var fullBatchWeight = formula.LoadingSheetBatchWeight / totalAbsoluteWeight;

        var formulaCalculateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(_businessServices, formula, formula);

        foreach (var compositionRow in formula.LoadingSheetComposition.Where(c => !c.ManualInputByUser))
        {
            var result = compositionRow.WeightAbsolute * fullBatchWeight;
            ApplyWeightWithRoundingFactorCorrection(formulaCalculateProductionPropertiesHelper, compositionRow, result);
        }

        // The first row flagged IsFloater wins, otherwise the heaviest row; nothing is adjusted
        // when neither exists.
        var floaterComponent = formula.LoadingSheetComposition.FirstOrDefault(c => c.IsFloater) ?? restComponent;
        if (floaterComponent != null)
        {
            ApplyFloaterWeightAdjustment(formula, floaterComponent);
        }

        // Passing true also converts a floater row whose weight was entered manually, since its
        // weight was just adjusted.
        VisualizeWeightCalculated(formula, true);
    }

    #endregion

    #region WeightCalculated Calculations Correction

    /// <summary>
    /// Looks up the threshold and capacity for the row's material type and id, rounds with the
    /// row's rounding factor, and overwrites WeightCalculated with the result.
    /// </summary>
    private void ApplyWeightWithRoundingFactorCorrection(
        FormulaCalculateProductionPropertiesHelper formulaCalculateRoundedWeightsHelper,
        LoadingSheetCompositionRow compositionRow,
        double? calculatedWeight)
    {
        var threshold = formulaCalculateRoundedWeightsHelper.GetThreshold(compositionRow.MaterialTypeName, compositionRow.Id, false, true);
        var capacity = formulaCalculateRoundedWeightsHelper.GetCapacity(compositionRow.MaterialTypeName, compositionRow.Id, false, true);

        calculatedWeight = FormulaCalculateProductionPropertiesHelper.RoundWeight(calculatedWeight, compositionRow.RoundingFactor, threshold, capacity);
        compositionRow.WeightCalculated = calculatedWeight;
    }

    /// <summary>
    /// Adds the batch weight minus the sum of all calculated weights, manual rows included, to the
    /// given row. Example: batch 500 with rows summing to 498 adds 2. A null batch weight counts as
    /// zero in the difference.
    /// </summary>
    private void ApplyFloaterWeightAdjustment(Formula formula, LoadingSheetCompositionRow compositionRow)
    {
        var totalCalculatedWeight = formula.LoadingSheetComposition.Sum(c => c.WeightCalculated ?? 0);

        if (formula.LoadingSheetBatchWeight != totalCalculatedWeight)
        {
            compositionRow.WeightCalculated = compositionRow.WeightCalculated + ((formula.LoadingSheetBatchWeight ?? 0) - totalCalculatedWeight);
        }
    }

    /// <summary>
    /// Skipped for formulas with an absolute composition. The target total is the feeding rate or
    /// the converted total weight on top, times the animal count. The tolerance check compares the
    /// plain target, but the amount added to the largest row uses the target after
    /// ApplyAmountFedAndRestFeed. Example: a target of 1000 with rows summing to 997 adds 3 when
    /// the amount-fed step leaves 1000 unchanged.
    /// </summary>
    private void ApplyWeightCorrectionOnHighestMaterial(Formula formula, bool useFeedingRate)
    {
        if (formula.HasAbsoluteComposition)
        {
            return;
        }

        // In feeding-rate mode the row is picked by VisualFeedingRate, falling back to
        // WeightAbsolute; the last row after the ascending sort is the largest.
        var largestItem = formula.LoadingSheetComposition.OrderBy(x => (useFeedingRate ? x.VisualFeedingRate : null) ?? x.WeightAbsolute)
            .ToList()
            .LastOrDefault();

        var totalCalculatedWeight = formula.LoadingSheetComposition.Sum(c => c.WeightCalculated ?? 0);

        if (useFeedingRate)
        {
            // The cast holds because useFeedingRate is only true for a Recipe.
            var recipe = (Recipe)formula;

            var totalWeightOnTop = recipe.FeedingRateValue * recipe.LoadingSheetNumberOfAnimals;

            if (!totalWeightOnTop.EqualsWithinTolerance(totalCalculatedWeight) && largestItem != null)
            {
                largestItem.WeightCalculated += FormulaLoadingSheetHelper.ApplyAmountFedAndRestFeed(formula, totalWeightOnTop) - totalCalculatedWeight;
            }
        }
        else
        {
            var totalWeightOnTop = _unitSystemCompositionCalculator.ConvertValueFromUnitSystemToBase(formula.VisualTotalWeightOnTop.VisualValue?.ToNullableDouble())
                                 * formula.LoadingSheetNumberOfAnimals;

            if (!totalWeightOnTop.EqualsWithinTolerance(totalCalculatedWeight) && largestItem != null)
            {
                largestItem.WeightCalculated += FormulaLoadingSheetHelper.ApplyAmountFedAndRestFeed(formula, totalWeightOnTop) - totalCalculatedWeight;
            }
        }
    }

    /// <summary>
    /// Manual rows are skipped unless this is a floater pass. Dividing by dmFactor rescales dry
    /// matter weights: with a factor of 0.88, a converted 88 shows as 100.
    /// </summary>
    private void VisualizeWeightCalculated(Formula formula, bool calculateFloater, double? dmFactor = 1)
    {
        foreach (var compositionRow in formula.LoadingSheetComposition.Where(c => !c.ManualInputByUser || (calculateFloater && c.IsFloater)))
        {
            compositionRow.VisualWeightCalculated = _unitSystemCompositionCalculator.ConvertValueFromBaseToUnitSystem(compositionRow.WeightCalculated) / dmFactor;
        }
    }

    #endregion
}
