/*
 * Reads the price-data argument from JSON and builds a price helper with the optional currency and
 * price weight unit overrides. It first updates the formula's price data, optionally always taking
 * prices from the pricelist, and then calculates the prices. The response carries no payload.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
	[ExecutesSharedFunction(nameof(FormulaCalculateUpdateAndCalculatePrices))]
	public class FormulaCalculateUpdateAndCalculatePrices : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Domain.FunctionArguments.Formulas.FormulaUpdatePriceDataArg priceDataArg = args.Json.FromJson<Domain.FunctionArguments.Formulas.FormulaUpdatePriceDataArg>();

            FormulaCalculatePricesHelper helper = new(BusinessServices, priceDataArg.OverrideCurrencyId, priceDataArg.OverridePriceWeightUnitId); 
            // The update has to run before CalculatePrices so that the calculation works on the
            // refreshed price data.
            await helper.UpdatePriceData(Entity, priceDataArg.AlwaysUsePricesFromPricelist);
            await helper.CalculatePrices(Entity);

			return FunctionResponse.Ok();
		}
	}
}
