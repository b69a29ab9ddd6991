/*
 * One selected code in a report definition, ordered by an integer Sequence.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportReportDefinitionSelectionValue
{
    [JsonProperty(Required = Required.Always)]
    public string Code { get; set; }
    public int Sequence { get; set; }
}
