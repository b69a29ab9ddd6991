/*
 * Holds the recipe id collections a batch calculation works on, together with MaxBatchSize. The
 * lists and dictionary are stored by reference, so changes the caller makes to them afterwards are
 * visible through this object.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendPostProcessingCalculateBatchesArg : CustomFunctionArgument
{
    public RecipeMultiblendPostProcessingCalculateBatchesArg(List<int> recipeIds,
        List<RecipeIdWithDefaultConstraintType> recipeIdsWithDefaultConstraintType,
        List<int> mainRecipeIds,
        List<int> includedRecipeIdsWithoutMain,
        Dictionary<int, HashSet<int>> includedRecipesByMainRecipeId,
        int maxBatchSize)
    {
        RecipeIds = recipeIds;
        RecipeIdsWithDefaultConstraintType = recipeIdsWithDefaultConstraintType;
        MainRecipeIds = mainRecipeIds;
        IncludedRecipeIdsWithoutMain = includedRecipeIdsWithoutMain;
        IncludedRecipesByMainRecipeId = includedRecipesByMainRecipeId;
        MaxBatchSize = maxBatchSize;
    }

    public List<int> RecipeIds { get; }
    public List<RecipeIdWithDefaultConstraintType> RecipeIdsWithDefaultConstraintType { get; }
    public List<int> MainRecipeIds { get; }
    public List<int> IncludedRecipeIdsWithoutMain { get; }
    /// <summary>
    /// Maps each main recipe id to the recipe ids included under it; the HashSet holds each
    /// included id at most once per main recipe.
    /// </summary>
    public Dictionary<int, HashSet<int>> IncludedRecipesByMainRecipeId { get; }
    public int MaxBatchSize { get; }
}
