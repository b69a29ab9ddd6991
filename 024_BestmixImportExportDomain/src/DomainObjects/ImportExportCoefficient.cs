/*
 * Holds one coefficient as it is read from or written to an import/export JSON payload, linking it
 * to a unit and an equation by code. Newtonsoft deserialization fails unless CoefficientCode,
 * UnitCode and EquationCode are present and non-null. The folder, translated descriptions and
 * audit stamps are optional.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportCoefficient : IImportExport, IHasImportExportAuditFields
{
    [JsonProperty(Required = Required.Always)]
    public string CoefficientCode { get; set; }
    public string FolderCode { get; set; }
    public List<ImportExportTranslation> Description { get; set; }
    public List<ImportExportTranslation> DescriptionExtended { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    [JsonProperty(Required = Required.Always)]
    public string UnitCode { get; set; }
    [JsonProperty(Required = Required.Always)]
    public string EquationCode { get; set; }
}
