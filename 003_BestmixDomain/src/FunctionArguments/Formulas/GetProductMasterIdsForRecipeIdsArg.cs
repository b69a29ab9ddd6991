/*
 * Asks for product master ids for a set of recipe ids, optionally limited to one dimension.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetProductMasterIdsForRecipeIdsArg : CustomFunctionArgument
	{
		public GetProductMasterIdsForRecipeIdsArg()
		{

		}

		/// <summary>
		/// Chains to the full constructor with a null dimension id.
		/// </summary>
		public GetProductMasterIdsForRecipeIdsArg(HashSet<int> recipeIds)
			: this(null, recipeIds)
		{

		}

		/// <summary>
		/// RecipeIds is kept by reference and is not checked for null.
		/// </summary>
		public GetProductMasterIdsForRecipeIdsArg(int? dimensionId, HashSet<int> recipeIds)
		{
			DimensionId = dimensionId;
			RecipeIds = recipeIds;
		}

		public int? DimensionId { get; set; }
		public HashSet<int> RecipeIds { get; set; }
	}
}
