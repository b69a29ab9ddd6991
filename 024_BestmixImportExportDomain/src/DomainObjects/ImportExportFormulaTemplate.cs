/*
 * Abstract base for a formula template: audit stamps, descriptions, folder and animal type, batch
 * weight and reference-nutrient settings, four equation codes, display flags, and five selection
 * and extra-information lists that all start empty. It has no required properties and no behaviour
 * beyond holding values.
 */
namespace Bestmix.ImportExport.Domain.DomainObjects
{
    using System;
    using System.Collections.Generic;
    using Bestmix.ImportExport.Domain.DomainInterfaces;
    using Bestmix.ImportExport.Domain.DomainObjects;
    using Bestmix.ImportExport.Domain.Dtos;

    /// <summary>
    /// Abstract, so only derived types can be created or deserialized.
    /// </summary>
    public abstract class ImportExportFormulaTemplate : IImportExport, IHasImportExportAuditFields
    {
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public List<ImportExportTranslation> Description { get; set; } = new();
        public List<ImportExportTranslation> DescriptionExtended { get; set; } = new();
        public string FolderCode { get; set; }
        public string DomainSubTypeName { get; set; }
        public string AnimalTypeCode { get; set; }
        public string IngredientPricelistCode { get; set; }
        public double? BatchWeight { get; set; }
        public string WeightUnitCode { get; set; }
        public string ReferenceNutrientCode { get; set; }
        public string ReferenceNutrientUnitCode { get; set; }
        public double? ReferenceNutrientValue { get; set; }
        /// <summary>
        /// OptimizeMinPricePerRefNutr, SetReferenceWhenOpening and ShowDisplayUnitOnTop are plain
        /// bools that default to false when absent, while AutocorrectHighestAmount is bool? and can
        /// stay null.
        /// </summary>
        public bool OptimizeMinPricePerRefNutr { get; set; }
        public string ModelAnimalGroupName { get; set; }
        /// <summary>
        /// The four equation codes are independent strings, and none of them is required here.
        /// </summary>
        public string RequirementsEquationCode { get; set; }
        public string EvaluationEquationCode { get; set; }
        public string FinancialEquationCode { get; set; }
        public string OptimizationEquationCode { get; set; }
        public bool SetReferenceWhenOpening { get; set; }
        public bool? AutocorrectHighestAmount { get; set; }
        public bool ShowDisplayUnitOnTop { get; set; }
        public List<ImportExportParameterSelectionValue> ParameterSelections { get; set; } = new();
        public List<ImportExportReportDefinitionSelectionValue> ReportDefinitionSelections { get; set; } = new();
        public List<ImportExportExtraGeneralParameterInformationValue> ExtraGeneralParameterInformationValues { get; set; } = new();
        public List<ImportExportExtraNutrientInformationValue> ExtraNutrientInformationValues { get; set; } = new();
        public List<ImportExportExtraParameterInformationValue> ExtraParameterInformationValues { get; set; } = new();
    }
}
