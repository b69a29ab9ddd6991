/*
 * Loads forecast lists, pricelist ids and contract stock into the client-side shared state passed
 * as PassThroughObject. For a multi-dimension entity, each dimension from the first one onwards is
 * filled from its cached Dimension record. Otherwise only the current dimension is filled, using
 * the entity's own list ids. Each dimension goes through InitializeListsForDimension, which may
 * fetch a forecast list and a contract stocklist and then hydrates site values. Afterwards the
 * pricelist-and-stock dirty flag is cleared.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Cloning;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendInitializeDimensionLists), false)]
    public class RecipeMultiblendInitializeDimensionLists : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state travels only as an in-memory pass-through object, so the call fails
            // unless the context is a client context.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendInitializeDimensionLists requires RecipeMultiblendSharedState");
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

            if (Entity.IsMultiDimension)
            {
                var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
                var dimensionIds = dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
                // All dimensions are fetched in one cache call, and each id is matched by hand
                // below, so the order of the returned list does not matter.
                var dimensions = await BusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.Dimension>(dimensionIds, true);

                foreach (var dimensionId in dimensionIds)
                {
                    // If no Dimension matches an id, every list id passed below is null for that
                    // dimension.
                    var dimension = dimensions.FirstOrDefault(x => x.Id == dimensionId);
                    // The stock pricelist goes only to the first dimension. The transfer pricelist
                    // goes only to the first dimension and only when CalculateWithTransfer is set,
                    // so later dimensions get null for both.
                    await InitializeListsForDimension(
                        sharedState,
                        dimensionId,
                        dimension?.ForecastId,
                        dimension?.PricelistId,
                        dimensionId == sharedState.FirstDimensionId ? dimension?.StockPricelistId : null,
                        dimension?.ContractStockPricelistId,
                        dimension?.ContractStocklistId,
                        Entity.CalculateWithTransfer && dimensionId == sharedState.FirstDimensionId ? Entity.TransferPricelistId : null);
                }
            }
            else
            {
                // In the single-dimension case no transfer pricelist is passed. The batch flag
                // decides whether a missing forecast list is replaced by a generated one.
                await InitializeListsForDimension(
                    sharedState,
                    sharedState.CurrentDimensionId,
                    Entity.ForecastListId,
                    Entity.IngredientPricelistId,
                    Entity.StockPricelistId,
                    Entity.ContractStockPricelistId,
                    Entity.ContractStocklistId,
                    null,
                    isMultiblendBatch: Entity.IsBatchProject);
            }

            // This runs after every dimension has been filled.
            sharedState.ChangeManagement.ProjectChanges.ClearDirty(FormulaProjectChanges.PricelistAndStockChanged);
            return FunctionResponse.Ok();
        }

        private async Task InitializeListsForDimension(
            RecipeMultiblendSharedState sharedState,
            int dimensionId,
            int? forecastListId,
            int? ingredientPricelistId,
            int? stockPricelistId,
            int? contractStockPricelistId,
            int? contractStockListId,
            int? transferPricelistId,
            bool isMultiblendBatch = false)
        {
            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);

            // when loading new project on existing context clear stale changed forecast values
            if (sharedState.CurrentDimensionId == 0 && dimensionData.ChangedForecastValues.Any())
                dimensionData.ChangedForecastValues.Clear();

            ForecastList? forecastList = null;
            if (forecastListId != null)
            {
                var forecastListResponse = await BusinessServices.ExecuteFunction<List<ForecastList>>(
                    ApiFunction.GetForecastListsByIds,
                    new FunctionArgument().WithIntList([forecastListId!.Value]).WithBool(true));
                // SingleOrDefault yields null for an empty response and throws if more than one
                // list comes back for the one id.
                forecastList = forecastListResponse.SingleOrDefault();
            }

            // When there is no forecast list id or no list was found, batch projects get a
            // generated list and all others get null.
            if (forecastList == null)
            {
                if (isMultiblendBatch)
                {
                    // The generated list holds one value of 1.0 for each formula in the
                    // dimension's Formulas, keyed by the formula key's Id and DomainTypeName. It
                    // uses -3 as both the list Id and each ForecastListId.
                    forecastList = new ForecastList()
                    {
                        Id = -3,
                        ForecastValues = new ForecastValueCollection(dimensionData.Formulas.Select(formula =>
                            new ForecastValue()
                            {
                                ForecastListId = -3,
                                FormulaId = formula.Key.Id,
                                FormulaTypeName = formula.Key.DomainTypeName,
                                Value = 1.0
                            }))
                    };
                    dimensionData.ForecastList = forecastList;
                }
                else
                    dimensionData.ForecastList = null;
            }
            else
            {
                // when this multiblend is in batch mode, transfer will be deactivated and the batch production factors
                // serve as base values for the multiplications, because this is not a multiblend batch, it is a series
                // of multiblends. you can also see this in dimensionsheet where the value column are actually the production
                // factors.
                var clonedForecastList = forecastList.Clone();
                // Values are scaled only on the clone, not on the fetched list. For example, a
                // value of 200 with ProductionFactor 1.5 becomes 300, and a factor of exactly 1.0
                // skips the loop.
                if (Entity.ProductionFactor != 1.0)
                {
                    clonedForecastList.ForecastValues.ForEach(fv =>
                        fv.Value = fv.Value * Entity.ProductionFactor);
                }

                // Visual values are set after scaling, so they are based on the multiplied
                // numbers.
                await ExecuteSharedFunction(
                    SharedFunction.SetForecastVisualValues, clonedForecastList, null);
                dimensionData.ForecastList = clonedForecastList;
            }

            // A null ingredient pricelist id is stored as the property type's default value.
            dimensionData.IngredientPricelistId = ingredientPricelistId ?? default!;
            dimensionData.StockPricelistId = stockPricelistId;
            dimensionData.ContractStockPricelistId = contractStockPricelistId;
            dimensionData.TransferPricelistId = transferPricelistId;

            // contract stock
            if (sharedState.ProjectTemplate?.ApplyContractStock == true && contractStockListId != null)
            {
                // The cache is cleared before the new stocklist is fetched. This happens only when
                // the template applies contract stock and a contract stocklist id is given.
                dimensionData.MultiblendContractStockCache.Clear();

                var multiblendContractStockCacheJson = await ExecuteFunction(
                    ApiFunction.RecipeMultiblendGetStocklist, Entity, new FunctionArgument().WithInt(contractStockListId));

                // The stocklist arrives as JSON in the function result and is deserialized here.
                var stocklist = multiblendContractStockCacheJson.Result.Json.FromJson<Stocklist>();
                dimensionData.MultiblendContractStockCache.Stocklist = stocklist;
                // Site values are hydrated only after the stocklist is stored, because the method
                // below reads it from the cache.
                await InitializeContractStocklistSiteValues(dimensionData);
            }
        }

        private async Task InitializeContractStocklistSiteValues(RecipeMultiblendDimensionData dimensionData)
        {
            // Nothing is hydrated when the cache has no stocklist or the stocklist has no
            // persisted site ids.
            if (dimensionData.MultiblendContractStockCache?.Stocklist is { } stocklist &&
                stocklist.PersistedSiteIds.Any())
            {
                // The working data set's consumption weight unit is passed as the unit to convert
                // from.
                var fromUnit = WorkingDataSet.ConsumptionWeightUnitId;
                // Only sites that are used by this dimension's formulas and also persisted in the
                // stocklist are hydrated. For example, formula sites {1,2,3} and persisted sites
                // {2,3,4} give [2,3].
                var siteIds = dimensionData.Formulas.Values.Select(x => x.SiteId)
                    .Intersect(stocklist.PersistedSiteIds).ToList();

                var stocklistHelper = new StocklistHelper(BusinessServices);
                // The values are written into the cache's StocklistSiteValuesBySiteId for the
                // selected sites.
                await stocklistHelper.HydrateStocklistSiteValuesBySiteId(
                    stocklist, dimensionData.MultiblendContractStockCache.StocklistSiteValuesBySiteId, siteIds,
                    fromUnit);
            }
        }
    }
}
