/*
 * Returns the visual stock of a material from per-site stock lists. It gives null for anything
 * that is not an ingredient, one site's value for a specific site id, or the sum over all sites
 * when siteId is -1.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Helpers.Multiblend;

public class RecipeMultiblendStockHelper
{
    public static double? GetVisualStock(NorrorelTypedId materialTypedId, int siteId, Dictionary<int, StocklistSiteValues> stocklistSiteValuesBySiteId)
    {
        double? visualStock = null;
        if (materialTypedId.IsIngredient())
        {
            // Stock values are keyed by the ingredient id as a string.
            var stockDomainKey = materialTypedId.Id.ToString();
            if (siteId == -1)
            {
                // Sites without this ingredient are skipped. For example, two sites holding 5 and
                // 3 give 8. If no site has it, the sum is 0, not null.
                visualStock = stocklistSiteValuesBySiteId
                    .Values
                    .Select(siteValues => siteValues.StockValues.GetByDomainKey(stockDomainKey)?.VisualValue)
                    .Where(stockValue => stockValue != null)
                    .Sum();
            }
            else
            {
                // A missing site or a missing ingredient entry both give null.
                visualStock = stocklistSiteValuesBySiteId.GetValueForKey(siteId)?.StockValues.GetByDomainKey(stockDomainKey)?.VisualValue;
            }
        }

        return visualStock;
    }

}
