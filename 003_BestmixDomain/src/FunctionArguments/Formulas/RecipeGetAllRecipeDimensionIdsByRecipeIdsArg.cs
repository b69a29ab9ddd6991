/*
 * Carries the recipe ids whose dimension ids are to be fetched; the list reference can be
 * replaced.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeGetAllRecipeDimensionIdsByRecipeIdsArg : CustomFunctionArgument
    {
        public RecipeGetAllRecipeDimensionIdsByRecipeIdsArg(List<int> recipeIds)
        {
            RecipeIds = recipeIds;
        }

        public List<int> RecipeIds { get; set; }
    }
}
