/*
 * Describes one parameter: code, folder, descriptions, audit stamps, unit and currency, equation
 * and expressions, a single Value, and lists of field-list values, report definition types and
 * table data. The lists start empty, but the single Value does not.
 */
namespace Bestmix.ImportExport.Domain.DomainObjects
{
    using System;
    using System.Collections.Generic;
    using Bestmix.ImportExport.Domain.DomainInterfaces;
    using Bestmix.ImportExport.Domain.DomainObjects;
    using Bestmix.ImportExport.Domain.Dtos;
    using Newtonsoft.Json;

    public class ImportExportParameter: IImportExport, IHasImportExportAuditFields
    {
        /// <summary>
        /// ParameterCode, DomainSubTypeName and EquationCode are Required.Always, so Newtonsoft
        /// deserialization throws if any of them is missing or null.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string ParameterCode { get; set; }
        public string FolderCode { get; set; }
        public List<ImportExportTranslation> Description { get; set; } = new();
        public List<ImportExportTranslation> DescriptionExtended { get; set; } = new();
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string UnitTypeName { get; set; }
        public string UnitCode { get; set; }
        public string CurrencyCode { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string DomainSubTypeName { get; set; }
        /// <summary>
        /// The explicit false initializers match the bool default, so a missing flag reads as
        /// false.
        /// </summary>
        public bool IsReportParameter { get; set; } = false;
        public bool HasFixedNumberOfRows { get; set; } = false;
        [JsonProperty(Required = Required.Always)]
        public string EquationCode { get; set; }
        public string Expressions { get; set; }
        /// <summary>
        /// Unlike the lists below, Value has no initializer and stays null unless the input or
        /// caller sets it.
        /// </summary>
        public ImportExportParameterValue Value { get; set; }
        public List<ImportExportParameterFieldListValue> ListValues { get; set; } = new();
        public List<ImportExportReportDefinitionTypeValue> ReportDefinitionTypes { get; set; } = new();
        public List<ImportExportTableDataValue> TableData { get; set; } = new();

        /// <summary>
        /// Same null handling as on ImportExportNutrient: the property is omitted from output when
        /// null, and a JSON null leaves it unset.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AnalysisMethodCode { get; set; }
    }
}
