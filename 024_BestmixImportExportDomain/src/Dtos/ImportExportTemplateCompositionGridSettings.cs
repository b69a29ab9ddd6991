/*
 * Visibility of one composition grid column, named by a ColumnName that is required on read.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportTemplateCompositionGridSettings
{
    [JsonProperty(Required = Required.Always)]
    public string ColumnName { get; set; }
    public bool IsVisible { get; set; }
}
