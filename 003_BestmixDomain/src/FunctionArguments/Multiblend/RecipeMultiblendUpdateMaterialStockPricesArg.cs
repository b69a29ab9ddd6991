/*
 * Carries stock overview rows, a stock type name, a site id and an optional dimension id for a
 * stock price update; the dimension id defaults to null when a caller omits it.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.Rows;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendUpdateMaterialStockPricesArg : CustomFunctionArgument
{
    public RecipeMultiblendUpdateMaterialStockPricesArg(
        RecipeMultiblendMaterialStockOverviewRowCollection stockRows, string stockTypeName, int siteId,
        int? dimensionId = null)
    {
        StockRows = stockRows;
        StockTypeName = stockTypeName;
        SiteId = siteId;
        DimensionId = dimensionId;
    }

    public RecipeMultiblendMaterialStockOverviewRowCollection StockRows { get; }
    public string StockTypeName { get; }
    public int SiteId { get; }
    public int? DimensionId { get; }
}
