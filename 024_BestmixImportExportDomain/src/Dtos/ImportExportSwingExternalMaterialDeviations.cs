/*
 * Swing deviation for one external constraint: nullable lower and upper deviations, a deviation
 * type named by string, and an Active flag that reads false when absent.
 */
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.Dtos;

public class ImportExportSwingExternalMaterialDeviations
{
    [JsonProperty(Required = Required.Always)]
    public string ExternalConstraintCode { get; set; }
    public double? LowerDeviation { get; set; }
    public double? UpperDeviation { get; set; }
    public string DeviationType { get; set; }
    public bool Active { get; set; }
}
