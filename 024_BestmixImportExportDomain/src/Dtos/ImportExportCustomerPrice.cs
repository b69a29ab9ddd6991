namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// An ingredient price bound to a customer.
/// </summary>
public class ImportExportCustomerPrice : ImportExportIngredientPrice
{
    public string CustomerCode { get; set; }
}
