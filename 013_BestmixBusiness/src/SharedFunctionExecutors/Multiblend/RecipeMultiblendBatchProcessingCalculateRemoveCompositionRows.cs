/*
 * Builds batch-processing "remove composition" rows for every recipe selected on the entity, using
 * the client-side multiblend shared state. The shared state is synced before the current
 * dimension's formulas are read. The selected recipes are then ordered to match the selection, and
 * the helper's rows for each recipe are collected and returned as JSON.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.BatchProcessing;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendBatchProcessingCalculateRemoveCompositionRows), false)]
    public class RecipeMultiblendBatchProcessingCalculateRemoveCompositionRows : BestmixSharedFunctionExecutor<Configuration>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state travels only as an in-memory pass-through object, so a server
            // context would receive nothing usable here.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendBatchProcessingCalculateRemoveCompositionRows requires RecipeMultiblendSharedState");

            var sharedState = (RecipeMultiblendSharedState) args.PassThroughObject!;

            var customArgs = args.Json.FromJson<CalculateBatchProcessingCalculateRemoveCompositionRowsArg>();
            Ensure.That(customArgs != null, "SharedFunction RecipeMultiblendBatchProcessingCalculateRemoveCompositionRows requires CalculateBatchProcessingCalculateRemoveCompositionRowsArg");

            // The set drops duplicate selections, so the ToDictionary below never sees a duplicate
            // key.
            var mainRecipeIds = Entity.Selections.ObjectCollection1.EntityIds.ToHashSet();
            var removeMaterialTypedIds = customArgs.MaterialTypedIds;

            // Syncing first makes the dimension data read next reflect the current shared state.
            await sharedState.SyncDataForOptimization();
            var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
            // Maps each selected id to its position in the set's enumeration; for example,
            // selection [7, 3] gives {7:0, 3:1}.
            var indexMap = mainRecipeIds
                .Select((value, index) => new { value, index })
                .ToDictionary(x => x.value, x => x.index);

            // Non-recipe formulas are skipped, and the Where keeps only ids present in indexMap,
            // so the lookup in OrderBy cannot miss; with the map above, recipe 7 sorts before
            // recipe 3.
            var mainRecipes = dimensionData.Formulas.Values
                .Where(x => x.IsRecipe && mainRecipeIds.Contains(x.Id))
                .OrderBy(x => indexMap[x.Id])
                .ToList();

            var rows = new List<BatchProcessingChangeCompositionPerRecipeRow>();
            foreach (var recipe in mainRecipes)
            {
                var batchProcessingRows = RecipeMultiblendBatchProcessingChangeCompositionHelper
                    .CreateBatchProcessingRemoveCompositionRow(recipe, removeMaterialTypedIds);

                rows.AddRange(batchProcessingRows);
            }

            return FunctionResponse.Ok(new FunctionArgument()
                .WithJsonObject(rows));
        }
    }
}
