namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// The forecast amount of one formula at a site.
/// </summary>
public class ImportExportForecastValue
{
    public string FormulaCode { get; set; }
    public string FormulaSiteCode { get; set; }
    public string FormulaTypeName { get; set; }
    public double? Value { get; set; }
}
