/*
 * Marks one parameter in table data, with an IsReadOnly flag that stays false when absent.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportTableDataValue
{
    [JsonProperty(Required = Required.Always)]
    public string ParameterCode { get; set; }
    public bool IsReadOnly { get; set; }
}
