/*
 * IImportExport payload of contracts; the Contracts list is required and must be non-null when
 * read.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.ImportExportData;

public class ImportExportContracts : IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public List<ImportExportContract>? Contracts { get; set; }
}
