/*
 * Carries the inputs for post-processing a job: the job's Guid, the set of recipe ids that occur
 * more than once, batch sizes keyed by index and a read-only flag. All properties stay settable
 * after construction.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendTriggerPostProcessingArg : CustomFunctionArgument
{
    public RecipeMultiblendTriggerPostProcessingArg(Guid jobId, HashSet<int> recipeIdsWithMultipleOccurrences,
        Dictionary<int, int> batchSizeByIndex, bool isEntityReadonly)
    {
        JobId = jobId;
        RecipeIdsWithMultipleOccurrences = recipeIdsWithMultipleOccurrences;
        BatchSizeByIndex = batchSizeByIndex;
        IsEntityReadonly = isEntityReadonly;
    }

    public Guid JobId { get; set; }
    public HashSet<int> RecipeIdsWithMultipleOccurrences { get; set; }
    public Dictionary<int, int> BatchSizeByIndex { get; set; }
    public bool IsEntityReadonly { get; set; }
}
