/*
 * Refreshes the price data of the multiblend formula cache. For the current dimension, each
 * formula's ingredient price list override is set to the dimension's ingredient price list, and
 * the ingredient price lists are then queried. When the materials cache takes future dimensions
 * into account, prices are recalculated for the first dimension and the dimensions in its ordered
 * list, each reading the price cache of a dimension recalculated earlier in the loop. Otherwise
 * only the current dimension is recalculated.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;
[ExecutesSharedFunctionAttribute("RecipeMultiblendUpdatePriceData", false)]
public class RecipeMultiblendUpdatePriceData : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Norrorel.Framework.Exceptions.Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Norrorel.Framework.Exceptions.Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendUpdatePriceData requires RecipeMultiblendSharedState");
        RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState) args.PassThroughObject;
        int currentDimensionId = sharedState.CurrentDimensionId;
        RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
        // This runs before the price list query, so every formula of the current dimension already
        // carries the dimension's ingredient price list when the query and the recalculation
        // start.
        dimensionData.Formulas.Values.ForEach(x => x.OverrideIngredientPricelistId = dimensionData.IngredientPricelistId);
        RecipeMultiblendDataHelper multiblendDataHelper = new (BusinessServices, sharedState, currentDimensionId, dimensionData, Entity);
        await multiblendDataHelper.QueryIngredientPricelistsForOptimize();
        //Update FormulaProjectMaterialCache met priceData
        if (sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.TakeFutureDimensionsIntoAccount)
        {
            await MergeMaterialsFromFutureAndUpdatePrices(sharedState);
        }
        else
        {
            RecipeMultiblendCalculatePricesHelper calculatePricesHelper = new(BusinessServices, sharedState, dimensionData, Entity);
            await calculatePricesHelper.UpdatePriceData();
        }
        return FunctionResponse.Ok();
    }
    private async Task MergeMaterialsFromFutureAndUpdatePrices(RecipeMultiblendSharedState sharedState)
    {
        // Starts from the first dimension, not the current one, so the whole chain of dimensions
        // gets recalculated.
        int firstDimensionId = sharedState.FirstDimensionId;
        RecipeMultiblendDimensionHelper dimensionHelper = new(Entity);
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(firstDimensionId);       
        // Without a mapped id the list holds only the first dimension. The loop then runs once and
        // passes no inherited cache.
        List<int> dimensionIds = mappedDimensionId.HasValue ? 
            dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(firstDimensionId) : [firstDimensionId];
        // Walks the list from its end back to its start, so the dimension at i+1 is already
        // recalculated when dimension i reads its cache. With the list [10, 11, 12], 12 is
        // computed with no cache, then 11 with 12's cache, then 10 with 11's cache.
        for (int i = dimensionIds.Count - 1; i >= 0; i--)
        {
            int dimensionId = dimensionIds[i];
            RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
            //Get pricesCacheBySiteAndPriceListId per dimensionData - zitten nu al alle formulas in
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>? pricesCacheBySiteAndPriceListId = null;
            // The last entry has no following dimension, so it gets a null cache.
            if (i < dimensionIds.Count - 1) 
            {
                int dimensionIdOneBefore = dimensionIds[i+1];
                RecipeMultiblendDimensionData dimensionDataOneBefore = await sharedState.Dimensions.GetDimensionData(dimensionIdOneBefore);
                pricesCacheBySiteAndPriceListId = dimensionDataOneBefore.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId;
            } 
            RecipeMultiblendCalculatePricesHelper calculatePricesHelper = new(BusinessServices, sharedState, dimensionData, Entity, pricesCacheBySiteAndPriceListId);
            await calculatePricesHelper.UpdatePriceData();
        }
    } 
}
