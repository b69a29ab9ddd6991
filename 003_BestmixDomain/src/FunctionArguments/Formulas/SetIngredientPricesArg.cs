/*
 * Holds a site id with a list of prices to set and a list of prices to remove. The private setters
 * let only the constructor assign them, though the lists themselves stay mutable.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class SetIngredientPricesArg : CustomFunctionArgument
	{
		public SetIngredientPricesArg(int siteId, List<PriceData> prices, List<PriceData> removedPrices) 
		{
			SiteId = siteId;
			Prices = prices;
			RemovedPrices = removedPrices;
		}

		public int SiteId { get; private set; }

		public List<PriceData> Prices { get; private set; }

		public List<PriceData> RemovedPrices { get; private set; }
	}
}
