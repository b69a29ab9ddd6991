/*
 * Enumerates named blob properties as integers with explicit values, each carrying a
 * System.ComponentModel Description label that can be read through reflection. Members cover
 * working copy and settings, constraints, analysis and composition (many in a plain form and a
 * Formula- or ProductionOrder-prefixed form), plus layout, preview, report, packaging and workflow
 * entries. Values run from 0 to 239 with gaps, so the member count and the highest value differ,
 * and the integer, not the position, identifies a member. Enum.Parse and ToString work on member
 * names, while the readable label comes only from the attribute.
 */
using System.ComponentModel;

namespace Bestmix.Domain.DomainTypes
{
    /// <summary>
    /// Every member has an explicit number and the values rise strictly from top to bottom, so
    /// reordering lines changes no value. Giving a new member a number that is already used would
    /// make two names share one value, and ToString on that value would show only one of them; the
    /// next number above the current highest is 240.
    /// </summary>
    public enum BestmixBlobPropertyRefMapIdEnum
    {
        /// <summary>
        /// WorkingCopy is the only member at 0, and 0 is the value of
        /// default(BestmixBlobPropertyRefMapIdEnum), so a field of this type that was never
        /// assigned reads as WorkingCopy. Code that must tell an unset value from a real working
        /// copy cannot do so from the value alone.
        /// </summary>
        [Description("Working Copy")] WorkingCopy = 0,
        [Description("Data User Settings")] DataUserSettings = 1,
        [Description("Control User Settings")] ControlUserSettings = 2,
        [Description("Stock Values")] StockValues = 3,

        /// <summary>
        /// Attributes sit either on the member's own line or on the line above; both forms attach
        /// the Description to the member that follows, so the split affects neither values nor
        /// labels.
        /// </summary>
        [Description("Concentrate Ratio Constraints")] ConcentrateRatioConstraints = 4,

        /// <summary>
        /// Min Max constraints appear at 5 and 6 and again with a Formula prefix at 26 and 27; the
        /// paired numbers are separate values, and converting between them needs an explicit
        /// mapping.
        /// </summary>
        [Description("Calculated Min Max Nutrient Constraints")]
        CalculatedMinMaxNutrientConstraints = 5,

        [Description("Calculated Min Max Concentrate Ratio Constraints")]
        CalculatedMinMaxConcentrateRatioConstraints = 6,

        [Description("Analysis")] Analysis = 7,
        [Description("Composition")] Composition = 8,
        [Description("Material Constraints")] MaterialConstraints = 9,
        [Description("Main Material Constraints")] MainMaterialConstraints = 10,
        [Description("Nutrient Constraints")] NutrientConstraints = 11,

        [Description("Consolidated Material Constraints")]
        ConsolidatedMaterialConstraints = 12,

        [Description("External Material Constraints")]
        ExternalMaterialConstraints = 13,

        [Description("Internal Material Constraints")]
        InternalMaterialConstraints = 14,

        [Description("Ingredient Overlays")] IngredientOverlays = 15,
        [Description("Parameter Values")] ParameterValues = 16,
        [Description("Reference Values On Top")] ReferenceValuesOnTop = 17,
        [Description("Basis Nutrient Constraints")] BasisNutrientConstraints = 18,
        [Description("Concentrate Nutrient Constraints")] ConcentrateNutrientConstraints = 19,

        [Description("General Constraints")] GeneralConstraints = 20,
        [Description("Origin Values")] OriginValues = 21,

        /// <summary>
        /// No member has the value 22, which falls between OriginValues at 21 and this member at
        /// 23. Casting 22 to this type still succeeds in C#, but Enum.IsDefined returns false for
        /// it and ToString yields "22", so a description lookup for that value finds no field.
        /// </summary>
        [Description("Formula Reference Values On Top")] FormulaReferenceValuesOnTop = 23,

        [Description("Reference Prices On Top")] ReferencePricesOnTop = 24,

