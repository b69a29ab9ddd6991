/*
 * Builds one average-price record per ingredient from the multiblend's market and stock
 * constraints. Distinct (material, site) pairs are filtered to ingredients and grouped by site.
 * Each ingredient's visual price is looked up in the dimension price cache under price list -1.
 * Found prices are grouped by ingredient: site -1 supplies the general price, and every other site
 * goes into the site price list.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;

namespace Bestmix.Business.Helpers.Multiblend;

public class MultiblendAveragePricesHelper
{
    /// <summary>
    /// Calculates the average prices per ingredient
    /// </summary>
    public static List<AveragePrices> CalculateAveragePricesPerSite(RecipeMultiblend multiblend, RecipeMultiblendDimensionData dimensionData)
    {
        var averagePricesList = new List<AveragePrices>();
        // Fixed at -1; only that price list is read from the cache.
        int ingredientPricelistId = -1;
        var allPrices = new List<(int IngredientId, int SiteId, double price)>();

        var materialMarketConstraints = multiblend.MaterialMarketConstraints;
        var materialStockConstraints = multiblend.MaterialStockConstraints;

        // Distinct keeps a pair present in both constraint lists from being priced twice.
        materialMarketConstraints.Select(x => new ValueTuple<NorrorelTypedId, int>(x.MaterialTypedId, x.SiteId))
            .Concat(materialStockConstraints.Select(x => new ValueTuple<NorrorelTypedId, int>(x.MaterialTypedId, x.SiteId)))
            .Distinct()
            .Where(x => DomainTypeHelper.IsIngredient(x.Item1.DomainTypeName))
            .GroupBy(x => x.Item2)
            .ForEach(ingredientsForSite =>
            {
                var siteId = ingredientsForSite.Key;
                var pricesBySiteAndPriceListId = dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId;
                // A missing site or price list yields an empty dictionary, so that site
                // contributes no prices.
                var pricesByPriceListId = pricesBySiteAndPriceListId.GetValueForKey(siteId)?.GetValueForKey(ingredientPricelistId) ?? new();

                foreach (var ingredientTypedIdAndSiteId in ingredientsForSite)
                {
                    var price = pricesByPriceListId.GetValueForKey(ingredientTypedIdAndSiteId.Item1)?.VisualPrice;
                    // Ingredients without a visual price are skipped, so an ingredient with no
                    // price anywhere gets no record.
                    if (price is not null)
                    {
                        allPrices.Add(new(ingredientTypedIdAndSiteId.Item1.Id, siteId, price.Value));
                    }
                }
            });
        allPrices.GroupBy(x => x.IngredientId)
            .ForEach(pricesForIngredient =>
            {
                averagePricesList.Add(new AveragePrices
                {
                    IngredientId = pricesForIngredient.Key,
                    VisualGeneralPrice = pricesForIngredient.FirstOrDefault(priceData => priceData.SiteId == -1).price,
                    SitePrices = pricesForIngredient
                        .Where(y => y.SiteId != -1)
                        .Select(y => new ValueTuple<int, double>(y.SiteId, y.price))
                        .ToList(),
                });
            });
        return averagePricesList;
    }
}
