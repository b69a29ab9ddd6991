/*
 * Report definition record with descriptions and audit fields. Code, sub-type name and layout are
 * required, so deserialization fails when any of them is missing or null.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportReportDefinition : IImportExport, IHasImportExportAuditFields
{
    [JsonProperty(Required = Required.Always)]
    public string ReportDefinitionCode { get; set; }
    public string FolderCode { get; set; }
    public List<ImportExportTranslation> Description { get; set; }
    public List<ImportExportTranslation> DescriptionExtended { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string DomainSubTypeName { get; set; }

    /// <summary>
    /// The whole layout is held as a single string.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string ReportLayout { get; set; }
}
