/*
 * Rebuilds the stock part of the client-side shared state. It waits for data sync and clears the
 * stock cache, then reloads the stocklist using the same rule as initialization. When that
 * stocklist has persisted sites, it fills per-site stock values only for sites used by the first
 * dimension's formulas. Unlike the initialize executor, it awaits all of this before returning.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendInitializeStocklist")]
public class RecipeMultiblendInitializeStocklist : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendInitializeStocklist requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        await sharedState.SyncDataForOptimization();

        RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.FirstDimensionId);
        
        // Clearing before the check leaves the cache empty when stock no longer applies instead of
        // keeping the old stocklist.
        sharedState.GlobalFormulaRelatedData.MultiblendStockCache.Clear();
        var shouldGetStocklist = sharedState.ProjectTemplate?.ApplyStock == true && (Entity.IsMultiDimension ? BusinessServices.ListObjectCache.Get<ListDimension>(sharedState.FirstDimensionId).StocklistId : Entity.StocklistId) is not null;
        if (shouldGetStocklist)
        {
            var stocklistGetResult = await ExecuteFunction(ApiFunction.RecipeMultiblendGetStocklist, Entity, new FunctionArgument().WithInt(Entity.IsMultiDimension ? BusinessServices.ListObjectCache.Get<ListDimension>(sharedState.FirstDimensionId).StocklistId!.Value : Entity.StocklistId!.Value));
            // A null deserialization result is stored as is; the check below skips site hydration
            // for it.
            var stocklist = stocklistGetResult.Result.Json.FromJson<Domain.DomainObjects.Stocklist>();
            sharedState.GlobalFormulaRelatedData.MultiblendStockCache.Stocklist = stocklist;

            if (stocklist is not null && stocklist.PersistedSiteIds.Any())
            {
                var workingUnit = WorkingDataSet.ConsumptionWeightUnitId;
                // Formulas on sites 1, 2, 3 and persisted sites 2, 3, 4 give 2 and 3; Intersect
                // also drops repeated site ids.
                var optimizationSiteIds = dimensionData.Formulas.Values.Select(x => x.SiteId).Intersect(stocklist.PersistedSiteIds).ToList();
                var stockListHelper = new StocklistHelper(BusinessServices);
                // The helper receives the cache's per-site dictionary with the intersected sites
                // and the consumption weight unit.
                await stockListHelper.HydrateStocklistSiteValuesBySiteId(stocklist, sharedState.GlobalFormulaRelatedData.MultiblendStockCache.StocklistSiteValuesBySiteId, optimizationSiteIds, workingUnit);
                
            }
        }

        return FunctionResponse.Ok();
    }
}
