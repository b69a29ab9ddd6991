namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A text in one data language, by the language's id.
/// </summary>
public class ImportExportLocale
{
    public int Id { get; set; }
    public string Text { get; set; }
}
