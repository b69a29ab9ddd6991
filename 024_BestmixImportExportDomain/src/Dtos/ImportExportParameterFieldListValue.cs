namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A field list entry chosen as a parameter value: its code and its value as text, number or translations.
/// </summary>
public class ImportExportParameterFieldListValue
{
    public string FieldListCode { get; set; }
    public string Value { get; set; }
    public double? NumericValue { get; set; }
    public List<ImportExportTranslation> DescriptionValue { get; set; }
}
