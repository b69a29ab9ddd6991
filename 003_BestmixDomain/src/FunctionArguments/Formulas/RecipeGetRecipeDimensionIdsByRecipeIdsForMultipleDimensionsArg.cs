/*
 * Pairs a list of dimension ids with a list of recipe ids; both come from the only constructor and
 * stay settable.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeGetRecipeDimensionIdsByRecipeIdsForMultipleDimensionsArg : CustomFunctionArgument
	{
		/// <summary>
		/// With no parameterless constructor, every instance must receive both lists when it is
		/// created.
		/// </summary>
		public RecipeGetRecipeDimensionIdsByRecipeIdsForMultipleDimensionsArg(List<int> dimensionIds, List<int> recipeIds)
		{
			DimensionIds = dimensionIds;
			RecipeIds = recipeIds;
		}

		public List<int> DimensionIds { get; set; }

		public List<int> RecipeIds { get; set; }
	}
}
