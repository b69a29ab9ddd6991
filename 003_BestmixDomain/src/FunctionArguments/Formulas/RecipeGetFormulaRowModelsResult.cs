/*
 * Immutable result holding a linked active product id, recipe and product row models, and a map
 * from product master id to active product typed id. The constructor sets each one, and no
 * property can be reassigned afterwards, though the lists and the dictionary themselves stay
 * mutable.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeGetFormulaRowModelsResult : CustomFunctionArgument
	{
		public RecipeGetFormulaRowModelsResult(int linkedActiveProductId, List<RecipeRowModel> recipes, List<ProductRowModel> products, Dictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId)
		{
			LinkedActiveProductId = linkedActiveProductId;
			Recipes = recipes;
			Products = products;
			ActiveProductTypedIdByProductMasterId = activeProductTypedIdByProductMasterId;
		}

		public int LinkedActiveProductId { get; }

		public List<RecipeRowModel> Recipes { get; }

		public List<ProductRowModel> Products { get; }

		/// <summary>
		/// Keyed by product master id; each value is the typed id of the active product for that
		/// master.
		/// </summary>
		public Dictionary<int, NorrorelTypedId> ActiveProductTypedIdByProductMasterId { get; }
	}
}
