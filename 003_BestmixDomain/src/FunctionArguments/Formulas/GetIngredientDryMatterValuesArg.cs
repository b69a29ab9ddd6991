/*
 * Asks for ingredient dry matter values for one customer and site, limited to the given ingredient
 * ids.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetIngredientDryMatterValuesArg : CustomFunctionArgument
	{
		public GetIngredientDryMatterValuesArg(int customerId, int siteId, List<int> ingredientIds)
		{
			CustomerId = customerId;
			SiteId = siteId;
			IngredientIds = ingredientIds;
		}

		public int CustomerId { get; set; }
		public int SiteId { get; set; }
		public List<int> IngredientIds { get; set; }
	}
}
