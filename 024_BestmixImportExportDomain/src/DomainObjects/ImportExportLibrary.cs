/*
 * Plain data record that Json.NET fills on import and writes on export; the created and modified
 * fields meet IHasImportExportAuditFields.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects
{
    /// <summary>
    /// Library record; LibraryCode is required and every other field may be missing.
    /// </summary>
    public class ImportExportLibrary: IImportExport, IHasImportExportAuditFields
    {
        /// <summary>
        /// Required.Always makes Json.NET reject an explicit null as well as a missing property.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string LibraryCode { get; set; }
        public string FolderCode { get; set; }
        public string FieldListCode { get; set; }
        /// <summary>
        /// Starts as an empty list, so translations can be added without a null check.
        /// </summary>
        public List<ImportExportTranslation> Description { get; set; } = new();
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }
}
