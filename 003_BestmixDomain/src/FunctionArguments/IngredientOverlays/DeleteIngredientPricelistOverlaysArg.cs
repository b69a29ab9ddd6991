/*
 * Argument for deleting ingredient pricelist overlays, scoped by three id lists: pricelists, sites
 * and customers. The lists are stored as passed and may be null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.IngredientOverlays;

public class DeleteIngredientPricelistOverlaysArg : CustomFunctionArgument
{
    public DeleteIngredientPricelistOverlaysArg(
        List<int> ingredientPricelistIds,
        List<int> siteIds,
        List<int> customerIds
    )
    {
        IngredientPricelistIds = ingredientPricelistIds;
        SiteIds = siteIds;
        CustomerIds = customerIds;
    }

    public List<int> IngredientPricelistIds { get; set; }

    public List<int> SiteIds { get; set; }

    public List<int> CustomerIds { get; set; }
}
