/*
 * Describes one ingredient for import and export: its codes, status, audit stamps, analysis and
 * price bases, enzyme and rehydration settings, and nested lists of analysis values, allergens,
 * claims, customer and site overlays, parameters, production parameters and declaration data.
 * Every list starts empty, and the class has no logic.
 */
using System;
using System.Collections.Generic;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;

namespace Bestmix.ImportExport.Domain.DomainObjects
{
    public class ImportExportIngredient: IImportExport, IHasImportExportAuditFields
    {
        /// <summary>
        /// IngredientCode, AnalysisBaseName and PriceBaseName are the only Required.Always
        /// properties, so Newtonsoft deserialization throws if any of them is missing or null;
        /// IngredientCustomerCode is optional.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string IngredientCode { get; set; }
        public string IngredientCustomerCode { get; set; }
        public string FolderCode { get; set; }
        public string StatusCode { get; set; }
        public DateTime? CreatedOn { get; set; }

        public string CreatedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
        public string CoefficientSetCode { get; set; }
        public string EquationCode { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string AnalysisBaseName { get; set; }
        [JsonProperty(Required = Required.Always)]
        public string PriceBaseName { get; set; }
        public int? Sequence { get; set; }
        public string Memo { get; set; }
        public string IngredientTemplateCode { get; set; }
        public bool? LockSiteAnalysis { get; set; }
        public bool? LockCustomerAnalysis { get; set; }
        public bool? SplitSource { get; set; }
        public string ReportCustomerCode { get; set; }
        public string EnzymeTypeName { get; set; }
        public string EnzymeUseIngredientCode { get; set; }
        public double? RehydrationFactor { get; set; }
        public double? RehydrationFactorNA { get; set; }
        public List<ImportExportTranslation> Description { get; set; } = new();
        public List<ImportExportTranslation> DescriptionExtended { get; set; } = new();
        public List<ImportExportAnalysisValue> Analysis { get; set; } = new();
        public List<ImportExportAllergenValue> Allergens { get; set; } = new();
        public List<ImportExportClaimValue> Claims { get; set; } = new();
        /// <summary>
        /// Customer and site overlays are separate lists with their own value types, kept alongside
        /// the base Analysis list rather than merged into it.
        /// </summary>
        public List<ImportExportAnalysisCustomerValue> CustomerOverlays { get; set; } = new();
        public List<ImportExportAnalysisSiteValue> SiteOverlays { get; set; } = new();
        public List<ImportExportParameterValue> ParameterValues { get; set; } = new();
        public List<ImportExportIngredientProductionParameter> ProductionParameters { get; set; } = new();
        public List<ImportExportDeclarationValue> Declaration { get; set; } = new();
        public List<ImportExportTranslation> FixedDeclarationText { get; set; } = new();
        /// <summary>
        /// DryMatterValue and DryMatterUnitCode are independent nullable fields, and nothing here
        /// keeps them set together.
        /// </summary>
        public double? DryMatterValue { get; set; }
        public string DryMatterUnitCode { get; set; }
    }
}
