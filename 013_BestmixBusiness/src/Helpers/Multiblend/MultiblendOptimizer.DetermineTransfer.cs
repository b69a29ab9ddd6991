/*
 * Keeps a multiblend optimization's transfer constraints between dimensions, and the material
 * constraints they imply, in step with the materials each dimension consumes. DetermineTransfer
 * reconciles the transfers into a target dimension with its consumptions and with the materials
 * carried over from other dimensions. It creates missing transfers, reprices matched ones and
 * removes unmatched ones. It then records the dimension's own consumptions in
 * usedIngredientsNextDimensions, which a later call for another dimension reads back as transfer
 * sources. UpdateTransfer adds material constraints for what transfers send out of a source
 * dimension, and RemoveUnusedTransfer deletes every transfer into a given dimension.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using System.Collections.Concurrent;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Changes materialTransferConstraints in place and returns nothing. When
        /// ingredientPricelistId is null, no transfer is created or priced, and every transfer into
        /// mappedDimensionId that passes the filter is removed.
        /// </summary>
        private void DetermineTransfer<T>(FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
            int mappedDimensionId, BlobValueCollection<T> materialTransferConstraints, Func<NorrorelTypedId, int, int, int, T> createTransferConstraint, int? ingredientPricelistId, CostsHelper costsHelper, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId, int transferPricelistId, double priceFactor, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> transferPricesCacheBySiteAndPriceListId, Dictionary<int, int> dimensionPosition, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, double?> usedIngredientsNextDimensions, HashSet<MultiblendOptimizerGlobalUsedMaterial> usedMaterialsInFormulas = null, Func<T, bool> filter = null)
            where T : BlobValue, IHasMaterialTypedId, IHasSite, IHasTransfer, new()
        {
            var transfersMaterialDomainKeys = materialTransferConstraints
                .Where(x => x.ToDimensionId == mappedDimensionId);
            if (filter != null)
            {
                transfersMaterialDomainKeys = transfersMaterialDomainKeys.Where(filter);
            }

            // Holds every matching transfer at first; matched ones are taken out in the loop, so
            // whatever is left afterwards is stale. ToDictionary throws if two matching transfers
            // give the same DomainKey string.
            var materialTransferConstraintsOrdered = transfersMaterialDomainKeys.ToDictionary(x => x.DomainKey.ToString());
            if (ingredientPricelistId != null)
            {
                // Takes the consumptions that have a positive or open (null) amount, plus those
                // carried over from later dimensions, each with the material's price on the
                // transfer price list of its site.
                var materialAmountsBySite = materialConsumptionConstraints
                    .Where(x => x != null)
                    .GroupBy(x => x.SiteId)
                    .Select(x => (constraints: x, pricesCache: transferPricesCacheBySiteAndPriceListId.GetValueForKey(x.Key)?.GetValueForKey(transferPricelistId)))
                    .SelectMany(x => x.constraints, (x, constraint) => (constraint, x.pricesCache))
                    .Where(x => x.constraint.Consumption is > 0 or null)
                    .Select(x => (x.constraint.MaterialTypedId, x.constraint.SiteId, FromDimensionId: x.constraint.DimensionId ?? mappedDimensionId, TransferPrice: x.pricesCache?.GetValueForKey(x.constraint.MaterialTypedId)?.VisualPriceOnProduct))
                    .Concat(usedIngredientsNextDimensions.Select(x => (x.Key.MaterialTypedId, x.Key.SiteId, FromDimensionId: x.Key.MappedDimensionId ?? mappedDimensionId, TransferPrice: x.Value)))
                    .GroupBy(x => x.SiteId, x => (x.MaterialTypedId, x.FromDimensionId, x.TransferPrice));

                // Each group holds one site's materials, each with its source dimension and its
                // transfer price, if any.
                foreach (var materialAmounts in materialAmountsBySite)
                {
                    var siteId = materialAmounts.Key;
                    // Ingredient prices come from the site's cache for the ingredient price list;
                    // this is null when either level has no entry, so the ingredient price looked
                    // up later is null too.
                    var pricesCache = ingredientPricelistId != null ? pricesCacheBySiteAndPriceListId.GetValueForKey(siteId)?.GetValueForKey(ingredientPricelistId.Value) : null;
                    foreach (var x in materialAmounts)
                    {
                        var materialTypedId = x.MaterialTypedId;
                        var transferPrice = x.TransferPrice;
                        // The candidate from createTransferConstraint supplies the DomainKey for
                        // the lookup and is added only when no matching transfer exists; otherwise
                        // the existing transfer is repriced in place.
                        var materialTransferConstraint = createTransferConstraint(materialTypedId, siteId, mappedDimensionId, x.FromDimensionId);
                        var materialTransferConstraintExisting = materialTransferConstraintsOrdered.GetValueForKey(materialTransferConstraint.DomainKey);
                        if (materialTransferConstraintExisting == null)
                        {
                            materialTransferConstraints.Add(materialTransferConstraintExisting = materialTransferConstraint);
                        }
                        else
                        {
                            // Taking the match out of the dictionary spares it from the
                            // stale-transfer removal after the loops.
                            materialTransferConstraintsOrdered.Remove(materialTransferConstraint.DomainKey);
                        }

                        // Each material is recorded twice: once under its site and once under site
                        // -1.
                        usedMaterialsInFormulas?.Add(new MultiblendOptimizerGlobalUsedMaterial(materialTypedId, siteId, null));
                        usedMaterialsInFormulas?.Add(new MultiblendOptimizerGlobalUsedMaterial(materialTypedId, -1, null));

                        // Scales the transfer price by how many positions lie between the source
                        // and target dimensions. For example, positions 5 and 2 with a transfer
                        // price of 10 give 30, and a transfer within one dimension costs nothing.
                        // A material without a transfer price gets no price. Both dimension ids
                        // must be in dimensionPosition, or the indexer throws.
                        var amountForSingleDimensionRun = transferPrice * (dimensionPosition[x.FromDimensionId] - dimensionPosition[mappedDimensionId]);
                        // The ingredient price, passed through
                        // ApplyPriceForMissingIngredientPriceIfRequired for the case where it is
                        // missing, plus the distance-scaled transfer amount. ingredientPricelistId
                        // always has a value here because of the enclosing check.
                        materialTransferConstraintExisting.VisualPrice =
                            costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(ingredientPricelistId!.Value, pricesCache?.GetValueForKey(materialTypedId)?.VisualPriceOnProduct, BestmixDomainType.Recipe.Name)
                                .visualPrice + amountForSingleDimensionRun;

                        // Price scales the whole visual price, while Cost scales only the transfer
                        // part. For example, an ingredient price of 100, a transfer amount of 30
                        // and a factor of 0.5 give VisualPrice 130, Price 65 and Cost 15.
                        materialTransferConstraintExisting.Price = materialTransferConstraintExisting.VisualPrice * priceFactor;
                        materialTransferConstraintExisting.Cost = amountForSingleDimensionRun * priceFactor;
                    }
                }
            }

            // Removes the matching transfers that no consumption or carried material asked for in
            // this call.
            materialTransferConstraintsOrdered.Values.ForEach(x => materialTransferConstraints.Remove(x));

            // For the first dimension, nothing is recorded for later dimensions.
            if (mappedDimensionId != _sharedState.FirstDimensionId)
            {
                foreach (var materialConsumptionConstraint in materialConsumptionConstraints.Where(x => x != null).GroupBy(x => x.SiteId))
                {
                    var pricesCache = transferPricesCacheBySiteAndPriceListId.GetValueForKey(materialConsumptionConstraint.Key)?.GetValueForKey(transferPricelistId);

                    // Sites without a transfer price list for transferPricelistId add nothing to
                    // the carried consumptions.
                    if (pricesCache != null)
                    {
                        // Positive and open (null) consumptions are carried, each with the
                        // material's transfer price.
                        var result = materialConsumptionConstraint.Where(x => x.Consumption is > 0 or null).Select(x => (x.MaterialTypedId, SiteId: x.SiteId, TransferPrice: pricesCache.GetValueForKey(x.MaterialTypedId)?.VisualPriceOnProduct)).ToList();

                        // Keys each entry by material, mappedDimensionId and site, so a later
                        // DetermineTransfer call reads mappedDimensionId back as the transfer's
                        // source dimension.
                        usedIngredientsNextDimensions.AddRange(result.Select(x => new KeyValuePair<MultiblendOptimizerDimensionGlobalUsedMaterial, double?>(new MultiblendOptimizerDimensionGlobalUsedMaterial(x.MaterialTypedId, mappedDimensionId, x.SiteId), x.TransferPrice)));
                    }
                }
            }
        }

        /// <summary>
        /// Only transfers whose FromDimensionId equals fromDimensionId are used, after the optional
        /// filter. It returns the material constraints it added, not the ones that already existed.
        /// </summary>
        private List<U> UpdateTransfer<T, U>(ModelDimensionData modelDimensionData, int? fromDimensionId,
            BlobValueCollection<T> materialTransferConstraints, BlobValueCollection<U> materialConstraints,
            Func<NorrorelTypedId, int, int?, U> createConstraint, bool checkMarket, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> stockDataByMaterialTypedIdAndSiteIdAndDimensionId = null, Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId = null,
            Func<T, bool> filter = null)
            where T : BlobValue, IHasMaterialTypedId, IHasSiteId, IHasTransfer, new()
            where U : BlobValue, IHasMaterialTypedId, IHasSiteId, IHasUseMinMaxLowerUpperLimit, new()
        {
            var filteredMaterialTransferConstraints =
                materialTransferConstraints.Where(x => x.FromDimensionId == fromDimensionId);

            if (filter != null)
            {
                filteredMaterialTransferConstraints = filteredMaterialTransferConstraints.Where(filter);
            }

            // Each transfer gives two candidate constraints in the source dimension: one for its
            // own site and one for site -1.
            var futureUsedMaterialTypeIdsAndSiteIdAndToDimensionId = filteredMaterialTransferConstraints.Select(x => createConstraint(x.MaterialTypedId, x.SiteId, fromDimensionId))
                .Concat(filteredMaterialTransferConstraints.Select(x => createConstraint(x.MaterialTypedId, -1, fromDimensionId)));

            // Distinct removes duplicate candidates, and candidates whose DomainKey is already in
            // materialConstraints are dropped. ToList fixes this set before AddRange changes
            // materialConstraints.
            var missingMaterialConstraints = futureUsedMaterialTypeIdsAndSiteIdAndToDimensionId.Distinct()
                .Where(x => materialConstraints.GetByDomainKey(x.DomainKey) == null).ToList();
            materialConstraints.AddRange(missingMaterialConstraints, default(int?));

            return missingMaterialConstraints;
        }

        private static void RemoveUnusedTransfer<T, U>(ModelDimensionData modelDimensionData,
            int? mappedDimensionId, List<U> addedConstraints, BlobValueCollection<T> materialTransferConstraints, BlobValueCollection<U> materialConstraints,
            Func<NorrorelTypedId, int, int?, U> createConstraint, bool checkMarket,
            Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> stockDataByMaterialTypedIdAndSiteIdAndDimensionId = null,
            Dictionary<MultiblendOptimizerDimensionGlobalUsedMaterial, StockData> contractStockDataByMaterialTypedIdAndSiteIdAndDimensionId = null, Func<T, bool> filter = null)
            where T : BlobValue, IHasMaterialTypedId, IHasSiteId, IHasTransfer, new()
            where U : BlobValue, IHasMaterialTypedId, IHasSiteId, IHasUseMinMaxLowerUpperLimit, new()
        {
            // A null or empty collection leaves nothing to remove.
            if (materialTransferConstraints.IsNotNullOrEmpty())
            {
                // Selects transfers into mappedDimensionId, then narrows them with the optional
                // filter.
                var filteredMaterialTransferConstraints =
                    materialTransferConstraints.Where(x => x.ToDimensionId == mappedDimensionId);
                if (filter != null)
                {
                    filteredMaterialTransferConstraints = filteredMaterialTransferConstraints.Where(filter);
                }

                // ToList copies the selection first, because the Where query reads
                // materialTransferConstraints, and removing items while that query was still being
                // enumerated would change the collection under it.
                filteredMaterialTransferConstraints.ToList()
                    .ForEach(materialTransferConstraint =>
                    {
                        materialTransferConstraints.Remove(materialTransferConstraint);
                    });
            }
        }
    }
}
