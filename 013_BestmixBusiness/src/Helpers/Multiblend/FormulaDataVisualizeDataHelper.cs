/*
 * Fills display values for a set of main formulas in a fixed sequence. First batch weights for
 * every formula in the typed-id lookup, then total weights for the main formulas, then optionally
 * reference nutrient values. After that, each formula gets evaporation percentages, visual
 * amounts, parameter visual values, analysis display values and nutrient constraints. Boolean
 * flags switch off the optional stages, and each helper is created once per call and reused across
 * the loop. Results are written onto the formula objects and into
 * formulaRelatedData.VisualAmountsMainByMainFormulaTypedId. A StopWatchTimer records progress
 * after each stage.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend;

public class FormulaDataVisualizeDataHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;

    public FormulaDataVisualizeDataHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Main formulas are de-duplicated by TypedId, so a formula listed twice is processed once.
    /// Batch weights, however, use every value in formulasByTypedId, which may hold more than the
    /// main list.
    /// </summary>
    public async Task VisualizeAllData(RecipeMultiblend entity, List<FormulaData> mainFormulas,
        FormulaCache multiblendFormulaCache, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        IDictionary<int, ExternalConstraint> externalConstraintsById, bool calculateAnalysisDisplayValues,
        bool calculateVisualAmounts = true, bool calculateVisualReferenceValues = true, bool calculateVisualNutrientConstraints = true)
    {
        // Disposed when the method returns, including after an exception thrown by any stage.
        using var sw = new StopWatchTimer($"FormulaDataVisualizeDataHelper.VisualizeAllData END", NorrorelTrackCategory.PerformanceMetricsDATA);
        var allFormulas = mainFormulas.DistinctBy(x => x.Model.TypedId).ToList();
        sw.IntermediateResult($"FormulaDataVisualizeDataHelper.VisualizeAllData START for a set of {allFormulas.Count} mainFormulas");

        var batchWeightHelper = new BatchWeightHelper(_businessServices);
        // Batch and total weights are computed for the whole set before the per-formula loop
        // starts.
        await batchWeightHelper.VisualizeBatchWeight(formulasByTypedId.Values.Cast<IHasBatchWeight>().ToList());
        sw.IntermediateResult($"FormulaDataVisualizeDataHelper.VisualizeAllData VisualizeBatchWeight done");
        var totalWeightHelper = new TotalWeightHelper(_businessServices);
        await totalWeightHelper.VisualizeTotalWeight(allFormulas);
        sw.IntermediateResult($"FormulaDataVisualizeDataHelper.VisualizeAllData VisualizeTotalWeight done");
        if (calculateVisualReferenceValues)
        {
            var referenceNutrientHelper = new ReferenceNutrientHelper(_businessServices);
            await referenceNutrientHelper.VisualizeReferenceNutrientValue(allFormulas.Cast<IHasReferenceNutrient>().ToList());
        }
        sw.IntermediateResult($"FormulaDataVisualizeDataHelper.VisualizeAllData VisualizeReferenceNutrientValue done");
        // These helpers are null when their flag is off; the loop only calls them under the same
        // flags, so the nulls are never used.
        var formulaDataCalculateCompositionAmountsHelper = calculateVisualAmounts ? new FormulaDataCalculateCompositionAmountsHelper(_businessServices) : null;
        // Built unconditionally because parameter visual values are calculated for every formula
        // regardless of the flags.
        var parameterValueHelper = await ParameterValueHelperFactory.Create(_businessServices);
        var formulaCalculateVisualNutrientConstraintsHelper = calculateVisualNutrientConstraints ? new FormulaDataCalculateVisualNutrientConstraintsHelper(_businessServices) : null;
        foreach (var mainFormula in allFormulas)
        {
            // Evaporation is stored as a fraction and shown as a percentage, e.g. 0.03 becomes 3
            // before ApplyWithTolerance is applied.
            mainFormula.VisualEvaporation = (mainFormula.Evaporation * 100).ApplyWithTolerance();
            mainFormula.VisualEvaporationTill = (mainFormula.EvaporationTill * 100).ApplyWithTolerance();
            if (calculateVisualAmounts)
            {
                // Per formula, CalculateVisualAmounts runs first, then CalculateVisualAmountsMain,
                // then the synchronous CalculateVisualAmountsExternalSum.
                await formulaDataCalculateCompositionAmountsHelper.CalculateVisualAmounts(mainFormula, formulaRelatedData, formulasByTypedId);
                sw.IntermediateResult($"FormulaDataVisualizeDataHelper.VisualizeAllData CalculateVisualAmountsFormulaAndSubRecipes for recipe with id {mainFormula.Id} done");

                // Stored by the formula's TypedId; any existing entry for that id is overwritten.
                formulaRelatedData.VisualAmountsMainByMainFormulaTypedId[mainFormula.Model.TypedId] = await formulaDataCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(mainFormula, formulaRelatedData, formulasByTypedId);
                sw.IntermediateResult($"FormulaDataVisualizeDataHelper.VisualizeAllData CalculateVisualAmountsMain for recipe with id {mainFormula.Id} done");
                formulaDataCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSum(entity, mainFormula, externalConstraintsById, multiblendFormulaCache, formulaRelatedData, formulasByTypedId);
            }

            // Visual values are set on every parameter value; reference visual values are added
            // only when calculateVisualReferenceValues is set.
            mainFormula.Model.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);
            if (calculateVisualReferenceValues)
            {
                mainFormula.Model.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetReferenceVisualValue);
            }
            sw.IntermediateResult($"FormulaDataVisualizeDataHelper.VisualizeAllData {mainFormula.Model.ParameterValues?.Count} parameter values calculated for recipe with id {mainFormula.Id} done");

            if (calculateAnalysisDisplayValues)
            {
                // Uses the formula's own Analysis collection as the source.
                await CalculateAnalysisDisplayValues(mainFormula, mainFormula.Analysis);
                sw.IntermediateResult($"FormulaDataVisualizeDataHelper.VisualizeAllData calculateAnalysisDisplayValues for recipe with id {mainFormula.Id} done");
            }

            if (calculateVisualNutrientConstraints)
            {
                await formulaCalculateVisualNutrientConstraintsHelper.CalculateVisualNutrientConstraints(mainFormula);
                sw.IntermediateResult($"FormulaDataVisualizeDataHelper.VisualizeAllData CalculateVisualNutrientConstraints for recipe with id {mainFormula.Id} done");
            }
        }
    }

    /// <summary>
    /// Wraps the formula's analysis base, reference nutrient settings, density and the given
    /// analysis collection in a HasAnalysis. The factory-built calculator then computes display
    /// values through that wrapper, using its PerBaseForAnalysisUnit.
    /// </summary>
    private async Task CalculateAnalysisDisplayValues(FormulaData formula, Domain.Blobs.AnalysisValueCollection analysis)
    {
        var hasAnalysis = new HasAnalysis(
            formula.AnalysisBase,
            formula.PerBaseForAnalysisUnit,
            formula.AnalysisBaseValue,
            formula.ReferenceNutrientBase,
            formula.ReferenceNutrientId,
            formula.ReferenceNutrientValue,
            formula.Density,
            analysis
        );
        var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(hasAnalysis, _businessServices, hasAnalysis.PerBaseForAnalysisUnit);
        analysisCalculator.CalculateAnalysisDisplayValues();
    }
}
