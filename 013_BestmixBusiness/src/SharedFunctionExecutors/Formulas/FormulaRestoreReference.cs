/*
 * Puts a formula back to its stored reference state and then recalculates what depends on it. It
 * first restores the recipe feeding rate, composition amounts, rounded weights, analysis,
 * parameter values and costs, and for concentrate rations the concentrate figures. It then flags
 * the included sub-formulas as changed, recalculates analysis and prices, marks the optimization
 * invalid and runs the equations. The response reports whether the evaluation equation was run.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaRestoreReference")]
public class FormulaRestoreReference : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Element 0 of BoolList turns the automatic evaluation equation on or off, and element 1
        // does the same for the financial equation; a null element counts as true.
        RequireCondition(!args.BoolList.IsNullOrEmpty(), "List of settings (AutomaticRunEvaluationEquation / AutomaticRunFinancialEqution) cannot be null or empty");

        var automaticRunEvaluationEquation = args.BoolList[0] ?? true;
        var automaticRunFinancialEquation = args.BoolList[1] ?? true;

        // Only a Recipe has a feeding rate, so for other formula types this step is skipped; the
        // values come from ReferenceValuesOnTop.
        if (Entity is Recipe recipe)
        {
            recipe.FeedingRateTypeName = recipe.ReferenceValuesOnTop.ReferenceFeedingRateTypeName;
            recipe.FeedingRateValue = recipe.ReferenceValuesOnTop.ReferenceFeedingRateValue;
        }

        var compositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices);
        await compositionAmountsHelper.RestoreCompositionReferenceValues(Entity);

        // This runs after the composition restore, so the rounded weights are computed from the
        // restored amounts; when Entity is not a RecipeBase, the production-parameter argument is
        // null.
        var productionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(BusinessServices, Entity, Entity);
        await productionPropertiesHelper.CalculateRoundedWeights((Entity as RecipeBase)?.ApplyProductionParameters);

        // The analysis calculator is built for the formula's own per-base unit before its
        // reference values are restored.
        var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices, Entity.PerBaseForAnalysisUnit);
        analysisCalculator.RestoreAnalysisReferenceValues();

        ParameterReferenceHelper helper = new ParameterReferenceHelper();
        helper.RestoreParameterReferenceValues(Entity.ParameterValues);
        // The three cost figures are copied from ReferencePricesOnTop, which makes the price
        // recalculation below start from the reference costs.
        Entity.ProductionCost = Entity.ReferencePricesOnTop.ReferenceProductionCost;
        Entity.Margin = Entity.ReferencePricesOnTop.ReferenceMargin;
        Entity.AddedCost = Entity.ReferencePricesOnTop.ReferenceAddedCost;

        // Concentrate percentages and the concentrate added cost are restored only for a Ration
        // formulated as concentrate; other rations keep their current values.
        if (Entity is Ration rationEntity && rationEntity.FormulateAsConcentrate)
        {
            rationEntity.VisualPercentageConcentrateOnProduct.VisualValue = rationEntity.VisualPercentageConcentrateOnProduct.ReferenceVisualValue;
            rationEntity.VisualPercentageConcentrateInDm.VisualValue = rationEntity.VisualPercentageConcentrateInDm.ReferenceVisualValue;
            Entity.AddedCostConcentrate = Entity.ReferencePricesOnTop.ReferenceAddedCostConcentrate;
        }

        // Every included sub-formula is flagged as changed before CalculateAnalysis runs in Needed
        // mode.
        var subFormulaIds = Entity.IncludedSubFormulas.Select(x => x.GetTypedId());
        
        Entity.SetChangedSubFormulas(subFormulaIds, true);

        var helperFormulaHelper = new FormulaHelper(BusinessServices);
        await helperFormulaHelper.CalculateAnalysis(Entity, Entity.FormulaRelatedData.FormulaCache, FormulaHelper.CalculateAnalysisMode.Needed, true, false);

        var pricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
        // Price data is refreshed first, so CalculatePrices works on current price data.
        await pricesHelper.UpdatePriceData(Entity);
        await pricesHelper.CalculatePrices(Entity, true, false, true, true, true, false);

        // The optimization is marked invalid because the restored values no longer match the last
        // optimized result.
        helperFormulaHelper.SetOptimizationInvalid(Entity);
        await helperFormulaHelper.RunEquations(Entity, automaticRunEvaluationEquation, automaticRunFinancialEquation);
        var evaluationEquationId = Entity.EvaluationEquationId;
        // The flag is true only when the formula has an evaluation equation and the automatic
        // evaluation run was enabled in BoolList.
        return FunctionResponse.Ok(new ExecutedFormulaFunctionResult(evaluationEquationId.HasValue && automaticRunEvaluationEquation));

    }
}
