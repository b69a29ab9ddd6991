/*
 * Queues the server-side post-processing of a recipe multiblend. It reads a job id from the JSON
 * argument, rejects an empty one, and asks the executor base to run the queued post-processing
 * function for that job against the current entity.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using System;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    /// <summary>
    /// This shared function is for client side post processing to request the server side
    /// execution trigger queued functions for the recipe multiblend
    /// </summary>
    [ExecutesSharedFunction(nameof(RecipeMultiblendTriggerPostProcessing))]
    public class RecipeMultiblendTriggerPostProcessing : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var arg = args.Json.FromJson<RecipeMultiblendTriggerPostProcessingArg>();
            var jobId = arg.JobId;
            // Guid.Empty counts as a missing job id, so a call without a job id stops here before
            // anything is queued.
            Ensure.NotEqual(jobId, Guid.Empty,
                $"SharedFunction {nameof(RecipeMultiblendTriggerPostProcessing)} requires a {nameof(jobId)} to post process");

            // The entity's mapped domain type, id and working copy id tell the queued function
            // which entity version to work on, and the incoming args are passed along as well.
            await ExecuteQueuedFunction(jobId, Entity.GetMappedDomainType(), Entity.Id, Entity.WorkingCopyId,
                ApiFunction.RecipeMultiblendExecutePostProcessing, args);
            return FunctionResponse.Ok();
        }
    }
}
