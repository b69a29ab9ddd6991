/*
 * One description in one language; both the language code and the text must be present and
 * non-null on read.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportTranslation
{
    [JsonProperty(Required = Required.Always)]
    public string LanguageCode { get; set; }
    [JsonProperty(Required = Required.Always)]
    public string Description { get; set; }
}
