/*
 * Pairs a recipe formula, required on read, with an optional sequence number inside a project.
 */
using Newtonsoft.Json;
using Bestmix.ImportExport.Domain.DomainObjects;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportRecipeProjectFormula
{
    public int? ProjectSequence { get; set; }
    [JsonProperty(Required = Required.Always)]
    public ImportExportRecipe Formula { get; set; }
}