        [Description("Formula Ingredient Overlays")] FormulaIngredientOverlays = 25,

        [Description("Formula Calculated Min Max Nutrient Constraints")]
        FormulaCalculatedMinMaxNutrientConstraints = 26,

        [Description("Formula Calculated Min Max Concentrate Ratio Constraints")]
        FormulaCalculatedMinMaxConcentrateRatioConstraints = 27,

        [Description("Formula List Ingredients Settings")]
        FormulaListIngredientsSettings = 28,

        [Description("Formula Concentrate Ratio Constraints")]
        FormulaConcentrateRatioConstraints = 29,

        [Description("Dosing Places")] DosingPlaces = 30,
        [Description("Formula Parameter Values")] FormulaParameterValues = 31,
        /// <summary>
        /// Formula variants are not at a fixed offset from their plain counterparts. Analysis 7
        /// maps to FormulaAnalysis 32 and Composition 8 maps to FormulaComposition 33, a difference
        /// of 25, but ExternalMaterialConstraints 13 maps to FormulaExternalMaterialConstraints 37,
        /// a difference of 24, so computing one value from the other by arithmetic gives the wrong
        /// member.
        /// </summary>
        [Description("Formula Analysis")] FormulaAnalysis = 32,
        [Description("Formula Composition")] FormulaComposition = 33,
        [Description("Formula Material Constraints")] FormulaMaterialConstraints = 34,
        [Description("Formula Main Material Constraints")] FormulaMainMaterialConstraints = 35,
        [Description("Formula Nutrient Constraints")] FormulaNutrientConstraints = 36,

        [Description("Formula External Material Constraints")]
        FormulaExternalMaterialConstraints = 37,

        [Description("Formula Internal Material Constraints")]
        FormulaInternalMaterialConstraints = 38,

        [Description("Formula Material Infos")] FormulaMaterialInfos = 39,

        [Description("Formula Consolidated Material Constraints")]
        FormulaConsolidatedMaterialConstraints = 40,

        [Description("Formula Basis Nutrient Constraints")] FormulaBasisNutrientConstraints = 41,

        [Description("Formula Concentrate Nutrient Constraints")]
        FormulaConcentrateNutrientConstraints = 42,

        [Description("Formula General Constraints")] FormulaGeneralConstraints = 43,
        [Description("Locations")] Locations = 44,
        [Description("Animal Groups")] AnimalGroups = 45,
        [Description("Locations Parameter Values")] LocationsParameterValues = 46,
        [Description("Animal Groups Parameter Values")] AnimalGroupsParameterValues = 47,

        [Description("Material Production Properties")]
        MaterialProductionProperties = 48,

        [Description("Own Materials")] OwnMaterials = 49,

        [Description("Livestock Data")] LivestockData = 50,

        [Description("Enzyme Models")] EnzymeModels = 51,

        [Description("Enzyme Inclusion Rate Nutritional Raises")]
        EnzymeInclusionRateNutritionalRaises = 52,

        [Description("Sample Selection Values")]
        SampleSelectionValues = 53,

