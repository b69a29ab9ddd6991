/*
 * Builds the "Parameter settings" worksheet of the multiblend consumption report, with one row for
 * each dimension id the dimensions object lists. Create makes the sheet from the static column
 * list and fills it with rows from CreateRows. CreateRows reads each dimension's data and looks up
 * its dimension record, price lists and stock lists in the list object cache, then turns them into
 * descriptions in the requested language. Row.ToDataRow flattens each row into cells whose
 * positions must follow the Columns list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers.Multiblend.ConsumptionReport;

public class MultiblendConsumptionParameterSettingsSheetFactory
{
    private const string Title = "Parameter settings";
    private readonly IListObjectCache _listObjectCache;

    public MultiblendConsumptionParameterSettingsSheetFactory(IListObjectCache listObjectCache)
    {
        _listObjectCache = listObjectCache;
    }

    /// <summary>
    /// Rows are built before they are added, and AddRows turns each Row into cells through
    /// ToDataRow, so the cells line up with Columns by position.
    /// </summary>
    public async Task<NorrorelSpreadsheetSheet> Create(
        RecipeMultiblendDimensions dimensions,
        int languageId,
        int firstDimensionId,
        int stockListId)
    {
        var sheet = new NorrorelSpreadsheetSheet(Title, Columns);

        var rows = await CreateRows(dimensions, languageId, firstDimensionId, stockListId);

        sheet.AddRows(rows, r => r.ToDataRow());
        return sheet;
    }

    private async Task<List<Row>> CreateRows(
        RecipeMultiblendDimensions dimensions,
        int languageId,
        int firstDimensionId,
        int stockListId)
    {
        var spreadsheetRows = new List<Row>();

        // Ids are taken in the order the dimensions object yields them, and each id adds exactly
        // one row, so the sheet has as many data rows as there are ids.
        foreach (var dimensionId in dimensions.GetDimensionIds)
        {
            // Id -1 triggers no lookups at all: its code cell holds the global-filter label token
            // and every other cell is an empty string rather than null.
            if (dimensionId == -1)
            {
                var dimRow = new Row
                {
                    DimensionCode = BestmixToken.UILabel_ProjectDimensionFilterGlobal,
                    DimensionDescription = ""
                    ,ForecastListDescription = ""
                    ,PriceListDescription = ""
                    ,StocklistDescription = ""
                    ,StockPricelistDescription = ""
                    ,ContractStockListDescription = ""
                    ,ContractStockPricelistDescription = ""
                    
                };
                spreadsheetRows.Add(dimRow);
            }
            else
            {
                var d = await dimensions.GetDimensionData(dimensionId);
                // Id 0 still has dimension data but no dimension record, so its code and
                // description cells stay null while its list descriptions are filled as usual.
                var dim = dimensionId == 0 ? null : _listObjectCache.Get<ListDimension>(dimensionId);

                // The ingredient price list is looked up for every dimension other than -1; if the
                // cache returns null, priceList?. below leaves that cell null.
                var priceList = _listObjectCache.Get<ListIngredientPricelist>(d.IngredientPricelistId);
                // Only the row whose id equals firstDimensionId shows a stock list, and only when
                // stockListId is non-zero; e.g. ids [-1, 5, 7] with firstDimensionId 5 and
                // stockListId 12 put stock list 12's description on the id-5 row alone.
                var stockList = dimensionId == firstDimensionId && stockListId != 0 ? _listObjectCache.Get<ListStocklist>(stockListId) : null;
                // The stock price list, contract stock list and contract stock price list are each
                // optional on the dimension data; when one is absent the lookup is skipped and its
                // cell stays null.
                var stockPricelist = d.StockPricelistId.HasValue ? _listObjectCache.Get<ListIngredientPricelist>(d.StockPricelistId.Value) : null;
                var contractStockList = d.MultiblendContractStockCache.Stocklist != null ? _listObjectCache.Get<ListStocklist>(d.MultiblendContractStockCache.Stocklist.Id) : null;
                var contractStockPricelist = d.ContractStockPricelistId.HasValue ? _listObjectCache.Get<ListIngredientPricelist>(d.ContractStockPricelistId.Value) : null;
                
                // Each description is resolved in the report language through GetText(languageId);
                // the order of the assignments here does not matter, because only ToDataRow's
                // order sets the cell positions.
                var dimRow = new Row
                {
                    DimensionCode = dim?.Code,
                    DimensionDescription = dim?.Description.GetText(languageId),
                    ForecastListDescription = d.ForecastList?.Description?.GetText(languageId),
                    PriceListDescription = priceList?.Description.GetText(languageId),
                    StocklistDescription = stockList?.Description.GetText(languageId),
                    StockPricelistDescription = stockPricelist?.Description.GetText(languageId),
                    ContractStockListDescription = contractStockList?.Description.GetText(languageId),
                    ContractStockPricelistDescription = contractStockPricelist?.Description.GetText(languageId),
                };
                spreadsheetRows.Add(dimRow);

            }
        }


        return spreadsheetRows;
    }

    /// <summary>
    /// Column order sets the sheet layout: the price list comes before the forecast list, which
    /// matches ToDataRow but not the order in which Row declares its properties.
    /// </summary>
    private static readonly List<NorrorelSpreadsheetColumn> Columns = new()
    {
        new("DimensionCode", "Dimension code", typeof(string), 0),
        new("DimensionDescription", "Dimension description", typeof(string), 0),
        new("PriceListDescription", "Price list description", typeof(string), 0),
        new("ForecastListDescription", "Forecast list description", typeof(string), 0),
        new("StocklistDescription", "Stock list description", typeof(string), 0),
        new("StockPricelistDescription", "Stock price list description", typeof(string), 0),
        new ("ContractStockListDescription", "Contract stock list description", typeof(string), 0),
        new ("ContractStockPricelistDescription", "Contract stock price list description", typeof(string), 0),
    };
    public class Row
    {
        public string? DimensionCode { get; set; }
        public string? DimensionDescription { get; set; }
        public string? PriceListDescription { get; set; }
        public string? ForecastListDescription { get; set; }
        public string? StocklistDescription { get; set; }
        public string? StockPricelistDescription { get; set; }
        public string? ContractStockListDescription { get; set; }
        public string? ContractStockPricelistDescription { get; set; }

        /// <summary>
        /// Returns the eight cells in the same order as Columns; a new column needs its value added
        /// here at the same position, or every later cell lands under the wrong header.
        /// </summary>
        public object[] ToDataRow()
        {
            return
            [
                DimensionCode,
                DimensionDescription,
                PriceListDescription,
                ForecastListDescription,
                StocklistDescription,
                StockPricelistDescription,
                ContractStockListDescription,
                ContractStockPricelistDescription
            ];
        }
    }
}
