/*
 * Reports, as typed ids, the main recipes that changed when data from an edited included recipe
 * was applied. The list reference is fixed at construction.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendApplyDataFromEditIncludedRecipeResult : CustomFunctionArgument
    {
        public RecipeMultiblendApplyDataFromEditIncludedRecipeResult(List<NorrorelTypedId> changedMainRecipes)
        {
            ChangedMainRecipes = changedMainRecipes;
        }

        public List<NorrorelTypedId> ChangedMainRecipes { get; }
    }
}
