/*
 * Carries market overview rows and a site id for a market price update; the dimension id is
 * optional and stays null when omitted.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendUpdateMaterialMarketPricesArg : CustomFunctionArgument
{
    public RecipeMultiblendUpdateMaterialMarketPricesArg(
        RecipeMultiblendMaterialMarketOverviewRowCollection marketRows, int siteId, int? dimensionId = null)
    {
        MarketRows = marketRows;
        SiteId = siteId;
        DimensionId = dimensionId;
    }

    public RecipeMultiblendMaterialMarketOverviewRowCollection MarketRows { get; }
    public int SiteId { get; }
    public int? DimensionId { get; }
}
