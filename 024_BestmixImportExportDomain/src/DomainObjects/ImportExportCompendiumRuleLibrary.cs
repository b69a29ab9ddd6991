/*
 * Holds a compendium rule library for import/export: its code, folder, field list code, translated
 * descriptions and text content, audit stamps and a free-text compendium type. Only LibraryCode
 * must be present and non-null when the JSON is read.
 */
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects;

public class ImportExportCompendiumRuleLibrary : IImportExport, IHasImportExportAuditFields
{
    [JsonProperty(Required = Required.Always)]
    public string LibraryCode { get; set; }
    public string FolderCode { get; set; }
    public string FieldListCode { get; set; }
    public List<ImportExportTranslation> Description { get; set; }
    public string CreatedBy { get; set; }
    public DateTime? CreatedOn { get; set; }
    public string ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public List<ImportExportTranslation> TextContent { get; set; }
    public string CompendiumType { get; set; }
}
