/*
 * Sets one ingredient's value at one site. SiteId is get-only, while IngredientId and the nullable
 * VisualValue can be changed later.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Stocklists
{
	public class StocklistSetStocklistSiteValueArg : CustomFunctionArgument
	{
		public StocklistSetStocklistSiteValueArg(int siteId, int ingredientId, double? visualValue)
		{
			SiteId = siteId;
			IngredientId = ingredientId;
			VisualValue = visualValue;
		}

		public int SiteId { get; }

		public int IngredientId { get; set; }

		public double? VisualValue { get; set; }
	}
}
