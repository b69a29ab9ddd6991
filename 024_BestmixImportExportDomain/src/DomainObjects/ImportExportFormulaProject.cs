/*
 * Abstract base holding the shared fields of a formula project for import and export: units,
 * folder, descriptions, audit stamps, pricelist and animal codes, memo, and lists of parameter
 * values, materials and dimensions. It has no required properties and no logic.
 */
namespace Bestmix.ImportExport.Domain.DomainObjects
{
    using System.Collections.Generic;
    using System;
    using Bestmix.ImportExport.Domain.DomainInterfaces;

    using Bestmix.ImportExport.Domain.DomainObjects;
    using Dtos;

    /// <summary>
    /// Because the class is abstract, it cannot be instantiated directly, so a deserializer needs a
    /// concrete derived type to target.
    /// </summary>
    public abstract class ImportExportFormulaProject: IImportExport, IHasImportExportAuditFields
    {
        public string WeightUnitCode { get; set; }
        public string PriceUnitCode { get; set; }
        public string PriceWeightUnitCode { get; set; }
        public string FolderCode { get; set; }
        public List<ImportExportTranslation> Description { get; set; } = new();
        public List<ImportExportTranslation> DescriptionExtended { get; set; } = new();
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string AnimalTypeCode { get; set; }
        public string IngredientPricelistCode { get; set; }
        public string IngredientPricelistCustomerCode { get; set; }
        public string LocationCode { get; set; }
        public string AnimalGroupCode { get; set; }
        public double? BatchWeight { get; set; }
        public string DomainSubTypeName { get; set; }
        public string ReportCustomerCode { get; set; }
        public string Memo { get; set; }
        /// <summary>
        /// All three nested lists start empty rather than null, unlike the matching ParameterValues
        /// list on ImportExportFormula.
        /// </summary>
        public List<ImportExportParameterValue> ParameterValues { get; set; } = new();
        public List<ImportExportFormulaProjectMaterial> Materials { get; set; } = new();
        public List<ImportExportFormulaProjectDimension> Dimensions { get; set; } = new();
    }
}
