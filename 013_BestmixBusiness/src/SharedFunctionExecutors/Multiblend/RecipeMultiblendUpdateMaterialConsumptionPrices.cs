/*
 * Fills the displayed price fields of material consumption rows for one site and one dimension.
 * Which path runs depends on four apply flags in the argument. With all flags off, a price helper
 * updates every row from the dimension's ingredient price list. With any flag on and site -1,
 * every average price is cleared. Otherwise, only the rows of the requested site take their
 * average price from a cached price table and their default-price mark from a second cache.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction(nameof(RecipeMultiblendUpdateMaterialConsumptionPrices))]
    public class RecipeMultiblendUpdateMaterialConsumptionPrices : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(
                BusinessServices.Context is INorrorelClientContext,
                "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire"
            );

            Ensure.NotNull(
                args.PassThroughObject,
                "SharedFunction RecipeMultiblendUpdateMaterialConsumptionPrices requires RecipeMultiblendSharedState"
            );

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var updateRowsArg =
                args.Json
                    .FromJson<RecipeMultiblendUpdateMaterialConsumptionPricesArg>();

            Ensure.That(
                updateRowsArg != null,
                "SharedFunction RecipeMultiblendUpdateMaterialConsumptionPrices requires RecipeMultiblendUpdateMaterialConsumptionPricesArg"
            );

            // A site id of -1 is handled by its own branch further down.
            var siteId = updateRowsArg.SiteId;

            var applyStock = updateRowsArg.ApplyStock;
            var applyContractStock = updateRowsArg.ApplyContractStock;
            var applyContract = updateRowsArg.ApplyContract;
            var applyTransfer = updateRowsArg.ApplyTransfer;

            var isMultiDimension = Entity.IsMultiDimension;
            // A dimension id in the argument takes precedence over the shared state's current
            // dimension.
            var currentDimensionId = updateRowsArg.DimensionId ?? sharedState.CurrentDimensionId;
            var dimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);

            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            // The dimension data is fetched with the unmapped id, while both price helpers get the
            // mapped one.
            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);

            // This helper is built on every path but is only used by the two all-flags-off
            // branches.
            var pricesHelper =
                await RecipeMultiblendMaterialPricesHelper.CreateInstance(
                    BusinessServices,
                    mappedDimensionId,
                    dimensionData,
                    Entity
                );

            // With all four flags off, this branch and the next make the same call with the same
            // arguments. The result therefore does not depend on IsMultiDimension.
            if (isMultiDimension
                && !applyStock
                && !applyContractStock
                && !applyTransfer
                && !applyContract)
            {
                //Update the avg prices, which do not calculate the desiredQuantity

                var consumptionRows = updateRowsArg.ConsumptionRows;
                pricesHelper.UpdateMaterialPrices(
                    consumptionRows,
                    siteId,
                    dimensionData.IngredientPricelistId,
                    Entity.Materials
                );

                return FunctionResponse.Ok(updateRowsArg.ConsumptionRows);
            }

            // This branch is reached only for single-dimension entities with all four flags off.
            if (!applyStock
                && !applyContractStock
                && !applyTransfer
                && !applyContract)
            {
                // Update the avg prices, which do not calculate the desiredQuantity
                // In case of multi-dimension, but not at all siteIds we do not want to update
                // Why?
                // Having the settings for the 4 checkbox in the dimensions grid not checked, thus we only want to see what consumptionPrices store
                // We do not want to triggerally adjsut these. Consumption Price is just for viewing purpose
                
                var allConsumptionRows = updateRowsArg.ConsumptionRows;
                pricesHelper.UpdateMaterialPrices(
                    allConsumptionRows,
                    siteId,
                    dimensionData.IngredientPricelistId,
                    Entity.Materials
                );

                return FunctionResponse.Ok(updateRowsArg.ConsumptionRows);
            }

            // From here on, at least one apply flag is set.
            if (siteId == -1)
            {
                // We need a sitespecific function, site(-1) might cause issue in multiple sitePrice compare
                foreach (var consumptionRow in updateRowsArg.ConsumptionRows)
                {
                    // With site -1, every row is cleared, not only the rows of one site.
                    consumptionRow.VisualAveragePrice = null;
                }

                return FunctionResponse.Ok(updateRowsArg.ConsumptionRows);
            }

            // The converter is built with three null arguments and feeds the costs helper, which
            // only the second price helper receives.
            var unitPriceConverter =
                await UnitConverterFactory.BuildUnitPriceConverter(
                    BusinessServices,
                    null,
                    null,
                    null
                );

            var costsHelper = new CostsHelper(
                BusinessServices,
                unitPriceConverter,
                null,
                null
            );

            // This second instance carries the costs helper and supplies GetMaterialPrice below.
            var helper =
                RecipeMultiblendMaterialPricesHelper.CreateInstance(
                    BusinessServices,
                    mappedDimensionId,
                    dimensionData,
                    Entity,
                    costsHelper
                );

            // -1 serves both as the site passed to GetMaterialPrice and as the inner key of the
            // price cache.
            var defaultSiteIdKey = -1;

            // The outer lookup is by site and the inner lookup by key -1. If either level is
            // missing, an empty dictionary is passed instead.
            var consumptionPricecacheByAmountMaterial =
                dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.GetValueForKey(siteId)
                         ?.GetValueForKey(defaultSiteIdKey)
                 ?? new ();

            // This fallback cache is looked up by the ingredient price list id at the same site,
            // and it only feeds IsPriceDefault.
            var fallbackPricesCacheByAmountMaterial =
                dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.GetValueForKey(siteId)
                         ?.GetValueForKey(dimensionData.IngredientPricelistId)
                 ?? new ();

            // Rows of other sites are returned unchanged.
            foreach (var consumptionRowsForSite in updateRowsArg.ConsumptionRows.Where(x => x.SiteId == siteId))
            {
                consumptionRowsForSite.VisualAveragePrice = helper.GetMaterialPrice(
                    defaultSiteIdKey,
                    consumptionRowsForSite.MaterialTypedId,
                    consumptionPricecacheByAmountMaterial
                );

                var cachedFallbackPrice = fallbackPricesCacheByAmountMaterial.GetValueForKey(consumptionRowsForSite.MaterialTypedId);
                // Without a cached fallback entry, IsPriceDefault keeps the value the caller sent.
                if(cachedFallbackPrice != null)
                {
                    consumptionRowsForSite.IsPriceDefault = cachedFallbackPrice.IsDefaultPrice;
                }
            }

            // All rows are returned, including those of other sites that were not touched.
            return FunctionResponse.Ok(updateRowsArg.ConsumptionRows);
        }
    }
}
