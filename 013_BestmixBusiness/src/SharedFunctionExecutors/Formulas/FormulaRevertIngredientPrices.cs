/*
 * Reverts the formula's ingredient prices and then lets the prices helper handle the price change,
 * with an optional price recalculation.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaRevertIngredientPrices")]
public class FormulaRevertIngredientPrices : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A missing Bool argument means no price calculation; the flag goes to AfterPriceChange.
        var calcPrices = args.Bool ?? false;
        var pricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
        pricesHelper.RevertPrices(Entity);
        await pricesHelper.AfterPriceChange(Entity, calcPrices);
        return FunctionResponse.Ok();
    }
}
