/*
 * Maps one stored formula row onto a Formula domain object. Scalar columns are plain properties,
 * and structured data sits in string columns holding JSON. HydrateDomainObject copies every column
 * in the Database Columns region onto a caller-supplied Formula, parsing each JSON column with
 * FromJson. When such a column is null, it substitutes a new instance of the target type.
 * IngredientPricelistId works out the effective price list from the formula's own list and an
 * override. The class is abstract, so rows come from subclasses.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public abstract class FormulaRowModel : IFormulaRow
    {
        #region Database Columns

        //-----------------
        // DomainObject 
        //-----------------
        public int Id { get; set; }
        public string Ts { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }

        //------------
        // Formula Row
        //------------
        public string Code { get; set; }

        public int FolderId { get; set; }
        public int SiteId { get; set; }
        public int CustomerId { get; set; }
        public int AnimalTypeId { get; set; }

        /// <summary>
        /// Nullable numeric columns such as BatchWeight pass through to the Formula unchanged, null
        /// included.
        /// </summary>
        public double? BatchWeight { get; set; }
        public string DescriptionJson { get; set; }
        public string ExtendedDescriptionJson { get; set; }
        public string FormulaParameterValuesJson { get; set; }
        public string FormulaNutrientConstraintsJson { get; set; }
        public string FormulaCompositionJson { get; set; }

        /// <summary>
        /// Excluded from Json.NET serialization by JsonIgnore. HydrateDomainObject does not read
        /// this property; it parses FormulaCompositionJson instead, so a value set here does not
        /// reach the Formula.
        /// </summary>
        [JsonIgnore]
        public CompositionValueCollection Composition { get; set; }

        public string FormulaMaterialConstraintsJson { get; set; }

        /// <summary>
        /// Also JsonIgnore'd. Hydration builds FormulaMaterialConstraints from
        /// FormulaMaterialConstraintsJson, not from this property.
        /// </summary>
        [JsonIgnore]
        public MaterialConstraintCollection MaterialConstraints { get; set; }

        /// <summary>
        /// The formula's own ingredient price list. IngredientPricelistIdOverride, when set to a
        /// non-zero value, takes precedence over it in IngredientPricelistId.
        /// </summary>
        public int? FormulaIngredientPricelistId { get; set; }
        public int? IngredientPricelistIdOverride { get; set; }

        /// <summary>
        /// Effective price list: an override of 0 forces null, a null override falls back to the
        /// formula's list, and any other override wins. With a formula list of 3, override 7 gives
        /// 7, override null gives 3, and override 0 gives null. Being computed, it is not
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public int? IngredientPricelistId => IngredientPricelistIdOverride == 0
            ? (int?)null
            : IngredientPricelistIdOverride ?? FormulaIngredientPricelistId;

        public string FormulaAnalysisValuesJson { get; set; }
        public string VersionInformationJson { get; set; }
        public int Version { get; set; }
        public string DomainSubTypeName { get; set; }
        public int TemplateId { get; set; }
        public string LocationCode { get; set; }
        public string AnimalGroupCode { get; set; }
        public bool ActiveVersion { get; set; }
        public int? ReferenceNutrientId { get; set; }
        public double? ReferenceNutrientValue { get; set; }
        public bool OptimizeMinPricePerRefNutr { get; set; }
        public string Memo { get; set; }
        public string ModelAnimalGroupName { get; set; }
        public string FormulaConsolidatedMaterialConstraintsJson { get; set; }
        public int? FormulaFloaterId { get; set; }
        public string FormulaFloaterTypeName { get; set; }
        public string FormulaMaterialInfosJson { get; set; }
        public int? Sequence { get; set; }
        public string FormulaMaterialExternalConstraintsJson { get; set; }
        public string FormulaMaterialInternalConstraintsJson { get; set; }
        public int? ReportCustomerId { get; set; }
        public double? OverlayPrice { get; set; }
        public bool FormulaFloaterIsConcentrate { get; set; }
        public int? CurrencyId { get; set; }
        public double? ProductionCost { get; set; }
        public double? Margin { get; set; }
        public double? AddedCost { get; set; }
        public string FormulaMainMaterialConstraintsJson { get; set; }
        public bool AutocorrectHighestAmount { get; set; }
        public double? InclusionRate { get; set; }
        public double? InclusionRateDM { get; set; }
        public double? Evaporation { get; set; }
        public string EvaporationMethodName { get; set; }
        public double? EvaporationTill { get; set; }
        public bool BlockedRecipe { get; set; }
        public string ConsolidatedCompositionJson { get; set; }
        public bool FormulaSwingUseConstraints { get; set; }
        public string LibraryValuesJson { get; set; }
        public string LinkValuesJson { get; set; }
        public int? SwingPeriod { get; set; }
        public bool Premix { get; set; }
        public int? StatusId { get; set; }
        public string FormulaAnalysisRemarkJson { get; set; }
        public string FormulaCompositionRemarkJson { get; set; }

        public string FormulaMaterialExternalValuesJson { get; set; }

        #endregion

        /// <summary>
        /// Fills the given Formula in place from this row; formula must not be null, since its
        /// properties are assigned directly. Each assignment replaces the previous value on the
        /// Formula. Several targets are named differently from their columns: for example,
        /// FormulaAnalysisValuesJson feeds FormulaAnalysis and
        /// FormulaMaterialExternalConstraintsJson feeds FormulaExternalMaterialConstraints.
        /// </summary>
        public void HydrateDomainObject(Formula formula)
        {
            formula.Id = Id;
            formula.Ts = Ts;
            formula.CreatedOn = CreatedOn;
            formula.CreatedBy = CreatedBy;
            formula.ModifiedOn = ModifiedOn;
            formula.ModifiedBy = ModifiedBy;
            formula.Code = Code;
            formula.FolderId = FolderId;
            formula.SiteId = SiteId;
            formula.CustomerId = CustomerId;
            formula.AnimalTypeId = AnimalTypeId;

            // Both price list columns are copied raw, so the Formula receives the override as
            // stored, including 0. The effective-list rule of IngredientPricelistId is not applied
            // here.
            formula.FormulaIngredientPricelistId = FormulaIngredientPricelistId;
            formula.IngredientPricelistIdOverride = IngredientPricelistIdOverride;

            formula.BatchWeight = BatchWeight;
            // Every JSON column follows this pattern: a null column yields a freshly constructed
            // object instead of a null member. Any non-null string, an empty one included, is
            // handed to FromJson.
            formula.Description = DescriptionJson == null
                ? new MultiLanguageText()
                : DescriptionJson.FromJson<MultiLanguageText>();
            formula.ExtendedDescription = ExtendedDescriptionJson == null
                ? new MultiLanguageText()
                : ExtendedDescriptionJson.FromJson<MultiLanguageText>();
            formula.FormulaParameterValues = FormulaParameterValuesJson == null
                ? new ParameterValueCollection()
                : FormulaParameterValuesJson.FromJson<ParameterValueCollection>();
            formula.FormulaMaterialConstraints = FormulaMaterialConstraintsJson == null
                ? new MaterialConstraintCollection()
                : FormulaMaterialConstraintsJson.FromJson<MaterialConstraintCollection>();
            formula.FormulaNutrientConstraints = FormulaNutrientConstraintsJson == null
                ? new NutrientConstraintCollection()
                : FormulaNutrientConstraintsJson.FromJson<NutrientConstraintCollection>();
            formula.FormulaComposition = FormulaCompositionJson == null
                ? new CompositionValueCollection()
                : FormulaCompositionJson.FromJson<CompositionValueCollection>();
            formula.FormulaAnalysis = FormulaAnalysisValuesJson == null
                    ? new AnalysisValueCollection()
                    : FormulaAnalysisValuesJson.FromJson<AnalysisValueCollection>();
            // Runs after FormulaAnalysis is assigned, so it works on whichever collection was
            // chosen above. Each value's ValueOnProduct is set from its CalculatedValue; for
            // example, a stored CalculatedValue of 12.5 makes ValueOnProduct 12.5.
            formula.FormulaAnalysis.ForEach(x => x.ValueOnProduct = x.CalculatedValue);
            formula.VersionInformation = VersionInformationJson == null
                ? new MultiLanguageText()
                : VersionInformationJson.FromJson<MultiLanguageText>();
            formula.Version = Version;
            formula.DomainSubTypeName = DomainSubTypeName;
            formula.TemplateId = TemplateId;
            formula.LocationCode = LocationCode;
            formula.AnimalGroupCode = AnimalGroupCode;
            formula.ActiveVersion = ActiveVersion;
            formula.ReferenceNutrientId = ReferenceNutrientId;
            formula.ReferenceNutrientValue = ReferenceNutrientValue;
            formula.OptimizeMinPricePerRefNutr = OptimizeMinPricePerRefNutr;
            formula.Memo = Memo;
            formula.ModelAnimalGroupName = ModelAnimalGroupName;
            formula.FormulaConsolidatedMaterialConstraints = FormulaConsolidatedMaterialConstraintsJson == null
                ? new ConsolidatedMaterialConstraintCollection()
                : FormulaConsolidatedMaterialConstraintsJson.FromJson<ConsolidatedMaterialConstraintCollection>();
            formula.FormulaFloaterId = FormulaFloaterId;
            formula.FormulaFloaterTypeName = FormulaFloaterTypeName;
            formula.FormulaMaterialInfos = FormulaMaterialInfosJson == null
                ? new MaterialInfoCollection()
                : FormulaMaterialInfosJson.FromJson<MaterialInfoCollection>();
            formula.Sequence = Sequence;
            formula.FormulaExternalMaterialConstraints = FormulaMaterialExternalConstraintsJson == null
                ? new ExternalMaterialConstraintCollection()
                : FormulaMaterialExternalConstraintsJson.FromJson<ExternalMaterialConstraintCollection>();
            formula.FormulaInternalMaterialConstraints = FormulaMaterialInternalConstraintsJson == null
                ? new InternalMaterialConstraintCollection()
                : FormulaMaterialInternalConstraintsJson.FromJson<InternalMaterialConstraintCollection>();
            formula.ReportCustomerId = ReportCustomerId;
            formula.OverlayPrice = OverlayPrice;
            formula.FormulaFloaterIsConcentrate = FormulaFloaterIsConcentrate;
            formula.CurrencyId = CurrencyId;
            formula.ProductionCost = ProductionCost;
            formula.Margin = Margin;
            formula.AddedCost = AddedCost;
            formula.FormulaMainMaterialConstraints = FormulaMainMaterialConstraintsJson == null
                ? new MainMaterialConstraintCollection()
                : FormulaMainMaterialConstraintsJson.FromJson<MainMaterialConstraintCollection>();
            formula.AutocorrectHighestAmount = AutocorrectHighestAmount;
            formula.InclusionRate = InclusionRate;
            formula.InclusionRateDM = InclusionRateDM;
            formula.Evaporation = Evaporation;
            formula.EvaporationMethodName = EvaporationMethodName;
            formula.EvaporationTill = EvaporationTill;
            formula.BlockedRecipe = BlockedRecipe;
            // ConsolidatedComposition is a single object rather than a collection, but the same
            // null fallback applies.
            formula.ConsolidatedComposition = ConsolidatedCompositionJson == null
                ? new ConsolidatedComposition()
                : ConsolidatedCompositionJson.FromJson<ConsolidatedComposition>();
            formula.FormulaSwingUseConstraints = FormulaSwingUseConstraints;
            formula.LibraryValues = LibraryValuesJson == null
                ? new LibraryValueCollection()
                : LibraryValuesJson.FromJson<LibraryValueCollection>();
            formula.LinkValues = LinkValuesJson == null
                ? new LinkValueCollection()
                : LinkValuesJson.FromJson<LinkValueCollection>();
            formula.SwingPeriod = SwingPeriod;
            formula.Premix = Premix;
            formula.StatusId = StatusId;
            formula.FormulaAnalysisRemark = FormulaAnalysisRemarkJson == null
                ? new AnalysisRemarkValueCollection()
                : FormulaAnalysisRemarkJson.FromJson<AnalysisRemarkValueCollection>();
            formula.FormulaCompositionRemark = FormulaCompositionRemarkJson == null
                ? new CompositionRemarkValueCollection()
                : FormulaCompositionRemarkJson.FromJson<CompositionRemarkValueCollection>();
            // A new column reaches the Formula only if both the row property and the Formula
            // property exist and are joined in this method. Here the column
            // FormulaMaterialExternalValuesJson lands on FormulaExternalMaterialValues.
            formula.FormulaExternalMaterialValues = FormulaMaterialExternalValuesJson == null
                ? new ExternalMaterialValueCollection()
                : FormulaMaterialExternalValuesJson.FromJson<ExternalMaterialValueCollection>();
        }
    }
}
