namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// An allergen of a product with its calculated status.
/// </summary>
public class ImportExportAllergenValue
{
    public string AllergenCode { get; set; }
    public string AllergenDescription { get; set; }
    public string CalculatedStatus { get; set; }
}
