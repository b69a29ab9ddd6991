/*
 * Returns recipe and product row models, plus the active product id for each product master id.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetIncludedFormulaRowModelsResult : CustomFunctionArgument
	{
		/// <summary>
		/// The properties are get-only and set only here, so only the collections' own contents can
		/// change later.
		/// </summary>
		public GetIncludedFormulaRowModelsResult(List<RecipeRowModel> recipes, List<ProductRowModel> products, Dictionary<int, NorrorelTypedId> activeProductTypedIdByProductMasterId)
		{
			Recipes = recipes;
			Products = products;
			ActiveProductTypedIdByProductMasterId = activeProductTypedIdByProductMasterId;
		}

		public List<RecipeRowModel> Recipes { get; }
		public List<ProductRowModel> Products { get; }
		public Dictionary<int, NorrorelTypedId> ActiveProductTypedIdByProductMasterId { get; }
	}
}
