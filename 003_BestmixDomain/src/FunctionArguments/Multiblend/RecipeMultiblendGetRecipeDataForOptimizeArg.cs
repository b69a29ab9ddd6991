/*
 * Requests recipe data for optimization for a set of recipe ids, the ids of already loaded
 * products and one required dimension id, all stored as given.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetRecipeDataForOptimizeArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetRecipeDataForOptimizeArg(List<int> recipeIds, List<int> loadedProductIds, int dimensionId)
        {
            RecipeIds = recipeIds;
            LoadedProductIds = loadedProductIds;
            DimensionId = dimensionId;
        }

        public List<int> RecipeIds { get; }
        public List<int> LoadedProductIds { get; }
        public int DimensionId { get; }
    }
}
