/*
 * Holds price update options: whether pricelist prices are always used, plus optional currency and
 * weight unit overrides.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaUpdatePriceDataArg : CustomFunctionArgument
	{
		/// <summary>
		/// Each override id is nullable and stored as given, so null reaches the consumer
		/// unchanged.
		/// </summary>
		public FormulaUpdatePriceDataArg(bool alwaysUsePricesFromPricelist, int? overrideCurrencyId, int? overridePriceWeightUnitId)
		{
			AlwaysUsePricesFromPricelist = alwaysUsePricesFromPricelist;
			OverrideCurrencyId = overrideCurrencyId;
			OverridePriceWeightUnitId = overridePriceWeightUnitId;
		}

		public bool AlwaysUsePricesFromPricelist { get; set; }
		public int? OverrideCurrencyId { get; set; }
		public int? OverridePriceWeightUnitId { get; set; }
	}
}
