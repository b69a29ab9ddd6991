/*
 * Overrides the formula's ingredient price list with the int argument, refreshes price data,
 * recalculates prices and marks the optimization invalid.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetIngredientPricelistOverride")]
public class FormulaSetIngredientPricelistOverride : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A missing argument stores 0 rather than null.
        var priceListId = args.Int ?? 0;
        Entity.IngredientPricelistIdOverride = priceListId;

        var formulaHelper = new FormulaCalculatePricesHelper(BusinessServices);
        // Price data is updated before CalculatePrices so that the prices are computed from the
        // refreshed data.
        await formulaHelper.UpdatePriceData(Entity);
        await formulaHelper.CalculatePrices(Entity);

        var helper = new FormulaHelper(BusinessServices);
        helper.SetOptimizationInvalid(Entity);

        return FunctionResponse.Ok();
    }
}
