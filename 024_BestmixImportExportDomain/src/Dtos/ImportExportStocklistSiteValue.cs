/*
 * Stock list value for one ingredient; only IngredientCode is required, while site and value may
 * be absent.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportStocklistSiteValue
{
    [JsonProperty(Required = Required.Always)]
    public string IngredientCode { get; set; }
    public string IngredientCustomerCode { get; set; }
    public string SiteCode { get; set; }
    public double? Value { get; set; }
}
