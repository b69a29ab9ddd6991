/*
 * Holds a recipe id and an optional dimension id, where null means no dimension was given.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeGetRecipeLabelsArg : CustomFunctionArgument
	{
		public RecipeGetRecipeLabelsArg(int recipeId, int? dimensionId)
		{
			RecipeId = recipeId;
			DimensionId = dimensionId;
		}

		public int RecipeId { get; set; }

		public int? DimensionId { get; set; }
	}
}
