using Norrorel.Framework.Extensions;
using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendPostProcessingCalculateBatches")]
public partial class RecipeMultiblendPostProcessingCalculateBatches : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels only as an in-process pass-through object, so this must run in
        // a client context where that object is still present.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendPostProcessingCalculateBatches)} requires {nameof(RecipeMultiblendSharedState)}");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var batchArg = args.Json.FromJson<RecipeMultiblendPostProcessingCalculateBatchesArg>();
        Ensure.NotNull(batchArg, $"SharedFunction {nameof(RecipeMultiblendPostProcessingCalculateBatches)} requires {nameof(RecipeMultiblendPostProcessingCalculateBatchesArg)}");
        
        // Sync before reading dimension data so that the included-recipe relations below reflect
        // the current optimization.
        await sharedState.SyncDataForOptimization();

        var currentDimensionId = sharedState.CurrentDimensionId;
        var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        
        // 1) Determine blend optimization ids
        var blendOptimizationIds = DetermineBlendOptimizationIds(batchArg);
        // An empty set means no recipe is shared by two or more mains, and orphans fall back to
        // the simple first-main assignment.
        var isBlendOptimization = blendOptimizationIds.Any();
                
        // 2) Determine orphaned included recipe presence
        var orphanedIncludedRecipeIds = RecipeSharedDomainPostProcessingHelper.DetermineOrphanedIncludedRecipeIds(
            batchArg.IncludedRecipeIdsWithoutMain,
            dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId,
            dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId);

        // 3) Determine and add queued batches
        var batches = DetermineQueuedBatches(
            batchArg, 
            isBlendOptimization,
            orphanedIncludedRecipeIds,
            dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId);
        
        return FunctionResponse.Ok(new RecipeMultiblendPostProcessingCalculateBatchesResult(blendOptimizationIds, batches));
    }
    
    /// <summary>
    /// Collects non-main recipe ids that are included by more than one main recipe. Ids that appear
    /// in MainRecipeIds are never candidates, even if other mains include them.
    /// </summary>
    private static HashSet<int> DetermineBlendOptimizationIds(RecipeMultiblendPostProcessingCalculateBatchesArg batchArg)
    {
        var blendOptimizationIds = new HashSet<int>();
        var nonMainRecipeIds = batchArg.RecipeIds.Where(recipeId => !batchArg.MainRecipeIds.Contains(recipeId)).ToList();
        foreach (var includedRecipeId in nonMainRecipeIds)
        {
            var mainIds = batchArg
                .IncludedRecipesByMainRecipeId
                .Where(kv => kv.Value.Contains(includedRecipeId))
                .Select(kv => kv.Key)
                .ToList();
            // If this non-main id is included by more than one main, assume that it is due to a blend optimization and not due to nested/alternative usage
            if (mainIds.Count > 1)
            {
                blendOptimizationIds.Add(includedRecipeId);
            }
        }

        return blendOptimizationIds;
    }
    
    /// <summary>
    /// Maps each orphaned included recipe to exactly one main recipe. Every orphan needs at least
    /// one main in the lookup, or First() throws.
    /// </summary>
    private static Dictionary<int, int> DetermineMainRecipeIdByOrphanedIncludedRecipeId(
        bool isBlendOptimization,
        HashSet<int> orphanedIncludedRecipeIds,
        IDictionary<int, HashSet<int>> mainRecipeIdsForIncludedRecipeId
    )
    {
        var mainRecipeIdByOrphanedIncludedRecipeId = new Dictionary<int, int>();
        if (!isBlendOptimization)
        {
            // Simple case (no blend optimization): Any included product belongs to multiple mains --> pick the first main
            foreach (var orphanedIncludedRecipeId in orphanedIncludedRecipeIds)
            {
                // HashSet enumeration order is not sorted, so "first" is not the lowest id.
                var firstMainRecipeId = mainRecipeIdsForIncludedRecipeId.GetValueForKey(orphanedIncludedRecipeId).First();
                mainRecipeIdByOrphanedIncludedRecipeId.Add(orphanedIncludedRecipeId, firstMainRecipeId);
            }
        }
        else
        {
            // Complex case (blend optimization): Try to minimize number of main selections
            var orphanedIdsByMainRecipeId = new Dictionary<int, List<int>>();
            foreach (var orphanedIncludedRecipeId in orphanedIncludedRecipeIds)
            {
                var mainIds = mainRecipeIdsForIncludedRecipeId.GetValueForKey(orphanedIncludedRecipeId);
                foreach (var mainRecipeId in mainIds)
                {
                    // Inverts the lookup into main to orphans, so each main lists every orphan it
                    // could take.
                    orphanedIdsByMainRecipeId.GetOrAddValueForKey(mainRecipeId, () => []).Add(orphanedIncludedRecipeId);
                }
            }

            // Greedy cover: mains that cover the most orphans are tried first, and TryAdd keeps
            // the earliest assignment. For example, with orphans {5,6,7}, main 1 covering {5,6}
            // and main 2 covering {6,7}, main 1 gets 5 and 6, and main 2 gets only 7. Ties follow
            // dictionary enumeration order.
            foreach (var mainIdKv in orphanedIdsByMainRecipeId.OrderByDescending(kv => kv.Value.Count))
            {
                var mainRecipeId = mainIdKv.Key;
                foreach (var orphanedId in mainIdKv.Value)
                {
                    mainRecipeIdByOrphanedIncludedRecipeId.TryAdd(orphanedId, mainRecipeId);
                }

                // Stop once every orphan has a main, so the remaining smaller mains are never
                // selected.
                if (mainRecipeIdByOrphanedIncludedRecipeId.Count == orphanedIncludedRecipeIds.Count)
                {
                    break;
                }
            }
        }

        return mainRecipeIdByOrphanedIncludedRecipeId;
    }
}
