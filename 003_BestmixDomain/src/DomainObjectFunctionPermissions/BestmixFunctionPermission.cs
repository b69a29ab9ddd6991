using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.DomainObjectFunctionPermissions
{

    public partial class BestmixFunctionPermission : NorrorelFunctionPermission
    {
        #region Navigation

        /// <summary>
        /// Each permission is a public static field, and its attribute supplies only the default
        /// display text. Many texts repeat, such as "Tab - Parameters" or "Button - Batch
        /// processing", so the field name is the only thing that tells two permissions apart. Keep
        /// field names unique and stable even where the texts match.
        /// </summary>
        [DefaultTranslation("Tile - Import data")]
        public static NorrorelFunctionPermission ImportData_Navigation;

        [DefaultTranslation("Tile - Export data")]
        public static NorrorelFunctionPermission ExportData_Navigation;

        #endregion

        #region Wizard

        /// <summary>
        /// The Wizard region holds only its two save buttons. A new wizard permission belongs
        /// inside this region and not among the unregioned entries below.
        /// </summary>
        [DefaultTranslation("Button - Wizard - Save spreadsheet definition")]
        public static NorrorelFunctionPermission Wizard_SaveSpreadsheet;

        [DefaultTranslation("Button - Wizard - Save configuration")]
        public static NorrorelFunctionPermission Wizard_SaveConfiguration;

        #endregion

        [DefaultTranslation("Action - Allow manual codes when code is auto-generated")]
        public static NorrorelFunctionPermission CodeSetting_AllowManualCodes;

        [DefaultTranslation("Button - Edit dashboard")]
        public static NorrorelFunctionPermission Dashboard_EditDashboard;

        [DefaultTranslation("Setting - Information messages - Do not show again")]
        public static NorrorelFunctionPermission InformationMessages_DoNotShowAgain;

        /// <summary>
        /// This is an option-level switch, separate from the per-item buttons
        /// RecipeFunction_RootOptimization and RecipeMultiblendFunction_RootOptimization. Granting
        /// one does not grant the others.
        /// </summary>
        [DefaultTranslation("Option - Root optimization")]
        public static NorrorelFunctionPermission Option_RootOptimization;

        [DefaultTranslation("Tab - Allergens")]
        public static NorrorelFunctionPermission AllergenSelectionTableEdit_Tab_Allergens;

        [DefaultTranslation("Tab - Hierarchy")]
        public static NorrorelFunctionPermission AllergenSelectionTableEdit_Tab_Hierarchy;

        [DefaultTranslation("Setting - Application settings")]
        public static NorrorelFunctionPermission ApplicationSetting_AppSettings;

        [DefaultTranslation("Setting - Integration settings")]
        public static NorrorelFunctionPermission ApplicationSetting_SyncSettings;

        [DefaultTranslation("Setting - Migration from BESTMIX®3")]
        public static NorrorelFunctionPermission ApplicationSetting_MigrationBX3;

        [DefaultTranslation("Setting - Multi-user data control")]
        public static NorrorelFunctionPermission ApplicationSetting_MultiUserDataControl;
        
        [DefaultTranslation("Setting - Audit trail")]
        public static NorrorelFunctionPermission ApplicationSetting_AuditTrail;

        /// <summary>
        /// "Tab - Used items" is repeated for approval roles, compliance frameworks, equations,
        /// label and report definitions, push/pull frameworks and queries. Each is its own field,
        /// so each tab is granted on its own.
        /// </summary>
        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission ApprovalRole_TabUsedItems;

        [DefaultTranslation("Tab - Coefficients")]
        public static NorrorelFunctionPermission CoefficientSetEdit_Tab_Coefficients;

        [DefaultTranslation("Button - Export coefficient sets")]
        public static NorrorelFunctionPermission CoefficientSetFunction_ExportCoefficientSets;

        [DefaultTranslation("Button - Import coefficient sets")]
        public static NorrorelFunctionPermission CoefficientSetFunction_ImportCoefficientSets;

        [DefaultTranslation("Button - Batch processing - Coefficient values")]
        public static NorrorelFunctionPermission CoefficientSetFunction_BatchProcessingCoefficientValues;

        [DefaultTranslation("Tab - Conditions")]
        public static NorrorelFunctionPermission CommunicationRoute_TabProductConditions;

        [DefaultTranslation("Tab - Selections")]
        public static NorrorelFunctionPermission CommunicationRoute_TabSelections;

        [DefaultTranslation("Tab - Settings")]
        public static NorrorelFunctionPermission CommunicationRoute_TabSettings;

        [DefaultTranslation("Tab - Cross references")]
        public static NorrorelFunctionPermission CommunicationRoute_CrossReferences;

        [DefaultTranslation("Button - Export compendium rules")]
        public static NorrorelFunctionPermission CompendiumRuleFunction_ExportCompendiumRule;

        [DefaultTranslation("Button - Import compendium rules")]
        public static NorrorelFunctionPermission CompendiumRuleFunction_ImportCompendiumRules;

        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission ComplianceFramework_TabUsedItems;

        [DefaultTranslation("Tab - Selections")]
        public static NorrorelFunctionPermission Configuration_TabSelections;

        [DefaultTranslation("Tab - Settings")]
        public static NorrorelFunctionPermission Configuration_TabSettings;

        [DefaultTranslation("Action - Create public item")]
        public static NorrorelFunctionPermission ConfigurationFunction_CreatePublicItem;

        [DefaultTranslation("Tab - Analysis")]
        public static NorrorelFunctionPermission ContractEdit_Tab_Analysis;

        [DefaultTranslation("Tab - Constraints")]
        public static NorrorelFunctionPermission ContractEdit_Tab_Constraints;

        [DefaultTranslation("Tab - Prices")]
        public static NorrorelFunctionPermission ContractEdit_Tab_Prices;

        [DefaultTranslation("Button - Calculate")]
        public static NorrorelFunctionPermission ContractFunction_Calculate;

        [DefaultTranslation("Button - Export contracts")]
        public static NorrorelFunctionPermission ContractFunction_ExportContracts;

        [DefaultTranslation("Button - Import contracts")]
        public static NorrorelFunctionPermission ContractFunction_ImportContracts;

        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission ContractTemplateEdit_Tab_NutrientSelections;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission ContractTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Contact info")]
        public static NorrorelFunctionPermission Customer_TabContactInfo;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission Customer_TabParameters;

        [DefaultTranslation("Tab - Locations")]
        public static NorrorelFunctionPermission Customer_TabLocations;

        [DefaultTranslation("Tab - Animal groups")]
        public static NorrorelFunctionPermission Customer_TabAnimalGroups;

        [DefaultTranslation("Tab - Production parameters")]
        public static NorrorelFunctionPermission Customer_TabProductionParameters;

        [DefaultTranslation("Tab - Own materials")]
        public static NorrorelFunctionPermission Customer_TabOwnMaterials;

        [DefaultTranslation("Tab - Discount")]
        public static NorrorelFunctionPermission Customer_TabDiscount;

        [DefaultTranslation("Tab - Shared users")]
        public static NorrorelFunctionPermission Customer_TabSharedUsers;

        [DefaultTranslation("Tab - Livestock")]
        public static NorrorelFunctionPermission Customer_TabLivestock;

        [DefaultTranslation("Button - Share with user email address")]
        public static NorrorelFunctionPermission Customer_ShareWithUserEmail;

        [DefaultTranslation("Button - Share with user list")]
        public static NorrorelFunctionPermission Customer_ShareWithUserList;

        /// <summary>
        /// The batch processing button and its sub-buttons (Detail, Reset overlays) are separate
        /// permissions. Granting the parent does not grant the children, and the reverse is also
        /// true.
        /// </summary>
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission CustomerFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission CustomerFunction_BpDetail;

        [DefaultTranslation("Button - Batch processing - Reset overlays ")]
        public static NorrorelFunctionPermission CustomerFunction_BpResetOverlays;

        [DefaultTranslation("Button - View cross references")]
        public static NorrorelFunctionPermission CustomerFunction_ViewRelationTables;

        [DefaultTranslation("Item property - Manage responsible")]
        public static NorrorelFunctionPermission Customer_ManageResponsible;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission CustomerTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission CustomerTemplateEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Location parameters")]
        public static NorrorelFunctionPermission CustomerTemplateEdit_Tab_Locations;

        [DefaultTranslation("Tab - Animal group parameters")]
        public static NorrorelFunctionPermission CustomerTemplateEdit_Tab_AnimalGroups;

        [DefaultTranslation("Tab - Livestock")]
        public static NorrorelFunctionPermission CustomerTemplateEdit_Tab_Livestock;

        [DefaultTranslation("Button - Export translations")]
        public static NorrorelFunctionPermission DataLanguageFunction_ExportTranslations;

        [DefaultTranslation("Button - Import translations")]
        public static NorrorelFunctionPermission DataLanguageFunction_ImportTranslations;

        [DefaultTranslation("Tab - Declaration ingredients")]
        public static NorrorelFunctionPermission DeclarationSet_TabDeclarationIngredients;

        [DefaultTranslation("Tab - Declaration categories")]
        public static NorrorelFunctionPermission DeclarationSet_TabDeclarationCategories;

        [DefaultTranslation("Tab - Addenda")]
        public static NorrorelFunctionPermission DeclarationSet_TabAddenda;

        [DefaultTranslation("Tab - Linked ingredients")]
        public static NorrorelFunctionPermission DeclarationSet_TabLinkedIngredients;

        [DefaultTranslation("Tab - Declaration methods")]
        public static NorrorelFunctionPermission DeclarationSet_TabDeclarationMethods;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission DeclarationSet_TabParameters;

        [DefaultTranslation("Button - Alternative sets")]
        public static NorrorelFunctionPermission DeclarationSet_AlternativeSets;

        [DefaultTranslation("Tab - Enzyme")]
        public static NorrorelFunctionPermission EnzymeModelEdit_Tab_Enzyme;

        [DefaultTranslation("Tab - Diminishing effectiveness")]
        public static NorrorelFunctionPermission EnzymeModelEdit_Tab_DiminishingEffectiveness;

        [DefaultTranslation("Tab - Equation")]
        public static NorrorelFunctionPermission Equation_TabEquation;

        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission Equation_TabUsedItems;

        [DefaultTranslation("Button - Export equations")]
        public static NorrorelFunctionPermission EquationFunction_ExportEquations;

        [DefaultTranslation("Button - Import equations")]
        public static NorrorelFunctionPermission EquationFunction_ImportEquations;

        [DefaultTranslation("Tab - Sum")]
        public static NorrorelFunctionPermission ExternalConstraintEdit_Tab_Sum;

        [DefaultTranslation("Tab - Ratio")]
        public static NorrorelFunctionPermission ExternalConstraintEdit_Tab_Ratio;

        [DefaultTranslation("Tab - Combination")]
        public static NorrorelFunctionPermission ExternalConstraintEdit_Tab_Comb;

        [DefaultTranslation("Tab - Recipe forecast")]
        public static NorrorelFunctionPermission ForecastListEdit_Tab_RecipeForecast;

        [DefaultTranslation("Tab - Ration forecast")]
        public static NorrorelFunctionPermission ForecastListEdit_Tab_RationForecast;

        [DefaultTranslation("Tab - Selections")]
        public static NorrorelFunctionPermission ForecastListEdit_Tab_SelectionsForecast;

        [DefaultTranslation("Button - Import forecast lists")]
        public static NorrorelFunctionPermission ForecastList_ImportForecastLists;

        /// <summary>
        /// This setting covers deleting existing forecast values during an import update. It is a
        /// separate permission from ForecastList_ImportForecastLists, which covers the import
        /// button itself.
        /// </summary>
        [DefaultTranslation("Setting - Import forecast lists - Delete forecast values before update")]
        public static NorrorelFunctionPermission ForecastListFunction_Import_DeleteForecastValues;

        [DefaultTranslation("Button - Compare report")]
        public static NorrorelFunctionPermission ForecastListFunction_CompareReport;

        [DefaultTranslation("Tab - Analysis")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Analysis;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Coefficients")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Coefficients;

        [DefaultTranslation("Tab - Enzyme information")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_EnzymeInfo;

        [DefaultTranslation("Tab - GHS")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_GHS;

        [DefaultTranslation("Tab - Allergens")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Allergens;

        [DefaultTranslation("Tab - Claims")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Claims;

        [DefaultTranslation("Tab - Declaration")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Declaration;

        [DefaultTranslation("Tab - Sources")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Sources;

        [DefaultTranslation("Tab - Framework")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Framework;

        [DefaultTranslation("Tab - Measures")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Measures;

        [DefaultTranslation("Tab - Links")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Links;

        [DefaultTranslation("Button - Find ingredients")]
        public static NorrorelFunctionPermission IngredientFunction_FindIngredients;

        [DefaultTranslation("Button - Calculate")]
        public static NorrorelFunctionPermission IngredientFunction_Calculate;

        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission IngredientFunction_ItemReport;

        [DefaultTranslation("Button - Overview report")]
        public static NorrorelFunctionPermission IngredientFunction_OverviewReport;

        [DefaultTranslation("Button - Sample processing - Basis")]
        public static NorrorelFunctionPermission IngredientFunction_SpBasis;

        [DefaultTranslation("Button - Site analysis")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis;

        [DefaultTranslation("Button - Customer analysis")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis;

        [DefaultTranslation("Button - General prices")]
        public static NorrorelFunctionPermission IngredientFunction_BasePrices;

        [DefaultTranslation("Button - Site prices")]
        public static NorrorelFunctionPermission IngredientFunction_SitePrices;

        [DefaultTranslation("Button - Customer prices")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerPrices;

        [DefaultTranslation("Button - Production parameters")]
        public static NorrorelFunctionPermission IngredientFunction_ProdParameters;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission IngredientFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - General analysis")]
        public static NorrorelFunctionPermission IngredientFunction_BpBaseAnalysis;

        [DefaultTranslation("Button - Batch processing - Site analysis")]
        public static NorrorelFunctionPermission IngredientFunction_BpSiteAnalysis;

        [DefaultTranslation("Button - Batch processing - Customer analysis")]
        public static NorrorelFunctionPermission IngredientFunction_BpCustomerAnalysis;

        [DefaultTranslation("Button - Batch processing - General prices")]
        public static NorrorelFunctionPermission IngredientFunction_BpBasePrices;

        [DefaultTranslation("Button - Batch processing - Site prices")]
        public static NorrorelFunctionPermission IngredientFunction_BpSitePrices;

        [DefaultTranslation("Button - Batch processing - Customer prices")]
        public static NorrorelFunctionPermission IngredientFunction_BpCustomerPrices;

        [DefaultTranslation("Button - Batch processing - Parameter values")]
        public static NorrorelFunctionPermission IngredientFunction_BpParameter;

        [DefaultTranslation("Button - Batch processing - Production parameters")]
        public static NorrorelFunctionPermission IngredientFunction_BpProdParameters;

        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission IngredientFunction_BpDetail;

        [DefaultTranslation("Button - Batch processing - Update premix ingredients")]
        public static NorrorelFunctionPermission IngredientFunction_BpUpdatePremixIngredients;

        [DefaultTranslation("Button - Batch processing - Allergens")]
        public static NorrorelFunctionPermission IngredientFunction_BpAllergens;

        /// <summary>
        /// The lock permissions come in pairs for each scope. "Manage" covers setting a lock,
        /// "Ignore" covers working past one, and site and customer analysis each have their own
        /// pair.
        /// </summary>
        [DefaultTranslation("Item property - Manage lock site analysis")]
        public static NorrorelFunctionPermission IngredientFunction_ManageLockSiteAnalysis;

        [DefaultTranslation("Item property - Manage lock customer analysis")]
        public static NorrorelFunctionPermission IngredientFunction_ManageLockCustomerAnalysis;

        [DefaultTranslation("Item property - Ignore lock site analysis")]
        public static NorrorelFunctionPermission IngredientFunction_IgnoreLockSiteAnalysis;

        [DefaultTranslation("Item property - Ignore lock customer analysis")]
        public static NorrorelFunctionPermission IngredientFunction_IgnoreLockCustomerAnalysis;

        [DefaultTranslation("Button - Save overlays")]
        public static NorrorelFunctionPermission IngredientFunction_SaveOverlays;

        [DefaultTranslation("Button - Reset overlays")]
        public static NorrorelFunctionPermission IngredientFunction_ResetOverlays;

        [DefaultTranslation("Button - Save declaration")]
        public static NorrorelFunctionPermission IngredientFunction_SaveDeclaration;

        [DefaultTranslation("Button - Export Ingredients")]
        public static NorrorelFunctionPermission IngredientFunction_ExportIngredients;

        [DefaultTranslation("Button - Import ingredients")]
        public static NorrorelFunctionPermission IngredientFunction_ImportIngredients;

        [DefaultTranslation("Button - Site origins")]
        public static NorrorelFunctionPermission IngredientFunction_SiteOrigins;

        [DefaultTranslation("Button - Customer origins")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerOrigins;

        [DefaultTranslation("Button - GHS - Classify")]
        public static NorrorelFunctionPermission IngredientFunction_GhsClassify;

        [DefaultTranslation("Button - Analysis values report")]
        public static NorrorelFunctionPermission IngredientFunction_AnalysisValues;

        [DefaultTranslation("Button - List report")]
        public static NorrorelFunctionPermission IngredientFunction_ListReport;

        [DefaultTranslation("Button - Prices report")]
        public static NorrorelFunctionPermission IngredientFunction_PricesReport;

        [DefaultTranslation("Button - Declaration report")]
        public static NorrorelFunctionPermission IngredientFunction_DeclarationReport;

        [DefaultTranslation("Button - Allergens and claims report")]
        public static NorrorelFunctionPermission IngredientFunction_AllergenValuesReport;

        [DefaultTranslation("Button - Audit trail")]
        public static NorrorelFunctionPermission IngredientFunction_AuditTrail;

        [DefaultTranslation("Button - Audit trail - Restore ingredient")]
        public static NorrorelFunctionPermission IngredientFunction_AuditTrailRestore;

        [DefaultTranslation("Button - Compare ingredient")]
        public static NorrorelFunctionPermission IngredientFunction_CompareIngredient;

        [DefaultTranslation("Button - Push framework values")]
        public static NorrorelFunctionPermission IngredientFunction_PushFrameworkValues;

        /// <summary>
        /// The per-site and multiple-site variants of the same action are separate fields. The same
        /// holds for per-customer and multiple-customer variants, so a role can be given one scope
        /// and not the other.
        /// </summary>
        [DefaultTranslation("Button - Site Analysis - Per site - Reset overlays")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis_PerSite_ResetOverlays;

        [DefaultTranslation("Button - Site Analysis - Per site - Calculate")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis_PerSite_Calculate;

        [DefaultTranslation("Button - Site Analysis - Per site - Sample processing")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis_PerSite_SampleProcessing;

        [DefaultTranslation("Button - Site Analysis - Multiple sites - Reset overlays")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis_MultipleSites_ResetOverlays;

        [DefaultTranslation("Button - Site Analysis - Multiple sites - Calculate")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis_MultipleSites_Calculate;

        [DefaultTranslation("Button - Customer Analysis - Per customer - Reset overlays")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis_PerCustomer_ResetOverlays;

        [DefaultTranslation("Button - Customer Analysis - Per customer - Calculate")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis_PerCustomer_Calculate;

        [DefaultTranslation("Button - Customer Analysis - Per customer - Sample processing")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis_PerCustomer_SampleProcessing;

        [DefaultTranslation("Button - Customer Analysis - Multiple customers - Reset overlays")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis_MultipleCustomers_ResetOverlays;

        [DefaultTranslation("Button - Customer Analysis - Multiple customers - Calculate")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis_MultipleCustomers_Calculate;

        [DefaultTranslation("Tab - Prices")]
        public static NorrorelFunctionPermission IngredientPricelist_TabPrices;

        [DefaultTranslation("Button - Site prices")]
        public static NorrorelFunctionPermission IngredientPricelist_SitePrices;

        [DefaultTranslation("Button - Customer prices")]
        public static NorrorelFunctionPermission IngredientPricelist_CustomerPrices;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission IngredientPricelist_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - General prices")]
        public static NorrorelFunctionPermission IngredientPricelist_BpBasePrices;

        [DefaultTranslation("Button - Batch processing - Site prices")]
        public static NorrorelFunctionPermission IngredientPricelist_BpSitePrices;

        [DefaultTranslation("Button - Batch processing - Customer prices")]
        public static NorrorelFunctionPermission IngredientPricelist_BpCustomerPrices;

        [DefaultTranslation("Button - Import ingredient price lists")]
        public static NorrorelFunctionPermission IngredientPricelist_ImportIngredientPrices;

        /// <summary>
        /// Each price scope (general, site, customer) and the consumption constraints has its own
        /// delete-before-update setting. The import button itself is
        /// IngredientPricelist_ImportIngredientPrices.
        /// </summary>
        [DefaultTranslation("Setting - Import ingredient price lists - Delete ingredient general prices before update")]
        public static NorrorelFunctionPermission IngredientPricelist_Import_DeleteGeneralIngredientPrices;

        [DefaultTranslation("Setting - Import ingredient price lists - Delete ingredient site prices before update")]
        public static NorrorelFunctionPermission IngredientPricelist_Import_DeleteSiteIngredientPrices;

        [DefaultTranslation("Setting - Import ingredient price lists - Delete ingredient customer prices before update")]
        public static NorrorelFunctionPermission IngredientPricelist_Import_DeleteCustomerIngredientPrices;

        [DefaultTranslation("Setting - Import ingredient price lists - Delete consumption constraints before update")]
        public static NorrorelFunctionPermission IngredientPricelist_Import_DeleteConsumptionConstraints;

        [DefaultTranslation("Button - Export ingredient price lists")]
        public static NorrorelFunctionPermission IngredientPricelist_ExportIngredientPrices;

        [DefaultTranslation("Button - Site prices - Per site - Reset overlays")]
        public static NorrorelFunctionPermission IngredientPricelist_PerSite_ResetOverlays;

        [DefaultTranslation("Button - Site prices - Multiple sites - Reset overlays")]
        public static NorrorelFunctionPermission IngredientPricelist_MultipleSite_ResetOverlays;

        [DefaultTranslation("Button - Customer prices - Per customer - Reset overlays")]
        public static NorrorelFunctionPermission IngredientPricelist_PerCustomer_ResetOverlays;

        [DefaultTranslation("Button - Customer prices - Multiple customers - Reset overlays")]
        public static NorrorelFunctionPermission IngredientPricelist_MultipleCustomers_ResetOverlays;

        [DefaultTranslation("Button - Save price as nutrient")]
        public static NorrorelFunctionPermission IngredientPricelist_SavePriceAsNutrient;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_NutrientSelections;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_Reports;

        [DefaultTranslation("Tab - Allergen selections")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_AllergenSelections;

        [DefaultTranslation("Tab - Claim selections")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_ClaimSelections;

        [DefaultTranslation("Tab - Preview")]
        public static NorrorelFunctionPermission LabelEdit_Tab_Preview;

        [DefaultTranslation("Tab - Layout")]
        public static NorrorelFunctionPermission LabelDefinition_TabLayout;

        [DefaultTranslation("Tab - Export definition")]
        public static NorrorelFunctionPermission LabelDefinition_TabExportDefinition;

        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission LabelDefinition_TabUsedItems;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_Parameters;

        [DefaultTranslation("Tab - Value settings")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_ValueSettings;

        [DefaultTranslation("Tab - Font")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_Font;

        [DefaultTranslation("Tab - Content")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_Content;

        [DefaultTranslation("Tab - Conditions")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_Conditions;

        [DefaultTranslation("Tab - Combination")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_Combination;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission LookupTable_TabParameters;

        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission LookupTable_TabNutrients;

        [DefaultTranslation("Tab - Analysis")]
        public static NorrorelFunctionPermission LotEdit_Tab_Analysis;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission LotEdit_Tab_Parameters;

        [DefaultTranslation("Button - Import lots")]
        public static NorrorelFunctionPermission Lot_ImportLots;

        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission LotFunction_BpDetail;

        [DefaultTranslation("Button - Batch processing - Analysis")]
        public static NorrorelFunctionPermission LotFunction_BpAnalysis;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission LotFunction_BatchProcessing;

        [DefaultTranslation("Button - Archive (overview)")]
        public static NorrorelFunctionPermission LotFunction_ArchiveOverview;

        [DefaultTranslation("Button - Unarchive (overview)")]
        public static NorrorelFunctionPermission LotFunction_UnarchiveOverview;

        [DefaultTranslation("Button - Lot analysis")]
        public static NorrorelFunctionPermission LotFunction_LotAnalysis;

        [DefaultTranslation("Button - Show analysis (overview)")]
        public static NorrorelFunctionPermission LotFunction_ShowAnalysisOverview;

        [DefaultTranslation("Button - Reset overlays")]
        public static NorrorelFunctionPermission LotFunction_ResetOverlays;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission LotTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission LotTemplateEdit_Tab_NutrientSelections;

        [DefaultTranslation("Tab - Ingredient prices")]
        public static NorrorelFunctionPermission MaterialPriceList_TabIngredientPrices;

        [DefaultTranslation("Tab - Recipe prices")]
        public static NorrorelFunctionPermission MaterialPriceList_TabRecipePrices;

        [DefaultTranslation("Tab - Product prices")]
        public static NorrorelFunctionPermission MaterialPriceList_TabProductPrices;

        [DefaultTranslation("Tab - Packaging prices")]
        public static NorrorelFunctionPermission MaterialPriceList_TabPackagingPrices;

        [DefaultTranslation("Button - Site prices")]
        public static NorrorelFunctionPermission MaterialPriceList_SitePrices;

        [DefaultTranslation("Button - Customer prices")]
        public static NorrorelFunctionPermission MaterialPriceList_CustomerPrices;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission MaterialPriceList_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - General prices")]
        public static NorrorelFunctionPermission MaterialPriceList_BpBasePrices;

        [DefaultTranslation("Button - Batch processing - Site prices")]
        public static NorrorelFunctionPermission MaterialPriceList_BpSitePrices;

        [DefaultTranslation("Button - Batch processing - Customer prices")]
        public static NorrorelFunctionPermission MaterialPriceList_BpCustomerPrices;

        [DefaultTranslation("Button - Import material price lists")]
        public static NorrorelFunctionPermission MaterialPriceList_ImportMaterialPrices;

        [DefaultTranslation("Button - Export material price lists")]
        public static NorrorelFunctionPermission MaterialPriceList_ExportMaterialPrices;

        [DefaultTranslation("Button - Site prices - Per site - Reset overlays")]
        public static NorrorelFunctionPermission MaterialPriceList_PerSite_ResetOverlays;

        [DefaultTranslation("Button - Site prices - Multiple sites - Reset overlays")]
        public static NorrorelFunctionPermission MaterialPriceList_MultipleSite_ResetOverlays;

        [DefaultTranslation("Button - Customer prices - Per customer - Reset overlays")]
        public static NorrorelFunctionPermission MaterialPriceList_PerCustomer_ResetOverlays;

        [DefaultTranslation("Button - Customer prices - Multiple customers - Reset overlays")]
        public static NorrorelFunctionPermission MaterialPriceList_MultipleCustomers_ResetOverlays;

        [DefaultTranslation("Button - Save price as nutrient")]
        public static NorrorelFunctionPermission MaterialPriceList_SavePriceAsNutrient;

        [DefaultTranslation("Tab - Ingredients")]
        public static NorrorelFunctionPermission NameSystem_TabIngredients;

        [DefaultTranslation("Tab - Options")]
        public static NorrorelFunctionPermission NutrientEdit_Tab_Options;

        /// <summary>
        /// This is the only permission in the class that also carries RequiredFeature. Besides its
        /// display text, it is tied to the feature named "CreateDeclaration". Changing that string
        /// changes which feature it depends on.
        /// </summary>
        [DefaultTranslation("Tab - Declaration")]
        [RequiredFeature("CreateDeclaration")]
        public static NorrorelFunctionPermission NutrientEdit_Tab_Declaration;

        [DefaultTranslation("Tab - Expressions")]
        public static NorrorelFunctionPermission NutrientEdit_Tab_Expressions;

        [DefaultTranslation("Tab - Used nutrients")]
        public static NorrorelFunctionPermission NutrientEdit_Tab_UsedNutrients;

        [DefaultTranslation("Tab - Recognition number")]
        public static NorrorelFunctionPermission NutrientEdit_Tab_RecognitionNumber;

        [DefaultTranslation("Button - Unit system")]
        public static NorrorelFunctionPermission NutrientFunction_UnitSystem;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission NutrientFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - Unit systems")]
        public static NorrorelFunctionPermission NutrientFunction_BatchProcessingUnitSystems;

        [DefaultTranslation("Button - Change type")]
        public static NorrorelFunctionPermission NutrientFunction_ChangeType;

        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission NutrientSelectionTableEdit_Tab_Nutrients;

        [DefaultTranslation("Tab - Settings")]
        public static NorrorelFunctionPermission NutrientSelectionTableEdit_Tab_Settings;

        [DefaultTranslation("Action - Create public item")]
        public static NorrorelFunctionPermission NutrientSelectionTableFunction_CreatePublicItem;

        [DefaultTranslation("Button - Sort on sequence")]
        public static NorrorelFunctionPermission NutrientSelectionTableFunction_SortOnSequence;

        [DefaultTranslation("Tab - Selections")]
        public static NorrorelFunctionPermission NutrientSet_Tab_Selections;

        [DefaultTranslation("Tab - Nutrient tolerances")]
        public static NorrorelFunctionPermission NutrientToleranceTableEdit_Tab_NutrientTolerances;

        [DefaultTranslation("Button - Import origins")]
        public static NorrorelFunctionPermission Origin_ImportOrigins;

        [DefaultTranslation("Tab - Packaging materials")]
        public static NorrorelFunctionPermission PackagingGroupEdit_Tab_PackagingMaterials;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission PackagingMaterialTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission PackagingMaterialTemplateEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Packaging properties")]
        public static NorrorelFunctionPermission PackagingMaterialTemplateEdit_Tab_PackagingProperties;

        [DefaultTranslation("Tab - Expressions")]
        public static NorrorelFunctionPermission ParameterEdit_Tab_Expressions;

        [DefaultTranslation("Tab - Used parameters")]
        public static NorrorelFunctionPermission ParameterEdit_Tab_UsedParameters;

        [DefaultTranslation("Tab - Table values")]
        public static NorrorelFunctionPermission ParameterEdit_Tab_TableValues;

        [DefaultTranslation("Tab - Report definitions")]
        public static NorrorelFunctionPermission ParameterEdit_Tab_ReportDefinitions;

        [DefaultTranslation("Button - Unit system")]
        public static NorrorelFunctionPermission ParameterFunction_UnitSystem;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission ParameterFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - Unit systems")]
        public static NorrorelFunctionPermission ParameterFunction_BpUnitSystems;

        [DefaultTranslation("Button - Post processing - Calculate")]
        public static NorrorelFunctionPermission PostProcessing_Calculate;

        [DefaultTranslation("Button - Post processing - Adjust to batch")]
        public static NorrorelFunctionPermission PostProcessing_AdjustToBatch;

        [DefaultTranslation("Button - Post processing - Round again")]
        public static NorrorelFunctionPermission PostProcessing_RoundAgain;

        [DefaultTranslation("Button - Post processing - Edit list of ingredients")]
        public static NorrorelFunctionPermission PostProcessing_EditListOfIngredients;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Composition")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Composition;

        [DefaultTranslation("Tab - Consolidated composition")]
        public static NorrorelFunctionPermission ProductEdit_Tab_ConsComposition;

        [DefaultTranslation("Tab - Internal constraints")]
        public static NorrorelFunctionPermission ProductEdit_Tab_InternalConstraints;

        [DefaultTranslation("Tab - Consolidated internal constraints")]
        public static NorrorelFunctionPermission ProductEdit_Tab_ConsInternalConstraints;

        [DefaultTranslation("Tab - Consolidated external constraints")]
        public static NorrorelFunctionPermission ProductEdit_Tab_ExternalConstraints;

        [DefaultTranslation("Tab - GHS")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Ghs;

        [DefaultTranslation("Tab - Servings")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Serving;

        [DefaultTranslation("Tab - Communication status")]
        public static NorrorelFunctionPermission ProductEdit_Tab_CommunicationStatus;

        [DefaultTranslation("Tab - Approval status")]
        public static NorrorelFunctionPermission ProductEdit_Tab_ApprovalStatus;

        [DefaultTranslation("Tab - Measures")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Measures;

        [DefaultTranslation("Tab - Library")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Library;

        [DefaultTranslation("Tab - Claims")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Claims;

        [DefaultTranslation("Tab - Declaration")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Declaration;

        [DefaultTranslation("Tab - Allergens")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Allergens;

        [DefaultTranslation("Tab - Links")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Links;

        [DefaultTranslation("Tab - Packaging")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Packaging;

        [DefaultTranslation("Button - Find products")]
        public static NorrorelFunctionPermission ProductFunction_FindProducts;

        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission ProductFunction_ItemReport;

        [DefaultTranslation("Button - List report")]
        public static NorrorelFunctionPermission ProductFunction_ListReport;

        [DefaultTranslation("Button - Compare report")]
        public static NorrorelFunctionPermission ProductFunction_CompareReport;

        [DefaultTranslation("Button - Prices report")]
        public static NorrorelFunctionPermission ProductFunction_PricesReport;

        [DefaultTranslation("Button - Compare prices")]
        public static NorrorelFunctionPermission ProductFunction_Pricecomparison;

        [DefaultTranslation("Button - Production parameters")]
        public static NorrorelFunctionPermission ProductFunction_ProductionParameters;

        [DefaultTranslation("Button - Compare prices - Add ingredient price list")]
        public static NorrorelFunctionPermission ProductFunction_PricecomparisonPricelist;

        [DefaultTranslation("Button - Send products")]
        public static NorrorelFunctionPermission ProductFunction_SendProducts;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission ProductFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - Parameter values")]
        public static NorrorelFunctionPermission ProductFunction_BpParameterValues;

        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission ProductFunction_BpDetailProducts;

        [DefaultTranslation("Button - Batch processing - Refresh products")]
        public static NorrorelFunctionPermission ProductFunction_BpRefreshProducts;

        [DefaultTranslation("Item property - Show prices")]
        public static NorrorelFunctionPermission ProductFunction_ShowPrices;

        [DefaultTranslation("Button - Batch processing - Substitution")]
        public static NorrorelFunctionPermission ProductFunction_BpSubstitution;

        [DefaultTranslation("Button - Batch processing - Recursive update")]
        public static NorrorelFunctionPermission ProductFunction_BpRecursiveUpdate;

        [DefaultTranslation("Button - Approve")]
        public static NorrorelFunctionPermission ProductFunction_Approve;

        [DefaultTranslation("Button - Reject")]
        public static NorrorelFunctionPermission ProductFunction_Reject;

        [DefaultTranslation("Button - Post processing")]
        public static NorrorelFunctionPermission ProductFunction_PostProcessing;

        [DefaultTranslation("Button - Label")]
        public static NorrorelFunctionPermission ProductFunction_CreateLabel;

        /// <summary>
        /// The overview variants of approve and reject are separate fields from the item-level
        /// buttons ProductFunction_Approve and ProductFunction_Reject, even though the texts differ
        /// only by "(overview)".
        /// </summary>
        [DefaultTranslation("Button - Approve (overview)")]
        public static NorrorelFunctionPermission ProductFunction_ApproveOverview;

        [DefaultTranslation("Button - Reject (overview)")]
        public static NorrorelFunctionPermission ProductFunction_RejectOverview;

        [DefaultTranslation("Button - Import products")]
        public static NorrorelFunctionPermission ProductFunction_ImportProducts;

        [DefaultTranslation("Button - Activate products")]
        public static NorrorelFunctionPermission ProductFunction_ActivateProducts;

        [DefaultTranslation("Button - Show details")]
        public static NorrorelFunctionPermission ProductFunction_ShowDetails;

        [DefaultTranslation("Button - Save as ingredient")]
        public static NorrorelFunctionPermission ProductFunction_SaveAsIngredient;

        [DefaultTranslation("Item property - Manage result parameters values")]
        public static NorrorelFunctionPermission ProductFunction_ManageResultParameterValues;

        [DefaultTranslation("Item property - Manage result parameters targets")]
        public static NorrorelFunctionPermission ProductFunction_ManageResultParameterTargets;

        [DefaultTranslation("Item property - Manage result parameters minimums and maximums")]
        public static NorrorelFunctionPermission ProductFunction_ManageResultParameterMinMax;

        [DefaultTranslation("Button - Label - Edit list of ingredients")]
        public static NorrorelFunctionPermission ProductFunction_CreateLabelEditListOfIngredients;

        [DefaultTranslation("Button - Reactivate route")]
        public static NorrorelFunctionPermission ProductCommunicationFunction_Reactivate;

        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission ProductCommunicationFunction_ItemReport;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Composition")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_Composition;

        [DefaultTranslation("Tab - Consolidated composition")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_ConsolidatedComposition;

        [DefaultTranslation("Tab - Internal constraints")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_InternalConstraints;

        [DefaultTranslation("Tab - Consolidated internal constraints")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_ConsolidatedInternalConstraints;

        [DefaultTranslation("Tab - Consolidated external constraints")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_ConsolidatedExternalConstraints;

        [DefaultTranslation("Tab - Declaration")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_Declaration;

        [DefaultTranslation("Tab - Add - Ingredient")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_AddIngredient;

        [DefaultTranslation("Button - Optimize")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Optimize;

        [DefaultTranslation("Button - Optimize suboptimal - Extended relaxation")]
        public static NorrorelFunctionPermission ProductionOrderFunction_OptimizeSuboptimalExtended;

        [DefaultTranslation("Button - Approve")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Approve;

        [DefaultTranslation("Button - Unapprove")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Unapprove;

        [DefaultTranslation("Button - Extra materials")]
        public static NorrorelFunctionPermission ProductionOrderFunction_AddExtraMaterials;

        /// <summary>
        /// Approve and unapprove exist three times for production orders: item level, overview and
        /// project. ProductionOrderFunction_Approve_Project further down shows the plain text
        /// "Button - Approve" but is still a distinct permission.
        /// </summary>
        [DefaultTranslation("Button - Approve (overview)")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Approve_Overview;

        [DefaultTranslation("Button - Unapprove (overview)")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Unapprove_Overview;

        [DefaultTranslation("Button - Archive (overview)")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ArchiveOverview;

        [DefaultTranslation("Button - Unarchive (overview)")]
        public static NorrorelFunctionPermission ProductionOrderFunction_UnarchiveOverview;

        [DefaultTranslation("Button - Import production orders")]
        public static NorrorelFunctionPermission ProductionOrder_ImportProductionOrder;

        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ItemReport;

        [DefaultTranslation("Button - Export production orders")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ExportProductionOrder;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission ProductionOrderFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission ProductionOrderFunction_BpDetail;

        [DefaultTranslation("Button - Export")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Export;

        [DefaultTranslation("Item property - Manage nutrient constraints")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ManageNutrientConstraints;

        [DefaultTranslation("Button - Calculate equation")]
        public static NorrorelFunctionPermission ProductionOrderFunction_CalculateEquation;

        [DefaultTranslation("Item property - Manage lower and upper limits")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ManageLowerAndUpperLimits;

        [DefaultTranslation("Button - Add ingredients")]
        public static NorrorelFunctionPermission ProductionOrderFunction_AddIngredients;

        [DefaultTranslation("Button - Nutrient control")]
        public static NorrorelFunctionPermission ProductionOrderFunction_NutrientControl;

        [DefaultTranslation("Button - Save as lot")]
        public static NorrorelFunctionPermission ProductionOrderFunction_SaveAsLot;

        [DefaultTranslation("Button - Audit trail")]
        public static NorrorelFunctionPermission ProductionOrderFunction_AuditTrail;

        [DefaultTranslation("Button - Take snapshot")]
        public static NorrorelFunctionPermission ProductionOrderFunction_TakeSnapshot;

        [DefaultTranslation("Button - Compare snapshots")]
        public static NorrorelFunctionPermission ProductionOrderFunction_CompareSnapshots;

        [DefaultTranslation("Button - Compare snapshots - Clear snapshots")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ClearSnapshots;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductionOrderProjectEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Production orders")]
        public static NorrorelFunctionPermission ProductionOrderProjectEdit_Tab_ProductionOrders;

        [DefaultTranslation("Tab - Materials")]
        public static NorrorelFunctionPermission ProductionOrderProjectEdit_Tab_Materials;

        [DefaultTranslation("Tab - Consolidated materials")]
        public static NorrorelFunctionPermission ProductionOrderProjectEdit_Tab_ConsolidatedMaterials;

        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission ProductionOrderProjectEdit_Tab_Nutrients;

        [DefaultTranslation("Action - Production schedule optimization")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_ProductionScheduleOptimization;

        [DefaultTranslation("Button - Optimize")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_Optimize;

        [DefaultTranslation("Button - Production order item report")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_POItemReport;

        [DefaultTranslation("Button - Production order project item report")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_POProjectItemReport;

        /// <summary>
        /// This field uses the ProductionOrderFunction prefix but shares its text with the
        /// item-level button ProductionOrderFunction_Approve. Only the field name separates the
        /// two.
        /// </summary>
        [DefaultTranslation("Button - Approve")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Approve_Project;

        [DefaultTranslation("Button - Unapprove")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Unapprove_Project;

        [DefaultTranslation("Button - Extra materials")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_AddExtraMaterials;

        [DefaultTranslation("Button - Calculate equation")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_CalculateEquation;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission ProductionOrderProjectTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission ProductionOrderProjectTemplateEdit_Tab_NutrientSelections;

        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission ProductionOrderProjectTemplateEdit_Tab_Reports;

        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission ProductionOrderProjectTemplateEdit_Tab_ExtraInformationOnTop;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_NutrientSelections;

        [DefaultTranslation("Tab - Product selections")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_ProductSelections;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_Reports;

        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_ExtraInformationOnTop;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Composition")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_Composition;

        [DefaultTranslation("Tab - Extra ingredients")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_ExtraIngredients;

        [DefaultTranslation("Tab - Products")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_Products;

        [DefaultTranslation("Tab - Measures")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_Measures;

        [DefaultTranslation("Tab - Library")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_Library;

        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission ProductMasterFunction_BpDetail;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabScreenSettings;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabParameters;

        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabNutrientSelections;

        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabReports;

        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabExtraInfoOnTop;

        [DefaultTranslation("Tab - Library")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabLibrary;

        [DefaultTranslation("Tab - Claim selections")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabClaimSelections;

        [DefaultTranslation("Tab - Allergen selections")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabAllergenSelections;

        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission PushPullFramework_TabUsedItems;

        [DefaultTranslation("Tab - Query")]
        public static NorrorelFunctionPermission QueryDefinition_TabQuery;

        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission QueryDefinition_TabUsedItems;

        [DefaultTranslation("Action - Create public item")]
        public static NorrorelFunctionPermission QueryDefinitionFunction_CreatePublicItem;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RationEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Composition")]
        public static NorrorelFunctionPermission RationEdit_Tab_Composition;

        [DefaultTranslation("Tab - Consolidated composition")]
        public static NorrorelFunctionPermission RationEdit_Tab_ConsComposition;

        [DefaultTranslation("Tab - Internal constraints")]
        public static NorrorelFunctionPermission RationEdit_Tab_InternalConstraints;

        [DefaultTranslation("Tab - Consolidated internal constraints")]
        public static NorrorelFunctionPermission RationEdit_Tab_ConsInternalConstraints;

        [DefaultTranslation("Tab - Consolidated external constraints")]
        public static NorrorelFunctionPermission RationEdit_Tab_ExternalConstraints;

        [DefaultTranslation("Tab - Loading sheet")]
        public static NorrorelFunctionPermission RationEdit_Tab_LoadingSheet;

        [DefaultTranslation("Tab - Feeding sheet")]
        public static NorrorelFunctionPermission RationEdit_Tab_FeedingSheet;

        [DefaultTranslation("Tab - General constraints")]
        public static NorrorelFunctionPermission RationEdit_Tab_GenConstraints;

        [DefaultTranslation("Tab - Links")]
        public static NorrorelFunctionPermission RationEdit_Tab_Links;

        [DefaultTranslation("Tab - Add - Ingredient")]
        public static NorrorelFunctionPermission RationEdit_Tab_AddIngredient;

        [DefaultTranslation("Tab - Add - Recipe")]
        public static NorrorelFunctionPermission RationEdit_Tab_AddRecipe;

        [DefaultTranslation("Tab - Add - Active product")]
        public static NorrorelFunctionPermission RationEdit_Tab_AddActiveProduct;

        [DefaultTranslation("Tab - Add - Product")]
        public static NorrorelFunctionPermission RationEdit_Tab_AddProduct;

        [DefaultTranslation("Button - Find rations")]
        public static NorrorelFunctionPermission RationFunction_FindRations;

        [DefaultTranslation("Button - Optimize")]
        public static NorrorelFunctionPermission RationFunction_Optimize;

        [DefaultTranslation("Button - Optimize suboptimal - Extended relaxation")]
        public static NorrorelFunctionPermission RationFunction_OptimizeSuboptimalExtended;

        [DefaultTranslation("Action - Enzyme evaluation")]
        public static NorrorelFunctionPermission RationFunction_EnzymeEvaluation;

        [DefaultTranslation("Button - Take snapshot")]
        public static NorrorelFunctionPermission RationFunction_SetSnapshot;

        [DefaultTranslation("Button - Set reference")]
        public static NorrorelFunctionPermission RationFunction_SetReference;

        /// <summary>
        /// The "(overview)" reference button is distinct from RationFunction_SetReference. Restore
        /// and reset reference are separate permissions as well.
        /// </summary>
        [DefaultTranslation("Button - Set reference (overview)")]
        public static NorrorelFunctionPermission RationFunction_SetReferenceRations;

        [DefaultTranslation("Button - Restore reference")]
        public static NorrorelFunctionPermission RationFunction_RestoreReference;

        [DefaultTranslation("Button - Reset reference")]
        public static NorrorelFunctionPermission RationFunction_ResetReference;

        [DefaultTranslation("Button - Update concentrate")]
        public static NorrorelFunctionPermission RationFunction_UpdateConcentrateRecipe;

        [DefaultTranslation("Button - Save as ingredient")]
        public static NorrorelFunctionPermission RationFunction_SaveAsIngredient;

        [DefaultTranslation("Button - Save concentrate as ingredient")]
        public static NorrorelFunctionPermission RationFunction_SaveConcentrateAsIngredient;

        [DefaultTranslation("Button - Save ration as ingredient")]
        public static NorrorelFunctionPermission RationFunction_SaveRationAsIngredient;

        [DefaultTranslation("Button - Calculate requirement equation")]
        public static NorrorelFunctionPermission RationFunction_ReqEquation;

        [DefaultTranslation("Button - Calculate evaluation equation")]
        public static NorrorelFunctionPermission RationFunction_EvalEquation;

        [DefaultTranslation("Button - Calculate financial equation")]
        public static NorrorelFunctionPermission RationFunction_FinanEquation;

        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission RationFunction_ItemReport;

        [DefaultTranslation("Button - List report")]
        public static NorrorelFunctionPermission RationFunction_ListReport;

        [DefaultTranslation("Button - Compare report")]
        public static NorrorelFunctionPermission RationFunction_CompareReport;

        [DefaultTranslation("Button - Overview report")]
        public static NorrorelFunctionPermission RationFunction_OverviewReport;

        [DefaultTranslation("Button - Customer values")]
        public static NorrorelFunctionPermission RationFunction_CustomerValues;

        [DefaultTranslation("Button - Compare snapshots")]
        public static NorrorelFunctionPermission RationFunction_SnapshotComparison;

        [DefaultTranslation("Button - Show / Hide reference columns")]
        public static NorrorelFunctionPermission RationFunction_ShowReference;

        [DefaultTranslation("Button - Optimization parametrics")]
        public static NorrorelFunctionPermission RationFunction_OptiParametrics;

        [DefaultTranslation("Button - Evaluation parametrics")]
        public static NorrorelFunctionPermission RationFunction_EvalParametrics;

        [DefaultTranslation("Button - Compare prices")]
        public static NorrorelFunctionPermission RationFunction_Pricecomparison;

        [DefaultTranslation("Button - Compare prices - Add ingredient price list")]
        public static NorrorelFunctionPermission RationFunction_PricecomparisonPricelist;

        [DefaultTranslation("Action - Make all materials available")]
        public static NorrorelFunctionPermission RationFunction_MakeAllAvailable;

        [DefaultTranslation("Action - Make selected material available")]
        public static NorrorelFunctionPermission RationFunction_MakeMaterialAvailable;

        [DefaultTranslation("Action - Make selected material not available")]
        public static NorrorelFunctionPermission RationFunction_MakeMaterialUnAvailable;

        [DefaultTranslation("Button - Nutrient control")]
        public static NorrorelFunctionPermission RationFunction_NutrientControl;

        /// <summary>
        /// The sub recipe actions are repeated one for one under RecipeFunction. Ration and recipe
        /// screens are granted independently even where the texts are identical.
        /// </summary>
        [DefaultTranslation("Action - Manage sub recipe(s) - Create sub recipe")]
        public static NorrorelFunctionPermission RationFunction_CreateRecipe;

        [DefaultTranslation("Action - Manage sub recipe(s) - Update sub recipe")]
        public static NorrorelFunctionPermission RationFunction_UpdateRecipe;

        [DefaultTranslation("Action - Manage sub recipe(s) - Create customer specific sub recipe")]
        public static NorrorelFunctionPermission RationFunction_CreateCustomerSpecificSubRecipe;

        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to new sub recipe")]
        public static NorrorelFunctionPermission RationFunction_MergeToNewSubRecipe;

        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to customer specific sub recipe")]
        public static NorrorelFunctionPermission RationFunction_MergeToCustomerSpecificSubRecipe;

        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to existing sub recipe")]
        public static NorrorelFunctionPermission RationFunction_MergeToExistingSubRecipe;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission RationFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission RationFunction_BpDetail;

        [DefaultTranslation("Button - Batch processing - Composition")]
        public static NorrorelFunctionPermission RationFunction_BpComposition;

        [DefaultTranslation("Button - Batch processing - Composition - Add materials")]
        public static NorrorelFunctionPermission RationFunction_BpChangeCompositionAddMaterials;

        [DefaultTranslation("Button - Batch processing - Composition - Material constraints")]
        public static NorrorelFunctionPermission RationFunction_BpChangeCompositionMaterialConstraints;

        [DefaultTranslation("Button - Batch processing - Composition - Replace materials")]
        public static NorrorelFunctionPermission RationFunction_BpChangeCompositionReplaceMaterials;

        [DefaultTranslation("Button - Batch processing - Composition - Remove materials")]
        public static NorrorelFunctionPermission RationFunction_BpChangeCompositionRemoveMaterials;

        [DefaultTranslation("Button - Batch processing - Copy to sites")]
        public static NorrorelFunctionPermission RationFunction_BpCopyToSites;

        [DefaultTranslation("Button - Batch processing - Nutrient constraints")]
        public static NorrorelFunctionPermission RationFunction_BpNutrientConstraints;

        [DefaultTranslation("Button - Batch processing - Nutrient constraints - Import")]
        public static NorrorelFunctionPermission RationFunction_BPImportNutrientsFromExcel;

        [DefaultTranslation("Button - Batch processing - Equations")]
        public static NorrorelFunctionPermission RationFunction_BpEquations;

        [DefaultTranslation("Button - Export rations")]
        public static NorrorelFunctionPermission RationFunction_ExportRations;

        [DefaultTranslation("Button - Post processing")]
        public static NorrorelFunctionPermission RationFunction_PostProcessing;

        [DefaultTranslation("Action - Edit material")]
        public static NorrorelFunctionPermission RationFunction_EditMaterial;

        [DefaultTranslation("Action - Edit ingredient overlay")]
        public static NorrorelFunctionPermission RationFunction_EditIngredientOverlay;

        [DefaultTranslation("Action - Replace by ingredient")]
        public static NorrorelFunctionPermission RationFunction_ReplaceByIngredient;

        [DefaultTranslation("Action - Replace by recipe")]
        public static NorrorelFunctionPermission RationFunction_ReplaceByRecipe;

        [DefaultTranslation("Action - Copy and add sub recipe")]
        public static NorrorelFunctionPermission RationFunction_CopyAndAddSubRecipe;

        [DefaultTranslation("Action - Copy and replace sub recipe")]
        public static NorrorelFunctionPermission RationFunction_CopyAndReplaceSubRecipe;

        [DefaultTranslation("Action - Remove material(s)")]
        public static NorrorelFunctionPermission RationFunction_RemoveMaterial;

        [DefaultTranslation("Button - Show result parameters")]
        public static NorrorelFunctionPermission RationFunction_ShowResultParameters;

        [DefaultTranslation("Button - Livestock feeding")]
        public static NorrorelFunctionPermission RationFunction_LivestockFeeding;

        [DefaultTranslation("Item property - Manage lower and upper limits")]
        public static NorrorelFunctionPermission RationFunction_ManageLowerAndUpperLimits;

        [DefaultTranslation("Item property - Manage nutrient targets")]
        public static NorrorelFunctionPermission RationFunction_ManageNutrientTargets;

        /// <summary>
        /// The single-level and multilevel ("including sub recipes") state changes are separate
        /// permissions. Granting the manual state for one level does not allow changing nested sub
        /// recipes.
        /// </summary>
        [DefaultTranslation("Action - Change state - Manual recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToManualRecipe;

        [DefaultTranslation("Action - Change state - Optimizable recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToOptimizableRecipe;

        [DefaultTranslation("Action - Change state - Fixed recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToFixedRecipe;

        [DefaultTranslation("Action - Change state including sub recipes - Manual recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToManualMultilevelRecipe;

        [DefaultTranslation("Action - Change state including sub recipes - Optimizable recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToOptimizableMultilevelRecipe;

        [DefaultTranslation("Action - Change state including sub recipes - Fixed recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToFixedMultilevelRecipe;

        [DefaultTranslation("Item property - Show prices")]
        public static NorrorelFunctionPermission RationFunction_ShowPrices;

        [DefaultTranslation("Button - Material evaluation")]
        public static NorrorelFunctionPermission RationFunction_MaterialEvaluation;

        [DefaultTranslation("Action - Allow to update general and site prices for customer specific items")]
        public static NorrorelFunctionPermission RationFunction_UpdateGeneralAndSitePricesForCustomerItems;

        [DefaultTranslation("Item property - Manage result parameters values")]
        public static NorrorelFunctionPermission RationFunction_ManageResultParameterValues;

        [DefaultTranslation("Item property - Manage result parameters targets")]
        public static NorrorelFunctionPermission RationFunction_ManageResultParameterTargets;

        [DefaultTranslation("Item property - Manage result parameters minimums and maximums")]
        public static NorrorelFunctionPermission RationFunction_ManageResultParameterMinMax;

        [DefaultTranslation("Button - Livestock feeding - Recalculate nutrients ")]
        public static NorrorelFunctionPermission RationFunction_LivestockFeeding_RecalculateNutrients;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Rations")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_Rations;

        [DefaultTranslation("Tab - Materials")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_Materials;

        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_Nutrients;

        [DefaultTranslation("Tab - Overview")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_Overview;

        [DefaultTranslation("Tab - Side by Side")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_SidebySide;

        [DefaultTranslation("Button - Calculate equation")]
        public static NorrorelFunctionPermission RationProjectFunction_ProjectEquation;

        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission RationProjectFunction_ItemReport;

        [DefaultTranslation("Button - Customer values")]
        public static NorrorelFunctionPermission RationProjectFunction_CustomerValues;

        [DefaultTranslation("Button - Evaluation parametrics")]
        public static NorrorelFunctionPermission RationProjectFunction_EvalParametrics;

        [DefaultTranslation("Button - Export ration projects")]
        public static NorrorelFunctionPermission RationProjectFunction_ExportRationProjects;

        [DefaultTranslation("Button - Site filter")]
        public static NorrorelFunctionPermission RationProjectFunction_SiteFilter;

        [DefaultTranslation("Button - Show result parameters")]
        public static NorrorelFunctionPermission RationProjectFunction_ShowResultParameters;

        [DefaultTranslation("Item property - Manage result parameters values")]
        public static NorrorelFunctionPermission RationProjectFunction_ManageResultParameterValues;

        [DefaultTranslation("Item property - Manage result parameters targets")]
        public static NorrorelFunctionPermission RationProjectFunction_ManageResultParameterTargets;

        [DefaultTranslation("Item property - Manage result parameters minimums and maximums")]
        public static NorrorelFunctionPermission RationProjectFunction_ManageResultParameterMinMax;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission RationProjectTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission RationProjectTemplateEdit_Tab_NutrientSelections;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RationProjectTemplateEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission RationProjectTemplateEdit_Tab_Reports;

        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission RationProjectTemplateEdit_Tab_ExtraInformationOnTop;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_NutrientSelections;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_Reports;

        [DefaultTranslation("Tab - Feeding sheet")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_FeedingSheet;

        [DefaultTranslation("Tab - Constraints")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_Constraints;

        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_ExtraInformationOnTop;

        [DefaultTranslation("Tab - Additional nutritional information")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_NutritionalInfo;

        [DefaultTranslation("Tab - Sub recipe templates")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_SubRecipeTemplates;

        [DefaultTranslation("Button - Export ration templates")]
        public static NorrorelFunctionPermission RationTemplateFunction_ExportRationTemplates;

        [DefaultTranslation("Button - Import ration templates")]
        public static NorrorelFunctionPermission RationTemplateFunction_ImportRationTemplates;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Composition")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Composition;

        [DefaultTranslation("Tab - Consolidated composition")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_ConsComposition;

        [DefaultTranslation("Tab - Internal constraints")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_InternalConstraints;

        [DefaultTranslation("Tab - Consolidated internal constraints")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_ConsInternalConstraints;

        [DefaultTranslation("Tab - Consolidated external constraints")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_ExternalConstraints;

        [DefaultTranslation("Tab - Swing")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Swing;

        [DefaultTranslation("Tab - Cost constraints")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_CostConstraints;

        [DefaultTranslation("Tab - Nutrient deviation")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_NutrientDeviation;

        [DefaultTranslation("Tab - GHS")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Ghs;

        [DefaultTranslation("Tab - Loading sheet")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_LoadingSheet;

        [DefaultTranslation("Tab - Product masters")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_ProductMasters;

        [DefaultTranslation("Tab - Declaration")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Declaration;

        [DefaultTranslation("Tab - Library")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Library;

        [DefaultTranslation("Tab - Framework")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Framework;

        [DefaultTranslation("Tab - Measures")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Measures;

        [DefaultTranslation("Tab - Allergens")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Allergens;

        [DefaultTranslation("Tab - Claims")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Claims;

        [DefaultTranslation("Tab - Servings")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Servings;

        [DefaultTranslation("Tab - Links")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Links;

        [DefaultTranslation("Tab - Add - Ingredient")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_AddIngredient;

        [DefaultTranslation("Tab - Add - Recipe")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_AddRecipe;

        [DefaultTranslation("Tab - Add - Active product")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_AddActiveProduct;

        [DefaultTranslation("Tab - Add - Product")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_AddProduct;

        [DefaultTranslation("Tab - Packaging sets")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_PackagingSets;

        [DefaultTranslation("Button - Find recipes")]
        public static NorrorelFunctionPermission RecipeFunction_FindRecipes;

        [DefaultTranslation("Button - Used in recipe")]
        public static NorrorelFunctionPermission RecipeFunction_UsedInRecipe;

        [DefaultTranslation("Button - Optimize")]
        public static NorrorelFunctionPermission RecipeFunction_Optimize;

        [DefaultTranslation("Button - Optimize with cost constraints")]
        public static NorrorelFunctionPermission RecipeFunction_OptimizeWithCostConstraint;

        [DefaultTranslation("Button - Optimize suboptimal - Extended relaxation")]
        public static NorrorelFunctionPermission RecipeFunction_OptimizeSuboptimalExtended;

        [DefaultTranslation("Button - Root optimization")]
        public static NorrorelFunctionPermission RecipeFunction_RootOptimization;

        [DefaultTranslation("Action - Enzyme evaluation")]
        public static NorrorelFunctionPermission RecipeFunction_EnzymeEvaluation;

        [DefaultTranslation("Button - Take snapshot")]
        public static NorrorelFunctionPermission RecipeFunction_SetSnapshot;

        [DefaultTranslation("Button - Set reference")]
        public static NorrorelFunctionPermission RecipeFunction_SetReference;

        [DefaultTranslation("Button - Set reference (overview)")]
        public static NorrorelFunctionPermission RecipeFunction_SetReferenceRecipes;

        [DefaultTranslation("Button - Restore reference")]
        public static NorrorelFunctionPermission RecipeFunction_RestoreReference;

        [DefaultTranslation("Button - Reset reference")]
        public static NorrorelFunctionPermission RecipeFunction_ResetReference;

        /// <summary>
        /// "Recipe composition" and "When used as sub recipe"
        /// (RecipeFunction_SetCompositionStateInc) are two separate item-property permissions for
        /// composition state.
        /// </summary>
        [DefaultTranslation("Item property - Recipe composition")]
        public static NorrorelFunctionPermission RecipeFunction_SetCompositionState;

        [DefaultTranslation("Button - Save as ingredient")]
        public static NorrorelFunctionPermission RecipeFunction_SaveAsIngedient;

        [DefaultTranslation("Button - Save in dimension")]
        public static NorrorelFunctionPermission RecipeFunction_SaveInDimension;

        [DefaultTranslation("Button - Calculate requirement equation")]
        public static NorrorelFunctionPermission RecipeFunction_ReqEquation;

        [DefaultTranslation("Button - Calculate evaluation equation")]
        public static NorrorelFunctionPermission RecipeFunction_EvalEquation;

        [DefaultTranslation("Button - Calculate financial equation")]
        public static NorrorelFunctionPermission RecipeFunction_FinanEquation;

        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission RecipeFunction_ItemReport;

        [DefaultTranslation("Button - Flash report")]
        public static NorrorelFunctionPermission RecipeFunction_FlashReport;

        [DefaultTranslation("Button - List report")]
        public static NorrorelFunctionPermission RecipeFunction_ListReport;

        [DefaultTranslation("Button - Compare report")]
        public static NorrorelFunctionPermission RecipeFunction_CompareReport;

        [DefaultTranslation("Button - Overview report")]
        public static NorrorelFunctionPermission RecipeFunction_OverviewReport;

        [DefaultTranslation("Button - Material consumption report")]
        public static NorrorelFunctionPermission RecipeFunction_MaterialConsumptionReport;

        [DefaultTranslation("Button - Prices report")]
        public static NorrorelFunctionPermission RecipeFunction_PricesReport;

        [DefaultTranslation("Button - Nutrient deviation report")]
        public static NorrorelFunctionPermission RecipeFunction_NutrientDeviationReport;

        [DefaultTranslation("Button - Customer values")]
        public static NorrorelFunctionPermission RecipeFunction_CustomerValues;

        [DefaultTranslation("Button - Compare snapshots")]
        public static NorrorelFunctionPermission RecipeFunction_SnapshotComparison;

        [DefaultTranslation("Button - Show / Hide reference columns")]
        public static NorrorelFunctionPermission RecipeFunction_ShowReference;

        [DefaultTranslation("Button - Optimization parametrics")]
        public static NorrorelFunctionPermission RecipeFunction_OptiParametrics;

        [DefaultTranslation("Button - Evaluation parametrics")]
        public static NorrorelFunctionPermission RecipeFunction_EvalParametrics;

        [DefaultTranslation("Button - Compare recipe")]
        public static NorrorelFunctionPermission RecipeFunction_CompareRecipe;

        [DefaultTranslation("Button - Deviation report")]
        public static NorrorelFunctionPermission RecipeFunction_DeviationReport;

        [DefaultTranslation("Button - Production parameters")]
        public static NorrorelFunctionPermission RecipeFunction_ProductionParameters;

        [DefaultTranslation("Button - Post processing")]
        public static NorrorelFunctionPermission RecipeFunction_PostProcessing;

        [DefaultTranslation("Button - Multiple sites post processing")]
        public static NorrorelFunctionPermission RecipeFunction_MultipleSitesPostProcessing;

        [DefaultTranslation("Button - Label")]
        public static NorrorelFunctionPermission RecipeFunction_CreateLabel;

        [DefaultTranslation("Button - Approve step")]
        public static NorrorelFunctionPermission RecipeFunction_ApproveStep;

        [DefaultTranslation("Button - Reject step")]
        public static NorrorelFunctionPermission RecipeFunction_RejectStep;

        [DefaultTranslation("Button - Proceed")]
        public static NorrorelFunctionPermission RecipeFunction_Proceed;

        [DefaultTranslation("Button - Compare prices")]
        public static NorrorelFunctionPermission RecipeFunction_Pricecomparison;

        [DefaultTranslation("Button - Compare prices - Add ingredient price list")]
        public static NorrorelFunctionPermission RecipeFunction_PricecomparisonPricelist;

        [DefaultTranslation("Action - Make all materials available")]
        public static NorrorelFunctionPermission RecipeFunction_MakeAllAvailable;

        [DefaultTranslation("Action - Make selected material available")]
        public static NorrorelFunctionPermission RecipeFunction_MakeMaterialAvailable;

        [DefaultTranslation("Action - Make selected material not available")]
        public static NorrorelFunctionPermission RecipeFunction_MakeMaterialUnAvailable;

        [DefaultTranslation("Button - Nutrient control")]
        public static NorrorelFunctionPermission RecipeFunction_NutrientControl;

        [DefaultTranslation("Button - GHS - Classify")]
        public static NorrorelFunctionPermission RecipeFunction_Ghs_Classify;

        [DefaultTranslation("Action - Manage sub recipe(s) - Create sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_CreateRecipe;

        [DefaultTranslation("Action - Manage sub recipe(s) - Update sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_UpdateRecipe;

        [DefaultTranslation("Action - Manage sub recipe(s) - Create customer specific sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_CreateCustomerSpecificSubRecipe;

        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to new sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_MergeToNewSubRecipe;

        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to customer specific sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_MergeToCustomerSpecificSubRecipe;

        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to existing sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_MergeToExistingSubRecipe;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission RecipeFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - Refresh recipes")]
        public static NorrorelFunctionPermission RecipeFunction_BatchProcessingRefreshRecipes;

        [DefaultTranslation("Button - Batch processing - Parameter values")]
        public static NorrorelFunctionPermission RecipeFunction_BpParameterValues;

        [DefaultTranslation("Button - Batch processing - Production parameters")]
        public static NorrorelFunctionPermission RecipeFunction_BpProductionParameters;

        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission RecipeFunction_BpDetail;

        [DefaultTranslation("Button - Batch processing - Nutrient constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpNutrientConstraints;

        [DefaultTranslation("Button - Batch processing - Nutrient deviation")]
        public static NorrorelFunctionPermission RecipeFunction_BpNutrientDeviation;

        [DefaultTranslation("Button - Batch processing - Composition")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeComposition;

        [DefaultTranslation("Button - Batch processing - Approve")]
        public static NorrorelFunctionPermission RecipeFunction_BpWorkflowApprove;

        [DefaultTranslation("Button - Batch processing - Calculate prices")]
        public static NorrorelFunctionPermission RecipeFunction_BpCalculatePrices;

        [DefaultTranslation("Button - Batch processing - Equations")]
        public static NorrorelFunctionPermission RecipeFunction_BpEquations;

        [DefaultTranslation("Button - Batch processing - Remove framework")]
        public static NorrorelFunctionPermission RecipeFunction_BpRemoveFramework;

        [DefaultTranslation("Button - Batch processing - Push framework")]
        public static NorrorelFunctionPermission RecipeFunction_BpPushFramework;

        [DefaultTranslation("Button - Batch processing - Copy to sites")]
        public static NorrorelFunctionPermission RecipeFunction_BpCopyToSites;

        [DefaultTranslation("Button - Batch processing - Composition - Add materials")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionAddMaterials;

        [DefaultTranslation("Button - Batch processing - Composition - Add to sub recipes")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionAddToSubRecipes;

        [DefaultTranslation("Button - Batch processing - Composition - External constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionExternalConstraints;

        [DefaultTranslation("Button - Batch processing - Composition - Copy active product composition")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionCopyActiveProductComposition;

        [DefaultTranslation("Button - Batch processing - Composition - Material constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionMaterialConstraints;

        [DefaultTranslation("Button - Batch processing - Composition - Remove materials")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionRemoveMaterials;

        [DefaultTranslation("Button - Batch processing - Composition - Replace materials")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionReplaceMaterials;

        [DefaultTranslation("Button - Batch processing - Assign label")]
        public static NorrorelFunctionPermission RecipeFunction_BpAssignLabelSelections;

        [DefaultTranslation("Item property - When used as sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_SetCompositionStateInc;

        [DefaultTranslation("Button - Export recipes")]
        public static NorrorelFunctionPermission RecipeFunction_ExportRecipes;

        [DefaultTranslation("Button - Import recipes")]
        public static NorrorelFunctionPermission RecipeFunction_ImportRecipes;

        [DefaultTranslation("Item property - Manage blocked recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ManageBlockedRecipe;

        [DefaultTranslation("Item property - Ignore blocked recipe")]
        public static NorrorelFunctionPermission RecipeFunction_IgnoreBlockedRecipe;

        [DefaultTranslation("Action - Edit material")]
        public static NorrorelFunctionPermission RecipeFunction_EditMaterial;

        [DefaultTranslation("Action - Edit ingredient overlay")]
        public static NorrorelFunctionPermission RecipeFunction_EditIngredientOverlay;

        [DefaultTranslation("Action - Replace by ingredient")]
        public static NorrorelFunctionPermission RecipeFunction_ReplaceByIngredient;

        [DefaultTranslation("Action - Replace by recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ReplaceByRecipe;

        [DefaultTranslation("Action - Copy and add sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_CopyAndAddSubRecipe;

        [DefaultTranslation("Action - Copy and replace sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_CopyAndReplaceSubRecipe;

        [DefaultTranslation("Action - Add material(s) proportionally")]
        public static NorrorelFunctionPermission RecipeFunction_AddMaterialsProportionally;

        [DefaultTranslation("Action - Remove material(s) proportionally")]
        public static NorrorelFunctionPermission RecipeFunction_RemoveMaterialsProportionally;

        [DefaultTranslation("Action - Remove material(s)")]
        public static NorrorelFunctionPermission RecipeFunction_RemoveMaterial;

        [DefaultTranslation("Button - Copy to ration")]
        public static NorrorelFunctionPermission RecipeFunction_CopyToRation;

        [DefaultTranslation("Button - Show result parameters")]
        public static NorrorelFunctionPermission RecipeFunction_ShowResultParameters;

        [DefaultTranslation("Item property - Manage lower and upper limits")]
        public static NorrorelFunctionPermission RecipeFunction_ManageLowerAndUpperLimits;

        [DefaultTranslation("Item property - Manage nutrient targets")]
        public static NorrorelFunctionPermission RecipeFunction_ManageNutrientTargets;

        [DefaultTranslation("Action - Change state - Manual recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToManualRecipe;

        [DefaultTranslation("Action - Change state - Optimizable recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToOptimizableRecipe;

        [DefaultTranslation("Action - Change state - Fixed recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToFixedRecipe;

        [DefaultTranslation("Action - Change state including sub recipes - Manual recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToManualMultilevelRecipe;

        [DefaultTranslation("Action - Change state including sub recipes - Optimizable recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToOptimizableMultilevelRecipe;

        [DefaultTranslation("Action - Change state including sub recipes - Fixed recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToFixedMultilevelRecipe;

        [DefaultTranslation("Item property - Show prices")]
        public static NorrorelFunctionPermission RecipeFunction_ShowPrices;

        [DefaultTranslation("Button - Push framework values")]
        public static NorrorelFunctionPermission RecipeFunction_PushFrameworkValues;

        [DefaultTranslation("Button - Pull framework values")]
        public static NorrorelFunctionPermission RecipeFunction_PullFrameworkValues;

        [DefaultTranslation("Button - Audit trail")]
        public static NorrorelFunctionPermission RecipeFunction_AuditTrail;

        [DefaultTranslation("Button - Selections")]
        public static NorrorelFunctionPermission RecipeFunction_Selections;

        [DefaultTranslation("Action - Allow to update general and site prices for customer specific items")]
        public static NorrorelFunctionPermission RecipeFunction_UpdateGeneralAndSitePricesForCustomerItems;

        [DefaultTranslation("Button - Batch processing - Copy to dimensions")]
        public static NorrorelFunctionPermission RecipeFunction_BpCopyToDimensions;

        [DefaultTranslation("Item property - Manage result parameters values")]
        public static NorrorelFunctionPermission RecipeFunction_ManageResultParameterValues;

        [DefaultTranslation("Item property - Manage result parameters targets")]
        public static NorrorelFunctionPermission RecipeFunction_ManageResultParameterTargets;

        [DefaultTranslation("Item property - Manage result parameters minimums and maximums")]
        public static NorrorelFunctionPermission RecipeFunction_ManageResultParameterMinMax;

        [DefaultTranslation("Button - Show details")]
        public static NorrorelFunctionPermission RecipeFunction_ShowDetails;

        [DefaultTranslation("Button - Delete with sub recipes")]
        public static NorrorelFunctionPermission RecipeFunction_DeleteWithSubRecipes;

        [DefaultTranslation("Setting - Manage 'use for optimization'")]
        public static NorrorelFunctionPermission RecipeFunction_ManageUseForOptimization;

        [DefaultTranslation("Button - Allergen control")]
        public static NorrorelFunctionPermission RecipeFunction_AllergenControl;

        [DefaultTranslation("Button - Claim control")]
        public static NorrorelFunctionPermission RecipeFunction_ClaimControl;

        /// <summary>
        /// Each version-management button is its own permission. Deleting a recipe and deleting a
        /// recipe together with its sub recipes are granted separately.
        /// </summary>
        [DefaultTranslation("Button - Manage versions - Set as default")]
        public static NorrorelFunctionPermission RecipeFunction_ManageVersions_SetAsDefault;

        [DefaultTranslation("Button - Manage versions - Copy recipe to new version")]
        public static NorrorelFunctionPermission RecipeFunction_ManageVersions_CopyRecipeToNewVersion;

        [DefaultTranslation("Button - Manage versions - Copy recipe and sub recipes to new version")]
        public static NorrorelFunctionPermission RecipeFunction_ManageVersions_CopyRecipeAndSubRecipeToNewVersion;

        [DefaultTranslation("Button - Manage versions - Delete recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ManageVersions_DeleteRecipes;

        [DefaultTranslation("Button - Manage versions - Delete recipe and sub recipes")]
        public static NorrorelFunctionPermission RecipeFunction_ManageVersionsDeleteRecipeAndSubRecipes;

        [DefaultTranslation("Button - Batch processing - Nutrient constraints - Import")]
        public static NorrorelFunctionPermission RecipeFunction_BPImportNutrientsFromExcel;

        [DefaultTranslation("Button - Label - Edit list of ingredients")]
        public static NorrorelFunctionPermission RecipeFunction_CreateLabelEditListOfIngredients;

        [DefaultTranslation("Button - Batch processing - Cost constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpCostConstraints;

        [DefaultTranslation("Button - Batch processing - Cost constraints - Material cost constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpMaterialCostConstraints;

        [DefaultTranslation("Button - Batch processing - Cost constraints - Nutrient cost constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpNutrientCostConstraints;

        [DefaultTranslation("Button - Forecast")]
        public static NorrorelFunctionPermission RecipeFunction_Forecast;
        
        [DefaultTranslation("Item property - Manage root min and root max")]
        public static NorrorelFunctionPermission RecipeFunction_ManageRootMinMax;

        [DefaultTranslation("Action - Copy to existing - Copy action - Recipe and update sub recipes")]
        public static NorrorelFunctionPermission RecipeFunction_ActionCopyToExistingRecipeAndUpdateSubRecipes;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Recipes")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_Recipes;

        [DefaultTranslation("Tab - Materials")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_Materials;

        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_Nutrients;

        [DefaultTranslation("Tab - Consolidated external constraints")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_ConsolidatedExternalConstraints;

        [DefaultTranslation("Tab - Consolidated materials")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_ConsolidatedMaterials;

        [DefaultTranslation("Tab - Overview")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_Overview;

        [DefaultTranslation("Button - Calculate sensitivity")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_CalculateSensitivity;

        [DefaultTranslation("Button - Optimize")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_Optimize;

        [DefaultTranslation("Button - Optimize with cost constraints")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_OptimizeWithCostConstraints;

        [DefaultTranslation("Button - Root optimization")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_RootOptimization;

        [DefaultTranslation("Button - Load results")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_LoadResults;

        [DefaultTranslation("Button - Material consumption report")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_MaterialConsumptionReport;

        [DefaultTranslation("Button - Recipe prices report")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_RecipePricesReport;

        [DefaultTranslation("Button - Load constraints")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_LoadConstraints;

        [DefaultTranslation("Button - Take snapshot")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_TakeSnapshot;

        [DefaultTranslation("Button - Export multiblend projects")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_Export;

        [DefaultTranslation("Button - Site filter")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_SiteFilter;

        [DefaultTranslation("Button - Dimension filter")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_DimensionFilter;

        [DefaultTranslation("Button - Optimization parametrics")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_OptimizationParametrics;

        [DefaultTranslation("Button - Post processing")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_PostProcessing;

        [DefaultTranslation("Button - Calculate equation")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_CalculateEquation;

        [DefaultTranslation("Button - Recipe item report")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_RecipeItemReport;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing recipes - Composition")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_Composition;

        [DefaultTranslation("Button - Batch processing recipes - Composition - Add materials")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_AddMaterial;

        [DefaultTranslation("Button - Batch processing recipes - Composition - Add to sub recipes")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_AddToSubRecipes;

        [DefaultTranslation("Button - Batch processing recipes - Composition - Replace materials")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_ReplaceMaterial;

        [DefaultTranslation("Button - Batch processing recipes - Composition - Remove materials")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_RemoveMaterial;

        [DefaultTranslation("Button - Batch processing recipes - Composition - Material constraints")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_MaterialConstraint;

        [DefaultTranslation("Button - Batch processing recipes - Nutrient constraints")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_NutrientConstraint;

        /// <summary>
        /// The multiblend clear permission says "Clear snapshot" in the singular, while the
        /// production order one says "Clear snapshots". The two fields are unrelated.
        /// </summary>
        [DefaultTranslation("Button - Compare snapshots - Clear snapshot")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_ClearSnapshot;

        [DefaultTranslation("Action - Make selected materials available for this project")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_MakeMaterialsAvailableForProject;

        [DefaultTranslation("Action - Make selected materials not available for this project")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_MakeMaterialsNotAvailableForProject;

        [DefaultTranslation("Action - Reset availability")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_ResetAvailability;

        [DefaultTranslation("Tab - Prices")]
        public static NorrorelFunctionPermission RecipePricelist_TabPrices;

        [DefaultTranslation("Button - Export recipe price lists")]
        public static NorrorelFunctionPermission RecipeFunction_ExportRecipePriceLists;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Recipes")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_Recipes;

        [DefaultTranslation("Tab - Materials")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_Materials;

        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_Nutrients;

        [DefaultTranslation("Tab - Overview")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_Overview;

        [DefaultTranslation("Tab - Side by Side")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_SidebySide;

        [DefaultTranslation("Button - Calculate equation")]
        public static NorrorelFunctionPermission RecipeProjectFunction_ProjectEquation;

        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission RecipeProjectFunction_ItemReport;

        [DefaultTranslation("Button - Customer values")]
        public static NorrorelFunctionPermission RecipeProjectFunction_CustomerValues;

        [DefaultTranslation("Button - Evaluation parametrics")]
        public static NorrorelFunctionPermission RecipeProjectFunction_EvalParametrics;

        [DefaultTranslation("Button - Export recipe projects")]
        public static NorrorelFunctionPermission RecipeProjectFunction_ExportRecipeProjects;

        [DefaultTranslation("Button - Site filter")]
        public static NorrorelFunctionPermission RecipeProjectFunction_SiteFilter;

        [DefaultTranslation("Button - Show result parameters")]
        public static NorrorelFunctionPermission RecipeProjectFunction_ShowResultParameters;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission RecipeProjectTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission RecipeProjectTemplateEdit_Tab_NutrientSelections;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RecipeProjectTemplateEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission RecipeProjectTemplateEdit_Tab_Reports;

        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission RecipeProjectTemplateEdit_Tab_ExtraInformationOnTop;

        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_ScreenSettings;

        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_NutrientSelections;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_Parameters;

        [DefaultTranslation("Tab - Library")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_Library;

        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_Reports;

        [DefaultTranslation("Tab - Constraints")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_Constraints;

        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_ExtraInformationOnTop;

        [DefaultTranslation("Tab - Additional nutritional information")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_NutritionalInfo;

        [DefaultTranslation("Tab - Sub recipe templates")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_SubRecipeTemplates;

        [DefaultTranslation("Tab - Allergen selections")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_AllergenSelections;

        [DefaultTranslation("Tab - Claim selections")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_ClaimSelections;

        [DefaultTranslation("Tab - Cross references")]
        public static NorrorelFunctionPermission RelationTableEdit_Tab_CrossReferences;

        [DefaultTranslation("Tab - Layout")]
        public static NorrorelFunctionPermission ReportDefinition_TabLayout;

        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission ReportDefinition_TabUsedItems;

        [DefaultTranslation("Button - Export report definitions")]
        public static NorrorelFunctionPermission ReportDefinitionFunction_ExportReportDefinitions;

        [DefaultTranslation("Button - Import report definitions")]
        public static NorrorelFunctionPermission ReportDefinitionFunction_ImportReportDefinitions;

        [DefaultTranslation("Item property - All authorized samples")]
        public static NorrorelFunctionPermission Sample_AllAuthorizedSamples;

        [DefaultTranslation("Tab - Analysis")]
        public static NorrorelFunctionPermission Sample_TabAnalysis;

        [DefaultTranslation("Button - Sample processing")]
        public static NorrorelFunctionPermission Sample_SampleProcessing;

        [DefaultTranslation("Button - Import samples")]
        public static NorrorelFunctionPermission Sample_ImportSamples;

        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission SampleFunction_BpDetail;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission SampleFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission SecurityRoleFunction_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - Functional")]
        public static NorrorelFunctionPermission SecurityRoleFunction_BpFunctional;

        [DefaultTranslation("Tab - Selections")]
        public static NorrorelFunctionPermission Selection_TabSelections;

        [DefaultTranslation("Action - Create public item")]
        public static NorrorelFunctionPermission SelectionFunction_CreatePublicItem;

        [DefaultTranslation("Tab - Contact info")]
        public static NorrorelFunctionPermission Site_TabContactInfo;

        [DefaultTranslation("Tab - Assigned ingredients")]
        public static NorrorelFunctionPermission Site_AssignedIngredients;

        [DefaultTranslation("Button - Site hierarchy")]
        public static NorrorelFunctionPermission Site_SiteHierarchy;

        [DefaultTranslation("Button - Reset overlays")]
        public static NorrorelFunctionPermission Site_ResetOverlays;

        [DefaultTranslation("Button - Reset overlays - analysis")]
        public static NorrorelFunctionPermission Site_ResetOverlays_Analysis;

        [DefaultTranslation("Button - Reset overlays - price")]
        public static NorrorelFunctionPermission Site_ResetOverlays_Price;

        /// <summary>
        /// This permission guards the "&lt;All sites&gt;" filter option. The angle brackets are
        /// part of the display text.
        /// </summary>
        [DefaultTranslation("Filter - Option <All sites>")]
        public static NorrorelFunctionPermission Site_AllSitesFiltering;

        [DefaultTranslation("Tab - Sites")]
        public static NorrorelFunctionPermission Stocklist_TabSites;

        [DefaultTranslation("Tab - Stock")]
        public static NorrorelFunctionPermission Stocklist_TabStock;

        [DefaultTranslation("Button - Import stock lists")]
        public static NorrorelFunctionPermission StockList_ImportStockLists;

        [DefaultTranslation("Action - Create public item")]
        public static NorrorelFunctionPermission TaskDefinitionFunction_CreatePublicItem;

        [DefaultTranslation("Button - Import from ExESS")]
        public static NorrorelFunctionPermission TextLibraryFunction_ImportFromExess;

        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission UnitSystem_TabParameters;

        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission UnitSystem_TabNutrients;

        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission UnitSystem_BatchProcessing;

        [DefaultTranslation("Button - Batch processing - Nutrient")]
        public static NorrorelFunctionPermission UnitSystem_BpNutrient;

        [DefaultTranslation("Button - Batch processing - Parameter")]
        public static NorrorelFunctionPermission UnitSystem_BpParameter;

        [DefaultTranslation("Tab - Contact info")]
        public static NorrorelFunctionPermission User_TabContactInfo;

        [DefaultTranslation("Tab - Security role")]
        public static NorrorelFunctionPermission User_TabSecurityRole;

        [DefaultTranslation("Tab - Overview")]
        public static NorrorelFunctionPermission User_TabOverview;

        [DefaultTranslation("Button - User in CalveTix")]
        public static NorrorelFunctionPermission User_UserInCalveTix;

        [DefaultTranslation("Setting - Optimization settings")]
        public static NorrorelFunctionPermission UserSetting_OptimizationSettings;

        [DefaultTranslation("Setting - Release notes")]
        public static NorrorelFunctionPermission UserSetting_WhatsNew;

        [DefaultTranslation("Setting - Documentation")]
        public static NorrorelFunctionPermission UserSetting_Documentation;

        [DefaultTranslation("Setting - Patch notes")]
        public static NorrorelFunctionPermission UserSetting_PatchNotes;

        /// <summary>
        /// The user-setting permissions are grouped by the path in their text: area, then section,
        /// then setting. Each leaf is granted on its own, apart from
        /// UserSetting_UserSettingsProfile.
        /// </summary>
        [DefaultTranslation("Setting - User settings - General - General settings")]
        public static NorrorelFunctionPermission UserSetting_General_GeneralSettings;

        [DefaultTranslation("Setting - User settings - General - Language")]
        public static NorrorelFunctionPermission UserSetting_General_Language;

        [DefaultTranslation("Setting - User settings - General - Working dataset")]
        public static NorrorelFunctionPermission UserSetting_General_WorkingDataset;

        [DefaultTranslation("Setting - User settings - General - Decimal settings")]
        public static NorrorelFunctionPermission UserSetting_General_DecimalSettings;

        [DefaultTranslation("Setting - User settings - General - Saving options for ingredient price lists")]
        public static NorrorelFunctionPermission UserSetting_General_SavingOptionsForIngredientPriceLists;

        [DefaultTranslation("Setting - User settings - General - Saving options for constraints")]
        public static NorrorelFunctionPermission UserSetting_General_SavingOptionsForConstraints;

        [DefaultTranslation("Setting - User settings - General - Color settings")]
        public static NorrorelFunctionPermission UserSetting_General_ColorSettings;

        [DefaultTranslation("Setting - User settings - General - Hidden messages settings")]
        public static NorrorelFunctionPermission UserSetting_General_HiddenMessagesSettings;

        [DefaultTranslation("Setting - User settings - Recipe - View parameters/composition/analysis")]
        public static NorrorelFunctionPermission UserSetting_Recipe_ViewParametersCompositionAnalysis;

        [DefaultTranslation("Setting - User settings - Recipe - Default constraint type when adding materials in the composition")]
        public static NorrorelFunctionPermission UserSetting_Recipe_DefaultConstraintTypeWhenAddingMaterialsInTheComposition;

        [DefaultTranslation("Setting - User settings - Recipe - Equations")]
        public static NorrorelFunctionPermission UserSetting_Recipe_Equations;

        [DefaultTranslation("Setting - User settings - Recipe - Push / Pull framework")]
        public static NorrorelFunctionPermission UserSetting_Recipe_PushPullFramework;

        [DefaultTranslation("Setting - User settings - Ration - View parameters/composition/analysis")]
        public static NorrorelFunctionPermission UserSetting_Ration_ViewParametersCompositionAnalysis;

        [DefaultTranslation("Setting - User settings - Ration - Default constraint type when adding materials in the composition")]
        public static NorrorelFunctionPermission UserSetting_Ration_DefaultConstraintTypeWhenAddingMaterialsInTheComposition;

        [DefaultTranslation("Setting - User settings - Ration - Equations")]
        public static NorrorelFunctionPermission UserSetting_Ration_Equations;

        [DefaultTranslation("Setting - User settings - Ingredient - Analysis values")]
        public static NorrorelFunctionPermission UserSetting_Ingredient_AnalysisValues;

        [DefaultTranslation("Setting - User settings - Ingredient - Save as ingredient")]
        public static NorrorelFunctionPermission UserSetting_Ingredient_SaveAsIngredient;

        [DefaultTranslation("Setting - User settings - Ingredient - Equations")]
        public static NorrorelFunctionPermission UserSetting_Ingredient_Equations;

        [DefaultTranslation("Setting - User settings - Ingredient - Ingredient filter")]
        public static NorrorelFunctionPermission UserSetting_Ingredient_IngredientFilter;

        [DefaultTranslation("Setting - User settings - Product - View parameters/composition/analysis")]
        public static NorrorelFunctionPermission UserSetting_Product_ViewParametersCompositionAnalysis;

        [DefaultTranslation("Setting - User settings - Ration project - Equations")]
        public static NorrorelFunctionPermission UserSetting_RationProject_Equations;

        [DefaultTranslation("Setting - User settings - Procision - View parameters/composition/analysis")]
        public static NorrorelFunctionPermission UserSetting_Procision_ViewParametersCompositionAnalysis;

        [DefaultTranslation("Setting - User settings - Procision - Default constraint type when adding materials to the Production order materials")]
        public static NorrorelFunctionPermission UserSetting_Procision_DefaultConstraintTypeForAddedPOMaterials;

        [DefaultTranslation("Setting - User settings - Sample - Analysis values")]
        public static NorrorelFunctionPermission UserSetting_Sample_AnalysisValues;

        [DefaultTranslation("Setting - User settings - User settings profile")]
        public static NorrorelFunctionPermission UserSetting_UserSettingsProfile;

        [DefaultTranslation("Setting - User settings - Recipe - Snapshot")]
        public static NorrorelFunctionPermission UserSetting_Recipe_Snapshot;

        [DefaultTranslation("Setting - User settings - Recipe - Swing settings")]
        public static NorrorelFunctionPermission UserSetting_Recipe_SwingSettings;

        [DefaultTranslation("Setting - User settings - Ration - Snapshot")]
        public static NorrorelFunctionPermission UserSetting_Ration_Snapshot;

        [DefaultTranslation("Setting - User settings - Ration - CNCPS")]
        public static NorrorelFunctionPermission UserSetting_Ration_CNCPS;

        [DefaultTranslation("Setting - User settings - Product - Default tag folder")]
        public static NorrorelFunctionPermission UserSetting_Product_DefaultTagFolder;

        [DefaultTranslation("Tab - User settings")]
        public static NorrorelFunctionPermission UserSettingsProfile_TabUserSettings;

        /// <summary>
        /// Push and pull of user settings are separate permissions from
        /// UserSettingsProfile_TabUserSettings, which covers only the tab.
        /// </summary>
        [DefaultTranslation("Button - Push user settings")]
        public static NorrorelFunctionPermission UserSettingsProfile_PushUserSettings;

        [DefaultTranslation("Button - Pull user settings")]
        public static NorrorelFunctionPermission UserSettingsProfile_PullUserSettings;
    }
}
