using Bestmix.ImportExport.Domain.DomainInterfaces;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

/// <summary>
/// Pairs a required entity code with an integer Sequence, as used for a compendium rule's
/// Libraries; Sequence stays 0 when absent from the JSON.
/// </summary>
public class ImportExportEntityCodeWithSequence :IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public string Code { get; set; }
    public int Sequence { get; set; }
}
