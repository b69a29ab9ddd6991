/*
 * Lists the recipe ids to remove within one dimension. The list is kept by reference and may
 * contain duplicates, since nothing here filters it.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendRemoveRecipesArg : CustomFunctionArgument
{
    public RecipeMultiblendRemoveRecipesArg(List<int> recipeIds, int dimensionId)
    {
        RecipeIds = recipeIds;
        DimensionId = dimensionId;
    }

    public List<int> RecipeIds { get; }
    public int DimensionId { get; }
}
