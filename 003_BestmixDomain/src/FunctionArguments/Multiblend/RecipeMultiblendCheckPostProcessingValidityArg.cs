/*
 * Carries a set of recipe ids and a map from main recipe id to its included recipe ids for a
 * post-processing validity check. The constructor stores both collections by reference, so the
 * caller's instances are shared.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendCheckPostProcessingValidityArg : CustomFunctionArgument
{
    public RecipeMultiblendCheckPostProcessingValidityArg(
        HashSet<int> recipeIds,
        Dictionary<int, HashSet<int>> includedRecipesByMainRecipeId)
    {
        RecipeIds = recipeIds;
        IncludedRecipesByMainRecipeId = includedRecipesByMainRecipeId;
    }

    public HashSet<int> RecipeIds { get; }
    public Dictionary<int, HashSet<int>> IncludedRecipesByMainRecipeId { get; }
}
