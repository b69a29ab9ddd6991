/*
 * Visibility of one tab, named by a required TabName, and whether it is the default tab.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportTemplateTabSettings
{
    [JsonProperty(Required = Required.Always)]
    public string TabName { get; set; }
    public bool IsVisible { get; set; }
    public bool IsDefault { get; set; }
}
