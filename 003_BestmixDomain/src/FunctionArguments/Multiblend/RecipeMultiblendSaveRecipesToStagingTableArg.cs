/*
 * Same shape as RecipeMultiblendSavePostProcessingToStagingTableArg: a job id, a staging JSON
 * string and a batch size, all settable, with the JSON passed through unparsed.
 */
using Norrorel.Framework.Core;

using System;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSaveRecipesToStagingTableArg : CustomFunctionArgument
{
    public RecipeMultiblendSaveRecipesToStagingTableArg(Guid jobId,
        string stagingJson,
        int batchSize)
    {
        JobId = jobId;
        StagingJson = stagingJson;
        BatchSize = batchSize;
    }

    public Guid JobId { get; set; }
    public string StagingJson { get; set; }
    public int BatchSize { get; set; }
}
