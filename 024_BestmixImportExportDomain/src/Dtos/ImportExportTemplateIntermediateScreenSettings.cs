using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// Per-property settings for the intermediate screen: whether the property is visible when new,
/// visible when editing, and mandatory for the user.
/// </summary>
public class ImportExportTemplateIntermediateScreenSettings
{
    [JsonProperty(Required = Required.Always)]
    public string PropertyName { get; set; }
    public bool IsVisibleNew { get; set; }
    public bool IsVisibleEdit { get; set; }
    public bool IsUserMandatory { get; set; }
}
