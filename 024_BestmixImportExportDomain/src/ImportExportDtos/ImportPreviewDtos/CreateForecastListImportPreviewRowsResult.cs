/*
 * Result of preparing a forecast list import preview. It copies log and success from an
 * ImportResult, then holds the temp store ids, the forecast lists, and imported recipe ids keyed
 * by forecast id. The preview rows start as an empty list with either constructor; with the empty
 * constructor everything else stays null.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.ImportExport;

namespace Bestmix.ImportExport.Domain.ImportExportDtos.ImportPreviewDtos;

public class CreateForecastListImportPreviewRowsResult : ImportResult, IImportPreviewResult
{
    public CreateForecastListImportPreviewRowsResult()
    {
    }

    public CreateForecastListImportPreviewRowsResult(ImportResult importResult, List<int> tempStoreIds, List<ForecastList> forecastLists,
        Dictionary<int, List<int>> importedRecipes)
    {
        // Log is copied by reference, so this result shares the source result's sequence.
        Log = importResult.Log;
        Success = importResult.Success;
        TempStoreIds = tempStoreIds;
        ForecastLists = forecastLists;
        ImportedRecipesByForecastId = importedRecipes;
    }

    public List<int>? TempStoreIds { get; set; }
    public List<ForecastList>? ForecastLists { get; set; }
    public List<ImportForecastListPreviewRow> ImportForecastListPreviewRows { get; set; } = [];
    public Dictionary<int, List<int>>? ImportedRecipesByForecastId { get; set; }
}
