namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// One coefficient value of a coefficient set.
/// </summary>
public class ImportExportCoefficientValue
{
    public string CoefficientCode { get; set; }
    public double? Value { get; set; }
}