        [Description("Declaration")] Declaration = 54,
        [Description("Fixed Declaration")] FixedDeclaration = 55,
        [Description("Product Sources")] ProductSources = 56,
        [Description("Extra Ingredient Values")] ExtraIngredientValues = 57,
        [Description("Recipe Label Settings")] RecipeLabelSettings = 58,
        [Description("Raw Data")] RawData = 59,
        [Description("Extra Languages")] ExtraLanguages = 60,
        [Description("Label Ids")] LabelIds = 61,
        [Description("Coefficient Values")] CoefficientValues = 62,
        /// <summary>
        /// Values 63 and 64 have no member; numbering resumes here at 65 after CoefficientValues at
        /// 62, so those two values behave like 22: they cast, but are not defined.
        /// </summary>
        [Description("Material Market Constraints")] MaterialMarketConstraints = 65,
        [Description("Material Stock Constraints")] MaterialStockConstraints = 66,
        [Description("Formulas")] Formulas = 67,
        [Description("Materials")] Materials = 68,
        [Description("Nutrient Selection Values")] NutrientSelectionValues = 69,
        [Description("Constraints")] Constraints = 70,
        [Description("Selections")] Selections = 71,
        [Description("Settings")] Settings = 72,
        /// <summary>
        /// From here on, several labels are written without spaces and match the member name
        /// exactly, such as BelongsToSecurityRoles, while earlier labels split the words. Code that
        /// matches on the Description text must use the exact string, since a comparison against
        /// "Belongs To Security Roles" finds nothing.
        /// </summary>
        [Description("BelongsToSecurityRoles")] BelongsToSecurityRoles = 73,
        [Description("SecurityPropertyPermissions")] SecurityPropertyPermissions = 74,
        [Description("FunctionalPermissions")] FunctionalPermissions = 75,
        [Description("Non Default Property Modes")] NonDefaultPropertyModes = 76,

        [Description("Non Default Domain Type Permission Modes")]
        NonDefaultDomainTypePermissionModes = 77,

        [Description("FixedExpression")] FixedExpression = 78,
        [Description("UserExpressionStored")] UserExpressionStored = 79,
        [Description("Nutrient Tolerance Values")] NutrientToleranceValues = 80,
        [Description("AllergenSelectionValues")] AllergenSelectionValues = 81,
        [Description("List Values")] ListValues = 82,

        [Description("ReportDefinitionTypes")] ReportDefinitionTypes = 83,
        [Description("Table Data")] TableData = 84,
        [Description("Equation Script")] EquationScript = 85,
        [Description("Layout")] Layout = 86,


        /// <summary>
        /// The label reads Alternative Sets Overlays while the member is AlternativeSetOverlays, so
        /// removing the spaces from the label does not give the member name. Enum.Parse needs the
        /// member name and throws ArgumentException when given the label.
        /// </summary>
        [Description("Alternative Sets Overlays")]
        AlternativeSetOverlays = 87,
        [Description("Categories")] Categories = 88,
        [Description("Allergens")] Allergens = 89,

        [Description("AvailableAlternativeSets")]
        AvailableAlternativeSets = 90,
        [Description("Addenda")] Addenda = 91,
        [Description("PerSelectedAnimalTypeValues")] PerSelectedAnimalTypeValues = 92,

        [Description("LayoutSettingsComposition")]
        LayoutSettingsComposition = 93,

        [Description("PreviewSettingsComposition")]
        PreviewSettingsComposition = 94,

        [Description("LayoutSettingsAnalysis")] LayoutSettingsAnalysis = 95,
        [Description("PreviewSettingsAnalysis")] PreviewSettingsAnalysis = 96,
        [Description("LayoutSettingsText")] LayoutSettingsText = 97,
        [Description("PreviewSettingsText")] PreviewSettingsText = 98,
        [Description("LayoutSettingsConditionalText")] LayoutSettingsConditionalText = 99,
        [Description("PreviewSettingsConditionalText")] PreviewSettingsConditionalText = 100,
        [Description("LayoutSettingsCombination")] LayoutSettingsCombination = 101,
        [Description("PreviewSettingsCombination")] PreviewSettingsCombination = 102,
        [Description("Print Settings")] PrintSettings = 103,

        [Description("ExportXMLStructure")] ExportXMLStructure = 104,
        [Description("ExportXMLLayout")] ExportXMLLayout = 105,


        [Description("NutrientSelectionTables")]
        NutrientSelectionTables = 106,

        [Description("ParameterSelections")] ParameterSelections = 107,
        [Description("ParameterConstraints")] ParameterConstraints = 108,
        [Description("TemplateSettings")] TemplateSettings = 109,
        [Description("ReportDefinitionSelections")] ReportDefinitionSelections = 110,

        [Description("Extra General Parameter Information Values")]
        ExtraGeneralParameterInformationValues = 111,

