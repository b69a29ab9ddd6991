/*
 * Computes average material prices for the multiblend optimizer from market, stock,
 * contract-stock, contract and transfer constraints, then writes them into the shared price cache.
 * CalculateAveragePrices drives the work and calls CalculateSiteAveragePrices, which builds one
 * entry per material and site. CalculateStockPrices and the contract and transfer helpers add into
 * that same dictionary, and a final division turns the summed price times consumption into a
 * consumption-weighted price. The per-site results are then merged into one figure per material
 * under site -1, and every entry is cached under price list -1. When fixed amounts exist, the
 * per-site prices are computed again with those amounts subtracted, and that second result is
 * returned.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Optimization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// The cache is filled from the first pass only. When fixedAmountsMaterials has entries,
        /// the returned dictionary is the second pass, so it holds no site -1 entries and its
        /// prices can differ from the cached ones.
        /// </summary>
        private static Dictionary<MultiblendOptimizerGlobalUsedMaterial, AveragePriceData> CalculateAveragePrices(int? mappedDimensionId,
            FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
            FormulaProjectMaterialStockConstraintCollection materialStockConstraints,
            FormulaProjectMaterialStockConstraintCollection materialContractStockConstraints,
            FormulaProjectContractMaterialConstraintCollection contractMaterialConstraints,
            FormulaProjectMaterialMarketTransferConstraintCollection materialMarketTransferConstraints,
            FormulaProjectMaterialStockTransferConstraintCollection materialStockTransferConstraints,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId,
            Dictionary<int, Contract> multiblendContractsById,
            RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper,
            int? ingredientPricelistId,
            int? stockPricelistId,
            int? contractStockPricelistId,
            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials)
        {
            // Passing null for the fixed amounts makes every market consumption count in full for
            // the cached averages.
            var averagePrices = CalculateSiteAveragePrices(mappedDimensionId,
              materialMarketConstraints,
              materialStockConstraints,
              materialContractStockConstraints,
              contractMaterialConstraints,
              materialMarketTransferConstraints,
              materialStockTransferConstraints,
              pricesCacheBySiteAndPriceListId,
              multiblendContractsById,
              recipeMultiblendMaterialPricesHelper,
              ingredientPricelistId,
              stockPricelistId,
              contractStockPricelistId,
              null);

            // ToList takes a snapshot because the loop adds site -1 entries to averagePrices, and
            // adding to a Dictionary while enumerating it throws. Grouping by material gathers all
            // of its sites together.
            averagePrices.ToList().GroupBy(x => x.Key.MaterialTypedId)
               .ForEach(averagePricesForMaterial =>
               {
                   var material = averagePricesForMaterial.Key;

                   var overallConsumption = averagePricesForMaterial.Sum(e => e.Value.Consumption);
                   // When the consumption sums to exactly zero, the material is skipped and gets
                   // no site -1 entry, which avoids dividing by zero.
                   if (overallConsumption != 0)
                   {
                       // This weights each site's price by its consumption. For example, site 1
                       // with 10 at price 2 and site 2 with 30 at price 4 give (20 + 120) / 40 =
                       // 3.5.
                       var overallPrice = averagePricesForMaterial.Sum(f => f.Value.VisualPrice * f.Value.Consumption) / overallConsumption;

                       // Site -1 marks the cross-site figure, and Add throws if that key is
                       // already present.
                       averagePrices.Add(new MultiblendOptimizerGlobalUsedMaterial(material, -1, null), new AveragePriceData
                       {
                           Consumption = overallConsumption,
                           VisualPrice = overallPrice,
                       });
                   }
               });

            // Cached averages are stored under price list id -1, which keeps them separate from
            // the price list ids that the cost lookups read.
            int ingredientPricelistIdAverage = -1;

            // This grouping also contains the site -1 entries added above, so the cross-site
            // averages are cached under site -1.
            averagePrices.GroupBy(x => x.Key.SiteId)
                .ForEach(averagePricesForSite =>
                {
                    var siteId = averagePricesForSite.Key;

                    // GetOrAdd creates any missing site or price list level, so the writes below
                    // always have a dictionary to go into.
                    var priceCache = pricesCacheBySiteAndPriceListId.GetOrAdd(siteId, _ => new ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>()).GetOrAdd(ingredientPricelistIdAverage, _ => new ConcurrentDictionary<NorrorelTypedId, PriceData>());

                    foreach (var averagePriceForSite in averagePricesForSite)
                    {
                        PriceData priceData = new PriceData(ingredientPricelistIdAverage, siteId, -1, averagePriceForSite.Key.MaterialTypedId.Id)
                        {
                            VisualPrice = averagePriceForSite.Value.VisualPrice,
                            VisualPriceOnProduct = averagePriceForSite.Value.VisualPrice,
                        };

                        // AddOrUpdate replaces any earlier value for the material, so a repeated
                        // run overwrites the cache rather than adding to it.
                        priceCache.AddOrUpdate(averagePriceForSite.Key.MaterialTypedId, priceData, (key, current) => priceData);
                    }
                });


            // The second pass subtracts each material's fixed amount from its market consumption,
            // leaving only the consumption still open to optimisation.
            if (fixedAmountsMaterials.Any())
            {
                averagePrices = CalculateSiteAveragePrices(mappedDimensionId,
                        materialMarketConstraints,
                        materialStockConstraints,
                        materialContractStockConstraints,
                        contractMaterialConstraints,
                        materialMarketTransferConstraints,
                        materialStockTransferConstraints,
                        pricesCacheBySiteAndPriceListId,
                        multiblendContractsById,
                        recipeMultiblendMaterialPricesHelper,
                        ingredientPricelistId,
                        stockPricelistId,
                        contractStockPricelistId,
                        fixedAmountsMaterials);
            }

            return averagePrices;
        }

        /// <summary>
        /// While entries are being built, VisualPrice holds a total cost (unit price × consumption)
        /// when consumption reaches the tolerance, and a plain unit price otherwise. The final loop
        /// converts the totals into averages.
        /// </summary>
        private static Dictionary<MultiblendOptimizerGlobalUsedMaterial, AveragePriceData> CalculateSiteAveragePrices(int? mappedDimensionId,
            FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
            FormulaProjectMaterialStockConstraintCollection materialStockConstraints,
            FormulaProjectMaterialStockConstraintCollection materialContractStockConstraints,
            FormulaProjectContractMaterialConstraintCollection contractMaterialConstraints,
            FormulaProjectMaterialMarketTransferConstraintCollection materialMarketTransferConstraints,
            FormulaProjectMaterialStockTransferConstraintCollection materialStockTransferConstraints,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId,
            Dictionary<int, Contract> multiblendContractsById,
            RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper,
            int? ingredientPricelistId,
            int? stockPricelistId,
            int? contractStockPricelistId,
            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials)
        {
            Dictionary<MultiblendOptimizerGlobalUsedMaterial, AveragePriceData> averagePrices = new Dictionary<MultiblendOptimizerGlobalUsedMaterial, AveragePriceData>();

            // These are the (material, site) pairs that transfer out of the mapped dimension. A
            // null collection counts as empty.
            var marketMaterialsWithTransfer = (materialMarketTransferConstraints ?? new FormulaProjectMaterialMarketTransferConstraintCollection())
                .Where(x => x.FromDimensionId == mappedDimensionId)
                .Select(x => (x.MaterialTypedId, x.SiteId))
                .ToHashSet();


            // Only real sites are used, never site -1, and ingredients with an outgoing market
            // transfer at that site are left out.
            materialMarketConstraints
                .Where(x => x.SiteId != -1)
                .OrderBy(x => x.SiteId)
                .Where(x => !(x.MaterialTypedId.IsIngredient() && marketMaterialsWithTransfer.Contains((x.MaterialTypedId, x.SiteId))))
                .ForEach(x =>
                {
                    // If the site or price list has no cache, an empty one is used, and a null
                    // price list id looks up key 0.
                    var priceCache = pricesCacheBySiteAndPriceListId.GetValueForKey(x.SiteId)?.GetValueForKey(ingredientPricelistId.GetValueOrDefault()) ?? new ConcurrentDictionary<NorrorelTypedId, PriceData>();

                    MultiblendOptimizerGlobalUsedMaterial usedMaterial = new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId, null);
                    // A null dictionary or a missing key counts as no fixed amount.
                    double fixedConsumption = fixedAmountsMaterials?.GetValueForKey(usedMaterial) ?? 0;

                    // For example, a consumption of 10 with a fixed amount of 4 leaves 6.
                    var optConsumption = x.Consumption.GetValueOrDefault() - fixedConsumption;

                    var visualPrice = recipeMultiblendMaterialPricesHelper.GetMaterialPrice(ingredientPricelistId, x.MaterialTypedId, priceCache).GetValueOrDefault();

                    // Near-zero consumption keeps the unit price, so the entry still carries a
                    // price that the final division will then skip.
                    if (Math.Abs(optConsumption) >= _minimumForecastTol)
                    {
                        visualPrice *= optConsumption;
                    }

                    // Add throws if two market constraints share the same material and site.
                    averagePrices.Add(usedMaterial, new AveragePriceData { VisualPrice = visualPrice, Consumption = optConsumption });
                });
            // Each later step adds into the entries the market pass created, so the market pass
            // must run first for its totals to be in place.
            if (materialStockConstraints != null)
            {
                CalculateStockPrices(mappedDimensionId, BestmixStockSubType.Stock,
                    materialStockConstraints,
                    materialStockTransferConstraints,
                    pricesCacheBySiteAndPriceListId,
                    recipeMultiblendMaterialPricesHelper,
                    ingredientPricelistId,
                    stockPricelistId,
                    _minimumForecastTol,
                    averagePrices);
            }

            if (materialContractStockConstraints != null)
            {
                CalculateStockPrices(mappedDimensionId, BestmixStockSubType.Contract,
                    materialContractStockConstraints,
                    materialStockTransferConstraints,
                    pricesCacheBySiteAndPriceListId,
                    recipeMultiblendMaterialPricesHelper,
                    ingredientPricelistId,
                    contractStockPricelistId,
                    _minimumForecastTol,
                    averagePrices);
            }

            if (contractMaterialConstraints != null)
            {
                CalculateContractPrices(mappedDimensionId,
                    contractMaterialConstraints,
                    multiblendContractsById,
                    recipeMultiblendMaterialPricesHelper,
                    _minimumForecastTol,
                    averagePrices);
            }

            // These transfer collections are checked with IsNotNullOrEmpty, while the ones above
            // are checked only for null.
            if (materialMarketTransferConstraints.IsNotNullOrEmpty())
            {
                CalculateTransferPrices(mappedDimensionId,
                    materialMarketTransferConstraints,
                    _minimumForecastTol,
                    averagePrices);
            }

            if (materialStockTransferConstraints.IsNotNullOrEmpty())
            {
                CalculateTransferPrices(mappedDimensionId,
                    materialStockTransferConstraints,
                    _minimumForecastTol,
                    averagePrices);
            }

            // Entries below the tolerance keep their value unchanged. For example, a total of 35
            // over a consumption of 15 becomes about 2.33.
            averagePrices.Values.Where(x => Math.Abs(x.Consumption) >= _minimumForecastTol).ForEach(x =>
            {
                x.VisualPrice /= x.Consumption;
            });

            return averagePrices;
        }

        /// <summary>
        /// Adds stock costs into averagePrices for one stock subtype, creating an entry where the
        /// market pass made none.
        /// </summary>
        private static void CalculateStockPrices(int? mappedDimensionId,
            BestmixStockSubType bestmixStockSubType,
            FormulaProjectMaterialStockConstraintCollection materialStockConstraints,
            FormulaProjectMaterialStockTransferConstraintCollection materialStockTransferConstraints,
            ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesCacheBySiteAndPriceListId,
            RecipeMultiblendMaterialPricesHelper recipeMultiblendMaterialPricesHelper,
            int? ingredientPricelistId,
            int? stockPricelistId,
            double _tol,
            Dictionary<MultiblendOptimizerGlobalUsedMaterial, AveragePriceData> averagePrices)
        {
            // Only transfers of the same subtype, matched by name, exclude a stock entry.
            var stockMaterialsWithTransfer = (materialStockTransferConstraints ?? new FormulaProjectMaterialStockTransferConstraintCollection())
                .Where(x => x.FromDimensionId == mappedDimensionId && x.DomainSubTypeName == bestmixStockSubType.Name)
                .Select(x => (x.MaterialTypedId, x.SiteId))
                .ToHashSet();

            // Non-ingredients are skipped here, while the market pass keeps them.
            materialStockConstraints
              .Where(x => x.SiteId != -1 && x.MaterialTypedId.IsIngredient() && !stockMaterialsWithTransfer.Contains((x.MaterialTypedId, x.SiteId)))
              .OrderBy(x => x.SiteId)
              .ForEach(x =>
              {
                  // The cache is chosen by the stock price list id, with null mapping to 0, while
                  // the price lookup receives ingredientPricelistId.
                  var priceCache = pricesCacheBySiteAndPriceListId.GetValueForKey(x.SiteId)?.GetValueForKey(stockPricelistId.GetValueOrDefault()) ?? new ConcurrentDictionary<NorrorelTypedId, PriceData>();

                  MultiblendOptimizerGlobalUsedMaterial usedMaterial = new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId, null);

                  AveragePriceData averagePrice = averagePrices.GetValueForKey(usedMaterial);
                  if (averagePrice == null)
                  {
                      averagePrices.Add(usedMaterial, averagePrice = new AveragePriceData());
                  }

                  var optConsumption = x.Consumption.GetValueOrDefault();
                  var visualPrice = recipeMultiblendMaterialPricesHelper.GetMaterialPrice(ingredientPricelistId, x.MaterialTypedId, priceCache).GetValueOrDefault();

                  // The combined consumption decides whether this stock row adds any cost.
                  if (Math.Abs(averagePrice.Consumption + optConsumption) >= _tol)
                  {
                      // An existing near-zero entry holds a unit price rather than a total, so it
                      // is cleared before the cost is added.
                      if (Math.Abs(averagePrice.Consumption) < _tol)
                      {
                          averagePrice.VisualPrice = 0;
                      }
                      visualPrice *= optConsumption;
                  }
                  else
                  {
                      // When the combined consumption stays below the tolerance, the existing
                      // price is left as it is.
                      visualPrice = 0;
                  }

                  // For example, a market total of 20 over 10 plus a stock of 5 at price 3 gives
                  // 35 over 15.
                  averagePrice.VisualPrice += visualPrice;
                  averagePrice.Consumption += optConsumption;
              });
        }

    }
}
