/*
 * Visibility of one analysis grid column. The basis and concentrate flags are nullable, so they
 * can stay unset while IsVisible always has a value.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportTemplateAnalysisGridSettings
{
    [JsonProperty(Required = Required.Always)]
    public string ColumnName { get; set; }
    public bool IsVisible { get; set; }
    public bool? IsVisibleBasis { get; set; }
    public bool? IsVisibleConcentrate { get; set; }
}
