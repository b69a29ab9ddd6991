/*
 * Requests composition data for the given recipe ids; the dimension id is nullable, so a request
 * may carry no dimension.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGetRecipeCompositionDataArg : CustomFunctionArgument
    {
        public RecipeMultiblendGetRecipeCompositionDataArg(List<int> recipeIds, int? dimensionId)
        {
            RecipeIds = recipeIds;
            DimensionId = dimensionId;
        }

        public List<int> RecipeIds { get; }
        public int? DimensionId { get; }
    }
}
