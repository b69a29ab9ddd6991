/*
 * Carries a job id, a JSON string for a staging table and a batch size. The JSON is stored as
 * received; nothing here parses or checks it.
 */
using System;

using Norrorel.Framework.Core;

using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSavePostProcessingToStagingTableArg : CustomFunctionArgument
{
    public RecipeMultiblendSavePostProcessingToStagingTableArg(Guid jobId,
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
