/*
 * Ties a job id to the post-processing arguments to save and a batch size. The constructor's
 * batchSize parameter is stored in BatchRootSize, and every property has a public setter.
 */
using System;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSavePostProcessingDataArg : CustomFunctionArgument
{
    public RecipeMultiblendSavePostProcessingDataArg(Guid jobId, RecipeMultiblendExecutePostProcessingArg executePostProcessingArg, int batchSize)
    {
        JobId = jobId;
        ExecutePostProcessingArg = executePostProcessingArg;
        BatchRootSize = batchSize;
    }

    public Guid JobId { get; set; }
    public RecipeMultiblendExecutePostProcessingArg ExecutePostProcessingArg { get; set; }
    public int BatchRootSize { get; set; }
}