        [Description("Extra Nutrient Information Values")]
        ExtraNutrientInformationValues = 112,

        [Description("Extra Parameter Information Values")]
        ExtraParameterInformationValues = 113,

        [Description("Nutritional Info Settings")]
        NutritionalInfoSettings = 114,

        [Description("NutrientSelectionFeedingSheet")]
        NutrientSelectionFeedingSheet = 115,

        [Description("ParameterSelectionFeedingSheet")]
        ParameterSelectionFeedingSheet = 116,

        [Description("Parameter values customerExtended")]
        ParameterValuesCustomerExtended = 117,

        [Description("Model Animal Groups")] ModelAnimalGroups = 118,

        [Description("Model Animal Groups Parameter Values")]
        ModelAnimalGroupsParameterValues = 119,

        [Description("LivestockParameterValues")]
        LivestockParameterValues = 120,

        [Description("Product Conditions")] ProductConditions = 121,

        [Description("Parameter Decimals Values")]
        ParameterDecimalsValues = 122,

        [Description("Nutrient Display Formatters")]
        NutrientDisplayFormatters = 123,

        [Description("Assigned Ingredients")] AssignedIngredients = 124,
        [Description("Rule Definitions")] RuleDefinitions = 125,
        [Description("Rule Sub Definitions")] RuleSubDefinitions = 126,
        [Description("Production Rule Selections")] ProductionRuleSelections = 127,
        [Description("Site Selections")] SiteSelections = 128,
        /// <summary>
        /// Content starts at 130 and no member has 129, so SiteSelections at 128 is followed in
        /// value directly by 130.
        /// </summary>
        [Description("Content")] Content = 130,

        [Description("Diminishing Effectiveness")]
        DiminishingEffectiveness = 131,

        [Description("Parameters")] Parameters = 132,
        [Description("Relation Mappings")] RelationMappings = 133,

        /// <summary>
        /// ProductionOrder-prefixed entries from 134 to 141, and again at 150, 151, 169, 170, 171
        /// and 205, form a third family beside the plain and Formula ones. Their numbers are
        /// scattered, so selecting them by prefix must use the names or an explicit list rather
        /// than a numeric range.
        /// </summary>
        [Description("Production Order Analysis")]
        ProductionOrderAnalysis = 134,

        [Description("Production Order Lot Composition")]
        ProductionOrderLotComposition = 135,

        [Description("Production Order Lot Constraints")]
        ProductionOrderLotConstraints = 136,

        [Description("Production Order Material Constraints")]
        ProductionOrderMaterialConstraints = 137,

        [Description("Production Order Added Material Constraints")]
        ProductionOrderAddedMaterialConstraints = 138,

        [Description("Production Order Nutrient Constraints")]
        ProductionOrderNutrientConstraints = 139,

        [Description("Production Order Optimization Infos")]
        ProductionOrderOptimizationInfos = 140,

        [Description("Production Orders")] ProductionOrders = 141,
        [Description("Ghs Classifications")] GhsClassifications = 142,

        [Description("FormulaUsedMainMaterialConstraints")]
        FormulaUsedMainMaterialConstraints = 143,

        [Description("UsedMainMaterialConstraints")]
        UsedMainMaterialConstraints = 144,

        [Description("GHS Libraries")] GhsLibraries = 145,
        [Description("Layout Settings Ghs")] LayoutSettingsGhs = 146,
        [Description("Preview Settings Ghs")] PreviewSettingsGhs = 147,

        [Description("GhsClassificationsPerIngredient")]
        GhsClassificationsPerIngredient = 148,

        [Description("Dimension Selections")] DimensionSelections = 149,

        [Description("Production Order External Material Constraints")]
        ProductionOrderExternalMaterialConstraints = 150,

        [Description("Production Order Internal Material Constraints")]
        ProductionOrderInternalMaterialConstraints = 151,

        [Description("Library Values")] LibraryValues = 152,

