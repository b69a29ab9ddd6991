/*
 * Carries a recipe id, an optional dimension id and the recipe labels to save; the constructor
 * sets all three, and they stay settable.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeSaveRecipeLabelsArg : CustomFunctionArgument
	{
		public RecipeSaveRecipeLabelsArg(int recipeId, int? dimensionId, List<RecipeLabel> recipeLabels)
		{
			RecipeId = recipeId;
			DimensionId = dimensionId;
			RecipeLabels = recipeLabels;
		}

		public int RecipeId { get; set; }

		public int? DimensionId { get; set; }

		public List<RecipeLabel> RecipeLabels { get; set; }
	}
}
