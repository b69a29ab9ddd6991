/*
 * IImportExport payload of report definitions with an optional Library list; ReportDefinitions is
 * required and must be non-null when read.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.ImportExportData;

public class ImportExportReportDefinitions : IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public List<ImportExportReportDefinition>? ReportDefinitions { get; set; }

    public List<ImportExportLibrary>? Library { get; set; }
}
