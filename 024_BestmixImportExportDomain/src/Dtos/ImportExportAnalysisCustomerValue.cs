namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A nutrient value that holds for one customer.
/// </summary>
public class ImportExportAnalysisCustomerValue : ImportExportAnalysisValue
{
    public string CustomerCode { get; set; }
}
