namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// The GHS data of a product: its unique formula identifier and its label phrases.
/// </summary>
public class ImportExportGHS
{
    public string UniqueFormulaIdentifier { get; set; }
    public List<ImportExportGHSClassification> Classification { get; set; }
}
