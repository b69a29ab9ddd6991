/*
 * Wraps the recipe of a multiblend formula; Recipe must be present and non-null when read.
 */
using Newtonsoft.Json;
using Bestmix.ImportExport.Domain.DomainObjects;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportRecipeMultiblendFormulaData
{
    [JsonProperty(Required = Required.Always)]
    public ImportExportFormulaDataRecipe Recipe { get; set; }
}
