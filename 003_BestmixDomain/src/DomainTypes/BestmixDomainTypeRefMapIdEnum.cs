/*
 * Enumerates domain object types as integers with explicit values from 1 to 135, each carrying a
 * Description label that can be read through reflection. Members cover settings, snapshots,
 * customers, suppliers, ingredients with their site and customer origins and overlays, recipes,
 * rations and projects, nutrients, parameters, templates, units, production, packaging, contracts
 * and report definitions. The integer identifies each member; Enum.Parse and ToString use the
 * names, and the labels come only from the attribute.
 */
using System;
using System.ComponentModel;

namespace Bestmix.Domain.DomainTypes
{
    /// <summary>
    /// Values rise strictly from top to bottom, so the next free number above the current highest
    /// is 136. Reusing a number would make two names share one value, and ToString would show just
    /// one of them.
    /// </summary>
    public enum BestmixDomainTypeRefMapIdEnum
    {
        /// <summary>
        /// The type has no member at 0, yet default(BestmixDomainTypeRefMapIdEnum) is 0, so an
        /// unassigned field of this type names no domain type: Enum.IsDefined returns false and
        /// ToString yields "0".
        /// </summary>
        [Description("Application Setting")] ApplicationSetting = 1,
        [Description("User Setting")] UserSetting = 2,
        [Description("Snapshot")] Snapshot = 3,
        [Description("Parametrics")] Parametrics = 4,
        [Description("Shared Customer")] SharedCustomer = 5,
        [Description("Stocklist Site Values")] StocklistSiteValues = 6,
        [Description("Recipe Dimension")] RecipeDimension = 7,
        [Description("Ration Dimension")] RationDimension = 8,
        [Description("Recipe Project Dimension")] RecipeProjectDimension = 9,
        [Description("Ration Project Dimension")] RationProjectDimension = 10,
        [Description("Ingredient Site Origin")] IngredientSiteOrigin =11,
        [Description("Ingredient Customer Origin")] IngredientCustomerOrigin =12,
        /// <summary>
        /// Site and customer variants sit on adjacent numbers here (13 and 14, 15 and 16) and later
        /// at 128 and 129, but nothing in the type links the pairs, so code that pairs them must do
        /// so by name or by an explicit map.
        /// </summary>
        [Description("Ingredient Site Overlay")] IngredientSiteOverlay =13,
        [Description("Ingredient Customer Overlay")] IngredientCustomerOverlay=14,
        [Description("Ingredient Pricelist Site Overlay")] IngredientPricelistSiteOverlay =15,
        [Description("Ingredient Pricelist Customer Overlay")] IngredientPricelistCustomerOverlay =16,
        [Description("Ingredient Production Property")] IngredientProductionProperty =17,
        [Description("Recipe Production Property")] RecipeProductionProperty = 18,
        [Description("Recipe")] Recipe = 19,
        [Description("Ration")] Ration = 20,
        [Description("Customer")] Customer = 21,
        [Description("Supplier")] Supplier = 22,
        [Description("Ingredient")] Ingredient = 23,
        [Description("Product Master")] ProductMaster = 24,
        [Description("Product")]Product = 25,
        [Description("Label")] Label = 26,
        [Description("Product Communication")] ProductCommunication = 27,
        [Description("Lot Packaging")] LotPackaging = 28,
        [Description("Coefficient Set")] CoefficientSet = 29,
        [Description("Sample")] Sample = 30,
        [Description("Ingredient Pricelist")] IngredientPricelist = 31,
        [Description("Recipe Pricelist")] RecipePricelist = 32,
        [Description("Stocklist")] Stocklist = 33,
        [Description("Forecast List")] ForecastList = 34,
        [Description("Recipe Project")] RecipeProject = 35,
        [Description("Recipe Multiblend")] RecipeMultiblend = 36,
        [Description("Ration Project")] RationProject = 37,
        [Description("Nutrient Selection Table")] NutrientSelectionTable = 38,
        [Description("External Constraint")] ExternalConstraint = 39,
        [Description("Selection")] Selection = 40,
        [Description("Query Definition")] QueryDefinition = 41,
        [Description("Configuration")] Configuration = 42,
        [Description("Dimension")] Dimension = 43,
        [Description("User")] User = 44,
        [Description("UserSettingsProfile")] UserSettingsProfile = 45,
        [Description("Security Role")] SecurityRole = 46,
        [Description("User Settings Table")] UserSettingsTable = 47,
        [Description("Folder")] Folder = 48,
        [Description("Nutrient")] Nutrient = 49,
        [Description("Nutrient Tolerance Table")] NutrientToleranceTable =50,
        [Description("Analysis Method")] AnalysisMethod = 51,
        [Description("Allergen")] Allergen = 52,
        [Description("Allergen Selection Table")] AllergenSelectionTable = 53,
        [Description("Coefficient")] Coefficient = 54,
        [Description("Parameter")] Parameter = 55,
        [Description("Equation")] Equation = 56,
        [Description("Library")] Library = 57,
        [Description("Report Definition")] ReportDefinition = 58,
        [Description("Spreadsheet Definition")] SpreadsheetDefinition = 59,
        [Description("Declaration Category")] DeclarationCategory = 60,
        [Description("Declaration Ingredient")] DeclarationIngredient = 61,
        [Description("Declaration Set")] DeclarationSet = 62,
        [Description("Alternative Set")] AlternativeSet = 63,
        [Description("Nutrient Set")] NutrientSet = 64,
        [Description("Layout Component")] LayoutComponent =65,
        [Description("Label Definition")] LabelDefinition = 66,
        /// <summary>
        /// Templates are not at a fixed offset from their base types: Recipe is 19 and
        /// RecipeTemplate is 67, a difference of 48, while Customer is 21 and CustomerTemplate is
        /// 70, a difference of 49, and Lot at 95 sits above LotTemplate at 72.
        /// </summary>
        [Description("Recipe Template")] RecipeTemplate = 67,
        [Description("Ration Template")] RationTemplate = 68,
        [Description("Production Order Template")] ProductionOrderTemplate = 69,
        [Description("Customer Template")] CustomerTemplate = 70,
        [Description("Ingredient Template")] IngredientTemplate = 71,
        [Description("Lot Template")] LotTemplate = 72,
        [Description("Product Master Template")] ProductMasterTemplate = 73,
        [Description("Recipe Project Template")] RecipeProjectTemplate = 74,
        [Description("Ration Project Template")] RationProjectTemplate = 75,
        [Description("Production Order Project Template")] ProductionOrderProjectTemplate = 76,
        [Description("Communication Route")] CommunicationRoute = 77,
        [Description("Unit")] Unit = 78,
        [Description("Unit System")] UnitSystem = 79,
        [Description("Data Language")] DataLanguage = 80,
        [Description("Site")] Site = 81,
        [Description("Name System")] NameSystem =82,
        [Description("Storage Bin")] StorageBin = 83,
        [Description("Dosing Place")] DosingPlace = 84,
        [Description("Production Rule")] ProductionRule = 85,
        [Description("Production Line")] ProductionLine  = 86,
        [Description("Origin")] Origin = 87,
        [Description("Lab")] Lab = 88,
        [Description("Animal Type")] AnimalType = 89,
        [Description("Livestock Stage")] LivestockStage = 90,
        [Description("Status")] Status = 91,
        [Description("Enzyme Model")] EnzymeModel = 92,
        [Description("Lookup Table")] LookupTable = 93,
        /// <summary>
        /// Only the first word of this label is capitalized, unlike the title-case labels around
        /// it, so label comparisons must match that exact casing or ignore case.
        /// </summary>
        [Description("Cross reference table")] CrossReferenceTable = 94,
        [Description("Lot")] Lot = 95,
        [Description("Production Order")] ProductionOrder =  96,
        [Description("Production Order Project")] ProductionOrderProject =  97,
        [Description("Article")] Article =  98,
        [Description("Push Pull Framework")] PushPullFramework  = 99,
        [Description("Compliance Framework")] ComplianceFramework = 100,
        [Description("Compendium Rule")] CompendiumRule = 101,
        [Description("Approval Role")] ApprovalRole = 102,
        [Description("Task Definition")] TaskDefinition = 103,
        [Description("Equation Model")] EquationModel = 104,


