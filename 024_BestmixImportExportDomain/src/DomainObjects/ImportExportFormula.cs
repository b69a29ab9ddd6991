/*
 * Carries one formula as a flat data object for import and export: header codes, audit stamps, a
 * floater link, calculation and loading-sheet settings, stored totals, and nested lists of values
 * and constraints. Its only logic is ChildKeys, which reads four of those nested lists and reduces
 * their material keys to one list without duplicates. ChildKeys is recomputed on every read, so it
 * reflects whatever the lists hold at that moment. Unlike the Description lists, the nested lists
 * start as null, and ChildKeys is written to tolerate that.
 */
namespace Bestmix.ImportExport.Domain.DomainObjects
{
    using System.Collections.Generic;
    using System;
    using System.Linq;
    using Bestmix.ImportExport.Domain.DomainInterfaces;
    using Bestmix.ImportExport.Domain.DomainObjects;
    using Bestmix.ImportExport.Domain.Dtos;
    using Newtonsoft.Json;

    public class ImportExportFormula : IImportExport, IHasImportExportFloater, IHasImportExportAuditFields
    {
        /// <summary>
        /// Getter-only and virtual with no initializer, so on this class it always returns null. A
        /// derived class must override it to supply a value, and there is no setter for a
        /// deserializer to fill.
        /// </summary>
        [ExcludeFromSchema]
        public virtual string Key { get; }

        public string WeightUnitCode { get; set; }
        public string PriceUnitCode { get; set; }
        public string PriceWeightUnitCode { get; set; }
        public string FolderCode { get; set; }
        /// <summary>
        /// Both translation lists start empty rather than null, so code that reads them on a
        /// freshly built instance needs no null check.
        /// </summary>
        public List<ImportExportTranslation> Description { get; set; } = new();
        public List<ImportExportTranslation> DescriptionExtended { get; set; } = new();
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public bool? ActiveVersion { get; set; }
        public string DomainSubTypeName { get; set; }
        public string LocationCode { get; set; }
        public string AnimalGroupCode { get; set; }
        public string AnimalTypeCode { get; set; }
        public string ProductGroupCode { get; set; }
        public string Memo { get; set; }
        public string IngredientPricelistCode { get; set; }
        public string IngredientPricelistCustomerCode { get; set; }
        public double? BatchWeight { get; set; }
        public string ReferenceNutrientCode { get; set; }
        public string ReferenceNutrientUnitCode { get; set; }
        public double? ReferenceNutrientValue { get; set; }
        /// <summary>
        /// A plain bool rather than bool?, so a missing value reads as false, not as unset; the
        /// recipe and template classes follow the same pattern.
        /// </summary>
        public bool OptimizeMinPricePerRefNutr { get; set; }
        public string ModelAnimalGroupName { get; set; }
        public int? Sequence { get; set; }
        public bool? AutocorrectHighestAmount { get; set; }

        // FormulaFloater
        public string FormulaFloaterCode { get; set; }
        /// <summary>
        /// These six floater properties match those on ImportExportFormulaDataRecipe, which also
        /// implements IHasImportExportFloater, so keep the two sets in step when changing either.
        /// </summary>
        public string FormulaFloaterCustomerCode { get; set; }
        public string FormulaFloaterSiteCode { get; set; }
        public int? FormulaFloaterVersion { get; set; }
        public string FormulaFloaterTypeName { get; set; }
        public bool? FormulaFloaterIsConcentrate { get; set; }

        public string ReportCustomerCode { get; set; }

        // Calculation
        public string CurrencyCode { get; set; }
        public double? ProductionCost { get; set; }
        public double? Margin { get; set; }
        public double? AddedCost { get; set; }

        public string CompositionStateName { get; set; }

        // Loading sheet settings
        public string LoadingSheetCompositionByName { get; set; }
        public double? LoadingSheetAmountFed { get; set; }
        public double? LoadingSheetRefusal { get; set; }
        public int? LoadingSheetNumberOfAnimals { get; set; }
        public int? LoadingSheetNumberOfAnimalsFrom { get; set; }
        public int? LoadingSheetNumberOfAnimalsTill { get; set; }
        public int? LoadingSheetNumberOfAnimalsStep { get; set; }
        public double? LoadingSheetBatchWeight { get; set; }
        public double? LoadingSheetBatchWeightFrom { get; set; }
        public double? LoadingSheetBatchWeightTill { get; set; }
        public double? LoadingSheetBatchWeightStep { get; set; }
        public bool? LoadingSheetPrintAmounts { get; set; }
        public bool? LoadingSheetPrintAccumulatedAmounts { get; set; }
        public bool? LoadingSheetPrintTotals { get; set; }

        // Calculated from Composition
        public double? OverlayPrice { get; set; }
        public double? TotalPrice { get; set; }
        public double? TotalWeight { get; set; }
        public double? TotalPercentage { get; set; }
        public double? PricePerRefNutr { get; set; }
        public double? Price { get; set; }

        /// <summary>
        /// These eleven lists have no initializer and stay null until assigned, unlike the
        /// Description lists above.
        /// </summary>
        public List<ImportExportParameterValue> ParameterValues { get; set; }
        public List<ImportExportAnalysisValue> Analysis { get; set; }
        public List<ImportExportCompositionValue> Composition { get; set; }
        public List<ImportExportMaterialConstraint> MaterialConstraints { get; set; }
        public List<ImportExportNutrientConstraint> NutrientConstraints { get; set; }
        public List<ImportExportExternalMaterialConstraint> ExternalMaterialConstraints { get; set; }
        public List<ImportExportMaterialInfo> MaterialInfos { get; set; }
        public List<ImportExportConcentrateRatioConstraint> ConcentrateRatioConstraints { get; set; }
        public List<ImportExportConsolidatedMaterialConstraint> ConsolidatedMaterialConstraints { get; set; }
        public List<ImportExportInternalMaterialConstraint> InternalMaterialConstraints { get; set; }
        public List<ImportExportMainMaterialConstraint> MainMaterialConstraints { get; set; }

        /// <summary>
        /// JsonIgnore keeps this out of Newtonsoft serialization. It merges Composition,
        /// MaterialConstraints, MainMaterialConstraints and MaterialInfos in that order, treats a
        /// null list as empty, drops null keys and removes duplicates with ordinal string equality.
        /// For example, Composition keys A and B, MaterialConstraints keys B and null, and the
        /// other two lists null yield [A, B]. The remaining constraint lists are not included. All
        /// four element types must implement IHasImportExportMaterial for the array to compile.
        /// </summary>
        [JsonIgnore]
        public List<string> ChildKeys => new IEnumerable<IHasImportExportMaterial>[]
            {
                Composition, MaterialConstraints, MainMaterialConstraints, MaterialInfos
            }
            .SelectMany(list => list ?? Enumerable.Empty<IHasImportExportMaterial>())
            .Select(x => x.Key)
            .Where(x => x != null)
            .Distinct()
            .ToList();
    }
}
