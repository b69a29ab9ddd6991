/*
 * Holds one recipe database row as flat properties and turns it into a RecipeRowModel through
 * ToRowModel. Most properties are scalars or JSON text columns. The conversion copies most values
 * one to one, renaming several of them to Formula-prefixed targets, and turns the byte timestamp
 * into a decimal string. Of the JSON columns, it parses only the composition, the material
 * constraints and the servings into objects; the rest stay text. An optional Dimension decides
 * which composition and constraint columns are parsed and supplies a price list override, and
 * three nullable flags get fixed defaults on the way out.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// Flat row shape with one property per column, implementing IFullRowModel. It has no behaviour
    /// beyond the two computed domain-type properties and the single conversion to RecipeRowModel,
    /// so setting properties in any order before calling ToRowModel is enough.
    /// </summary>
    public class RecipeDbRowModel : IFullRowModel
	{
        /// <summary>
        /// Computed, not stored, so it is always the Recipe domain type whatever the row holds;
        /// JsonIgnore keeps it out of Newtonsoft.Json output and input.
        /// </summary>
        [JsonIgnore] public NorrorelDomainType DomainType => BestmixDomainType.Recipe;
        /// <summary>
        /// Derived from DomainType on every read, so it also never varies per row and is excluded
        /// from JSON.
        /// </summary>
        [JsonIgnore] public string DomainTypeName => DomainType.Name;

        public int Id { get; set; }
        public string Code { get; set; }
        public int FolderId { get; set; }
        public int SiteId { get; set; }
        public int CustomerId { get; set; }
        public int AnimalTypeId { get; set; }
        /// <summary>
        /// Passed to the row model as the same nullable value; null is not replaced by a default
        /// anywhere in this class.
        /// </summary>
        public double? BatchWeight { get; set; }
        /// <summary>
        /// Kept as raw JSON text; ToRowModel copies the string without parsing it, as it does for
        /// most of the Json-suffixed columns here.
        /// </summary>
        public string DescriptionJson { get; set; }
        public string ExtendedDescriptionJson { get; set; }
        /// <summary>
        /// Copied under a different name, FormulaParameterValuesJson, so a search on the target
        /// name will not find this property.
        /// </summary>
        public string ParameterValuesJson { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTill { get; set; }
        /// <summary>
        /// Used twice in ToRowModel: copied verbatim to FormulaCompositionJson in every case, and
        /// parsed into Composition only when no dimension is passed.
        /// </summary>
        public string CompositionJson { get; set; } 
        /// <summary>
        /// Never copied as text; it is read only when a dimension is passed, to build Composition
        /// in place of CompositionJson.
        /// </summary>
        public string DimensionCompositionJson { get; set; }
        /// <summary>
        /// Copied verbatim to FormulaMaterialConstraintsJson, and parsed into MaterialConstraints
        /// unless a dimension with UseDimensionCompositionConstraints set to true is passed.
        /// </summary>
        public string MaterialConstraintsJson { get; set; }
        /// <summary>
        /// Like DimensionCompositionJson it is never copied as text; it feeds MaterialConstraints
        /// only when a dimension is passed and its UseDimensionCompositionConstraints flag is true.
        /// </summary>
        public string DimensionMaterialConstraintsJson { get; set; }
        /// <summary>
        /// Always copied as is, even when a dimension supplies IngredientPricelistIdOverride; the
        /// two values reach the row model side by side.
        /// </summary>
        public int? FormulaIngredientPricelistId { get; set; }
        public string AnalysisValuesJson { get; set; }
        public string NutrientConstraintsJson { get; set; }
        public string VersionInformationJson { get; set; }
        /// <summary>
        /// Must hold at least eight bytes when ToRowModel runs: BitConverter throws on a null array
        /// or a shorter one, so an unset Timestamp makes the whole conversion fail.
        /// </summary>
        public byte[] Timestamp { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string ModifiedBy { get; set; }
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
        public string ConsolidatedMaterialConstraintsJson { get; set; }
        public string IngredientOverlaysJson { get; set; }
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
        public int? FormulaFloaterId { get; set; }
        public string FormulaFloaterTypeName { get; set; }
        public string MaterialInfosJson { get; set; }
        public int? Sequence { get; set; }
        public string MaterialExternalConstraintsJson { get; set; }
        public string MaterialInternalConstraintsJson { get; set; }
        public int? ReportCustomerId { get; set; }
        public double? OverlayPrice { get; set; }
        public bool FormulaFloaterIsConcentrate { get; set; }
        public int? CurrencyId { get; set; }
        public double? ProductionCost { get; set; }
        public double? Margin { get; set; }
        public double? AddedCost { get; set; }
        public string MainMaterialConstraintsJson { get; set; }
        public string CompositionStateName { get; set; }
        public string CompositionStateIncName { get; set; }
        public bool AutocorrectHighestAmount { get; set; }
        public double? InclusionRate { get; set; }
        public double? InclusionRateDM { get; set; }
        public string ReferenceValuesOnTopJson { get; set; }
        public string ConcentrateRatioConstraintsJson { get; set; }
        public string ReferencePricesOnTopJson { get; set; }
        public int? SaveAsIngredientId { get; set; }
        public double? Evaporation { get; set; }
        /// <summary>
        /// Non-nullable unlike the other evaporation values, so a freshly constructed instance
        /// holds 0 rather than null and the row model receives that 0.
        /// </summary>
        public double FormulaEvaporationFactor { get; set; }
        public string EvaporationMethodName { get; set; }
        public double? EvaporationTill { get; set; }
        /// <summary>
        /// Nullable here, but ToRowModel maps null to false, so the row model cannot tell an unset
        /// value from an explicit false.
        /// </summary>
        public bool? BlockedRecipe { get; set; }
        public int? ActiveProductProductMasterId { get; set; }
        public string FeedingRateTypeName { get; set; }
        public double? FeedingRateValue { get; set; }
        public string CalculatedMinMaxNutrientConstraintsJson { get; set; }
        public string ListIngredientsSettingsJson { get; set; }
        public string CalculatedMinMaxConcentrateRatioConstraintsJson { get; set; }
        public bool ApplyIngredientPriceWhenIncluded { get; set; }
        public string DosingPlacesJson { get; set; }
        public string PricelistSourceName { get; set; }
        public string ConsolidatedCompositionJson { get; set; }
        public string UsedMainMaterialConstraintsJson { get; set; }
        public string GhsPhysicalStateName { get; set; }
        public string GhsClassificationJson { get; set; }
        /// <summary>
        /// A single byte copied unchanged; its values have no meaning inside this class.
        /// </summary>
        public byte CodeOrigin { get; set; }
        public bool LoadingSheetUseFeedingRate { get; set; }
        public string GhsClassificationsPerIngredientJson { get; set; }
        public string SwingDeviationsJson { get; set; }
        public bool FormulaSwingUseConstraints { get; set; }
        public string LibraryValuesJson { get; set; }
        public string LinkValuesJson { get; set; }
        public int? ArticleId { get; set; }
        public double? Scrap { get; set; }
        public string MaterialScrapValuesJson { get; set; }
        public int? SwingPeriod { get; set; }
        public int? PushPullFrameworkId { get; set; }
        public bool HasPushPullData { get; set; }
        public string LatestPushPullCommandsJson { get; set; }
        public string MainMaterialInfosJson { get; set; }
        public string ReasonForChange { get; set; }
        public int? ReferenceRecipeId { get; set; }
        public bool Premix { get; set; }
        public string RecipeDeclarationSettingsJson { get; set; }
        public Guid? FormulaMasterGuid { get; set; }
        public string PushPullFrameworkRecipesJson { get; set; }
        public string AllergenValuesJson { get; set; }
        public string ClaimValuesJson { get; set; }
        public int StatusId { get; set; }
        /// <summary>
        /// Both copied as text and parsed into Servings; a null string yields a new empty
        /// ServingsValue instead of null.
        /// </summary>
        public string ServingsJson { get; set; }
        public bool AllowManualAnalysis { get; set; }
        public bool LiquidRecipe { get; set; }
        public double? Density { get; set; }
        public string AnalysisRemarkJson { get; set; }
        public string CompositionRemarkJson { get; set; }
        public string MeasureValuesJson { get; set; }
        public int? WorkflowId { get; set; }
        public string WhenUsedInMultiblendName { get; set; }
        public bool ApplyProductionParameters { get; set; }
        public int? AllergenPortionId { get; set; }
        public string MaterialCostConstraintsJson { get; set; }
        public string NutrientCostConstraintsJson { get; set; }
        public string NutrientDeviationsJson { get; set; }
        public string IngoingNutrientConstraintsJson { get; set; }
        public int? MaterialPriceListId { get; set; }
        public int? CopiedFromId { get; set; }
        public DateTime? CopiedFromOn { get; set; }
        public string MaterialExternalValuesJson { get; set; }
        /// <summary>
        /// ToRowModel maps null to false.
        /// </summary>
        public bool? IgnoreIngredientRehydrationFactor { get; set; }
        /// <summary>
        /// ToRowModel maps null to true, the opposite default from the other nullable flags, so a
        /// row without a stored value allows the update.
        /// </summary>
        public bool? AllowUpdateAsSubDuringCopy { get; set; }

        /// <summary>
        /// Builds a new RecipeRowModel in one object initializer and returns it, with no side
        /// effects on this instance. The dimension argument may be null. With null, the base
        /// composition and constraint columns are parsed and no price list override is set. With a
        /// dimension, composition always comes from DimensionCompositionJson, constraints come from
        /// the dimension columns only if its flag is set, and its PricelistId becomes
        /// IngredientPricelistIdOverride.
        /// </summary>
        public RecipeRowModel ToRowModel(Dimension dimension)
		{
			RecipeRowModel row = new RecipeRowModel
			{
				Id            = Id,
				Ts              = BitConverter.ToInt64(Timestamp, 0).ToString(),
				CreatedOn       = CreatedOn,
				CreatedBy       = CreatedBy,
				ModifiedOn      = ModifiedOn,
				ModifiedBy      = ModifiedBy,
				Code            = Code,
				FolderId        = FolderId,
				SiteId          = SiteId,
				CustomerId      = CustomerId,
				AnimalTypeId    = AnimalTypeId,
				BatchWeight     = BatchWeight,
				DescriptionJson = DescriptionJson,
				ExtendedDescriptionJson = ExtendedDescriptionJson,
				FormulaParameterValuesJson = ParameterValuesJson,
				ValidFrom = ValidFrom,
                ValidTill = ValidTill,
				FormulaCompositionJson = CompositionJson,
				Composition   = dimension == null ? (CompositionJson?.FromJson<CompositionValueCollection>() ?? new CompositionValueCollection()) : 
                                                    (DimensionCompositionJson?.FromJson<CompositionValueCollection>() ?? new CompositionValueCollection()),
                FormulaMaterialConstraintsJson = MaterialConstraintsJson,
                MaterialConstraints = dimension == null || dimension.UseDimensionCompositionConstraints == false ? 
                                        (MaterialConstraintsJson?.FromJson<MaterialConstraintCollection>() ?? new MaterialConstraintCollection()) : 
                                        (DimensionMaterialConstraintsJson?.FromJson<MaterialConstraintCollection>() ?? new MaterialConstraintCollection()),
				FormulaIngredientPricelistId = FormulaIngredientPricelistId,
				IngredientPricelistIdOverride = dimension?.PricelistId,
				FormulaNutrientConstraintsJson = NutrientConstraintsJson,
				FormulaAnalysisValuesJson = AnalysisValuesJson,
				VersionInformationJson = VersionInformationJson,
                Version = Version,
                DomainSubTypeName = DomainSubTypeName,
                TemplateId = TemplateId,
                LocationCode = LocationCode,
                AnimalGroupCode = AnimalGroupCode,
                ActiveVersion = ActiveVersion,
                ReferenceNutrientId = ReferenceNutrientId,
                ReferenceNutrientValue = ReferenceNutrientValue,
                OptimizeMinPricePerRefNutr = OptimizeMinPricePerRefNutr,
                Memo = Memo,
                ModelAnimalGroupName = ModelAnimalGroupName,
				FormulaConsolidatedMaterialConstraintsJson = ConsolidatedMaterialConstraintsJson,
				FormulaIngredientOverlaysJson = IngredientOverlaysJson,
                LoadingSheetCompositionByName = LoadingSheetCompositionByName,
				LoadingSheetAmountFed = LoadingSheetAmountFed,
				LoadingSheetRefusal = LoadingSheetRefusal,
				LoadingSheetNumberOfAnimals = LoadingSheetNumberOfAnimals,
				LoadingSheetNumberOfAnimalsFrom = LoadingSheetNumberOfAnimalsFrom,
				LoadingSheetNumberOfAnimalsTill = LoadingSheetNumberOfAnimalsTill,
				LoadingSheetNumberOfAnimalsStep = LoadingSheetNumberOfAnimalsStep,
				LoadingSheetBatchWeight = LoadingSheetBatchWeight,
				LoadingSheetBatchWeightFrom = LoadingSheetBatchWeightFrom,
				LoadingSheetBatchWeightTill = LoadingSheetBatchWeightTill,
				LoadingSheetBatchWeightStep = LoadingSheetBatchWeightStep,
                LoadingSheetPrintAmounts = LoadingSheetPrintAmounts,
                LoadingSheetPrintAccumulatedAmounts = LoadingSheetPrintAccumulatedAmounts,
                LoadingSheetPrintTotals = LoadingSheetPrintTotals,
                FormulaFloaterId = FormulaFloaterId,
                FormulaFloaterTypeName = FormulaFloaterTypeName,
                FormulaMaterialInfosJson = MaterialInfosJson,
                Sequence                            = Sequence,
                FormulaMaterialExternalConstraintsJson           = MaterialExternalConstraintsJson,
                FormulaMaterialInternalConstraintsJson           = MaterialInternalConstraintsJson,
                ReportCustomerId                    = ReportCustomerId,
                OverlayPrice                        = OverlayPrice,
                FormulaFloaterIsConcentrate         = FormulaFloaterIsConcentrate,
                CurrencyId                          = CurrencyId,		
                ProductionCost                      = ProductionCost,
                Margin                              = Margin,
                AddedCost                           = AddedCost,
                FormulaMainMaterialConstraintsJson         = MainMaterialConstraintsJson,
                CompositionStateName                = CompositionStateName,
                CompositionStateIncName             = CompositionStateIncName,   
                AutocorrectHighestAmount            = AutocorrectHighestAmount,
                InclusionRate                       = InclusionRate,
                InclusionRateDM                     = InclusionRateDM,
                FormulaReferenceValuesOnTopJson                    = ReferenceValuesOnTopJson,
                ConcentrateRatioConstraintsJson     = ConcentrateRatioConstraintsJson,
                ReferencePricesOnTopJson            = ReferencePricesOnTopJson,
                SaveAsIngredientId                  = SaveAsIngredientId,
                Evaporation                         = Evaporation,
                FormulaEvaporationFactor            = FormulaEvaporationFactor,
                EvaporationMethodName               = EvaporationMethodName,
                EvaporationTill                     = EvaporationTill,
                BlockedRecipe                       = BlockedRecipe == null ? false : BlockedRecipe.Value,
                ActiveProductProductMasterId        = ActiveProductProductMasterId,
                FeedingRateTypeName                 = FeedingRateTypeName,
                FeedingRateValue                    = FeedingRateValue,
                CalculatedMinMaxNutrientConstraintsJson = CalculatedMinMaxNutrientConstraintsJson, 
                ListIngredientsSettingsJson         = ListIngredientsSettingsJson,
                CalculatedMinMaxConcentrateRatioConstraintsJson = CalculatedMinMaxConcentrateRatioConstraintsJson,
                ApplyIngredientPriceWhenIncluded    = ApplyIngredientPriceWhenIncluded,
                DosingPlacesJson                    = DosingPlacesJson,
                PricelistSourceName                 = PricelistSourceName,
                ConsolidatedCompositionJson         = ConsolidatedCompositionJson,
                UsedMainMaterialConstraintsJson     = UsedMainMaterialConstraintsJson,
                GhsPhysicalStateName                = GhsPhysicalStateName, 
                GhsClassificationJson               = GhsClassificationJson,
                CodeOrigin                          = CodeOrigin,
                LoadingSheetUseFeedingRate          = LoadingSheetUseFeedingRate,
                GhsClassificationsPerIngredientJson = GhsClassificationsPerIngredientJson,
                FormulaSwingDeviationsJson                 = SwingDeviationsJson,
                FormulaSwingUseConstraints                 = FormulaSwingUseConstraints,
                LibraryValuesJson = LibraryValuesJson,
                LinkValuesJson = LinkValuesJson,
                ArticleId = ArticleId,
                SwingPeriod                         = SwingPeriod,
                PushPullFrameworkId = PushPullFrameworkId,
                HasPushPullData = HasPushPullData,
                LatestPushPullCommandsJson = LatestPushPullCommandsJson,
                MainMaterialInfosJson = MainMaterialInfosJson,
                ReasonForChange = ReasonForChange,
                ReferenceRecipeId = ReferenceRecipeId,
                Premix = Premix,
                RecipeDeclarationSettingsJson = RecipeDeclarationSettingsJson,
                FormulaMasterGuid = FormulaMasterGuid,
                PushPullFrameworkRecipesJson = PushPullFrameworkRecipesJson,
                AllergenValuesJson = AllergenValuesJson,
                ClaimValuesJson = ClaimValuesJson,
                StatusId = StatusId,
                ServingsJson = ServingsJson,
                Servings = ServingsJson != null ? ServingsJson.FromJson<ServingsValue>() : new ServingsValue(),
                AllowManualAnalysis = AllowManualAnalysis,
                LiquidRecipe = LiquidRecipe,
                Density = Density,
                FormulaAnalysisRemarkJson = AnalysisRemarkJson,
                FormulaCompositionRemarkJson = CompositionRemarkJson,
                MeasureValuesJson = MeasureValuesJson,
                MaterialCostConstraintsJson = MaterialCostConstraintsJson,
                NutrientCostConstraintsJson = NutrientCostConstraintsJson,
                NutrientDeviationsJson = NutrientDeviationsJson,
                WorkflowId = WorkflowId,
                WhenUsedInMultiblendName = WhenUsedInMultiblendName,
                IngoingNutrientConstraintsJson = IngoingNutrientConstraintsJson,
                ApplyProductionParameters = ApplyProductionParameters, 
                AllergenPortionId = AllergenPortionId,
                Scrap                               = Scrap,
				MaterialScrapValuesJson             = MaterialScrapValuesJson,
				MaterialPriceListId                 = MaterialPriceListId,
                CopiedFromId                        = CopiedFromId,
                CopiedFromOn                        = CopiedFromOn,
                FormulaMaterialExternalValuesJson                = MaterialExternalValuesJson,
                IgnoreIngredientRehydrationFactor = IgnoreIngredientRehydrationFactor ?? false,
                AllowUpdateAsSubDuringCopy = AllowUpdateAsSubDuringCopy ?? true,
			};
            // The returned object holds references to the same strings and the same Guid and
            // DateTime values as this row; only Composition, MaterialConstraints and Servings are
            // newly built objects.
            return row;
		}
    }
}
