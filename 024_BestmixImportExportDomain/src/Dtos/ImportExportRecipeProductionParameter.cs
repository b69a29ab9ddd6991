/*
 * Production parameter for a recipe at one site: a required SiteCode and a nullable availability
 * flag.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportRecipeProductionParameter : IHasImportExportProductionParameters
{
    [JsonProperty(Required = Required.Always)]
    public string SiteCode { get; set; }
    public bool? Availability { get; set; }
}
