/*
 * Fills the display ("visual") values of formulas once their calculation is done. The four public
 * overloads all end in the list-based overload that takes recalculateTotal. That overload first
 * handles batch weight, density, total weight and reference nutrients for the whole set. It then
 * walks each formula through percentages, composition amounts, prices, parameter values, analysis,
 * nutrient constraints, feeding and loading sheets, and allergen portion weight. Helpers are built
 * once before the loop and reused, and boolean flags switch whole steps off. The private analysis
 * method unmixes the composition to get an outgoing total, then hands the figures to an analysis
 * calculator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Core;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.SharedFunctionExecutors;

namespace Bestmix.Business.Helpers.Formulas;

/// <summary>
/// Holds only the shared business services, so every helper it uses is created inside a call from
/// those services.
/// </summary>
public class FormulaVisualizeDataHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public FormulaVisualizeDataHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Single-formula entry point that takes recalculateTotal from the formula's own
    /// RecalculateTotalTo100Percent flag.
    /// </summary>
    public async Task VisualizeAllData(Formula formula, int? overrideCurrencyId, int? overridePriceWeightUnitId, bool calculateAnalysisDisplayValues, bool calculateVisualNutrientConstraints = true)
    {
        await VisualizeAllData(formula, overrideCurrencyId, overridePriceWeightUnitId, calculateAnalysisDisplayValues, formula.RecalculateTotalTo100Percent, calculateVisualNutrientConstraints);
    }

    /// <summary>
    /// Wraps the formula in a one-element list. The five positional true values switch on visual
    /// amounts, feeding sheet, loading sheet, reference values and prices, so only nutrient
    /// constraints follows a caller argument.
    /// </summary>
    public async Task VisualizeAllData(Formula formula, int? overrideCurrencyId, int? overridePriceWeightUnitId, bool calculateAnalysisDisplayValues, bool recalculateTotal, bool calculateVisualNutrientConstraints = true)
    {
        await VisualizeAllData(new List<Formula>() { formula }, overrideCurrencyId, overridePriceWeightUnitId, calculateAnalysisDisplayValues, recalculateTotal, true, true, true, true, true, calculateVisualNutrientConstraints);
    }

    /// <summary>
    /// For a list, the total is recalculated when any formula asks for it. For example, flags false
    /// and true give recalculateTotal true for both formulas, while an empty list gives false.
    /// </summary>
    public async Task VisualizeAllData(
        List<Formula> formulas,
        int? overrideCurrencyId,
        int? overridePriceWeightUnitId,
        bool calculateAnalysisDisplayValues,
        bool calculateVisualAmounts = true,
        bool calculateFeedingSheetVisualValues = true,
        bool calculateLoadingSheetVisualValues = true,
        bool calculateVisualReferenceValues = true,
        bool calculateVisualPrices = true,
        bool calculateVisualNutrientConstraints = true)
    {
        await VisualizeAllData(formulas, overrideCurrencyId, overridePriceWeightUnitId, calculateAnalysisDisplayValues, formulas.Any(x => x.RecalculateTotalTo100Percent), calculateVisualAmounts, calculateFeedingSheetVisualValues, calculateLoadingSheetVisualValues, calculateVisualReferenceValues, calculateVisualPrices, calculateVisualNutrientConstraints);
    }

    /// <summary>
    /// Main worker; set-wide steps run first, then each formula is finished completely before the
    /// next one starts.
    /// </summary>
    public async Task VisualizeAllData(
        List<Formula> formulas,
        int? overrideCurrencyId,
        int? overridePriceWeightUnitId,
        bool calculateAnalysisDisplayValues,
        bool recalculateTotal,
        bool calculateVisualAmounts = true,
        bool calculateFeedingSheetVisualValues = true,
        bool calculateLoadingSheetVisualValues = true,
        bool calculateVisualReferenceValues = true,
        bool calculateVisualPrices = true,
        bool calculateVisualNutrientConstraints = true)
    {
        // A single FormulaHelper is shared by every composition-amount helper created in the loop.
        var helper = new FormulaHelper(_businessServices);
        // Each IntermediateResult call below marks the end of one stage on this timer, which is
        // disposed when the using block ends.
        using (var stopWatchTimer = new StopWatchTimer("FormulaVisualizeDataHelper.VisualizeAllData END", NorrorelTrackCategory.Error))
        {
            // Top-level formulas and their included subformulas are merged. Union and Distinct
            // keep each object once, so a subformula used by two formulas has its batch weight
            // visualized only once.
            var allHasBatchWeights = formulas.Union(formulas.SelectMany(x => x.IncludedSubFormulas, (x, y) => y).Cast<IHasBatchWeight>()).Distinct().ToList();
            stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData START for a set of {allHasBatchWeights.Count} formulas");
            await new BatchWeightHelper(_businessServices).VisualizeBatchWeight(allHasBatchWeights);
            stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData VisualizeBatchWeight done");
            // Density and total weight cover only the top-level formulas, not their subformulas.
            await new DensityHelper(_businessServices).VisualizeDensity(formulas.Cast<IHasDensity>().ToList());
            stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData VisualizeDensity done");
            await new TotalWeightHelper(_businessServices).VisualizeTotalWeight(formulas.Cast<IHasTotalWeight>().ToList());
            stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData VisualizeTotalWeight done");
            if (calculateVisualReferenceValues)
            {
                // Reference nutrient values, like batch weight, include the subformulas.
                await new ReferenceNutrientHelper(_businessServices).VisualizeReferenceNutrientValue
                (formulas
                    .Cast<IHasReferenceNutrient>()
                    .Union(
                        formulas.SelectMany(x => x.IncludedSubFormulas, (x, y) => y).Cast<IHasReferenceNutrient>())
                    .ToList());
            }
            stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData VisualizeReferenceNutrientValue done");

            // Helpers stay null when their flag is false, and the null checks in the loop then
            // skip that step. The parameter value helper is always built because parameter values
            // are always visualized.
            var formulaCalculatePricesHelper = calculateVisualPrices ? new FormulaCalculatePricesHelper(_businessServices, overrideCurrencyId, overridePriceWeightUnitId) : null;
            var parameterValueHelper = await ParameterValueHelperFactory.Create(_businessServices);
            FormulaCalculateVisualNutrientConstraintsHelper? formulaCalculateVisualNutrientConstraintsHelper = calculateVisualNutrientConstraints ? new FormulaCalculateVisualNutrientConstraintsHelper(_businessServices) : null;
            // Built lazily on the first Ration below, so a list without rations never creates it.
            HasFeedingSheetHelper? hasFeedingSheetHelper = null;
            var formulaCalculateLoadingSheetVisualValuesHelper = calculateLoadingSheetVisualValues ? new FormulaCalculateLoadingSheetVisualValuesHelper(_businessServices) : null;

            foreach (var formula in formulas)
            {
                // Visual inclusion rate = inc on top
                formula.VisualInclusionRateOnTop.VisualValue = formula.VisualInclusionRate = (formula.InclusionRate * 100).ApplyWithTolerance(); // to avoid 9.99999%
                formula.VisualInclusionRateDMOnTop.VisualValue = formula.VisualInclusionRateDM = (formula.InclusionRateDM * 100).ApplyWithTolerance(); // to avoid 9.99999%

                // Evaporation values are converted in the same way as the inclusion rates.
                formula.VisualEvaporationOnTop.VisualValue = formula.VisualEvaporation = (formula.Evaporation * 100).ApplyWithTolerance(); // to avoid 9.99999%
                formula.VisualEvaporationTillOnTop.VisualValue = formula.VisualEvaporationTill = (formula.EvaporationTill * 100).ApplyWithTolerance(); // to avoid 9.99999%

                if (calculateVisualAmounts)
                {
                    // A fresh composition-amount helper is made for each formula, but it reuses
                    // the outer FormulaHelper.
                    var helperCalculateComponentAmounts = new FormulaCalculateCompositionAmountsHelper(_businessServices, helper);
                    // recalculateTotal only affects this step.
                    await helperCalculateComponentAmounts.CalculateVisualAmountsFormulaAndSubRecipes(formula, recalculateTotal);
                    stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData CalculateVisualAmountsFormulaAndSubRecipes for formula {formula?.DomainKey} done");

                    // Main amounts are taken from the formula's FormulaCache in
                    // FormulaRelatedData.
                    await helperCalculateComponentAmounts.CalculateVisualAmountsMain(formula, formula.FormulaRelatedData.FormulaCache);
                    stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData CalculateVisualAmountsMain for formula {formula?.DomainKey} done");
                    if (calculateVisualReferenceValues)
                    {
                        // Reference and previous-solution amounts follow the reference flag as
                        // well as the amounts flag.
                        await helperCalculateComponentAmounts.CalculateReferenceVisualAmountsFormulaAndSubRecipes(formula);
                        stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData CalculateReferenceVisualAmountsFormulaAndSubRecipes for formula {formula?.DomainKey} done");
                        await helperCalculateComponentAmounts.CalculatePreviousSolutionVisualAmountsFormulaAndSubRecipes(formula);
                        stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData CalculatePreviousSolutionVisualAmountsFormulaAndSubRecipes for formula {formula?.DomainKey} done");
                    }
                    // External sum amounts run whenever visual amounts are on, whatever the
                    // reference flag says.
                    await helperCalculateComponentAmounts.CalculateVisualAmountsExternalSumFormula(formula);
                }

                if (formulaCalculatePricesHelper != null)
                {
                    // Skipped when calculateVisualPrices was false, because the helper is then
                    // null. Currency and price weight unit overrides come from the constructor
                    // arguments.
                    await formulaCalculatePricesHelper.SetVisualPriceProperties(formula);
                    stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData SetVisualPriceProperties for formula {formula?.DomainKey} done");
                }

                // Parameter values are visualized for every formula regardless of flags, while
                // their reference visual value needs the reference flag.
                formula.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);
                if (calculateVisualReferenceValues)
                {
                    formula.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetReferenceVisualValue);
                }
                stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData {formula?.ParameterValues?.Count} parameter values calculated for formula {formula?.DomainKey} done");

                if (calculateAnalysisDisplayValues)
                {
                    // The full composition fills Analysis. Non-concentrate lines fill
                    // BasisAnalysis and concentrate lines fill ConcentrateAnalysis, and these two
                    // run only when their collection is non-empty.
                    await CalculateAnalysisDisplayValues
                    (formula,
                        formula.Composition,
                        formula.Analysis);
                    if (formula.BasisAnalysis.Any())
                    {
                        await CalculateAnalysisDisplayValues(
                            formula,
                            formula.Composition.Where(x => !x.IsConcentrate),
                            formula.BasisAnalysis);
                    }

                    if (formula.ConcentrateAnalysis.Any())
                    {
                        await CalculateAnalysisDisplayValues(
                            formula,
                            formula.Composition.Where(x => x.IsConcentrate),
                            formula.ConcentrateAnalysis);
                    }
                    stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData calculateAnalysisDisplayValues for formula {formula?.DomainKey} done");
                }

                if (formulaCalculateVisualNutrientConstraintsHelper != null)
                {
                    // Skipped when calculateVisualNutrientConstraints was false.
                    await formulaCalculateVisualNutrientConstraintsHelper.CalculateVisualNutrientConstraints(formula);
                    stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData CalculateVisualNutrientConstraints for formula {formula?.DomainKey} done");
                }

                // Feeding sheet values apply only to Ration instances.
                if (calculateFeedingSheetVisualValues && formula is Ration ration)
                {
                    hasFeedingSheetHelper ??= await HasFeedingSheetHelperFactory.Create(_businessServices);
                    await hasFeedingSheetHelper.SetFeedingSheetVisualValues(ration);
                    stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData feedingsheet SetFeedingSheetVisualValues for formula {formula?.DomainKey} done");
                }

                // VisualGeneralConstraintsAndMargins produceren
                if (formula is Ration { FormulateAsConcentrate: true } concentrateRation)
                {
                    // Concentrate rations always run this shared function, whatever the flags.
                    await _businessServices.ExecuteSharedFunction<Ration>(SharedFunction.RationCalculateGeneralConstraintValues, concentrateRation);
                }

                if (formulaCalculateLoadingSheetVisualValuesHelper != null)
                {
                    // Skipped when calculateLoadingSheetVisualValues was false.
                    await formulaCalculateLoadingSheetVisualValuesHelper.CalculateLoadingSheetVisualValues(formula);
                    stopWatchTimer.IntermediateResult($"FormulaVisualizeDataHelper.VisualizeAllData CalculateLoadingSheetVisualValues for formula {formula?.DomainKey} done");
                }

                // Only recipes that point to an allergen portion get a portion weight.
                if (formula is RecipeBase recipeBase && recipeBase.AllergenPortionId is not null)
                {
                    // The portion is read through the domain object cache by its id.
                    var portion = await _businessServices.DomainObjectCache.Cache<Portion>(recipeBase.AllergenPortionId!.Value);
                    // A new WorkingDataSet is built for each such recipe to read the composition
                    // unit of the current unit system.
                    var workContext = new WorkingDataSet(_businessServices.Context);
                    recipeBase.VisualAllergenPortionWeight = await PortionHelper.GetPortionWeight(_businessServices, portion, recipeBase, workContext.UnitSystem.CompositionUnit);
                }
            }
        }
    }

    /// <summary>
    /// Computes display values into the given analysis collection for the given composition lines.
    /// Callers pass all lines or only the concentrate or non-concentrate subset.
    /// </summary>
    private async Task CalculateAnalysisDisplayValues(Formula formula, IEnumerable<CompositionValue> composition, AnalysisValueCollection analysis)
    {
        // Stays null unless the formula has an absolute composition, is formulated as a
        // concentrate, or has a feeding rate, and is passed to HasAnalysis in that form.
        double? sumOfValueOutgoing = null;
        if (formula.HasAbsoluteComposition ||
            formula.FormulateAsConcentrate ||
            formula.HasFeedingRate)
        {
            // Unmixes the selected composition lines; the resulting ValueOutgoing figures give the
            // outgoing total.
            var compositionValueWithNullableComponentIds =
                 new FormulaHelper(_businessServices).UnmixComposition(formula, formula,
                                                                       false, composition, null, null);

            if (formula.HasFeedingRate && !formula.HasAbsoluteComposition)
            {
                // Worked example: if the unmixed values sum to 100 and FeedingRate is 2.5, the
                // factor becomes 0.025 and a line of 40 becomes 1. If the sum is 0, the factor
                // stays 0 and every value becomes 0.
                var factor = compositionValueWithNullableComponentIds.Sum(x => x.Value);
                // bij feedingrate worden de waarden tot 100% opgeschaald om de analyse te bepalen. Bij opnieuw een unmix en het sommeren van de waarden komt dan 100 terug.
                // De werkelijke hoeveelheden zijn in absolute termen echter kleiner door deze opschaling.
                // Dit wordt (buiten dit formula-object waarvan de volgende regel nog past in het feit dat de berekeningen daar in de basis dezelfde zijn als in het rootformula-object).
                // hier weer gecorrigeerd.
                if (factor != 0)
                    factor = formula.FeedingRate / factor;

                compositionValueWithNullableComponentIds.ForEach(x =>
                                                        {
                                                            x.Value *= factor;
                                                            x.ValueOutgoing *= factor;
                                                        });
            }

            // The sum is taken after any feeding-rate scaling, so it reflects the scaled amounts.
            sumOfValueOutgoing = compositionValueWithNullableComponentIds.Sum(x => x.ValueOutgoing);
        }

        // Bundles the formula's analysis bases, reference nutrient data, density and outgoing sum
        // with the target analysis collection.
        var hasAnalysis = new HasAnalysis(formula.AnalysisBase,
                                          formula.PerBaseForAnalysisUnit,
                                          sumOfValueOutgoing,
                                          formula.ReferenceNutrientBase,
                                          formula.ReferenceNutrientId,
                                          formula.ReferenceNutrientValue,
                                          formula.Density,
                                          analysis);
        // Premix options are copied only for formulas that implement IHasPremixOption.
        if (formula is IHasPremixOption hasPremixOptionEntity)
        {
            hasAnalysis.MapFromIHasPremixOptionEntity(hasPremixOptionEntity);
        }

        // The calculator is built around hasAnalysis using its PerBaseForAnalysisUnit, so its
        // results land in the collection the caller passed in.
        var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(hasAnalysis,
                                                                                 _businessServices,
                                                                                 hasAnalysis.PerBaseForAnalysisUnit);
        calculator.CalculateAnalysisDisplayValues();
    }
}
