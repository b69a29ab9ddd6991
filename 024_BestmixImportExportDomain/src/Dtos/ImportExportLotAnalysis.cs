namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// The analysis of a lot used in a production order.
/// </summary>
public class ImportExportLotAnalysis
{
    public string LotCode { get; set; }
    public string LotSiteCode { get; set; }
    public string StorageBin { get; set; }
    public string StorageLocation { get; set; }
    public List<ImportExportAnalysisValue> Analysis { get; set; } = new();
}
