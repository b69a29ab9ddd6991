/*
 * Computes on the client which requested recipes count as blend optimizations and how the
 * requested recipes are split into size-limited post-processing batches. Execute checks its
 * context and inputs, syncs the shared state and loads the current dimension's data. Blend
 * optimization ids are non-main recipes included by more than one main. The orphaned included
 * recipes returned by the helper become roots of their own during batching. Each batch carries its
 * recipes, its mains and orphans, a chosen main per orphan and its default-constraint entries.
 */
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
using Bestmix.Domain;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendPostProcessingCalculateBatches")]
public partial class RecipeMultiblendPostProcessingCalculateBatches : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state only exists as an in-process pass-through object, so the executor
        // refuses to run outside a client context before it reads that object.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendPostProcessingCalculateBatches)} requires {nameof(RecipeMultiblendSharedState)}");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var batchArg = args.Json.FromJson<RecipeMultiblendPostProcessingCalculateBatchesArg>();
        Ensure.NotNull(batchArg, $"SharedFunction {nameof(RecipeMultiblendPostProcessingCalculateBatches)} requires {nameof(RecipeMultiblendPostProcessingCalculateBatchesArg)}");
        
        // Awaited before the dimension id and dimension data are read, so those lookups run
        // against the synced state.
        await sharedState.SyncDataForOptimization();

        var currentDimensionId = sharedState.CurrentDimensionId;
        var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        
        // 1) Determine blend optimization ids
        var blendOptimizationIds = DetermineBlendOptimizationIds(batchArg);
        // True as soon as one non-main recipe has several mains. It switches how
        // DetermineMainRecipeIdByOrphanedIncludedRecipeId assigns a main to each orphan.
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
    
    private static HashSet<int> DetermineBlendOptimizationIds(RecipeMultiblendPostProcessingCalculateBatchesArg batchArg)
    {
        var blendOptimizationIds = new HashSet<int>();
        // Example: RecipeIds {1,2,3}, MainRecipeIds {1,2}, included lists {1:[3], 2:[3]}. Only 3
        // is non-main, and two mains include it, so the result is {3}.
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
    /// Splits the recipes into staging batches of at most MaxBatchSize recipes. Each main recipe
    /// goes with its included recipes, and each orphaned included recipe is a root of its own;
    /// a root is never split over two batches. Recipes that belong to no root go with the last
    /// batch.
    /// </summary>
    private static List<PostProcessingBatch> DetermineQueuedBatches(
        RecipeMultiblendPostProcessingCalculateBatchesArg batchArg,
        bool isBlendOptimization,
        HashSet<int> orphanedIncludedRecipeIds,
        IDictionary<int, HashSet<int>> mainRecipeIdsForIncludedRecipeId)
    {
        var mainRecipeIdByOrphanedIncludedRecipeId = DetermineMainRecipeIdByOrphanedIncludedRecipeId(isBlendOptimization, orphanedIncludedRecipeIds, mainRecipeIdsForIncludedRecipeId);
        // Used below to drop included recipes that were not requested.
        var recipeIds = batchArg.RecipeIds.ToHashSet();
        // Main roots come first, each holding the main followed by its requested included recipes.
        // Duplicates are removed only within one root, so a recipe shared by two mains sits in
        // both roots. Orphans follow in ascending id order, one per root.
        var roots = batchArg.MainRecipeIds
            .Select(mainRecipeId => (RootId: mainRecipeId, IsMain: true, RecipeIds: new[] { mainRecipeId }
                .Concat(batchArg.IncludedRecipesByMainRecipeId.GetValueForKey(mainRecipeId) ?? [])
                .Where(recipeIds.Contains).Distinct().ToList()))
            .Concat(orphanedIncludedRecipeIds.Order().Select(orphanedId => (RootId: orphanedId, IsMain: false, RecipeIds: new List<int> { orphanedId })))
            .ToList();

        var batches = new List<PostProcessingBatch>();
        var batchRoots = new List<(int RootId, bool IsMain, List<int> RecipeIds)>();
        var batchRecipeIds = new List<int>();

        // Closes the open batch. Its index is the current batch count, so indices run 0, 1, 2 in
        // creation order. The orphan map and the default-constraint entries are cut down to this
        // batch's orphans and recipes.
        void AddBatch()
        {
            var batchRecipeIdSet = batchRecipeIds.ToHashSet();
            var orphanedIds = batchRoots.Where(x => !x.IsMain).Select(x => x.RootId).ToHashSet();
            batches.Add(new PostProcessingBatch(
                batches.Count,
                batchRecipeIds.ToList(),
                batchRoots.Where(x => x.IsMain).Select(x => x.RootId).ToHashSet(),
                orphanedIds,
                mainRecipeIdByOrphanedIncludedRecipeId.Where(x => orphanedIds.Contains(x.Key)).ToDictionary(x => x.Key, x => x.Value),
                batchArg.RecipeIdsWithDefaultConstraintType.Where(x => batchRecipeIdSet.Contains(x.RecipeId)).ToList()));
            // Safe only because the batch received copies via ToList and ToHashSet; these lists
            // are reused for the next batch.
            batchRoots.Clear();
            batchRecipeIds.Clear();
        }

        foreach (var root in roots)
        {
            // Recipes already in the open batch are not counted again, so a recipe shared by two
            // mains in one batch adds to the size only once.
            var newRecipeIds = root.RecipeIds.Where(x => !batchRecipeIds.Contains(x)).ToList();
            // The batchRoots.Any() guard lets one root larger than MaxBatchSize fill a batch alone
            // rather than be split. Example: MaxBatchSize 3, open batch [1,3], next root [2,3,4].
            // The new recipes [2,4] give 2+2=4>3, so [1,3] is closed first.
            if (batchRoots.Any() && batchRecipeIds.Count + newRecipeIds.Count > batchArg.MaxBatchSize)
            {
                AddBatch();
                // After closing, the batch is empty, so the whole root list is taken, including
                // ids that were skipped as duplicates.
                newRecipeIds = root.RecipeIds;
            }

            batchRoots.Add(root);
            batchRecipeIds.AddRange(newRecipeIds);
        }

        // Includes the still-open batch, so leftover requested recipes that belong to no root are
        // appended once to the last batch.
        var recipeIdsInBatches = batches.SelectMany(x => x.RecipeIds).Concat(batchRecipeIds).ToHashSet();
        batchRecipeIds.AddRange(batchArg.RecipeIds.Where(x => !recipeIdsInBatches.Contains(x)).Distinct());
        // With no roots and no leftovers, nothing is added and the result is an empty list.
        if (batchRecipeIds.Any())
        {
            AddBatch();
        }

        return batches;
    }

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
                // Takes whichever main the set yields first.
                var firstMainRecipeId = mainRecipeIdsForIncludedRecipeId.GetValueForKey(orphanedIncludedRecipeId).First();
                mainRecipeIdByOrphanedIncludedRecipeId.Add(orphanedIncludedRecipeId, firstMainRecipeId);
            }
        }
        else
        {
            // Complex case (blend optimization): Try to minimize number of main selections
            var orphanedIdsByMainRecipeId = new Dictionary<int, List<int>>();
            // Inverts the mapping so each main lists every orphan it includes.
            foreach (var orphanedIncludedRecipeId in orphanedIncludedRecipeIds)
            {
                var mainIds = mainRecipeIdsForIncludedRecipeId.GetValueForKey(orphanedIncludedRecipeId);
                foreach (var mainRecipeId in mainIds)
                {
                    orphanedIdsByMainRecipeId.GetOrAddValueForKey(mainRecipeId, () => []).Add(orphanedIncludedRecipeId);
                }
            }

            // Greedy choice: mains holding the most orphans are visited first, and TryAdd keeps
            // the first main assigned to each orphan. Example: main 1 holds {5,6} and main 2 holds
            // {6}, so both 5 and 6 get main 1, and main 2 is never selected.
            foreach (var mainIdKv in orphanedIdsByMainRecipeId.OrderByDescending(kv => kv.Value.Count))
            {
                var mainRecipeId = mainIdKv.Key;
                foreach (var orphanedId in mainIdKv.Value)
                {
                    mainRecipeIdByOrphanedIncludedRecipeId.TryAdd(orphanedId, mainRecipeId);
                }

                // Stops once every orphan has a main, because later mains could only repeat
                // assignments that TryAdd ignores.
                if (mainRecipeIdByOrphanedIncludedRecipeId.Count == orphanedIncludedRecipeIds.Count)
                {
                    break;
                }
            }
        }

        return mainRecipeIdByOrphanedIncludedRecipeId;
    }
}
