/*
 * Describes one nutrient: code, folder, descriptions, audit stamps, unit type, recalculation
 * flags, equation and expression strings, analysis method, fixed text and sequence. It only holds
 * values.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects
{
    public class ImportExportNutrient: IImportExport, IHasImportExportAuditFields
    {
        /// <summary>
        /// NutrientCode, DomainSubTypeName and EquationCode must all be present and non-null when
        /// deserializing with Newtonsoft.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string NutrientCode { get; set; }
        public string FolderCode { get; set; }
        public List<ImportExportTranslation> Description { get; set; } = new();
        public List<ImportExportTranslation> DescriptionExtended { get; set; } = new();
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string UnitTypeName { get; set; }
        public bool? RecalculateDryMatter { get; set; }
        public bool? RecalculateInEndProduct { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string DomainSubTypeName { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string EquationCode { get; set; }
        public string FixedExpressions { get; set; }
        public string UserExpressions { get; set; }
        /// <summary>
        /// NullValueHandling.Ignore leaves this property out of serialized JSON when it is null,
        /// and on deserialization a JSON null is skipped rather than assigned.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AnalysisMethodCode { get; set; }
        public string Memo { get; set; }
        public bool? IsInverse { get; set; }
        public List<ImportExportTranslation> FixedText { get; set; } = new();
        public int? Sequence { get; set; }
    }
}
