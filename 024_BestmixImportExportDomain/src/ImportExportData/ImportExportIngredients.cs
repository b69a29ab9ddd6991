/*
 * IImportExport payload of ingredients with an optional nutrient list; Ingredients is required and
 * must be non-null when read.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.ImportExportData;

public class ImportExportIngredients : IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public List<ImportExportIngredient>? Ingredients { get; set; }

    public List<ImportExportNutrient>? Nutrients { get; set; }
}
