namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A nutrient value that holds for one site.
/// </summary>
public class ImportExportAnalysisSiteValue : ImportExportAnalysisValue
{
    public string SiteCode { get; set; }
}