        /// <summary>
        /// 105 and 106 have no member; DeclarationMethod at 107 follows EquationModel at 104, and
        /// casting either missing number gives an unnamed value.
        /// </summary>
        [Description("Declaration Method")] DeclarationMethod = 107,
        [Description("Tag")]Tag =108,

        [Description("Allergen Set")] AllergenSet = 109,
        [Description("Portion")] Portion = 110,
        [Description("Nutrient Reference Table")] NutrientReferenceTable =111 ,
        [Description("Serving")] Serving =112,
        [Description("Recipe Label")] RecipeLabel =113,
        [Description("Claim")] Claim =114,
        [Description("Claim Selection Table")] ClaimSelectionTable =115,
        [Description("Claim Set")] ClaimSet =116,
        [Description("Measure")] Measure =117,
        [Description("Workflow")] Workflow =118,
        [Description("Limit Type")] LimitType =119,
        /// <summary>
        /// 120 has no member; MaterialPriceList at 121 follows LimitType at 119.
        /// </summary>
        [Description("Material Price List")] MaterialPriceList =121,

        [Description("Expression")] Expression =122,
         [Description("Nutrient Loss Table")] NutrientLossTable =123,

         [Description("Packaging Material Template")] PackagingMaterialTemplate = 124,
          [Description("Packaging Material")] PackagingMaterial = 125,
          [Description("Packaging Property")] PackagingProperty = 126,
          [Description("Packaging Group")] PackagingGroup = 127,
            [Description("Material Price List Site Overlay")] MaterialPriceListSiteOverlay = 128,
            [Description("Material Price List Customer Overlay")] MaterialPriceListCustomerOverlay = 129,
            [Description("Contract Template")] ContractTemplate = 130,
            [Description("Contract")] Contract = 131,
            [Description("Packaging Set")] PackagingSet = 132,
            [Description("SyncConfiguration")] SyncConfiguration = 133,
            [Description("Product Production Property")] ProductProductionProperty = 134,
         /// <summary>
         /// This is the highest value, at 135; the trailing comma after it lets a new member be
         /// added below without editing this line.
         /// </summary>
         [Description("Flash Report Definition")] FlashReportDefinition = 135,




    }
}
