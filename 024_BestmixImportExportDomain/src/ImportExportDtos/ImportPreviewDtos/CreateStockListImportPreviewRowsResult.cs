/*
 * Result of preparing a stock list import preview: log and success from an ImportResult, the temp
 * store ids, per-site stock list values, and imported ingredient ids keyed by a string per site
 * stock list.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.ImportExport;

namespace Bestmix.ImportExport.Domain.ImportExportDtos.ImportPreviewDtos;

public class CreateStockListImportPreviewRowsResult : ImportResult, IImportPreviewResult
{
    public CreateStockListImportPreviewRowsResult()
    {
    }

    public CreateStockListImportPreviewRowsResult(ImportResult importResult, List<int> tempStoreIds, List<StocklistSiteValues> stockListsSiteValues,
        Dictionary<string, List<int>> importedIngredients)
    {
        Log = importResult.Log;
        Success = importResult.Success;

        TempStoreIds = tempStoreIds;
        StockListsSiteValues = stockListsSiteValues;
        ImportedIngredientsBySiteStocklist = importedIngredients;
    }

    public List<int>? TempStoreIds { get; set; }
    public List<StocklistSiteValues>? StockListsSiteValues { get; set; }
    public List<ImportStockListPreviewRow> ImportStockListPreviewRows { get; set; } = [];

    /// <summary>
    /// Starts as an empty dictionary, so it is not null after parameterless construction unless
    /// null is assigned.
    /// </summary>
    public Dictionary<string, List<int>> ImportedIngredientsBySiteStocklist { get; set; } = [];
}
