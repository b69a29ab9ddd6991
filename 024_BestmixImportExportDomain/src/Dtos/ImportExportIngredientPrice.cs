namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A price of an ingredient in a price list, with its limits.
/// </summary>
public class ImportExportIngredientPrice
{
    public string IngredientCode { get; set; }
    public string IngredientCustomerCode { get; set; }
    public double? Price { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
}