        [Description("Latest Push Pull Commands")]
        LatestPushPullCommands = 153,

        [Description("Serialized Value")] SerializedValue = 154,
        [Description("Main Material Infos")] MainMaterialInfos = 155,
        [Description("NutrientSelectionTableFolders")] NutrientSelectionTableFolders = 156,
        [Description("Filter Json")] FilterJson = 157,
        [Description("Settings Filter Json")] SettingsFilterJson = 158,
        [Description("Conditions Filter Json")] ConditionsFilterJson = 159,
        [Description("Layout Settings Compendium")] LayoutSettingsCompendium = 160,
        [Description("Preview Settings Compendium")] PreviewSettingsCompendium = 161,
        [Description("Compendium Libraries")] CompendiumLibraries = 162,

        [Description("BelongsToApprovalRoles")]
        BelongsToApprovalRoles = 163,

        [Description("Used Compendium Rules")] UsedCompendiumRules = 164,

        [Description("FormulaRecipeDeclarationSettings")]
        FormulaRecipeDeclarationSettings = 165,

        [Description("Push Pull Framework Ingredients")]
        PushPullFrameworkIngredients = 166,
        [Description("EquationModelSettings")] EquationModelSettings = 167,
        [Description("Push Pull Framework Recipes")] PushPullFrameworkRecipes = 168,

        [Description("ProductionOrderListIngredientsSettings")]
        ProductionOrderListIngredientsSettings = 169,

        [Description("ProductionOrderRecipeDeclarationSettings")]
        ProductionOrderRecipeDeclarationSettings = 170,

        [Description("ProductionOrderConsolidatedMaterialConstraints")]
        ProductionOrderConsolidatedMaterialConstraints = 171,

        [Description("Allergen Values")] AllergenValues = 172,
        [Description("Allergen Selection Tables")] AllergenSelectionTables = 173,

        [Description("RecipeItemReportDefinitionSelections")]
        RecipeItemReportDefinitionSelections = 174,

        [Description("List Ingredients Settings")]
        ListIngredientsSettings = 175,

        [Description("Recipe Declaration Settings")]
        RecipeDeclarationSettings = 176,

        [Description("TaskDefinitionActions")] TaskDefinitionActions = 177,
        [Description("LayoutSettingsAllergens")] LayoutSettingsAllergens = 178,
        [Description("PreviewSettingsAllergens")] PreviewSettingsAllergens = 179,

        [Description("AllergenPerSelectedAnimalTypeValues")]
        AllergenPerSelectedAnimalTypeValues = 180,

        /// <summary>
        /// EmbeddedParameterSettings takes 182, leaving 181 without a member after
        /// AllergenPerSelectedAnimalTypeValues at 180.
        /// </summary>
        [Description("EmbeddedParameterSettings")]
        EmbeddedParameterSettings = 182,
        [Description("NutrientReferenceValues")] NutrientReferenceValues = 183,
        [Description("Statuses")] Statuses = 184,
        [Description("Servings")] Servings = 185,
        [Description("Origins")] Origins = 186,
        [Description("UserSetOptimizationTypes")] UserSetOptimizationTypes = 187,
        /// <summary>
        /// 189 follows UserSetOptimizationTypes at 187, leaving 188 undefined.
        /// </summary>
        [Description("Overview Filter Selection")] OverviewFilterSelection = 189,
        [Description("Parameter Declaration Values")] ParameterDeclarationValues = 190,
        [Description("LayoutSettingsServing")] LayoutSettingsServing = 191,
        [Description("PreviewSettingsServing")] PreviewSettingsServing = 192,
        [Description("StatusSettings")] StatusSettings = 193,
        [Description("AnalysisRemark")] AnalysisRemark = 194,
        [Description("FormulaAnalysisRemark")] FormulaAnalysisRemark = 195,
        [Description("CompositionRemark")] CompositionRemark = 196,
        [Description("FormulaCompositionRemark")] FormulaCompositionRemark = 197,
        [Description("Serving Ids")] ServingIds = 198,
        [Description("Claim Selection Values")] ClaimSelectionValues = 199,
        [Description("Claim Selection Tables")] ClaimSelectionTables = 200,
        [Description("Claim Values")] ClaimValues = 201,
        [Description("Layout Settings Claim")] LayoutSettingsClaim = 202,
        [Description("Preview Settings Claim")] PreviewSettingsClaim = 203,

