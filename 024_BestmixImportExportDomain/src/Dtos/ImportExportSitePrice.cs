/*
 * Ingredient price extended with the site it applies to, which is required on read.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportSitePrice: ImportExportIngredientPrice
{
    [JsonProperty(Required = Required.Always)]
    public string SiteCode { get; set; }
}
