/*
 * A single tag string, which must be present and non-null when read.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportTag
{
    [JsonProperty(Required = Required.Always)]
    public string Tag { get; set; }
}