        [Description("ClaimPerSelectedAnimalTypeValues")]
        ClaimPerSelectedAnimalTypeValues = 204,

        [Description("Production Order Lot Overlay Analysis")]
        ProductionOrderLotOverlayAnalysis = 205,

        [Description("Material Availability Overlays")]
        MaterialAvailabilityOverlays = 206,

        [Description("Measure Values")] MeasureValues = 207,
        /// <summary>
        /// 209 follows MeasureValues at 207, so 208 has no member.
        /// </summary>
        [Description("Material Cost Constraint Values")] MaterialCostConstraintValues = 209,
        [Description("Nutrient Cost Constraint Values")] NutrientCostConstraintValues = 210,

        [Description("WorkflowSettings")]
        WorkflowSettings = 211,

        [Description("WorkflowSteps")] WorkflowSteps = 212,

        /// <summary>
        /// The label reads ConditionJson while the member is ConditionsJson, so a lookup by label
        /// must use ConditionJson and a lookup by name must use ConditionsJson.
        /// </summary>
        [Description("ConditionJson")]
        ConditionsJson = 213,

        [Description("MaterialDiscounts")] MaterialDiscounts = 214,

        [Description("Nutrient deviation values")]
        NutrientDeviationValues = 215,

        [Description("FormulaIngoingNutrientConstraints")]
        FormulaIngoingNutrientConstraints = 216,

        [Description("IngoingNutrientConstraints")]
        IngoingNutrientConstraints = 217,

        [Description("MaterialMarketTransferConstraints")]
        MaterialMarketTransferConstraints = 218,

        [Description("MaterialStockTransferConstraints")]
        MaterialStockTransferConstraints = 219,

        /// <summary>
        /// 220 has no member; MaterialStockTransferConstraints at 219 is followed in value by 221.
        /// </summary>
        [Description("Material scrap values")]
        MaterialScrapValues = 221,

        [Description("Nutrient loss values")]
        NutrientLossValues = 222,

        [Description("Link values")] LinkValues = 223,
        /// <summary>
        /// 224 is skipped after LinkValues at 223, so it casts to an unnamed value.
        /// </summary>
        [Description("PackagingPropertySelections")] PackagingPropertySelections = 225,
        [Description("PackagingPropertyValues")] PackagingPropertyValues = 226,
        [Description("CommunicationRouteSettings")] CommunicationRouteSettings = 227,

        [Description("ProductMasterFolderSelections")]
        ProductMasterFolderSelections = 228,

        [Description("Price Data")] PriceData = 229,
        [Description("ContractConstraints")] ContractConstraints = 230,
        [Description("ContractMaterialConstraints")] ContractMaterialConstraints = 231,
        [Description("Packaging")] Packaging = 232,
        [Description("LayoutSettingsPackaging")] LayoutSettingsPackaging = 233,
        [Description("PreviewSettingsPackaging")] PreviewSettingsPackaging = 234,
        [Description("PackagingSetPropertyValues")] PackagingSetPropertyValues = 235,

        [Description("External Material Values")]
        ExternalMaterialValues = 236,

        [Description("Formula External Material Values")]
        FormulaExternalMaterialValues = 237,

        [Description("Recognition numbers")] RecognitionNumbers = 238,
        /// <summary>
        /// The highest value in the type is 239 and this is the last member, written without a
        /// trailing comma, so a member added below needs a comma after this line and a value above
        /// 239 or in one of the gaps.
        /// </summary>
        [Description("StorageBinSelections")] StorageBinSelections = 239
    }
}
