/*
 * IImportExport payload of rations; Rations is required and must be non-null when read.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.ImportExportData;

public class ImportExportRations : IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public List<ImportExportRation>? Rations { get; set; }
}
