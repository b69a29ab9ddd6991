/*
 * Requests extra ingredient data for export for the given recipe ids; the list is stored by
 * reference, not copied.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetExtraIngredientDataForExportArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetExtraIngredientDataForExportArg(List<int> recipeIds)
        {
            RecipeIds = recipeIds;
        }

        public List<int> RecipeIds { get; }
    }
}
