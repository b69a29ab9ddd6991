/*
 * Sealed IImportExport payload of production orders; ProductionOrders is required and must be
 * non-null when read.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.ImportExportData;

public sealed class ImportExportProductionOrders : IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public List<ImportExportProductionOrder>? ProductionOrders { get; set; }
}
