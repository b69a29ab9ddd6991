/*
 * Carries a named set of coefficient values for import/export, with the same optional folder,
 * translated descriptions and audit stamps as a single coefficient.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportCoefficientSet: IImportExport, IHasImportExportAuditFields
{
    [JsonProperty(Required = Required.Always)]
    public string CoefficientSetCode { get; set; }
    public string FolderCode { get; set; }
    public List<ImportExportTranslation> Description { get; set; }
    public List<ImportExportTranslation> DescriptionExtended { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    /// <summary>
    /// Required.Always makes the list mandatory and non-null in the JSON, but an empty array still
    /// passes. Each entry is checked by its own attributes.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public List<ImportExportCoefficientValue> CoefficientValues { get; set; }
}
