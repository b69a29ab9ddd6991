namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A claim of a formula with its calculated status.
/// </summary>
public class ImportExportFormulaClaimValue
{
    public string ClaimCode { get; set; }
    public string ClaimDescription { get; set; }
    public string CalculatedStatus { get; set; }
}
