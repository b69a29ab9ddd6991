/*
 * Holds one lookup table: a required code, folder, descriptions, audit stamps, the codes of its
 * input and result parameters, and nested nutrient constraints and parameter-value rows. All of
 * its lists start empty.
 */
namespace Bestmix.ImportExport.Domain.DomainObjects
{
    using System;
    using System.Collections.Generic;
    using Bestmix.ImportExport.Domain.DomainInterfaces;
    using Bestmix.ImportExport.Domain.DomainObjects;
    using Bestmix.ImportExport.Domain.Dtos;
    using Newtonsoft.Json;

    public class ImportExportLookupTable: IImportExport, IHasImportExportAuditFields
    {
        [JsonProperty(Required = Required.Always)]
        public string LookupTableCode { get; set; }
        public string FolderCode { get; set; }
        public List<ImportExportTranslation> Description { get; set; } = new();
        public List<ImportExportTranslation> DescriptionExtended { get; set; } = new();
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// Input and result parameters are referenced by code only, as plain strings, not as nested
        /// parameter objects.
        /// </summary>
        public List<string> InputParameterCodes { get; set; } = new();

        public List<string> ResultParameterCodes { get; set; } = new();
        public List<ImportExportLookupTableNutrientConstraint> NutrientConstraints { get; set; } = new();
        public List<ImportExportLookupTableParameterValues> ParameterValues { get; set; } = new();
    }
}
