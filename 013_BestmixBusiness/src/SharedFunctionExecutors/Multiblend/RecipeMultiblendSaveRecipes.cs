/*
 * Runs the main recipe save of a multiblend under a newly generated job id. After the
 * client-context and argument checks and a sync of the shared state,
 * RecipeMultiblendSaveRecipesHelper splits the save into staging arguments. Each argument is sent
 * to the staging-table API in order, and the first failure ends the method with that failure. Then
 * one queued save-data function is started under the same job id, either the no-dimension variant
 * or the per-dimension variant. The returned success response carries that job id.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendSaveRecipes")]
    public class RecipeMultiblendSaveRecipes : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Declared with using, so the timer is disposed on every return path, including the
            // early return after a failed batch.
            using var sw = new StopWatchTimer("END SharedFunction.RecipeMultiblendSaveRecipes",
                                              NorrorelTrackCategory.Performance);
            sw.IntermediateResult("START SharedFunction.RecipeMultiblendSaveRecipes");
            Ensure.That(BusinessServices.Context is INorrorelClientContext,
                        $"RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

            Ensure.NotNull(args.PassThroughObject,
                           "SharedFunction RecipeMultiblendSaveRecipes requires RecipeMultiblendSharedState");

            var saveRecipesArgs = args.Json.FromJson<RecipeMultiblendSaveRecipesArg>();

            // The parsed argument is checked here, not the raw JSON string.
            Ensure.That(saveRecipesArgs != null, "SharedFunction RecipeMultiblendSaveRecipes requires RecipeMultiblendSaveRecipesArg");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            await sharedState.SyncDataForOptimization();

            // One id per call links every staged batch, the queued save and the returned response.
            var jobId = Guid.NewGuid();
            var result = FunctionResponse.Ok(jobId);

            var currentDimensionId = sharedState.CurrentDimensionId;

            // True only when swing is enabled and its type is the animal type; the helper and the
            // queued save both receive this flag.
            var swingPerAnimalType = WorkingDataSet.SwingEnabled() && WorkingDataSet.SwingTypeName == BestmixSwingType.AnimalType.Name;

            var batchHelper = new RecipeMultiblendSaveRecipesHelper(BusinessServices, Entity);
            var stagingArguments = await batchHelper.CreateStagingArguments(saveRecipesArgs, sharedState, jobId, currentDimensionId, swingPerAnimalType);

            // Batches are staged one at a time. Batches staged before a failing one are left as
            // they are by this method.
            foreach (var batchArg in stagingArguments)
            {
                var batchResult = await ExecuteFunction(ApiFunction.RecipeMultiblendSaveRecipesToStagingTable, Entity, batchArg);

                if (!batchResult.Success)
                {
                    result = FunctionResponse.Fail(batchResult.ReasonFailure);
                    return result;
                }
            }

            // For example, a multiblend that is not multi-dimension with current dimension 0 takes
            // the no-dimension save. Current dimension 7, or any multi-dimension multiblend, takes
            // the per-dimension save.
            var saveWithNoDimensionSet = !Entity.IsMultiDimension && currentDimensionId == 0;

            var saveDataArg = new RecipeMultiblendSaveDataArg(jobId,
                                                              saveRecipesArgs.SaveResults,
                                                              saveRecipesArgs.SaveLocalConstraints,
                                                              saveRecipesArgs.ReasonForChange,
                                                              swingPerAnimalType,
                                                              Entity.AnalysisSiteId,
                                                              sharedState.MultiblendLockMode);

            // The final save is queued only when every batch was staged; a failed batch returns
            // its failure response before this point.
            if (saveWithNoDimensionSet)
            {
                sw.IntermediateResult("START ApiFunction.RecipeMultiblendSaveData SaveWithNoDimensionSet");
                // The value returned by the queued call is not used, so the method returns the Ok
                // response created with the job id.
                await ExecuteQueuedFunction(jobId,
                                            Entity.GetMappedDomainType(),
                                            Entity.Id,
                                            Entity.WorkingCopyId,
                                            ApiFunction.RecipeMultiblendSaveDataWithNoDimensionSet,
                                            saveDataArg);
                sw.IntermediateResult("END ApiFunction.RecipeMultiblendSaveData SaveWithNoDimensionSet");
            }
            else
            {
                sw.IntermediateResult("START ApiFunction.RecipeMultiblendSaveData SaveForDimension");
                await ExecuteQueuedFunction(jobId,
                                            Entity.GetMappedDomainType(),
                                            Entity.Id,
                                            Entity.WorkingCopyId,
                                            ApiFunction.RecipeMultiblendSaveDataForDimension,
                                            saveDataArg);
                sw.IntermediateResult("END ApiFunction.RecipeMultiblendSaveData SaveForDimension");
            }

            return result;
        }
    }
}
