/*
 * Returns two collections from batch calculation: the ids in RecipeIdsWithMultipleOccurrences,
 * held in a set so each appears once, and the list of queued PostProcessingBatch items. Both are
 * kept by reference.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendPostProcessingCalculateBatchesResult : CustomFunctionArgument
{
    public RecipeMultiblendPostProcessingCalculateBatchesResult(HashSet<int> recipeIdsWithMultipleOccurrences,
        List<PostProcessingBatch> queuedBatches)
    {
        RecipeIdsWithMultipleOccurrences = recipeIdsWithMultipleOccurrences;
        QueuedBatches = queuedBatches;
    }

    public HashSet<int> RecipeIdsWithMultipleOccurrences { get; }
    public List<PostProcessingBatch> QueuedBatches { get; }
}
