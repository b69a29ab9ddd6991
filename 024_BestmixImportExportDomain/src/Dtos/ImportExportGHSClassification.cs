namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// One GHS label phrase, by code and type.
/// </summary>
public class ImportExportGHSClassification
{
    public string Code { get; set; }
    public string Type { get; set; }
}
