/*
 * Wraps coefficient sets as an IImportExport payload with an optional coefficient list;
 * CoefficientSets is required and must be non-null when read.
 */
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.ImportExportData;

public class ImportExportCoefficientSets : IImportExport
{
    [JsonProperty(Required = Required.Always)]
    public List<ImportExportCoefficientSet>? CoefficientSets { get; set; }

    public List<ImportExportCoefficient>? Coefficients { get; set; }
}
