/*
 * Returns the recipe ids gathered for post-processing, along with the main recipe ids, the recipes
 * included under each main recipe and the fixed included ids. RecipeIds is a ReadOnlyCollection,
 * so callers cannot add or remove through it, while the hash sets and dictionary stay mutable.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendPostProcessingGetRecipeIdsResult : CustomFunctionArgument
{
    public RecipeMultiblendPostProcessingGetRecipeIdsResult(HashSet<int> allMainRecipeIds,
        ReadOnlyCollection<int> recipeIds,
        Dictionary<int, HashSet<int>> includedRecipesByMainRecipeId,
        HashSet<int> fixedIncludedRecipeIds)
    {
        AllMainRecipeIds = allMainRecipeIds;
        RecipeIds = recipeIds;
        IncludedRecipesByMainRecipeId = includedRecipesByMainRecipeId;
        FixedIncludedRecipeIds = fixedIncludedRecipeIds;
    }

    public HashSet<int> AllMainRecipeIds { get; }
    public ReadOnlyCollection<int> RecipeIds { get; }
    public Dictionary<int, HashSet<int>> IncludedRecipesByMainRecipeId { get; }
    public HashSet<int> FixedIncludedRecipeIds { get; }
}
