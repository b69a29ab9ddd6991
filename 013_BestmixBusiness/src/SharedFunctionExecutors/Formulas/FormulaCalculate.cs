/*
 * Recalculates a formula in a fixed sequence. The steps are absolute composition amounts, visual
 * amounts for the formula and its sub-recipes, main and external-sum visual amounts, rounded
 * weights, the needed analyses and then prices. Last, the optimization is marked invalid when
 * requested. Every step is awaited on the same entity, so each one starts only after the previous
 * one has finished.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculate))]
public class FormulaCalculate : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var arg = args.Json.FromJson<FormulaCalculateArg>();
        var setOptimizationInvalid = arg.SetOptimizationInvalid;
        var recalculateTotal = arg.RecalculateTotal;

        var formulaHelper = new FormulaHelper(BusinessServices);
        // The amounts helper is built around formulaHelper, the same instance that later marks the
        // optimization invalid.
        var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);

        await formulaCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(Entity);
        await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity, recalculateTotal);

        // The formula cache is read once here and shared by the main visual amounts step and the
        // analysis step.
        var formulaCache = Entity.FormulaRelatedData.FormulaCache;
        await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(Entity, formulaCache);
        await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(Entity);

        var formulaCalculateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(
            BusinessServices, Entity, Entity);
        // If the entity is not a RecipeBase, the as-cast yields null, so null is passed as the
        // production parameters.
        await
            formulaCalculateProductionPropertiesHelper.CalculateRoundedWeights(
                (Entity as RecipeBase)?.ApplyProductionParameters,
                false);

        await new FormulaHelper(BusinessServices).CalculateAnalysis(Entity, formulaCache, FormulaHelper.CalculateAnalysisMode.Needed);

        var formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
        await formulaCalculatePricesHelper.CalculatePrices(Entity);

        if (setOptimizationInvalid)
            formulaHelper.SetOptimizationInvalid(Entity);

        return FunctionResponse.Ok();
    }
}
