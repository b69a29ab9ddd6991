/*
 * Builds the per-site material consumption detail rows for one material of a multiblend recipe,
 * across one or more dimensions. Execute reads a client-side shared state passed with the argument
 * and syncs it. For each dimension it works out which sites take part, builds a market or
 * consumption constraint for each site, and applies availability with any overlays. It then prices
 * each row and finally sorts all rows by dimension sequence and then by site. The private helpers
 * form the price: the market price comes from the dimension's ingredient price list. For
 * consumption rows, it is averaged with stock and contract stock prices, weighted by their
 * quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRows))]
    public class RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRows :
         BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state travels in PassThroughObject, which the message states is not
            // serialized, so this executor is refused outside a client context.
            Ensure.That(BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject,
                "SharedFunction RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRows requires RecipeMultiblendSharedState");

            // A pass-through object of any other type makes this cast throw rather than yield
            // null.
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRowsArg>();
            Ensure.That(buildRowsArg != null,
                "SharedFunction RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRows requires RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRowsArg");

            var isMarketConsumption = buildRowsArg.IsMarketConsumption;
            var applyStock = buildRowsArg.ApplyStock;
            var applyContractStock = buildRowsArg.ApplyContractStock;
            _ = Entity.IsMultiDimension;
            // A solution counts as available unless the project status is Loaded without using
            // loaded results; for example, Loaded with UsesLoadedResults false gives false, and
            // any other status gives true.
            var solutionAvailable = sharedState.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded ||
                                    sharedState.UsesLoadedResults;

            var result = new RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection();

            // Sync runs before any helper is built, so the helpers below read optimization data
            // that is already current.
            await sharedState.SyncDataForOptimization();

            var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);

            var compareWithProduction =
                RecipeMultiblendDataHelper.CheckCompareWithProduction(BusinessServices.Context.Permissions, Entity);
            var currentDimensionId = sharedState.CurrentDimensionId;


            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            // A current dimension id of -1 means none is selected, so every current and future
            // dimension from FirstDimensionId is processed in order; otherwise only the selected
            // one is. The 1-based index becomes each row's DimensionSequence.
            var dimensionIds = currentDimensionId != -1
                        ? [currentDimensionId]
                        : dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);

            for (var i = 0; i < dimensionIds.Count; i++)
            {
                var dimensionSequence = i + 1;
                var dimensionId = dimensionIds[i];
                var dimension = BusinessServices.ListObjectCache.Get<ListDimension>(dimensionId);

                Dictionary<int, Dictionary<NorrorelTypedId, double?>>? previousSolutionConsumptionByMaterialTypedIdBySiteId = null;
                // Previous-solution consumption stays null when comparing with the previous
                // solution is off, and is passed to the constraint helpers as it is.
                if (Entity.CompareWithPreviousSolution)
                {
                    previousSolutionConsumptionByMaterialTypedIdBySiteId = sharedState.PreviousSolutionData.PreviousSolutionMaterials.MaterialsConsumptionValuesByMaterialTypedBySiteIdByDimensionId.GetValueForKey(dimensionId);
                }

                Dictionary<NorrorelTypedId, Dictionary<int, double?>> visualProductConsumptionBySiteIdByMaterialTypedId;
                // Without production comparison or an available solution, an empty dictionary
                // stands in, so the per-material lookup in the site loop finds nothing.
                if (compareWithProduction && solutionAvailable)
                {
                    visualProductConsumptionBySiteIdByMaterialTypedId = await materialsHelper.GetMaterialConsumptionByFormulaTypedIdByCachedModelDimensionIdAsync(dimensionId);
                }
                else
                {
                    visualProductConsumptionBySiteIdByMaterialTypedId = new();
                }

                // The mapped id is used for the material key, overlays and prices, while the raw
                // id is still used for the dimension list object, forecast and dimension data.
                var mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

                // The key combines material, concentrate flag and mapped dimension; a null lookup
                // result means the material is not part of the project for that dimension.
                var materialBlobKey = new FormulaProjectMaterial(buildRowsArg.MaterialTypedId,
                    buildRowsArg.IsConcentrate, mappedDimensionId).DomainKey;

                var formulaProjectMaterial = Entity.Materials.GetByDomainKey(materialBlobKey);

                var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
                var forecastList = dimensionData.ForecastList;
                var forecastHelper = new MultiblendForecastHelper(Entity, forecastList);
                var recipeIdsThatParticipate = forecastHelper.GetMainRecipeIdsThatParticipate(dimensionId, false, false);
                var siteIds = new HashSet<int>();

                // A material missing from the project but compared with production is
                // product-only: its sites are those of the dimension's formulas whose model id is
                // among the participating main recipes.
                var isProductOnlyMaterial = compareWithProduction && formulaProjectMaterial == null;

                if (isProductOnlyMaterial)
                {
                    siteIds = dimensionData.Formulas.Values
                        .Where(f => recipeIdsThatParticipate.Contains(f.Model.Id))
                        .Select(f => f.SiteId)
                        .ToHashSet();
                }
                else if (formulaProjectMaterial?.FromFutureDimension == false)
                {
                    var recipeIds = formulaProjectMaterial.Formulas;
                    var siteIdByFormulaTypedId = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.SiteIdByFormulaTypedId;
                    // Each participating recipe of the material is mapped to its site through a
                    // Recipe typed id; recipes on the same site collapse into one entry in the
                    // set.
                    siteIds = recipeIds.Where(recipeIdsThatParticipate.Contains).Select(mainRecipeId => siteIdByFormulaTypedId.GetValueForKey(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId))).ToHashSet();
                }

                var applyMaterialAvailability = ApplicationSettings.RecipeApplyMaterialAvailability;
                // The consumption availability cache lives in the shared state and is created on
                // first use, so later calls reuse whatever it holds.
                var availabilityByMaterialTypedIdBySiteIdByDimensionId = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.AvailabilityByMaterialTypedIdBySiteIdByDimensionIdByUsage.GetOrAddValueForKey(
                    (MultiblendAvailabilities.Consumption, true),
                    () => new());

                // Availability should not change per dimension sequence, it doesnt matter what is created. 
                var availabilityByMaterialTypedIdBySiteId = availabilityByMaterialTypedIdBySiteIdByDimensionId.GetOrAddValueForKey(currentDimensionId, () => new());

                HashSet<NorrorelTypedId> materialTypedIdsForOverlays = new();
                // Overlays are gathered only for a project material of the current dimension;
                // otherwise an empty set is passed and no overlay is found for it.
                if (formulaProjectMaterial != null && !formulaProjectMaterial.FromFutureDimension)
                {
                    materialTypedIdsForOverlays.Add(buildRowsArg.MaterialTypedId);
                }

                var siteIdsWithOverlayByDimensionIdByMaterialTypedId = RecipeMultiblendMaterialAvailabilityOverlayHelper.GetAvailabilityOverlaysDictionary(
                   Entity.MaterialAvailabilityOverlays,
                   materialTypedIdsForOverlays,
                   currentDimensionId,
                   mappedDimensionId
                 );

                // One prices helper is created per dimension, before the site loop, and shared by
                // every site's price calculation.
                var pricesHelper = await RecipeMultiblendMaterialPricesHelper.CreateInstance(BusinessServices, mappedDimensionId, dimensionData, Entity);

                foreach (var siteId in siteIds)
                {
                    var site = BusinessServices.ListObjectCache.Get<ListSite>(siteId);

                    var visualProductConsumptionBySiteId =
                        visualProductConsumptionBySiteIdByMaterialTypedId.GetValueForKey(buildRowsArg.MaterialTypedId);

                    // Returns the site's availability state together with whether an overlay
                    // decided it; both go onto the row.
                    var (availabilityState, isAvailabilityOverlayApplied) = RecipeMultiblendMaterialAvailabilityOverlayHelper.GetSiteMaterialAvailability(
                    availabilityByMaterialTypedIdBySiteId,
                    siteIdsWithOverlayByDimensionIdByMaterialTypedId,
                    siteId,
                    currentDimensionId,
                    mappedDimensionId,
                    buildRowsArg.MaterialTypedId,
                    isMarketConsumption);


                    RecipeMultiblendMaterialConsumptionDetailPerSiteRow? siteRow = null;

                    // Market rows get a market constraint and other rows a consumption constraint;
                    // both come from GetOrCreate calls on the same materials helper with the same
                    // inputs.
                    if (isMarketConsumption)
                    {
                        var materialMarketConstraint = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(buildRowsArg.MaterialTypedId,
                            siteId, mappedDimensionId, solutionAvailable, visualProductConsumptionBySiteId,
                            previousSolutionConsumptionByMaterialTypedIdBySiteId);

                        siteRow = new RecipeMultiblendMaterialConsumptionDetailPerSiteRow(site, dimension,
                                dimensionSequence)
                            .SetGlobalMaterialConstraint(materialMarketConstraint)
                            .SetAvailability(applyMaterialAvailability, availabilityState, isAvailabilityOverlayApplied);
                    }
                    else
                    {
                        var materialConsumptionConstraint = materialsHelper.GetOrCreateMaterialConsumptionConstraintForSite(
                            buildRowsArg.MaterialTypedId, siteId, mappedDimensionId, solutionAvailable,
                            visualProductConsumptionBySiteId, previousSolutionConsumptionByMaterialTypedIdBySiteId);

                        siteRow = new RecipeMultiblendMaterialConsumptionDetailPerSiteRow(site, dimension,
                                dimensionSequence)
                            .SetGlobalMaterialConstraint(materialConsumptionConstraint)
                            .SetAvailability(applyMaterialAvailability, availabilityState, isAvailabilityOverlayApplied);
                    }

                    // Product-only rows have no project material to price, so they get no price
                    // and are forced to Available, with availability application and overlay flags
                    // turned off.
                    if (isProductOnlyMaterial)
                    {
                        siteRow.SetProductOnly();
                        siteRow.SetAvailability(false, BestmixMaterialAvailability.Available, false);
                    }
                    else
                    {
                        siteRow.SetPriceData(formulaProjectMaterial);
                        // The row's visual consumption serves as the market quantity in the
                        // weighted price, with 0 when it is null.
                        siteRow.VisualPrice = CalculatePriceForSite(isMarketConsumption, applyStock, applyContractStock, dimensionData, siteId, pricesHelper, buildRowsArg.MaterialTypedId,
                            siteRow.VisualConsumption ?? 0, sharedState);
                    }
                    result.Add(siteRow);
                }
            }

            if (result.IsNotNullOrEmpty())
            {
                // Sorting only runs when there are rows; an empty collection is returned as
                // created.
                var rows = result.OrderBy(row => row.DimensionSequence).ThenBy(row => row.Site).ToList();
                result = new RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection(rows);
            }
            return FunctionResponse.Ok(result);
        }

        double? GetMarketPrice(RecipeMultiblendDimensionData dimensionData, int siteId, NorrorelTypedId materialTypedId, RecipeMultiblendMaterialPricesHelper pricesHelper)
        {
            // The cache is looked up by site and then by the ingredient price list; if either is
            // missing, an empty cache is passed, so the helper receives no cached prices.
            var pricesCache = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.GetValueForKey(siteId)?.GetValueForKey(dimensionData.IngredientPricelistId) ?? new();
            return pricesHelper.GetMaterialPrice(dimensionData.IngredientPricelistId, materialTypedId, pricesCache);
        }

        (double price, double consumption) GetStockPriceAndConsumption(RecipeMultiblendDimensionData dimensionData, int siteId, NorrorelTypedId materialTypedId, RecipeMultiblendMaterialPricesHelper pricesHelper, RecipeMultiblendSharedState sharedState)
        {
            var stockPricelistId = dimensionData.StockPricelistId;
            // Stock quantities come from the global stock cache in the shared state, while
            // contract stock quantities come from the dimension data; a null price list id is
            // looked up as 0.
            var stockValues = sharedState.GlobalFormulaRelatedData.MultiblendStockCache.StocklistSiteValuesBySiteId.GetValueForKey(siteId)?.StockValues;
            var stockPricesCache = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.GetValueForKey(siteId)?.GetValueForKey(stockPricelistId ?? 0);

            // Without both stock values and a price cache the result is (0, 0), which adds nothing
            // to the weighted price.
            if (stockValues != null && stockPricesCache != null)
            {
                var price = pricesHelper.GetMaterialPrice(stockPricelistId, materialTypedId, stockPricesCache) ?? 0;
                // The stock quantity is found by the material's id as a string domain key and is
                // used as the weight for the stock price.
                var consumption = stockValues.GetByDomainKey(materialTypedId.Id.ToString())?.Value ?? 0;
                return (price, consumption);
            }

            return (0, 0);
        }

        (double price, double consumption) GetContractStockPriceAndConsumption(RecipeMultiblendDimensionData dimensionData, int siteId, NorrorelTypedId materialTypedId, RecipeMultiblendMaterialPricesHelper pricesHelper, RecipeMultiblendSharedState sharedState)
        {
            var contractStockPricelistId = dimensionData.ContractStockPricelistId;
            // Unlike stock, contract stock quantities are read from the dimension's own cache, so
            // they can differ per dimension.
            var contractStockValues = dimensionData.MultiblendContractStockCache.StocklistSiteValuesBySiteId.GetValueForKey(siteId)?.StockValues;
            var contractStockPricesCache = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.GetValueForKey(siteId)?.GetValueForKey(contractStockPricelistId ?? 0);

            if (contractStockValues != null && contractStockPricesCache != null)
            {
                var price = pricesHelper.GetMaterialPrice(contractStockPricelistId, materialTypedId, contractStockPricesCache) ?? 0;
                var consumption = contractStockValues.GetByDomainKey(materialTypedId.Id.ToString())?.Value ?? 0;
                return (price, consumption);
            }

            return (0, 0);
        }

        double? CalculateWeightedPrice(double? marketPrice, double marketConsumption, double stockPrice, double stockConsumption, double contractStockPrice, double contractStockConsumption)
        {
            // Example: market price 10 with quantity 5, stock price 8 with quantity 5, and no
            // contract stock gives (50 + 40) / 10 = 9. A null market price counts as 0 in the sum.
            var totalConsumption = marketConsumption + stockConsumption + contractStockConsumption;

            // A total within 0.000001 of zero is treated as zero and yields null instead of
            // dividing, which the caller turns into a price of 0.
            if (Math.Abs(totalConsumption) > 0.000001)
            {
                return ((marketPrice ?? 0) * marketConsumption
                       + stockPrice * stockConsumption
                       + contractStockPrice * contractStockConsumption) / totalConsumption;
            }

            return null;
        }

        double CalculatePriceForSite(bool isMarketConsumption, bool applyStock, bool applyContractStock, RecipeMultiblendDimensionData dimensionData, int siteId, RecipeMultiblendMaterialPricesHelper pricesHelper, NorrorelTypedId materialTypedId, double marketConsumption, RecipeMultiblendSharedState sharedState)
        {
            double? visualPrice = null;

            // Market rows use the plain market price; other rows blend market, stock and contract
            // stock prices.
            if (isMarketConsumption)
            {
                visualPrice = GetMarketPrice(dimensionData, siteId, materialTypedId, pricesHelper);
            }
            else
            {
                var marketPrice = GetMarketPrice(dimensionData, siteId, materialTypedId, pricesHelper);
                // When a flag is off its part becomes (0, 0), so that source is left out of both
                // the numerator and the total quantity.
                var (stockPrice, stockConsumption) = applyStock ? GetStockPriceAndConsumption(dimensionData, siteId, materialTypedId, pricesHelper, sharedState) : (0, 0);
                var (contractStockPrice, contractStockConsumption) = applyContractStock ? GetContractStockPriceAndConsumption(dimensionData, siteId, materialTypedId, pricesHelper, sharedState) : (0, 0);

                visualPrice = CalculateWeightedPrice(marketPrice, marketConsumption, stockPrice, stockConsumption, contractStockPrice, contractStockConsumption);
            }

            // A missing market price or a null weighted result ends as 0 on the row.
            return visualPrice ?? 0;
        }
    }
}
