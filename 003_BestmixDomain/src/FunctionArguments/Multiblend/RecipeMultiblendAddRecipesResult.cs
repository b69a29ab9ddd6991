/*
 * Reports the ids of the recipes loaded when recipes are added to a multiblend. The list reference
 * is fixed at construction.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendAddRecipesResult : CustomFunctionArgument
    {
        public RecipeMultiblendAddRecipesResult(List<int> loadedRecipeIds)
        {
            LoadedRecipeIds = loadedRecipeIds;
        }

        public List<int> LoadedRecipeIds { get; }
    }
}
