namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// One row of a table parameter, by its index.
/// </summary>
public class ImportExportParameterTableValue
{
    public int Index { get; set; }
    public List<ImportExportParameterValue> ParameterValues { get; set; }
}
