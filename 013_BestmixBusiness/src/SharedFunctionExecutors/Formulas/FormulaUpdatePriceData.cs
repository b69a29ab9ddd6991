/*
 * Recomputes a formula's price data. It reads the argument's optional currency and price weight
 * unit overrides, passes them to FormulaCalculatePricesHelper, and has that helper update the
 * entity, taking prices from the pricelist whenever AlwaysUsePricesFromPricelist is set.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// Updates a formula's unit price.
/// </summary>
[ExecutesSharedFunction("FormulaUpdatePriceData")]
public class FormulaUpdatePriceData : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Formulas.Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var priceDataArgument = args.Json.FromJson<FormulaUpdatePriceDataArg>();

        var helper = new FormulaCalculatePricesHelper(BusinessServices, priceDataArgument.OverrideCurrencyId, priceDataArgument.OverridePriceWeightUnitId);
        await helper.UpdatePriceData(Entity, priceDataArgument.AlwaysUsePricesFromPricelist);

        return FunctionResponse.Ok();
    }        
}
