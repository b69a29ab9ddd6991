/*
 * Returns a recipe initialized for editing together with its recipe template, both fixed at
 * construction.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetDataForEditRecipeResult : CustomFunctionArgument
	{
		[JsonConstructor]
		public RecipeMultiblendGetDataForEditRecipeResult(Recipe initializedRecipe, RecipeTemplate recipeTemplate)
		{
			InitializedRecipe = initializedRecipe;
			RecipeTemplate = recipeTemplate;
		}

		public Recipe InitializedRecipe { get; }
		public RecipeTemplate RecipeTemplate { get; }

		/// <summary>
		/// Not a constructor parameter, so it stays null until it is set.
		/// </summary>
		public double? RecipeMultiblendForecastValue { get; set; }
	}
}
