/*
 * Pairs a ration formula, required on read, with an optional sequence number inside a project.
 */
using Bestmix.ImportExport.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportRationProjectFormula
{
    public int? ProjectSequence { get; set; }
    [JsonProperty(Required = Required.Always)]
    public ImportExportRation Formula { get; set; }
}
