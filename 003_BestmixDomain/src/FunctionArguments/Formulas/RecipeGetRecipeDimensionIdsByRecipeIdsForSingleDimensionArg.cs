/*
 * Like the multiple-dimension variant, but holds one dimension id; the constructor requires both
 * values, and the properties stay settable.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeGetRecipeDimensionIdsByRecipeIdsForSingleDimensionArg : CustomFunctionArgument
	{
		public RecipeGetRecipeDimensionIdsByRecipeIdsForSingleDimensionArg(int dimensionId, List<int> recipeIds)
		{
			DimensionId = dimensionId;
			RecipeIds = recipeIds;
		}

		public int DimensionId { get; set; }

		public List<int> RecipeIds { get; set; }
	}
}
