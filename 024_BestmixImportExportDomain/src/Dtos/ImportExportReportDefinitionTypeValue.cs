/*
 * Records whether a report definition type property, named by string, is selected; Selected reads
 * false when absent.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportReportDefinitionTypeValue
{
    [JsonProperty(Required = Required.Always)]
    public string ReportDefinitionTypePropertyName { get; set; }
    public bool Selected { get; set; }
}
