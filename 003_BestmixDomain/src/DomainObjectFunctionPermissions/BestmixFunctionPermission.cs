/*
 * Declares the domain's function permissions as public static fields of type
 * NorrorelFunctionPermission on this partial class, one field per tile, tab, button, action, item
 * property, option, filter or setting. Nothing here runs. Each entry is defined by its attributes:
 * a FunctionPermissionCategory, an optional domain type string built with nameof, a default
 * display text and, on a few entries, a required feature. Only code that reads attributes through
 * reflection can see these. No field has an initializer, so each starts as null. Because the
 * fields are static and not readonly, each is one shared, writable slot. The entries are laid out
 * by domain type, after the Navigation and Wizard regions and a short run of entries that have no
 * domain type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Enums;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.DomainObjectFunctionPermissions
{

    public partial class BestmixFunctionPermission : NorrorelFunctionPermission
    {
        #region Navigation

        /// <summary>
        /// Each permission is a public static field. [FunctionPermission] files it under a category
        /// (Navigation for "_Navigation", Tab for "_Tab", else Function) and, where the name starts
        /// with one, a domain type; the enum initializer requires it. [DefaultTranslation] supplies
        /// the display text. Many texts repeat, such as "Tab - Parameters" or "Button - Batch
        /// processing", so the field name is the only thing that tells two permissions apart. Keep
        /// field names unique and stable even where the texts match.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Navigation)]
        [DefaultTranslation("Tile - Import data")]
        public static NorrorelFunctionPermission ImportData_Navigation;

        /// <summary>
        /// Pairs with ImportData_Navigation above. Both use the one-argument FunctionPermission
        /// form, so they carry a category but no domain type string.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Navigation)]
        [DefaultTranslation("Tile - Export data")]
        public static NorrorelFunctionPermission ExportData_Navigation;

        #endregion

        #region Wizard

        /// <summary>
        /// Texts separate levels with " - ". Here "Button" is the kind of control, "Wizard" the
        /// screen and the last segment the action. Most entries in the class follow this pattern,
        /// so the leading segments show which entries belong together.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Button - Wizard - Save spreadsheet definition")]
        public static NorrorelFunctionPermission Wizard_SaveSpreadsheet;

        /// <summary>
        /// Shares the "Button - Wizard" prefix with Wizard_SaveSpreadsheet and, like it, has no
        /// domain type. The two differ only in their last text segment and their field names.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Button - Wizard - Save configuration")]
        public static NorrorelFunctionPermission Wizard_SaveConfiguration;

        #endregion

        /// <summary>
        /// "Action" is one of several text prefixes used in this class, alongside Tile, Tab,
        /// Button, Setting, Item property, Option and Filter. The prefix is part of the display
        /// text only. The category is set separately by the attribute argument, here Function.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Action - Allow manual codes when code is auto-generated")]
        public static NorrorelFunctionPermission CodeSetting_AllowManualCodes;

        /// <summary>
        /// There is no domain type argument, so this entry is not tied to any BestmixDomainType
        /// member even though its field name begins with "Dashboard". A name prefix alone adds no
        /// domain type.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Button - Edit dashboard")]
        public static NorrorelFunctionPermission Dashboard_EditDashboard;

        /// <summary>
        /// The category is Function although the text begins with "Setting". Many Function entries
        /// in the class carry a "Setting -" text, so the category and the text prefix are
        /// independent and neither can be inferred from the other.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Setting - Information messages - Do not show again")]
        public static NorrorelFunctionPermission InformationMessages_DoNotShowAgain;

        /// <summary>
        /// This is the only text here that begins with "Option -". It has no domain type, unlike
        /// RecipeFunction_RootOptimization (Recipe) and RecipeMultiblendFunction_RootOptimization
        /// (RecipeMultiblend). Those are separate fields with the text "Button - Root
        /// optimization".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Option - Root optimization")]
        public static NorrorelFunctionPermission Option_RootOptimization;

        /// <summary>
        /// From here on most entries pass a second argument. The compiler evaluates
        /// nameof(BestmixDomainType.AllergenSelectionTable) to the string "AllergenSelectionTable",
        /// so renaming that enum member updates this argument with it, and removing the member
        /// stops the build.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.AllergenSelectionTable))]
        [DefaultTranslation("Tab - Allergens")]
        public static NorrorelFunctionPermission AllergenSelectionTableEdit_Tab_Allergens;

        /// <summary>
        /// Same category and domain type as the Allergens tab above. The two differ only in field
        /// name and text.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.AllergenSelectionTable))]
        [DefaultTranslation("Tab - Hierarchy")]
        public static NorrorelFunctionPermission AllergenSelectionTableEdit_Tab_Hierarchy;

        /// <summary>
        /// The five ApplicationSetting entries, from AppSettings to AuditTrail, are all Function
        /// entries even though every text starts with "Setting -". What groups them is the
        /// "ApplicationSetting" string that nameof produces.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ApplicationSetting))]
        [DefaultTranslation("Setting - Application settings")]
        public static NorrorelFunctionPermission ApplicationSetting_AppSettings;

        /// <summary>
        /// Code refers to this entry by the field name ApplicationSetting_SyncSettings. The text
        /// "Integration settings" can change without touching any such reference, while renaming
        /// the field breaks every one of them.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ApplicationSetting))]
        [DefaultTranslation("Setting - Integration settings")]
        public static NorrorelFunctionPermission ApplicationSetting_SyncSettings;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ApplicationSetting))]
        [DefaultTranslation("Setting - Migration from BESTMIX®3")]
        public static NorrorelFunctionPermission ApplicationSetting_MigrationBX3;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ApplicationSetting))]
        [DefaultTranslation("Setting - Multi-user data control")]
        public static NorrorelFunctionPermission ApplicationSetting_MultiUserDataControl;
        
        /// <summary>
        /// "Setting - Audit trail" is a different entry from IngredientFunction_AuditTrail,
        /// ProductionOrderFunction_AuditTrail and RecipeFunction_AuditTrail. Those carry the text
        /// "Button - Audit trail" and other domain types.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ApplicationSetting))]
        [DefaultTranslation("Setting - Audit trail")]
        public static NorrorelFunctionPermission ApplicationSetting_AuditTrail;

        /// <summary>
        /// "Tab - Used items" is reused for ApprovalRole, ComplianceFramework, Equation,
        /// LabelDefinition, PushPullFramework, QueryDefinition and ReportDefinition. Apart from the
        /// field name, only the domain type string separates these entries.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ApprovalRole))]
        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission ApprovalRole_TabUsedItems;

        /// <summary>
        /// Same text, "Tab - Coefficients", as IngredientEdit_Tab_Coefficients. nameof gives
        /// "CoefficientSet" here and "Ingredient" there.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.CoefficientSet))]
        [DefaultTranslation("Tab - Coefficients")]
        public static NorrorelFunctionPermission CoefficientSetEdit_Tab_Coefficients;

        /// <summary>
        /// Export and import of coefficient sets are two fields with their own texts. The same
        /// split into separate export and import entries recurs for compendium rules, contracts,
        /// translations, equations, recipes, report definitions and ration templates.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.CoefficientSet))]
        [DefaultTranslation("Button - Export coefficient sets")]
        public static NorrorelFunctionPermission CoefficientSetFunction_ExportCoefficientSets;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.CoefficientSet))]
        [DefaultTranslation("Button - Import coefficient sets")]
        public static NorrorelFunctionPermission CoefficientSetFunction_ImportCoefficientSets;

        /// <summary>
        /// CoefficientSet has no plain "Button - Batch processing" entry in this class. This entry,
        /// with its third text segment, stands alone under the CoefficientSet type.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.CoefficientSet))]
        [DefaultTranslation("Button - Batch processing - Coefficient values")]
        public static NorrorelFunctionPermission CoefficientSetFunction_BatchProcessingCoefficientValues;

        /// <summary>
        /// The field name says ProductConditions while the text says only "Conditions". "Tab -
        /// Conditions" is also used by LayoutComponent_Tab_Conditions, which has a different domain
        /// type.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.CommunicationRoute))]
        [DefaultTranslation("Tab - Conditions")]
        public static NorrorelFunctionPermission CommunicationRoute_TabProductConditions;

        /// <summary>
        /// "Tab - Selections" appears for CommunicationRoute, Configuration, ForecastList,
        /// NutrientSet and Selection. The domain type string and field name are what separate them.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.CommunicationRoute))]
        [DefaultTranslation("Tab - Selections")]
        public static NorrorelFunctionPermission CommunicationRoute_TabSelections;

        /// <summary>
        /// "Tab - Settings" is shared with Configuration_TabSettings and
        /// NutrientSelectionTableEdit_Tab_Settings.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.CommunicationRoute))]
        [DefaultTranslation("Tab - Settings")]
        public static NorrorelFunctionPermission CommunicationRoute_TabSettings;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.CommunicationRoute))]
        [DefaultTranslation("Tab - Cross references")]
        public static NorrorelFunctionPermission CommunicationRoute_CrossReferences;

        /// <summary>
        /// nameof yields "CompendiumRule" for both this export entry and the import entry below, so
        /// both are filed under the same domain type string.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.CompendiumRule))]
        [DefaultTranslation("Button - Export compendium rules")]
        public static NorrorelFunctionPermission CompendiumRuleFunction_ExportCompendiumRule;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.CompendiumRule))]
        [DefaultTranslation("Button - Import compendium rules")]
        public static NorrorelFunctionPermission CompendiumRuleFunction_ImportCompendiumRules;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ComplianceFramework))]
        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission ComplianceFramework_TabUsedItems;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Configuration))]
        [DefaultTranslation("Tab - Selections")]
        public static NorrorelFunctionPermission Configuration_TabSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Configuration))]
        [DefaultTranslation("Tab - Settings")]
        public static NorrorelFunctionPermission Configuration_TabSettings;

        /// <summary>
        /// "Action - Create public item" is declared separately for Configuration,
        /// NutrientSelectionTable, QueryDefinition, Selection and TaskDefinition. Each has its own
        /// field and its own domain type string.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Configuration))]
        [DefaultTranslation("Action - Create public item")]
        public static NorrorelFunctionPermission ConfigurationFunction_CreatePublicItem;

        /// <summary>
        /// "Tab - Analysis" also appears under Ingredient, Lot and Sample, each as its own field.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Contract))]
        [DefaultTranslation("Tab - Analysis")]
        public static NorrorelFunctionPermission ContractEdit_Tab_Analysis;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Contract))]
        [DefaultTranslation("Tab - Constraints")]
        public static NorrorelFunctionPermission ContractEdit_Tab_Constraints;

        /// <summary>
        /// "Tab - Prices" is shared with IngredientPricelist_TabPrices and
        /// RecipePricelist_TabPrices.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Contract))]
        [DefaultTranslation("Tab - Prices")]
        public static NorrorelFunctionPermission ContractEdit_Tab_Prices;

        /// <summary>
        /// "Button - Calculate" is shared with IngredientFunction_Calculate. Other calculate texts
        /// add more words or segments, such as "Button - Calculate equation" or "Button - Site
        /// Analysis - Per site - Calculate".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Contract))]
        [DefaultTranslation("Button - Calculate")]
        public static NorrorelFunctionPermission ContractFunction_Calculate;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Contract))]
        [DefaultTranslation("Button - Export contracts")]
        public static NorrorelFunctionPermission ContractFunction_ExportContracts;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Contract))]
        [DefaultTranslation("Button - Import contracts")]
        public static NorrorelFunctionPermission ContractFunction_ImportContracts;

        /// <summary>
        /// "Tab - Nutrient selections" recurs on ContractTemplate, IngredientTemplate, LotTemplate,
        /// ProductionOrderProjectTemplate, ProductionOrderTemplate, ProductMasterTemplate,
        /// RationProjectTemplate, RationTemplate, RecipeProjectTemplate and RecipeTemplate.
        /// CustomerTemplate and PackagingMaterialTemplate have no such entry.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ContractTemplate))]
        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission ContractTemplateEdit_Tab_NutrientSelections;

        /// <summary>
        /// "Tab - Screen settings" recurs on ContractTemplate, CustomerTemplate,
        /// IngredientTemplate, LotTemplate, PackagingMaterialTemplate,
        /// ProductionOrderProjectTemplate, ProductionOrderTemplate, ProductMasterTemplate,
        /// RationProjectTemplate, RationTemplate, RecipeProjectTemplate and RecipeTemplate.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ContractTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission ContractTemplateEdit_Tab_ScreenSettings;

        /// <summary>
        /// "Tab - Contact info" is shared with Site_TabContactInfo and User_TabContactInfo.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Tab - Contact info")]
        public static NorrorelFunctionPermission Customer_TabContactInfo;

        /// <summary>
        /// "Tab - Parameters" is used by Customer, CustomerTemplate, DeclarationSet, Ingredient,
        /// IngredientTemplate, LayoutComponent, LookupTable, Lot, PackagingMaterialTemplate,
        /// Product, ProductionOrder, ProductionOrderProject, ProductionOrderTemplate,
        /// ProductMaster, ProductMasterTemplate, Ration, RationProject, RationProjectTemplate,
        /// RationTemplate, Recipe, RecipeMultiblend, RecipeProject, RecipeProjectTemplate,
        /// RecipeTemplate and UnitSystem. Only the field name and the domain type string tell these
        /// apart.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission Customer_TabParameters;

        /// <summary>
        /// The customer template counterpart is CustomerTemplateEdit_Tab_Locations. Its text is
        /// "Tab - Location parameters", not "Tab - Locations", so matching the two by text fails.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Tab - Locations")]
        public static NorrorelFunctionPermission Customer_TabLocations;

        /// <summary>
        /// The template counterpart, CustomerTemplateEdit_Tab_AnimalGroups, reads "Tab - Animal
        /// group parameters" rather than "Tab - Animal groups".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Tab - Animal groups")]
        public static NorrorelFunctionPermission Customer_TabAnimalGroups;

        /// <summary>
        /// "Production parameters" is a Customer tab here. It appears again as "Button - Production
        /// parameters" under Ingredient, Product and Recipe, each a separate Function field.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Tab - Production parameters")]
        public static NorrorelFunctionPermission Customer_TabProductionParameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Tab - Own materials")]
        public static NorrorelFunctionPermission Customer_TabOwnMaterials;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Tab - Discount")]
        public static NorrorelFunctionPermission Customer_TabDiscount;

        /// <summary>
        /// Goes with Customer_ShareWithUserEmail and Customer_ShareWithUserList below, which are
        /// Function entries. The tab and the two share buttons are three independent fields.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Tab - Shared users")]
        public static NorrorelFunctionPermission Customer_TabSharedUsers;

        /// <summary>
        /// Shares its text with CustomerTemplateEdit_Tab_Livestock. "Livestock" also appears in the
        /// ration text "Button - Livestock feeding", under a different domain type.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Tab - Livestock")]
        public static NorrorelFunctionPermission Customer_TabLivestock;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Button - Share with user email address")]
        public static NorrorelFunctionPermission Customer_ShareWithUserEmail;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Button - Share with user list")]
        public static NorrorelFunctionPermission Customer_ShareWithUserList;

        /// <summary>
        /// Parent text for entries such as CustomerFunction_BpDetail and
        /// CustomerFunction_BpResetOverlays, which each add a third text segment to it. Parent and
        /// children are separate fields.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission CustomerFunction_BatchProcessing;

        /// <summary>
        /// "Button - Batch processing - Detail" also exists for Ingredient, Lot, ProductionOrder,
        /// ProductMaster, Ration, Recipe and Sample. ProductFunction_BpDetailProducts carries the
        /// same text for Product.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission CustomerFunction_BpDetail;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Button - Batch processing - Reset overlays ")]
        public static NorrorelFunctionPermission CustomerFunction_BpResetOverlays;

        /// <summary>
        /// The field name says RelationTables and the text says "View cross references". This entry
        /// is tied to "Customer". RelationTableEdit_Tab_CrossReferences further down is a separate
        /// field with no domain type.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Button - View cross references")]
        public static NorrorelFunctionPermission CustomerFunction_ViewRelationTables;

        /// <summary>
        /// Declared Function, as every "Item property -" entry in this class is. The "Item
        /// property" prefix lives only in the text.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Customer))]
        [DefaultTranslation("Item property - Manage responsible")]
        public static NorrorelFunctionPermission Customer_ManageResponsible;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.CustomerTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission CustomerTemplateEdit_Tab_ScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.CustomerTemplate))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission CustomerTemplateEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.CustomerTemplate))]
        [DefaultTranslation("Tab - Location parameters")]
        public static NorrorelFunctionPermission CustomerTemplateEdit_Tab_Locations;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.CustomerTemplate))]
        [DefaultTranslation("Tab - Animal group parameters")]
        public static NorrorelFunctionPermission CustomerTemplateEdit_Tab_AnimalGroups;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.CustomerTemplate))]
        [DefaultTranslation("Tab - Livestock")]
        public static NorrorelFunctionPermission CustomerTemplateEdit_Tab_Livestock;

        /// <summary>
        /// nameof gives "DataLanguage". Export and import of translations are separate entries with
        /// their own fields.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.DataLanguage))]
        [DefaultTranslation("Button - Export translations")]
        public static NorrorelFunctionPermission DataLanguageFunction_ExportTranslations;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.DataLanguage))]
        [DefaultTranslation("Button - Import translations")]
        public static NorrorelFunctionPermission DataLanguageFunction_ImportTranslations;

        /// <summary>
        /// DeclarationSet has six tab entries: declaration ingredients, declaration categories,
        /// addenda, linked ingredients, declaration methods and parameters. It has one Function
        /// entry, DeclarationSet_AlternativeSets.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.DeclarationSet))]
        [DefaultTranslation("Tab - Declaration ingredients")]
        public static NorrorelFunctionPermission DeclarationSet_TabDeclarationIngredients;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.DeclarationSet))]
        [DefaultTranslation("Tab - Declaration categories")]
        public static NorrorelFunctionPermission DeclarationSet_TabDeclarationCategories;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.DeclarationSet))]
        [DefaultTranslation("Tab - Addenda")]
        public static NorrorelFunctionPermission DeclarationSet_TabAddenda;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.DeclarationSet))]
        [DefaultTranslation("Tab - Linked ingredients")]
        public static NorrorelFunctionPermission DeclarationSet_TabLinkedIngredients;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.DeclarationSet))]
        [DefaultTranslation("Tab - Declaration methods")]
        public static NorrorelFunctionPermission DeclarationSet_TabDeclarationMethods;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.DeclarationSet))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission DeclarationSet_TabParameters;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.DeclarationSet))]
        [DefaultTranslation("Button - Alternative sets")]
        public static NorrorelFunctionPermission DeclarationSet_AlternativeSets;

        /// <summary>
        /// Separate from IngredientEdit_Tab_EnzymeInfo ("Tab - Enzyme information", Ingredient) and
        /// from the "Action - Enzyme evaluation" entries on Ration and Recipe.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.EnzymeModel))]
        [DefaultTranslation("Tab - Enzyme")]
        public static NorrorelFunctionPermission EnzymeModelEdit_Tab_Enzyme;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.EnzymeModel))]
        [DefaultTranslation("Tab - Diminishing effectiveness")]
        public static NorrorelFunctionPermission EnzymeModelEdit_Tab_DiminishingEffectiveness;

        /// <summary>
        /// Equation has two tabs, one of which is "Tab - Used items", and separate export and
        /// import buttons.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Equation))]
        [DefaultTranslation("Tab - Equation")]
        public static NorrorelFunctionPermission Equation_TabEquation;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Equation))]
        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission Equation_TabUsedItems;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Equation))]
        [DefaultTranslation("Button - Export equations")]
        public static NorrorelFunctionPermission EquationFunction_ExportEquations;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Equation))]
        [DefaultTranslation("Button - Import equations")]
        public static NorrorelFunctionPermission EquationFunction_ImportEquations;

        /// <summary>
        /// ExternalConstraint has three tab entries: Sum, Ratio and Combination. The last field
        /// name is shortened to Comb while its text is "Tab - Combination", which
        /// LayoutComponent_Tab_Combination also uses.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ExternalConstraint))]
        [DefaultTranslation("Tab - Sum")]
        public static NorrorelFunctionPermission ExternalConstraintEdit_Tab_Sum;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ExternalConstraint))]
        [DefaultTranslation("Tab - Ratio")]
        public static NorrorelFunctionPermission ExternalConstraintEdit_Tab_Ratio;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ExternalConstraint))]
        [DefaultTranslation("Tab - Combination")]
        public static NorrorelFunctionPermission ExternalConstraintEdit_Tab_Comb;

        /// <summary>
        /// ForecastList tab field names carry a Forecast suffix, but
        /// ForecastListEdit_Tab_SelectionsForecast has the plain text "Tab - Selections".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ForecastList))]
        [DefaultTranslation("Tab - Recipe forecast")]
        public static NorrorelFunctionPermission ForecastListEdit_Tab_RecipeForecast;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ForecastList))]
        [DefaultTranslation("Tab - Ration forecast")]
        public static NorrorelFunctionPermission ForecastListEdit_Tab_RationForecast;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ForecastList))]
        [DefaultTranslation("Tab - Selections")]
        public static NorrorelFunctionPermission ForecastListEdit_Tab_SelectionsForecast;

        /// <summary>
        /// The "Setting - Import forecast lists - Delete forecast values before update" entry below
        /// nests under this button's text. The field names differ in form (ForecastList_ and
        /// ForecastListFunction_), so a search by field prefix needs both.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ForecastList))]
        [DefaultTranslation("Button - Import forecast lists")]
        public static NorrorelFunctionPermission ForecastList_ImportForecastLists;

        /// <summary>
        /// Declared as a Function setting nested under the import button's text, yet it has its own
        /// field, separate from ForecastList_ImportForecastLists.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ForecastList))]
        [DefaultTranslation("Setting - Import forecast lists - Delete forecast values before update")]
        public static NorrorelFunctionPermission ForecastListFunction_Import_DeleteForecastValues;

        /// <summary>
        /// "Button - Compare report" is shared with ProductFunction_CompareReport,
        /// RationFunction_CompareReport and RecipeFunction_CompareReport.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ForecastList))]
        [DefaultTranslation("Button - Compare report")]
        public static NorrorelFunctionPermission ForecastListFunction_CompareReport;

        /// <summary>
        /// Ingredient has twelve tab entries, from Analysis to Links, followed by a long run of
        /// Function entries for the same type.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Analysis")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Analysis;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Coefficients")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Coefficients;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Enzyme information")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_EnzymeInfo;

        /// <summary>
        /// This field name writes GHS in capitals, while ProductEdit_Tab_Ghs and RecipeEdit_Tab_Ghs
        /// write Ghs. C# names are case sensitive, so each must be written exactly as declared.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - GHS")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_GHS;

        /// <summary>
        /// "Tab - Allergens" is shared with AllergenSelectionTableEdit_Tab_Allergens,
        /// ProductEdit_Tab_Allergens and RecipeEdit_Tab_Allergens.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Allergens")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Allergens;

        /// <summary>
        /// "Tab - Claims" is shared with ProductEdit_Tab_Claims and RecipeEdit_Tab_Claims.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Claims")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Claims;

        /// <summary>
        /// "Tab - Declaration" is shared with NutrientEdit_Tab_Declaration,
        /// ProductEdit_Tab_Declaration, ProductionOrderEdit_Tab_Declaration and
        /// RecipeEdit_Tab_Declaration.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Declaration")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Declaration;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Sources")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Sources;

        /// <summary>
        /// "Tab - Framework" is shared with RecipeEdit_Tab_Framework.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Framework")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Framework;

        /// <summary>
        /// "Tab - Measures" is shared with ProductEdit_Tab_Measures, ProductMasterEdit_Tab_Measures
        /// and RecipeEdit_Tab_Measures.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Measures")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Measures;

        /// <summary>
        /// "Tab - Links" is shared with ProductEdit_Tab_Links, RationEdit_Tab_Links and
        /// RecipeEdit_Tab_Links.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Tab - Links")]
        public static NorrorelFunctionPermission IngredientEdit_Tab_Links;

        /// <summary>
        /// The "Button - Find ..." entries exist per type: FindIngredients here, then FindProducts,
        /// FindRations and FindRecipes, each under its own domain type.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Find ingredients")]
        public static NorrorelFunctionPermission IngredientFunction_FindIngredients;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Calculate")]
        public static NorrorelFunctionPermission IngredientFunction_Calculate;

        /// <summary>
        /// "Button - Item report" is shared with entries for Product, ProductCommunication,
        /// ProductionOrder, Ration, RationProject, Recipe and RecipeProject.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission IngredientFunction_ItemReport;

        /// <summary>
        /// "Button - Overview report" is shared with RationFunction_OverviewReport and
        /// RecipeFunction_OverviewReport.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Overview report")]
        public static NorrorelFunctionPermission IngredientFunction_OverviewReport;

        /// <summary>
        /// "Button - Sample processing - Basis" differs from Sample_SampleProcessing ("Button -
        /// Sample processing") and from the per-site and per-customer sample processing buttons
        /// further down.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Sample processing - Basis")]
        public static NorrorelFunctionPermission IngredientFunction_SpBasis;

        /// <summary>
        /// Parent text of the IngredientFunction_SiteAnalysis_PerSite_ and _MultipleSites_ entries
        /// further down. Those are separate fields, so each sub-button is its own permission.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Site analysis")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis;

        /// <summary>
        /// Parent text of the IngredientFunction_CustomerAnalysis_PerCustomer_ and
        /// _MultipleCustomers_ entries further down. Each of those is a separate field.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Customer analysis")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis;

        /// <summary>
        /// The field name says BasePrices and the text says "General prices". The same
        /// Base-in-name, General-in-text pairing recurs in IngredientFunction_BpBasePrices,
        /// IngredientFunction_BpBaseAnalysis, IngredientPricelist_BpBasePrices and
        /// MaterialPriceList_BpBasePrices.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - General prices")]
        public static NorrorelFunctionPermission IngredientFunction_BasePrices;

        /// <summary>
        /// "Button - Site prices" also exists for IngredientPricelist and MaterialPriceList, each
        /// with its own field.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Site prices")]
        public static NorrorelFunctionPermission IngredientFunction_SitePrices;

        /// <summary>
        /// "Button - Customer prices" also exists for IngredientPricelist and MaterialPriceList,
        /// each with its own field.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Customer prices")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Production parameters")]
        public static NorrorelFunctionPermission IngredientFunction_ProdParameters;

        /// <summary>
        /// Parent text of the Ingredient batch processing entries that follow, through
        /// IngredientFunction_BpAllergens. Each child adds a third text segment and is a separate
        /// field.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission IngredientFunction_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - General analysis")]
        public static NorrorelFunctionPermission IngredientFunction_BpBaseAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - Site analysis")]
        public static NorrorelFunctionPermission IngredientFunction_BpSiteAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - Customer analysis")]
        public static NorrorelFunctionPermission IngredientFunction_BpCustomerAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - General prices")]
        public static NorrorelFunctionPermission IngredientFunction_BpBasePrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - Site prices")]
        public static NorrorelFunctionPermission IngredientFunction_BpSitePrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - Customer prices")]
        public static NorrorelFunctionPermission IngredientFunction_BpCustomerPrices;

        /// <summary>
        /// "Button - Batch processing - Parameter values" is shared with
        /// ProductFunction_BpParameterValues and RecipeFunction_BpParameterValues. This field name
        /// is the shorter IngredientFunction_BpParameter.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - Parameter values")]
        public static NorrorelFunctionPermission IngredientFunction_BpParameter;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - Production parameters")]
        public static NorrorelFunctionPermission IngredientFunction_BpProdParameters;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission IngredientFunction_BpDetail;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - Update premix ingredients")]
        public static NorrorelFunctionPermission IngredientFunction_BpUpdatePremixIngredients;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Batch processing - Allergens")]
        public static NorrorelFunctionPermission IngredientFunction_BpAllergens;

        /// <summary>
        /// Four related Item property entries start here: manage lock and ignore lock, each for
        /// site analysis and for customer analysis. Managing a lock and ignoring one are separate
        /// fields.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Item property - Manage lock site analysis")]
        public static NorrorelFunctionPermission IngredientFunction_ManageLockSiteAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Item property - Manage lock customer analysis")]
        public static NorrorelFunctionPermission IngredientFunction_ManageLockCustomerAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Item property - Ignore lock site analysis")]
        public static NorrorelFunctionPermission IngredientFunction_IgnoreLockSiteAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Item property - Ignore lock customer analysis")]
        public static NorrorelFunctionPermission IngredientFunction_IgnoreLockCustomerAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Save overlays")]
        public static NorrorelFunctionPermission IngredientFunction_SaveOverlays;

        /// <summary>
        /// "Button - Reset overlays" is shared with LotFunction_ResetOverlays and
        /// Site_ResetOverlays. IngredientFunction_SaveOverlays above has no counterpart on those
        /// types.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Reset overlays")]
        public static NorrorelFunctionPermission IngredientFunction_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Save declaration")]
        public static NorrorelFunctionPermission IngredientFunction_SaveDeclaration;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Export Ingredients")]
        public static NorrorelFunctionPermission IngredientFunction_ExportIngredients;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Import ingredients")]
        public static NorrorelFunctionPermission IngredientFunction_ImportIngredients;

        /// <summary>
        /// Site and customer origins are separate buttons. Origin_ImportOrigins under the Origin
        /// type is a different entry.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Site origins")]
        public static NorrorelFunctionPermission IngredientFunction_SiteOrigins;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Customer origins")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerOrigins;

        /// <summary>
        /// "Button - GHS - Classify" is shared with RecipeFunction_Ghs_Classify.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - GHS - Classify")]
        public static NorrorelFunctionPermission IngredientFunction_GhsClassify;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Analysis values report")]
        public static NorrorelFunctionPermission IngredientFunction_AnalysisValues;

        /// <summary>
        /// "Button - List report" is shared with ProductFunction_ListReport,
        /// RationFunction_ListReport and RecipeFunction_ListReport.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - List report")]
        public static NorrorelFunctionPermission IngredientFunction_ListReport;

        /// <summary>
        /// "Button - Prices report" is shared with ProductFunction_PricesReport and
        /// RecipeFunction_PricesReport.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Prices report")]
        public static NorrorelFunctionPermission IngredientFunction_PricesReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Declaration report")]
        public static NorrorelFunctionPermission IngredientFunction_DeclarationReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Allergens and claims report")]
        public static NorrorelFunctionPermission IngredientFunction_AllergenValuesReport;

        /// <summary>
        /// Parent text of IngredientFunction_AuditTrailRestore below, whose text adds "- Restore
        /// ingredient".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Audit trail")]
        public static NorrorelFunctionPermission IngredientFunction_AuditTrail;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Audit trail - Restore ingredient")]
        public static NorrorelFunctionPermission IngredientFunction_AuditTrailRestore;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Compare ingredient")]
        public static NorrorelFunctionPermission IngredientFunction_CompareIngredient;

        /// <summary>
        /// Shares its text with RecipeFunction_PushFrameworkValues. Recipe also has a pull
        /// counterpart, RecipeFunction_PullFrameworkValues, which Ingredient does not.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Push framework values")]
        public static NorrorelFunctionPermission IngredientFunction_PushFrameworkValues;

        /// <summary>
        /// The per-site entries have three actions (reset overlays, calculate, sample processing),
        /// while the multiple-sites entries below have two (reset overlays, calculate). The
        /// customer analysis entries that follow use the same three-and-two split.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Site Analysis - Per site - Reset overlays")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis_PerSite_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Site Analysis - Per site - Calculate")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis_PerSite_Calculate;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Site Analysis - Per site - Sample processing")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis_PerSite_SampleProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Site Analysis - Multiple sites - Reset overlays")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis_MultipleSites_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Site Analysis - Multiple sites - Calculate")]
        public static NorrorelFunctionPermission IngredientFunction_SiteAnalysis_MultipleSites_Calculate;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Customer Analysis - Per customer - Reset overlays")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis_PerCustomer_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Customer Analysis - Per customer - Calculate")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis_PerCustomer_Calculate;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Customer Analysis - Per customer - Sample processing")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis_PerCustomer_SampleProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Customer Analysis - Multiple customers - Reset overlays")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis_MultipleCustomers_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ingredient))]
        [DefaultTranslation("Button - Customer Analysis - Multiple customers - Calculate")]
        public static NorrorelFunctionPermission IngredientFunction_CustomerAnalysis_MultipleCustomers_Calculate;

        /// <summary>
        /// IngredientPricelist has one tab entry and a set of Function entries that mostly match
        /// those under MaterialPriceList further down. The four "Delete ... before update" settings
        /// exist only here.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Tab - Prices")]
        public static NorrorelFunctionPermission IngredientPricelist_TabPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Site prices")]
        public static NorrorelFunctionPermission IngredientPricelist_SitePrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Customer prices")]
        public static NorrorelFunctionPermission IngredientPricelist_CustomerPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission IngredientPricelist_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Batch processing - General prices")]
        public static NorrorelFunctionPermission IngredientPricelist_BpBasePrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Batch processing - Site prices")]
        public static NorrorelFunctionPermission IngredientPricelist_BpSitePrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Batch processing - Customer prices")]
        public static NorrorelFunctionPermission IngredientPricelist_BpCustomerPrices;

        /// <summary>
        /// Parent text of the four "Setting - Import ingredient price lists - Delete ... before
        /// update" entries that follow. They cover general, site and customer prices and
        /// consumption constraints.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Import ingredient price lists")]
        public static NorrorelFunctionPermission IngredientPricelist_ImportIngredientPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Setting - Import ingredient price lists - Delete ingredient general prices before update")]
        public static NorrorelFunctionPermission IngredientPricelist_Import_DeleteGeneralIngredientPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Setting - Import ingredient price lists - Delete ingredient site prices before update")]
        public static NorrorelFunctionPermission IngredientPricelist_Import_DeleteSiteIngredientPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Setting - Import ingredient price lists - Delete ingredient customer prices before update")]
        public static NorrorelFunctionPermission IngredientPricelist_Import_DeleteCustomerIngredientPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Setting - Import ingredient price lists - Delete consumption constraints before update")]
        public static NorrorelFunctionPermission IngredientPricelist_Import_DeleteConsumptionConstraints;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Export ingredient price lists")]
        public static NorrorelFunctionPermission IngredientPricelist_ExportIngredientPrices;

        /// <summary>
        /// These field names write MultipleSite in the singular, as
        /// MaterialPriceList_MultipleSite_ResetOverlays also does, while the Ingredient site
        /// analysis fields write MultipleSites. References must match the declared spelling.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Site prices - Per site - Reset overlays")]
        public static NorrorelFunctionPermission IngredientPricelist_PerSite_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Site prices - Multiple sites - Reset overlays")]
        public static NorrorelFunctionPermission IngredientPricelist_MultipleSite_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Customer prices - Per customer - Reset overlays")]
        public static NorrorelFunctionPermission IngredientPricelist_PerCustomer_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Customer prices - Multiple customers - Reset overlays")]
        public static NorrorelFunctionPermission IngredientPricelist_MultipleCustomers_ResetOverlays;

        /// <summary>
        /// "Button - Save price as nutrient" is shared with MaterialPriceList_SavePriceAsNutrient.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.IngredientPricelist))]
        [DefaultTranslation("Button - Save price as nutrient")]
        public static NorrorelFunctionPermission IngredientPricelist_SavePriceAsNutrient;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.IngredientTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_ScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.IngredientTemplate))]
        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_NutrientSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.IngredientTemplate))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_Parameters;

        /// <summary>
        /// "Tab - Reports" is shared with the ProductionOrderProjectTemplate,
        /// ProductionOrderTemplate, ProductMasterTemplate, RationProjectTemplate, RationTemplate,
        /// RecipeProjectTemplate and RecipeTemplate entries.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.IngredientTemplate))]
        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_Reports;

        /// <summary>
        /// "Tab - Allergen selections" is shared with ProductMasterTemplate_TabAllergenSelections
        /// and RecipeTemplateEdit_Tab_AllergenSelections. The claim selection tab below pairs with
        /// the same two types.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.IngredientTemplate))]
        [DefaultTranslation("Tab - Allergen selections")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_AllergenSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.IngredientTemplate))]
        [DefaultTranslation("Tab - Claim selections")]
        public static NorrorelFunctionPermission IngredientTemplateEdit_Tab_ClaimSelections;

        /// <summary>
        /// Label and LabelDefinition are separate domain types, with the nameof strings "Label" and
        /// "LabelDefinition". Entries for one are never filed under the other.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Label))]
        [DefaultTranslation("Tab - Preview")]
        public static NorrorelFunctionPermission LabelEdit_Tab_Preview;

        /// <summary>
        /// "Tab - Layout" is shared with ReportDefinition_TabLayout.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LabelDefinition))]
        [DefaultTranslation("Tab - Layout")]
        public static NorrorelFunctionPermission LabelDefinition_TabLayout;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LabelDefinition))]
        [DefaultTranslation("Tab - Export definition")]
        public static NorrorelFunctionPermission LabelDefinition_TabExportDefinition;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LabelDefinition))]
        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission LabelDefinition_TabUsedItems;

        /// <summary>
        /// LayoutComponent has six tab entries, from Parameters to Combination, and no Function
        /// entry in this class.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LayoutComponent))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LayoutComponent))]
        [DefaultTranslation("Tab - Value settings")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_ValueSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LayoutComponent))]
        [DefaultTranslation("Tab - Font")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_Font;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LayoutComponent))]
        [DefaultTranslation("Tab - Content")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_Content;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LayoutComponent))]
        [DefaultTranslation("Tab - Conditions")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_Conditions;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LayoutComponent))]
        [DefaultTranslation("Tab - Combination")]
        public static NorrorelFunctionPermission LayoutComponent_Tab_Combination;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LookupTable))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission LookupTable_TabParameters;

        /// <summary>
        /// "Tab - Nutrients" is shared with NutrientSelectionTableEdit_Tab_Nutrients,
        /// UnitSystem_TabNutrients and the Nutrients tabs of ProductionOrderProject, RationProject,
        /// RecipeMultiblend and RecipeProject.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LookupTable))]
        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission LookupTable_TabNutrients;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Tab - Analysis")]
        public static NorrorelFunctionPermission LotEdit_Tab_Analysis;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission LotEdit_Tab_Parameters;

        /// <summary>
        /// Lot entries use three field prefixes: LotEdit_, Lot_ and LotFunction_. The prefix does
        /// not set the category; the attribute does, so a Lot_ field can be Function, as this one
        /// is.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Button - Import lots")]
        public static NorrorelFunctionPermission Lot_ImportLots;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission LotFunction_BpDetail;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Button - Batch processing - Analysis")]
        public static NorrorelFunctionPermission LotFunction_BpAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission LotFunction_BatchProcessing;

        /// <summary>
        /// Archive and unarchive are separate entries for Lot and again for ProductionOrder.
        /// "(overview)" is part of the text and keeps them distinct from any entry without that
        /// suffix.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Button - Archive (overview)")]
        public static NorrorelFunctionPermission LotFunction_ArchiveOverview;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Button - Unarchive (overview)")]
        public static NorrorelFunctionPermission LotFunction_UnarchiveOverview;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Button - Lot analysis")]
        public static NorrorelFunctionPermission LotFunction_LotAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Button - Show analysis (overview)")]
        public static NorrorelFunctionPermission LotFunction_ShowAnalysisOverview;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Lot))]
        [DefaultTranslation("Button - Reset overlays")]
        public static NorrorelFunctionPermission LotFunction_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LotTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission LotTemplateEdit_Tab_ScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.LotTemplate))]
        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission LotTemplateEdit_Tab_NutrientSelections;

        /// <summary>
        /// MaterialPriceList has four price tabs, for ingredients, recipes, products and packaging.
        /// IngredientPricelist has a single "Tab - Prices".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Tab - Ingredient prices")]
        public static NorrorelFunctionPermission MaterialPriceList_TabIngredientPrices;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Tab - Recipe prices")]
        public static NorrorelFunctionPermission MaterialPriceList_TabRecipePrices;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Tab - Product prices")]
        public static NorrorelFunctionPermission MaterialPriceList_TabProductPrices;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Tab - Packaging prices")]
        public static NorrorelFunctionPermission MaterialPriceList_TabPackagingPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Site prices")]
        public static NorrorelFunctionPermission MaterialPriceList_SitePrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Customer prices")]
        public static NorrorelFunctionPermission MaterialPriceList_CustomerPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission MaterialPriceList_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Batch processing - General prices")]
        public static NorrorelFunctionPermission MaterialPriceList_BpBasePrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Batch processing - Site prices")]
        public static NorrorelFunctionPermission MaterialPriceList_BpSitePrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Batch processing - Customer prices")]
        public static NorrorelFunctionPermission MaterialPriceList_BpCustomerPrices;

        /// <summary>
        /// Unlike IngredientPricelist_ImportIngredientPrices, this import has no "Delete ... before
        /// update" setting entries under it.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Import material price lists")]
        public static NorrorelFunctionPermission MaterialPriceList_ImportMaterialPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Export material price lists")]
        public static NorrorelFunctionPermission MaterialPriceList_ExportMaterialPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Site prices - Per site - Reset overlays")]
        public static NorrorelFunctionPermission MaterialPriceList_PerSite_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Site prices - Multiple sites - Reset overlays")]
        public static NorrorelFunctionPermission MaterialPriceList_MultipleSite_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Customer prices - Per customer - Reset overlays")]
        public static NorrorelFunctionPermission MaterialPriceList_PerCustomer_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Customer prices - Multiple customers - Reset overlays")]
        public static NorrorelFunctionPermission MaterialPriceList_MultipleCustomers_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.MaterialPriceList))]
        [DefaultTranslation("Button - Save price as nutrient")]
        public static NorrorelFunctionPermission MaterialPriceList_SavePriceAsNutrient;

        /// <summary>
        /// The only entry for NameSystem. nameof gives "NameSystem".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.NameSystem))]
        [DefaultTranslation("Tab - Ingredients")]
        public static NorrorelFunctionPermission NameSystem_TabIngredients;

        /// <summary>
        /// Nutrient has five tab entries: Options, Declaration, Expressions, Used nutrients and
        /// Recognition number. Parameter has matching Expressions and Used parameters tabs further
        /// down.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Nutrient))]
        [DefaultTranslation("Tab - Options")]
        public static NorrorelFunctionPermission NutrientEdit_Tab_Options;

        /// <summary>
        /// Besides the three "Item property - Show prices" permissions (feature Price), this is the only
        /// permission in the class that also carries RequiredFeature. Apart from its
        /// display text, it is tied to the feature named "CreateDeclaration". Changing that string
        /// changes which feature it depends on.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Nutrient))]
        [DefaultTranslation("Tab - Declaration")]
        [RequiredFeature("CreateDeclaration")]
        public static NorrorelFunctionPermission NutrientEdit_Tab_Declaration;

        /// <summary>
        /// "Tab - Expressions" is shared with ParameterEdit_Tab_Expressions. "Used nutrients" below
        /// and "Used parameters" on Parameter are the matching pair.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Nutrient))]
        [DefaultTranslation("Tab - Expressions")]
        public static NorrorelFunctionPermission NutrientEdit_Tab_Expressions;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Nutrient))]
        [DefaultTranslation("Tab - Used nutrients")]
        public static NorrorelFunctionPermission NutrientEdit_Tab_UsedNutrients;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Nutrient))]
        [DefaultTranslation("Tab - Recognition number")]
        public static NorrorelFunctionPermission NutrientEdit_Tab_RecognitionNumber;

        /// <summary>
        /// "Button - Unit system" is shared with ParameterFunction_UnitSystem. The "Batch
        /// processing - Unit systems" child exists for both types under different field names:
        /// NutrientFunction_BatchProcessingUnitSystems and ParameterFunction_BpUnitSystems.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Nutrient))]
        [DefaultTranslation("Button - Unit system")]
        public static NorrorelFunctionPermission NutrientFunction_UnitSystem;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Nutrient))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission NutrientFunction_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Nutrient))]
        [DefaultTranslation("Button - Batch processing - Unit systems")]
        public static NorrorelFunctionPermission NutrientFunction_BatchProcessingUnitSystems;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Nutrient))]
        [DefaultTranslation("Button - Change type")]
        public static NorrorelFunctionPermission NutrientFunction_ChangeType;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.NutrientSelectionTable))]
        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission NutrientSelectionTableEdit_Tab_Nutrients;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.NutrientSelectionTable))]
        [DefaultTranslation("Tab - Settings")]
        public static NorrorelFunctionPermission NutrientSelectionTableEdit_Tab_Settings;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.NutrientSelectionTable))]
        [DefaultTranslation("Action - Create public item")]
        public static NorrorelFunctionPermission NutrientSelectionTableFunction_CreatePublicItem;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.NutrientSelectionTable))]
        [DefaultTranslation("Button - Sort on sequence")]
        public static NorrorelFunctionPermission NutrientSelectionTableFunction_SortOnSequence;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.NutrientSet))]
        [DefaultTranslation("Tab - Selections")]
        public static NorrorelFunctionPermission NutrientSet_Tab_Selections;

        /// <summary>
        /// The only entry for NutrientToleranceTable.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.NutrientToleranceTable))]
        [DefaultTranslation("Tab - Nutrient tolerances")]
        public static NorrorelFunctionPermission NutrientToleranceTableEdit_Tab_NutrientTolerances;

        /// <summary>
        /// The only entry for Origin.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Origin))]
        [DefaultTranslation("Button - Import origins")]
        public static NorrorelFunctionPermission Origin_ImportOrigins;

        /// <summary>
        /// The only entry for PackagingGroup.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.PackagingGroup))]
        [DefaultTranslation("Tab - Packaging materials")]
        public static NorrorelFunctionPermission PackagingGroupEdit_Tab_PackagingMaterials;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.PackagingMaterialTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission PackagingMaterialTemplateEdit_Tab_ScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.PackagingMaterialTemplate))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission PackagingMaterialTemplateEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.PackagingMaterialTemplate))]
        [DefaultTranslation("Tab - Packaging properties")]
        public static NorrorelFunctionPermission PackagingMaterialTemplateEdit_Tab_PackagingProperties;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Parameter))]
        [DefaultTranslation("Tab - Expressions")]
        public static NorrorelFunctionPermission ParameterEdit_Tab_Expressions;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Parameter))]
        [DefaultTranslation("Tab - Used parameters")]
        public static NorrorelFunctionPermission ParameterEdit_Tab_UsedParameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Parameter))]
        [DefaultTranslation("Tab - Table values")]
        public static NorrorelFunctionPermission ParameterEdit_Tab_TableValues;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Parameter))]
        [DefaultTranslation("Tab - Report definitions")]
        public static NorrorelFunctionPermission ParameterEdit_Tab_ReportDefinitions;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Parameter))]
        [DefaultTranslation("Button - Unit system")]
        public static NorrorelFunctionPermission ParameterFunction_UnitSystem;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Parameter))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission ParameterFunction_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Parameter))]
        [DefaultTranslation("Button - Batch processing - Unit systems")]
        public static NorrorelFunctionPermission ParameterFunction_BpUnitSystems;

        /// <summary>
        /// The four PostProcessing entries carry no domain type. They are therefore not tied to
        /// Product, Ration, Recipe or RecipeMultiblend, each of which has its own "Button - Post
        /// processing" Function entry.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Button - Post processing - Calculate")]
        public static NorrorelFunctionPermission PostProcessing_Calculate;

        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Button - Post processing - Adjust to batch")]
        public static NorrorelFunctionPermission PostProcessing_AdjustToBatch;

        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Button - Post processing - Round again")]
        public static NorrorelFunctionPermission PostProcessing_RoundAgain;

        /// <summary>
        /// "Edit list of ingredients" also appears as a child of "Button - Label" on
        /// ProductFunction_CreateLabelEditListOfIngredients and
        /// RecipeFunction_CreateLabelEditListOfIngredients. Those are separate fields with domain
        /// types.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Button - Post processing - Edit list of ingredients")]
        public static NorrorelFunctionPermission PostProcessing_EditListOfIngredients;

        /// <summary>
        /// Product has seventeen tab entries, from Parameters to Packaging. The first six
        /// (parameters, composition, consolidated composition, internal, consolidated internal and
        /// consolidated external constraints) carry the same texts in the same order as those for
        /// Ration, Recipe and ProductionOrder.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Composition")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Composition;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Consolidated composition")]
        public static NorrorelFunctionPermission ProductEdit_Tab_ConsComposition;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Internal constraints")]
        public static NorrorelFunctionPermission ProductEdit_Tab_InternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Consolidated internal constraints")]
        public static NorrorelFunctionPermission ProductEdit_Tab_ConsInternalConstraints;

        /// <summary>
        /// The field name has no Cons, but the text is "Tab - Consolidated external constraints".
        /// That is the same text as RationEdit_Tab_ExternalConstraints,
        /// RecipeEdit_Tab_ExternalConstraints,
        /// ProductionOrderEdit_Tab_ConsolidatedExternalConstraints and
        /// RecipeMultiblendEdit_Tab_ConsolidatedExternalConstraints.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Consolidated external constraints")]
        public static NorrorelFunctionPermission ProductEdit_Tab_ExternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - GHS")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Ghs;

        /// <summary>
        /// This field name is singular (Serving) while RecipeEdit_Tab_Servings is plural. Both
        /// texts read "Tab - Servings".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Servings")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Serving;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Communication status")]
        public static NorrorelFunctionPermission ProductEdit_Tab_CommunicationStatus;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Approval status")]
        public static NorrorelFunctionPermission ProductEdit_Tab_ApprovalStatus;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Measures")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Measures;

        /// <summary>
        /// "Tab - Library" is shared with ProductMasterEdit_Tab_Library,
        /// ProductMasterTemplate_TabLibrary, RecipeEdit_Tab_Library and
        /// RecipeTemplateEdit_Tab_Library.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Library")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Library;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Claims")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Claims;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Declaration")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Declaration;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Allergens")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Allergens;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Links")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Links;

        /// <summary>
        /// The text differs from RecipeEdit_Tab_PackagingSets ("Tab - Packaging sets"). The two are
        /// not the same entry under another type.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Tab - Packaging")]
        public static NorrorelFunctionPermission ProductEdit_Tab_Packaging;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Find products")]
        public static NorrorelFunctionPermission ProductFunction_FindProducts;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission ProductFunction_ItemReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - List report")]
        public static NorrorelFunctionPermission ProductFunction_ListReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Compare report")]
        public static NorrorelFunctionPermission ProductFunction_CompareReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Prices report")]
        public static NorrorelFunctionPermission ProductFunction_PricesReport;

        /// <summary>
        /// Parent text of ProductFunction_PricecomparisonPricelist ("... - Add ingredient price
        /// list"). The same pair exists for Ration and for Recipe.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Compare prices")]
        public static NorrorelFunctionPermission ProductFunction_Pricecomparison;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Production parameters")]
        public static NorrorelFunctionPermission ProductFunction_ProductionParameters;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Compare prices - Add ingredient price list")]
        public static NorrorelFunctionPermission ProductFunction_PricecomparisonPricelist;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Send products")]
        public static NorrorelFunctionPermission ProductFunction_SendProducts;

        /// <summary>
        /// The Product batch processing children are parameter values, detail, refresh products,
        /// substitution and recursive update. ProductFunction_ShowPrices sits between them in the
        /// source but is not one of them.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission ProductFunction_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Batch processing - Parameter values")]
        public static NorrorelFunctionPermission ProductFunction_BpParameterValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission ProductFunction_BpDetailProducts;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Batch processing - Refresh products")]
        public static NorrorelFunctionPermission ProductFunction_BpRefreshProducts;

        /// <summary>
        /// The fully qualified nameof(Bestmix.Domain.NorrorelEnums.BestmixFeature.Price) still
        /// yields only the last identifier, "Price". Unlike the literal on
        /// NutrientEdit_Tab_Declaration, the compiler checks this one. Here RequiredFeature comes
        /// before DefaultTranslation; the order of attributes on a member carries no meaning in C#.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [RequiredFeature(nameof(Bestmix.Domain.NorrorelEnums.BestmixFeature.Price))]
        [DefaultTranslation("Item property - Show prices")]
        public static NorrorelFunctionPermission ProductFunction_ShowPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Batch processing - Substitution")]
        public static NorrorelFunctionPermission ProductFunction_BpSubstitution;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Batch processing - Recursive update")]
        public static NorrorelFunctionPermission ProductFunction_BpRecursiveUpdate;

        /// <summary>
        /// Product approve and reject exist twice: here, and as the "(overview)" variants
        /// ProductFunction_ApproveOverview and ProductFunction_RejectOverview, each with its own
        /// field.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Approve")]
        public static NorrorelFunctionPermission ProductFunction_Approve;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Reject")]
        public static NorrorelFunctionPermission ProductFunction_Reject;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Post processing")]
        public static NorrorelFunctionPermission ProductFunction_PostProcessing;

        /// <summary>
        /// "Button - Label" is shared with RecipeFunction_CreateLabel. Both field names say
        /// CreateLabel, while the text does not.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Label")]
        public static NorrorelFunctionPermission ProductFunction_CreateLabel;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Approve (overview)")]
        public static NorrorelFunctionPermission ProductFunction_ApproveOverview;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Reject (overview)")]
        public static NorrorelFunctionPermission ProductFunction_RejectOverview;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Import products")]
        public static NorrorelFunctionPermission ProductFunction_ImportProducts;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Activate products")]
        public static NorrorelFunctionPermission ProductFunction_ActivateProducts;

        /// <summary>
        /// "Button - Show details" is shared with RecipeFunction_ShowDetails.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Show details")]
        public static NorrorelFunctionPermission ProductFunction_ShowDetails;

        /// <summary>
        /// "Button - Save as ingredient" is shared with RationFunction_SaveAsIngredient and
        /// RecipeFunction_SaveAsIngedient.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Save as ingredient")]
        public static NorrorelFunctionPermission ProductFunction_SaveAsIngredient;

        /// <summary>
        /// The three "Item property - Manage result parameters ..." entries (values, targets,
        /// minimums and maximums) recur for Product, Ration, RationProject and Recipe.
        /// RecipeProject has only RecipeProjectFunction_ShowResultParameters.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Item property - Manage result parameters values")]
        public static NorrorelFunctionPermission ProductFunction_ManageResultParameterValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Item property - Manage result parameters targets")]
        public static NorrorelFunctionPermission ProductFunction_ManageResultParameterTargets;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Item property - Manage result parameters minimums and maximums")]
        public static NorrorelFunctionPermission ProductFunction_ManageResultParameterMinMax;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Product))]
        [DefaultTranslation("Button - Label - Edit list of ingredients")]
        public static NorrorelFunctionPermission ProductFunction_CreateLabelEditListOfIngredients;

        /// <summary>
        /// ProductCommunication has two Function entries and no tab entry here.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductCommunication))]
        [DefaultTranslation("Button - Reactivate route")]
        public static NorrorelFunctionPermission ProductCommunicationFunction_Reactivate;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductCommunication))]
        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission ProductCommunicationFunction_ItemReport;

        /// <summary>
        /// ProductionOrder tab field names spell out Consolidated where Product, Ration and Recipe
        /// shorten it to Cons. The texts are the same.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Tab - Composition")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_Composition;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Tab - Consolidated composition")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_ConsolidatedComposition;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Tab - Internal constraints")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_InternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Tab - Consolidated internal constraints")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_ConsolidatedInternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Tab - Consolidated external constraints")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_ConsolidatedExternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Tab - Declaration")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_Declaration;

        /// <summary>
        /// "Tab - Add - Ingredient" is shared with RationEdit_Tab_AddIngredient and
        /// RecipeEdit_Tab_AddIngredient. Of the four "Tab - Add - ..." texts that Ration and Recipe
        /// declare, ProductionOrder has only this one.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Tab - Add - Ingredient")]
        public static NorrorelFunctionPermission ProductionOrderEdit_Tab_AddIngredient;

        /// <summary>
        /// "Button - Optimize" is shared with ProductionOrderProject, Ration, Recipe and
        /// RecipeMultiblend. The "Optimize suboptimal - Extended relaxation" child below exists for
        /// ProductionOrder, Ration and Recipe.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Optimize")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Optimize;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Optimize suboptimal - Extended relaxation")]
        public static NorrorelFunctionPermission ProductionOrderFunction_OptimizeSuboptimalExtended;

        /// <summary>
        /// Approve and Unapprove here, their "(overview)" forms, and the _Project pair further down
        /// make six fields with only four distinct texts.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Approve")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Approve;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Unapprove")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Unapprove;

        /// <summary>
        /// "Button - Extra materials" is shared with
        /// ProductionOrderProjectFunction_AddExtraMaterials.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Extra materials")]
        public static NorrorelFunctionPermission ProductionOrderFunction_AddExtraMaterials;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Approve (overview)")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Approve_Overview;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Unapprove (overview)")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Unapprove_Overview;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Archive (overview)")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ArchiveOverview;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Unarchive (overview)")]
        public static NorrorelFunctionPermission ProductionOrderFunction_UnarchiveOverview;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Import production orders")]
        public static NorrorelFunctionPermission ProductionOrder_ImportProductionOrder;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ItemReport;

        /// <summary>
        /// ProductionOrder has two export entries, "Button - Export production orders" here and
        /// "Button - Export" further down. They are separate fields.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Export production orders")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ExportProductionOrder;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission ProductionOrderFunction_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission ProductionOrderFunction_BpDetail;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Export")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Export;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Item property - Manage nutrient constraints")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ManageNutrientConstraints;

        /// <summary>
        /// "Button - Calculate equation" is shared with
        /// ProductionOrderProjectFunction_CalculateEquation,
        /// RecipeMultiblendFunction_CalculateEquation, RationProjectFunction_ProjectEquation and
        /// RecipeProjectFunction_ProjectEquation.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Calculate equation")]
        public static NorrorelFunctionPermission ProductionOrderFunction_CalculateEquation;

        /// <summary>
        /// "Item property - Manage lower and upper limits" is shared with
        /// RationFunction_ManageLowerAndUpperLimits and RecipeFunction_ManageLowerAndUpperLimits.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Item property - Manage lower and upper limits")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ManageLowerAndUpperLimits;

        /// <summary>
        /// A Function entry, "Button - Add ingredients", separate from the Tab entry
        /// ProductionOrderEdit_Tab_AddIngredient above.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Add ingredients")]
        public static NorrorelFunctionPermission ProductionOrderFunction_AddIngredients;

        /// <summary>
        /// "Button - Nutrient control" is shared with RationFunction_NutrientControl and
        /// RecipeFunction_NutrientControl.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Nutrient control")]
        public static NorrorelFunctionPermission ProductionOrderFunction_NutrientControl;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Save as lot")]
        public static NorrorelFunctionPermission ProductionOrderFunction_SaveAsLot;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Audit trail")]
        public static NorrorelFunctionPermission ProductionOrderFunction_AuditTrail;

        /// <summary>
        /// "Button - Take snapshot" is shared with RationFunction_SetSnapshot,
        /// RecipeFunction_SetSnapshot and RecipeMultiblendFunction_TakeSnapshot. Those field names
        /// say Set where this one says Take.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Take snapshot")]
        public static NorrorelFunctionPermission ProductionOrderFunction_TakeSnapshot;

        /// <summary>
        /// Parent text of ProductionOrderFunction_ClearSnapshots.
        /// RecipeMultiblendFunction_ClearSnapshot uses the singular text "Button - Compare
        /// snapshots - Clear snapshot".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Compare snapshots")]
        public static NorrorelFunctionPermission ProductionOrderFunction_CompareSnapshots;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Compare snapshots - Clear snapshots")]
        public static NorrorelFunctionPermission ProductionOrderFunction_ClearSnapshots;

        /// <summary>
        /// ProductionOrderProject has five tab entries. Materials, Consolidated materials and
        /// Nutrients recur on RecipeMultiblend, while RationProject and RecipeProject have
        /// Materials and Nutrients but no consolidated materials tab.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductionOrderProjectEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Tab - Production orders")]
        public static NorrorelFunctionPermission ProductionOrderProjectEdit_Tab_ProductionOrders;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Tab - Materials")]
        public static NorrorelFunctionPermission ProductionOrderProjectEdit_Tab_Materials;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Tab - Consolidated materials")]
        public static NorrorelFunctionPermission ProductionOrderProjectEdit_Tab_ConsolidatedMaterials;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission ProductionOrderProjectEdit_Tab_Nutrients;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Action - Production schedule optimization")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_ProductionScheduleOptimization;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Button - Optimize")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_Optimize;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Button - Production order item report")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_POItemReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Button - Production order project item report")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_POProjectItemReport;

        /// <summary>
        /// Same category, domain type string "ProductionOrder" and text as
        /// ProductionOrderFunction_Approve, though it sits among the ProductionOrderProject
        /// entries. The field name is the only difference.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Approve")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Approve_Project;

        /// <summary>
        /// Likewise identical in every attribute to ProductionOrderFunction_Unapprove, apart from
        /// the field name.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrder))]
        [DefaultTranslation("Button - Unapprove")]
        public static NorrorelFunctionPermission ProductionOrderFunction_Unapprove_Project;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Button - Extra materials")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_AddExtraMaterials;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductionOrderProject))]
        [DefaultTranslation("Button - Calculate equation")]
        public static NorrorelFunctionPermission ProductionOrderProjectFunction_CalculateEquation;

        /// <summary>
        /// ProductionOrderProjectTemplate has four tab entries. Each text is shared with
        /// ProductionOrderTemplate, which adds product selections and parameters tabs.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderProjectTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission ProductionOrderProjectTemplateEdit_Tab_ScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderProjectTemplate))]
        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission ProductionOrderProjectTemplateEdit_Tab_NutrientSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderProjectTemplate))]
        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission ProductionOrderProjectTemplateEdit_Tab_Reports;

        /// <summary>
        /// "Tab - Extra information on top" is shared with ProductionOrderTemplate,
        /// ProductMasterTemplate (field ProductMasterTemplate_TabExtraInfoOnTop),
        /// RationProjectTemplate, RationTemplate, RecipeProjectTemplate and RecipeTemplate.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderProjectTemplate))]
        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission ProductionOrderProjectTemplateEdit_Tab_ExtraInformationOnTop;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_ScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderTemplate))]
        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_NutrientSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderTemplate))]
        [DefaultTranslation("Tab - Product selections")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_ProductSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderTemplate))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderTemplate))]
        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_Reports;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductionOrderTemplate))]
        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission ProductionOrderTemplateEdit_Tab_ExtraInformationOnTop;

        /// <summary>
        /// ProductMaster has six tab entries and a single Function entry,
        /// ProductMasterFunction_BpDetail, with no plain batch processing entry beside it.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMaster))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMaster))]
        [DefaultTranslation("Tab - Composition")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_Composition;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMaster))]
        [DefaultTranslation("Tab - Extra ingredients")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_ExtraIngredients;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMaster))]
        [DefaultTranslation("Tab - Products")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_Products;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMaster))]
        [DefaultTranslation("Tab - Measures")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_Measures;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMaster))]
        [DefaultTranslation("Tab - Library")]
        public static NorrorelFunctionPermission ProductMasterEdit_Tab_Library;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ProductMaster))]
        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission ProductMasterFunction_BpDetail;

        /// <summary>
        /// ProductMasterTemplate field names use the Template_Tab form without Edit, unlike the
        /// TemplateEdit_Tab_ names of the other template types. The texts follow the same pattern
        /// as theirs.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMasterTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMasterTemplate))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabParameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMasterTemplate))]
        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabNutrientSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMasterTemplate))]
        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabReports;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMasterTemplate))]
        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabExtraInfoOnTop;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMasterTemplate))]
        [DefaultTranslation("Tab - Library")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabLibrary;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMasterTemplate))]
        [DefaultTranslation("Tab - Claim selections")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabClaimSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ProductMasterTemplate))]
        [DefaultTranslation("Tab - Allergen selections")]
        public static NorrorelFunctionPermission ProductMasterTemplate_TabAllergenSelections;

        /// <summary>
        /// The only entry for PushPullFramework.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.PushPullFramework))]
        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission PushPullFramework_TabUsedItems;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.QueryDefinition))]
        [DefaultTranslation("Tab - Query")]
        public static NorrorelFunctionPermission QueryDefinition_TabQuery;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.QueryDefinition))]
        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission QueryDefinition_TabUsedItems;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.QueryDefinition))]
        [DefaultTranslation("Action - Create public item")]
        public static NorrorelFunctionPermission QueryDefinitionFunction_CreatePublicItem;

        /// <summary>
        /// Ration has fourteen tab entries, from Parameters to the four "Tab - Add - ..." entries.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RationEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Composition")]
        public static NorrorelFunctionPermission RationEdit_Tab_Composition;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Consolidated composition")]
        public static NorrorelFunctionPermission RationEdit_Tab_ConsComposition;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Internal constraints")]
        public static NorrorelFunctionPermission RationEdit_Tab_InternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Consolidated internal constraints")]
        public static NorrorelFunctionPermission RationEdit_Tab_ConsInternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Consolidated external constraints")]
        public static NorrorelFunctionPermission RationEdit_Tab_ExternalConstraints;

        /// <summary>
        /// "Tab - Loading sheet" is shared with RecipeEdit_Tab_LoadingSheet. "Tab - Feeding sheet"
        /// below is shared with RationTemplateEdit_Tab_FeedingSheet instead.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Loading sheet")]
        public static NorrorelFunctionPermission RationEdit_Tab_LoadingSheet;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Feeding sheet")]
        public static NorrorelFunctionPermission RationEdit_Tab_FeedingSheet;

        /// <summary>
        /// "Tab - General constraints" appears only on Ration.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - General constraints")]
        public static NorrorelFunctionPermission RationEdit_Tab_GenConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Links")]
        public static NorrorelFunctionPermission RationEdit_Tab_Links;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Add - Ingredient")]
        public static NorrorelFunctionPermission RationEdit_Tab_AddIngredient;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Add - Recipe")]
        public static NorrorelFunctionPermission RationEdit_Tab_AddRecipe;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Add - Active product")]
        public static NorrorelFunctionPermission RationEdit_Tab_AddActiveProduct;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Tab - Add - Product")]
        public static NorrorelFunctionPermission RationEdit_Tab_AddProduct;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Find rations")]
        public static NorrorelFunctionPermission RationFunction_FindRations;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Optimize")]
        public static NorrorelFunctionPermission RationFunction_Optimize;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Optimize suboptimal - Extended relaxation")]
        public static NorrorelFunctionPermission RationFunction_OptimizeSuboptimalExtended;

        /// <summary>
        /// "Action - Enzyme evaluation" is shared with RecipeFunction_EnzymeEvaluation.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Enzyme evaluation")]
        public static NorrorelFunctionPermission RationFunction_EnzymeEvaluation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Take snapshot")]
        public static NorrorelFunctionPermission RationFunction_SetSnapshot;

        /// <summary>
        /// Set reference, set reference (overview), restore reference and reset reference are four
        /// separate entries here and again for Recipe. The overview variant's field name ends in
        /// Rations rather than Overview.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Set reference")]
        public static NorrorelFunctionPermission RationFunction_SetReference;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Set reference (overview)")]
        public static NorrorelFunctionPermission RationFunction_SetReferenceRations;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Restore reference")]
        public static NorrorelFunctionPermission RationFunction_RestoreReference;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Reset reference")]
        public static NorrorelFunctionPermission RationFunction_ResetReference;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Update concentrate")]
        public static NorrorelFunctionPermission RationFunction_UpdateConcentrateRecipe;

        /// <summary>
        /// Ration has three save-as entries: save as ingredient, save concentrate as ingredient and
        /// save ration as ingredient. All are separate fields.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Save as ingredient")]
        public static NorrorelFunctionPermission RationFunction_SaveAsIngredient;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Save concentrate as ingredient")]
        public static NorrorelFunctionPermission RationFunction_SaveConcentrateAsIngredient;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Save ration as ingredient")]
        public static NorrorelFunctionPermission RationFunction_SaveRationAsIngredient;

        /// <summary>
        /// Requirement, evaluation and financial equation buttons exist for both Ration and Recipe,
        /// with the same field suffixes: ReqEquation, EvalEquation and FinanEquation.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Calculate requirement equation")]
        public static NorrorelFunctionPermission RationFunction_ReqEquation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Calculate evaluation equation")]
        public static NorrorelFunctionPermission RationFunction_EvalEquation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Calculate financial equation")]
        public static NorrorelFunctionPermission RationFunction_FinanEquation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission RationFunction_ItemReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - List report")]
        public static NorrorelFunctionPermission RationFunction_ListReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Compare report")]
        public static NorrorelFunctionPermission RationFunction_CompareReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Overview report")]
        public static NorrorelFunctionPermission RationFunction_OverviewReport;

        /// <summary>
        /// "Button - Customer values" is shared with RationProjectFunction_CustomerValues,
        /// RecipeFunction_CustomerValues and RecipeProjectFunction_CustomerValues.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Customer values")]
        public static NorrorelFunctionPermission RationFunction_CustomerValues;

        /// <summary>
        /// "Button - Compare snapshots" is shared with ProductionOrderFunction_CompareSnapshots and
        /// RecipeFunction_SnapshotComparison.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Compare snapshots")]
        public static NorrorelFunctionPermission RationFunction_SnapshotComparison;

        /// <summary>
        /// "Button - Show / Hide reference columns" is shared with RecipeFunction_ShowReference.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Show / Hide reference columns")]
        public static NorrorelFunctionPermission RationFunction_ShowReference;

        /// <summary>
        /// "Button - Optimization parametrics" is shared with RecipeFunction_OptiParametrics and
        /// RecipeMultiblendFunction_OptimizationParametrics. "Evaluation parametrics" below recurs
        /// for RationProject, Recipe and RecipeProject.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Optimization parametrics")]
        public static NorrorelFunctionPermission RationFunction_OptiParametrics;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Evaluation parametrics")]
        public static NorrorelFunctionPermission RationFunction_EvalParametrics;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Compare prices")]
        public static NorrorelFunctionPermission RationFunction_Pricecomparison;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Compare prices - Add ingredient price list")]
        public static NorrorelFunctionPermission RationFunction_PricecomparisonPricelist;

        /// <summary>
        /// The three availability actions here (all, selected available, selected not available)
        /// recur for Recipe. RecipeMultiblend has its own per-project variants and a reset.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Make all materials available")]
        public static NorrorelFunctionPermission RationFunction_MakeAllAvailable;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Make selected material available")]
        public static NorrorelFunctionPermission RationFunction_MakeMaterialAvailable;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Make selected material not available")]
        public static NorrorelFunctionPermission RationFunction_MakeMaterialUnAvailable;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Nutrient control")]
        public static NorrorelFunctionPermission RationFunction_NutrientControl;

        /// <summary>
        /// The six "Action - Manage sub recipe(s) - ..." entries recur for Recipe with the same
        /// texts and the same field suffixes.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Create sub recipe")]
        public static NorrorelFunctionPermission RationFunction_CreateRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Update sub recipe")]
        public static NorrorelFunctionPermission RationFunction_UpdateRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Create customer specific sub recipe")]
        public static NorrorelFunctionPermission RationFunction_CreateCustomerSpecificSubRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to new sub recipe")]
        public static NorrorelFunctionPermission RationFunction_MergeToNewSubRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to customer specific sub recipe")]
        public static NorrorelFunctionPermission RationFunction_MergeToCustomerSpecificSubRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to existing sub recipe")]
        public static NorrorelFunctionPermission RationFunction_MergeToExistingSubRecipe;

        /// <summary>
        /// Ration's batch processing children run from RationFunction_BpDetail to
        /// RationFunction_BpEquations. The four "Composition - ..." entries sit one level deeper,
        /// under RationFunction_BpComposition's text.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission RationFunction_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission RationFunction_BpDetail;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing - Composition")]
        public static NorrorelFunctionPermission RationFunction_BpComposition;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing - Composition - Add materials")]
        public static NorrorelFunctionPermission RationFunction_BpChangeCompositionAddMaterials;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing - Composition - Material constraints")]
        public static NorrorelFunctionPermission RationFunction_BpChangeCompositionMaterialConstraints;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing - Composition - Replace materials")]
        public static NorrorelFunctionPermission RationFunction_BpChangeCompositionReplaceMaterials;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing - Composition - Remove materials")]
        public static NorrorelFunctionPermission RationFunction_BpChangeCompositionRemoveMaterials;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing - Copy to sites")]
        public static NorrorelFunctionPermission RationFunction_BpCopyToSites;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing - Nutrient constraints")]
        public static NorrorelFunctionPermission RationFunction_BpNutrientConstraints;

        /// <summary>
        /// Nests under "Button - Batch processing - Nutrient constraints", as
        /// RecipeFunction_BPImportNutrientsFromExcel does for Recipe.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing - Nutrient constraints - Import")]
        public static NorrorelFunctionPermission RationFunction_BPImportNutrientsFromExcel;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Batch processing - Equations")]
        public static NorrorelFunctionPermission RationFunction_BpEquations;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Export rations")]
        public static NorrorelFunctionPermission RationFunction_ExportRations;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Post processing")]
        public static NorrorelFunctionPermission RationFunction_PostProcessing;

        /// <summary>
        /// The material actions from "Edit material" to "Remove material(s)" recur for Recipe.
        /// Recipe also adds proportional add and remove actions, which Ration does not have.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Edit material")]
        public static NorrorelFunctionPermission RationFunction_EditMaterial;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Edit ingredient overlay")]
        public static NorrorelFunctionPermission RationFunction_EditIngredientOverlay;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Replace by ingredient")]
        public static NorrorelFunctionPermission RationFunction_ReplaceByIngredient;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Replace by recipe")]
        public static NorrorelFunctionPermission RationFunction_ReplaceByRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Copy and add sub recipe")]
        public static NorrorelFunctionPermission RationFunction_CopyAndAddSubRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Copy and replace sub recipe")]
        public static NorrorelFunctionPermission RationFunction_CopyAndReplaceSubRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Remove material(s)")]
        public static NorrorelFunctionPermission RationFunction_RemoveMaterial;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Show result parameters")]
        public static NorrorelFunctionPermission RationFunction_ShowResultParameters;

        /// <summary>
        /// Parent text of RationFunction_LivestockFeeding_RecalculateNutrients, which is declared
        /// much further down in the source.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Livestock feeding")]
        public static NorrorelFunctionPermission RationFunction_LivestockFeeding;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Item property - Manage lower and upper limits")]
        public static NorrorelFunctionPermission RationFunction_ManageLowerAndUpperLimits;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Item property - Manage nutrient targets")]
        public static NorrorelFunctionPermission RationFunction_ManageNutrientTargets;

        /// <summary>
        /// Three single-level state changes and three "including sub recipes" ones follow, with
        /// field names ending in Recipe and MultilevelRecipe. The same six exist for Recipe.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Change state - Manual recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToManualRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Change state - Optimizable recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToOptimizableRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Change state - Fixed recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToFixedRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Change state including sub recipes - Manual recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToManualMultilevelRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Change state including sub recipes - Optimizable recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToOptimizableMultilevelRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Change state including sub recipes - Fixed recipe")]
        public static NorrorelFunctionPermission RationFunction_ChangeToFixedMultilevelRecipe;

        /// <summary>
        /// Same attributes, text included, as ProductFunction_ShowPrices and
        /// RecipeFunction_ShowPrices, except for the domain type string, "Ration" here.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [RequiredFeature(nameof(Bestmix.Domain.NorrorelEnums.BestmixFeature.Price))]
        [DefaultTranslation("Item property - Show prices")]
        public static NorrorelFunctionPermission RationFunction_ShowPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Material evaluation")]
        public static NorrorelFunctionPermission RationFunction_MaterialEvaluation;

        /// <summary>
        /// "Action - Allow to update general and site prices for customer specific items" is shared
        /// with RecipeFunction_UpdateGeneralAndSitePricesForCustomerItems.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Action - Allow to update general and site prices for customer specific items")]
        public static NorrorelFunctionPermission RationFunction_UpdateGeneralAndSitePricesForCustomerItems;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Item property - Manage result parameters values")]
        public static NorrorelFunctionPermission RationFunction_ManageResultParameterValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Item property - Manage result parameters targets")]
        public static NorrorelFunctionPermission RationFunction_ManageResultParameterTargets;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Item property - Manage result parameters minimums and maximums")]
        public static NorrorelFunctionPermission RationFunction_ManageResultParameterMinMax;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Ration))]
        [DefaultTranslation("Button - Livestock feeding - Recalculate nutrients ")]
        public static NorrorelFunctionPermission RationFunction_LivestockFeeding_RecalculateNutrients;

        /// <summary>
        /// RationProject has six tab entries. RecipeProject declares the same six, with Recipes in
        /// place of Rations.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Tab - Rations")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_Rations;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Tab - Materials")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_Materials;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_Nutrients;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Tab - Overview")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_Overview;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Tab - Side by Side")]
        public static NorrorelFunctionPermission RationProjectEdit_Tab_SidebySide;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Button - Calculate equation")]
        public static NorrorelFunctionPermission RationProjectFunction_ProjectEquation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission RationProjectFunction_ItemReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Button - Customer values")]
        public static NorrorelFunctionPermission RationProjectFunction_CustomerValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Button - Evaluation parametrics")]
        public static NorrorelFunctionPermission RationProjectFunction_EvalParametrics;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Button - Export ration projects")]
        public static NorrorelFunctionPermission RationProjectFunction_ExportRationProjects;

        /// <summary>
        /// "Button - Site filter" is shared with RecipeMultiblendFunction_SiteFilter and
        /// RecipeProjectFunction_SiteFilter.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Button - Site filter")]
        public static NorrorelFunctionPermission RationProjectFunction_SiteFilter;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Button - Show result parameters")]
        public static NorrorelFunctionPermission RationProjectFunction_ShowResultParameters;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Item property - Manage result parameters values")]
        public static NorrorelFunctionPermission RationProjectFunction_ManageResultParameterValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Item property - Manage result parameters targets")]
        public static NorrorelFunctionPermission RationProjectFunction_ManageResultParameterTargets;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationProject))]
        [DefaultTranslation("Item property - Manage result parameters minimums and maximums")]
        public static NorrorelFunctionPermission RationProjectFunction_ManageResultParameterMinMax;

        /// <summary>
        /// RationProjectTemplate has five tab entries with the same texts, in the same order, as
        /// RecipeProjectTemplate.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProjectTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission RationProjectTemplateEdit_Tab_ScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProjectTemplate))]
        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission RationProjectTemplateEdit_Tab_NutrientSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProjectTemplate))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RationProjectTemplateEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProjectTemplate))]
        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission RationProjectTemplateEdit_Tab_Reports;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationProjectTemplate))]
        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission RationProjectTemplateEdit_Tab_ExtraInformationOnTop;

        /// <summary>
        /// RationTemplate has nine tab entries. RecipeTemplate shares all of them except "Feeding
        /// sheet" and adds Library, Allergen selections and Claim selections.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_ScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_NutrientSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_Reports;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Tab - Feeding sheet")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_FeedingSheet;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Tab - Constraints")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_Constraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_ExtraInformationOnTop;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Tab - Additional nutritional information")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_NutritionalInfo;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Tab - Sub recipe templates")]
        public static NorrorelFunctionPermission RationTemplateEdit_Tab_SubRecipeTemplates;

        /// <summary>
        /// RationTemplate is the only template type here with export and import entries.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Button - Export ration templates")]
        public static NorrorelFunctionPermission RationTemplateFunction_ExportRationTemplates;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RationTemplate))]
        [DefaultTranslation("Button - Import ration templates")]
        public static NorrorelFunctionPermission RationTemplateFunction_ImportRationTemplates;

        /// <summary>
        /// Recipe's tab entries run from here to RecipeEdit_Tab_PackagingSets, and its Function
        /// entries follow.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Composition")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Composition;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Consolidated composition")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_ConsComposition;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Internal constraints")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_InternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Consolidated internal constraints")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_ConsInternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Consolidated external constraints")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_ExternalConstraints;

        /// <summary>
        /// "Tab - Swing" appears only for Recipe. UserSetting_Recipe_SwingSettings is a separate
        /// user setting entry.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Swing")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Swing;

        /// <summary>
        /// Goes with RecipeFunction_OptimizeWithCostConstraint and the "Batch processing - Cost
        /// constraints" entries further down. Each of these is a separate field.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Cost constraints")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_CostConstraints;

        /// <summary>
        /// The related Function entries are RecipeFunction_NutrientDeviationReport and
        /// RecipeFunction_BpNutrientDeviation.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Nutrient deviation")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_NutrientDeviation;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - GHS")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Ghs;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Loading sheet")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_LoadingSheet;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Product masters")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_ProductMasters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Declaration")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Declaration;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Library")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Library;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Framework")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Framework;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Measures")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Measures;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Allergens")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Allergens;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Claims")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Claims;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Servings")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Servings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Links")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_Links;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Add - Ingredient")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_AddIngredient;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Add - Recipe")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_AddRecipe;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Add - Active product")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_AddActiveProduct;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Add - Product")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_AddProduct;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Tab - Packaging sets")]
        public static NorrorelFunctionPermission RecipeEdit_Tab_PackagingSets;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Find recipes")]
        public static NorrorelFunctionPermission RecipeFunction_FindRecipes;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Used in recipe")]
        public static NorrorelFunctionPermission RecipeFunction_UsedInRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Optimize")]
        public static NorrorelFunctionPermission RecipeFunction_Optimize;

        /// <summary>
        /// This field name is singular (CostConstraint), while
        /// RecipeMultiblendFunction_OptimizeWithCostConstraints is plural. The texts match.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Optimize with cost constraints")]
        public static NorrorelFunctionPermission RecipeFunction_OptimizeWithCostConstraint;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Optimize suboptimal - Extended relaxation")]
        public static NorrorelFunctionPermission RecipeFunction_OptimizeSuboptimalExtended;

        /// <summary>
        /// Shares its text with RecipeMultiblendFunction_RootOptimization. Option_RootOptimization
        /// and RecipeFunction_ManageRootMinMax are separate entries.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Root optimization")]
        public static NorrorelFunctionPermission RecipeFunction_RootOptimization;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Enzyme evaluation")]
        public static NorrorelFunctionPermission RecipeFunction_EnzymeEvaluation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Take snapshot")]
        public static NorrorelFunctionPermission RecipeFunction_SetSnapshot;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Set reference")]
        public static NorrorelFunctionPermission RecipeFunction_SetReference;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Set reference (overview)")]
        public static NorrorelFunctionPermission RecipeFunction_SetReferenceRecipes;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Restore reference")]
        public static NorrorelFunctionPermission RecipeFunction_RestoreReference;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Reset reference")]
        public static NorrorelFunctionPermission RecipeFunction_ResetReference;

        /// <summary>
        /// Pairs with RecipeFunction_SetCompositionStateInc ("Item property - When used as sub
        /// recipe") further down. The two field names differ only by the Inc suffix.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Item property - Recipe composition")]
        public static NorrorelFunctionPermission RecipeFunction_SetCompositionState;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Save as ingredient")]
        public static NorrorelFunctionPermission RecipeFunction_SaveAsIngedient;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Save in dimension")]
        public static NorrorelFunctionPermission RecipeFunction_SaveInDimension;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Calculate requirement equation")]
        public static NorrorelFunctionPermission RecipeFunction_ReqEquation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Calculate evaluation equation")]
        public static NorrorelFunctionPermission RecipeFunction_EvalEquation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Calculate financial equation")]
        public static NorrorelFunctionPermission RecipeFunction_FinanEquation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission RecipeFunction_ItemReport;

        /// <summary>
        /// "Button - Flash report" appears only for Recipe.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Flash report")]
        public static NorrorelFunctionPermission RecipeFunction_FlashReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - List report")]
        public static NorrorelFunctionPermission RecipeFunction_ListReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Compare report")]
        public static NorrorelFunctionPermission RecipeFunction_CompareReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Overview report")]
        public static NorrorelFunctionPermission RecipeFunction_OverviewReport;

        /// <summary>
        /// "Button - Material consumption report" is shared with
        /// RecipeMultiblendFunction_MaterialConsumptionReport.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Material consumption report")]
        public static NorrorelFunctionPermission RecipeFunction_MaterialConsumptionReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Prices report")]
        public static NorrorelFunctionPermission RecipeFunction_PricesReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Nutrient deviation report")]
        public static NorrorelFunctionPermission RecipeFunction_NutrientDeviationReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Customer values")]
        public static NorrorelFunctionPermission RecipeFunction_CustomerValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Compare snapshots")]
        public static NorrorelFunctionPermission RecipeFunction_SnapshotComparison;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Show / Hide reference columns")]
        public static NorrorelFunctionPermission RecipeFunction_ShowReference;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Optimization parametrics")]
        public static NorrorelFunctionPermission RecipeFunction_OptiParametrics;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Evaluation parametrics")]
        public static NorrorelFunctionPermission RecipeFunction_EvalParametrics;

        /// <summary>
        /// Compare recipe here, compare ingredient on Ingredient and the various compare reports
        /// are all separate entries.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Compare recipe")]
        public static NorrorelFunctionPermission RecipeFunction_CompareRecipe;

        /// <summary>
        /// Distinct from RecipeFunction_NutrientDeviationReport above. "Button - Deviation report"
        /// has no Nutrient segment.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Deviation report")]
        public static NorrorelFunctionPermission RecipeFunction_DeviationReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Production parameters")]
        public static NorrorelFunctionPermission RecipeFunction_ProductionParameters;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Post processing")]
        public static NorrorelFunctionPermission RecipeFunction_PostProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Multiple sites post processing")]
        public static NorrorelFunctionPermission RecipeFunction_MultipleSitesPostProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Label")]
        public static NorrorelFunctionPermission RecipeFunction_CreateLabel;

        /// <summary>
        /// Approve step, reject step and proceed appear only for Recipe. Batch approval is the
        /// separate RecipeFunction_BpWorkflowApprove.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Approve step")]
        public static NorrorelFunctionPermission RecipeFunction_ApproveStep;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Reject step")]
        public static NorrorelFunctionPermission RecipeFunction_RejectStep;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Proceed")]
        public static NorrorelFunctionPermission RecipeFunction_Proceed;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Compare prices")]
        public static NorrorelFunctionPermission RecipeFunction_Pricecomparison;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Compare prices - Add ingredient price list")]
        public static NorrorelFunctionPermission RecipeFunction_PricecomparisonPricelist;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Make all materials available")]
        public static NorrorelFunctionPermission RecipeFunction_MakeAllAvailable;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Make selected material available")]
        public static NorrorelFunctionPermission RecipeFunction_MakeMaterialAvailable;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Make selected material not available")]
        public static NorrorelFunctionPermission RecipeFunction_MakeMaterialUnAvailable;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Nutrient control")]
        public static NorrorelFunctionPermission RecipeFunction_NutrientControl;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - GHS - Classify")]
        public static NorrorelFunctionPermission RecipeFunction_Ghs_Classify;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Create sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_CreateRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Update sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_UpdateRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Create customer specific sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_CreateCustomerSpecificSubRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to new sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_MergeToNewSubRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to customer specific sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_MergeToCustomerSpecificSubRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Manage sub recipe(s) - Merge to existing sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_MergeToExistingSubRecipe;

        /// <summary>
        /// Recipe's batch processing children are spread over the rest of the Recipe entries, with
        /// non-batch entries between them. The text prefix, not the position, shows which entries
        /// belong to this one.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission RecipeFunction_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Refresh recipes")]
        public static NorrorelFunctionPermission RecipeFunction_BatchProcessingRefreshRecipes;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Parameter values")]
        public static NorrorelFunctionPermission RecipeFunction_BpParameterValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Production parameters")]
        public static NorrorelFunctionPermission RecipeFunction_BpProductionParameters;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission RecipeFunction_BpDetail;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Nutrient constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpNutrientConstraints;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Nutrient deviation")]
        public static NorrorelFunctionPermission RecipeFunction_BpNutrientDeviation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Composition")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeComposition;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Approve")]
        public static NorrorelFunctionPermission RecipeFunction_BpWorkflowApprove;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Calculate prices")]
        public static NorrorelFunctionPermission RecipeFunction_BpCalculatePrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Equations")]
        public static NorrorelFunctionPermission RecipeFunction_BpEquations;

        /// <summary>
        /// Batch remove and push framework are separate from the single-item
        /// RecipeFunction_PushFrameworkValues and RecipeFunction_PullFrameworkValues.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Remove framework")]
        public static NorrorelFunctionPermission RecipeFunction_BpRemoveFramework;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Push framework")]
        public static NorrorelFunctionPermission RecipeFunction_BpPushFramework;

        /// <summary>
        /// "Button - Batch processing - Copy to sites" is shared with RationFunction_BpCopyToSites.
        /// RecipeFunction_BpCopyToDimensions exists only for Recipe.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Copy to sites")]
        public static NorrorelFunctionPermission RecipeFunction_BpCopyToSites;

        /// <summary>
        /// Seven "Composition - ..." children of RecipeFunction_BpChangeComposition start here.
        /// Recipe adds "Add to sub recipes", "External constraints" and "Copy active product
        /// composition" to the four that Ration has.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Composition - Add materials")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionAddMaterials;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Composition - Add to sub recipes")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionAddToSubRecipes;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Composition - External constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionExternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Composition - Copy active product composition")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionCopyActiveProductComposition;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Composition - Material constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionMaterialConstraints;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Composition - Remove materials")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionRemoveMaterials;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Composition - Replace materials")]
        public static NorrorelFunctionPermission RecipeFunction_BpChangeCompositionReplaceMaterials;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Assign label")]
        public static NorrorelFunctionPermission RecipeFunction_BpAssignLabelSelections;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Item property - When used as sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_SetCompositionStateInc;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Export recipes")]
        public static NorrorelFunctionPermission RecipeFunction_ExportRecipes;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Import recipes")]
        public static NorrorelFunctionPermission RecipeFunction_ImportRecipes;

        /// <summary>
        /// Managing and ignoring a blocked recipe are two entries, the same manage/ignore split as
        /// the Ingredient lock entries.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Item property - Manage blocked recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ManageBlockedRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Item property - Ignore blocked recipe")]
        public static NorrorelFunctionPermission RecipeFunction_IgnoreBlockedRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Edit material")]
        public static NorrorelFunctionPermission RecipeFunction_EditMaterial;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Edit ingredient overlay")]
        public static NorrorelFunctionPermission RecipeFunction_EditIngredientOverlay;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Replace by ingredient")]
        public static NorrorelFunctionPermission RecipeFunction_ReplaceByIngredient;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Replace by recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ReplaceByRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Copy and add sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_CopyAndAddSubRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Copy and replace sub recipe")]
        public static NorrorelFunctionPermission RecipeFunction_CopyAndReplaceSubRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Add material(s) proportionally")]
        public static NorrorelFunctionPermission RecipeFunction_AddMaterialsProportionally;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Remove material(s) proportionally")]
        public static NorrorelFunctionPermission RecipeFunction_RemoveMaterialsProportionally;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Remove material(s)")]
        public static NorrorelFunctionPermission RecipeFunction_RemoveMaterial;

        /// <summary>
        /// A Recipe entry whose text targets rations. Ration has no matching copy-to-recipe entry.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Copy to ration")]
        public static NorrorelFunctionPermission RecipeFunction_CopyToRation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Show result parameters")]
        public static NorrorelFunctionPermission RecipeFunction_ShowResultParameters;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Item property - Manage lower and upper limits")]
        public static NorrorelFunctionPermission RecipeFunction_ManageLowerAndUpperLimits;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Item property - Manage nutrient targets")]
        public static NorrorelFunctionPermission RecipeFunction_ManageNutrientTargets;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Change state - Manual recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToManualRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Change state - Optimizable recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToOptimizableRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Change state - Fixed recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToFixedRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Change state including sub recipes - Manual recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToManualMultilevelRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Change state including sub recipes - Optimizable recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToOptimizableMultilevelRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Change state including sub recipes - Fixed recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ChangeToFixedMultilevelRecipe;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [RequiredFeature(nameof(Bestmix.Domain.NorrorelEnums.BestmixFeature.Price))]
        [DefaultTranslation("Item property - Show prices")]
        public static NorrorelFunctionPermission RecipeFunction_ShowPrices;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Push framework values")]
        public static NorrorelFunctionPermission RecipeFunction_PushFrameworkValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Pull framework values")]
        public static NorrorelFunctionPermission RecipeFunction_PullFrameworkValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Audit trail")]
        public static NorrorelFunctionPermission RecipeFunction_AuditTrail;

        /// <summary>
        /// "Button - Selections" appears only for Recipe. The "Tab - Selections" entries on other
        /// types are different texts.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Selections")]
        public static NorrorelFunctionPermission RecipeFunction_Selections;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Allow to update general and site prices for customer specific items")]
        public static NorrorelFunctionPermission RecipeFunction_UpdateGeneralAndSitePricesForCustomerItems;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Copy to dimensions")]
        public static NorrorelFunctionPermission RecipeFunction_BpCopyToDimensions;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Item property - Manage result parameters values")]
        public static NorrorelFunctionPermission RecipeFunction_ManageResultParameterValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Item property - Manage result parameters targets")]
        public static NorrorelFunctionPermission RecipeFunction_ManageResultParameterTargets;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Item property - Manage result parameters minimums and maximums")]
        public static NorrorelFunctionPermission RecipeFunction_ManageResultParameterMinMax;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Show details")]
        public static NorrorelFunctionPermission RecipeFunction_ShowDetails;

        /// <summary>
        /// Separate from the "Manage versions - Delete recipe and sub recipes" entry further down,
        /// which has its own field and text.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Delete with sub recipes")]
        public static NorrorelFunctionPermission RecipeFunction_DeleteWithSubRecipes;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Setting - Manage 'use for optimization'")]
        public static NorrorelFunctionPermission RecipeFunction_ManageUseForOptimization;

        /// <summary>
        /// Together with RecipeFunction_NutrientControl, these make three control buttons for
        /// Recipe. Ration and ProductionOrder have only the nutrient one.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Allergen control")]
        public static NorrorelFunctionPermission RecipeFunction_AllergenControl;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Claim control")]
        public static NorrorelFunctionPermission RecipeFunction_ClaimControl;

        /// <summary>
        /// The five "Manage versions" entries use two field name forms:
        /// RecipeFunction_ManageVersions_ for four of them and
        /// RecipeFunction_ManageVersionsDeleteRecipeAndSubRecipes for the last. References must
        /// match exactly.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Manage versions - Set as default")]
        public static NorrorelFunctionPermission RecipeFunction_ManageVersions_SetAsDefault;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Manage versions - Copy recipe to new version")]
        public static NorrorelFunctionPermission RecipeFunction_ManageVersions_CopyRecipeToNewVersion;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Manage versions - Copy recipe and sub recipes to new version")]
        public static NorrorelFunctionPermission RecipeFunction_ManageVersions_CopyRecipeAndSubRecipeToNewVersion;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Manage versions - Delete recipe")]
        public static NorrorelFunctionPermission RecipeFunction_ManageVersions_DeleteRecipes;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Manage versions - Delete recipe and sub recipes")]
        public static NorrorelFunctionPermission RecipeFunction_ManageVersionsDeleteRecipeAndSubRecipes;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Nutrient constraints - Import")]
        public static NorrorelFunctionPermission RecipeFunction_BPImportNutrientsFromExcel;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Label - Edit list of ingredients")]
        public static NorrorelFunctionPermission RecipeFunction_CreateLabelEditListOfIngredients;

        /// <summary>
        /// Parent text of the material and nutrient cost constraint entries that follow.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Cost constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpCostConstraints;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Cost constraints - Material cost constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpMaterialCostConstraints;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Batch processing - Cost constraints - Nutrient cost constraints")]
        public static NorrorelFunctionPermission RecipeFunction_BpNutrientCostConstraints;

        /// <summary>
        /// Recipe's "Button - Forecast" is separate from the ForecastList entries, which sit under
        /// their own domain type.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Forecast")]
        public static NorrorelFunctionPermission RecipeFunction_Forecast;
        
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Item property - Manage root min and root max")]
        public static NorrorelFunctionPermission RecipeFunction_ManageRootMinMax;

        /// <summary>
        /// The text has four segments: "Action", "Copy to existing", "Copy action" and "Recipe and
        /// update sub recipes". No other entry in the class shares its second segment.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Action - Copy to existing - Copy action - Recipe and update sub recipes")]
        public static NorrorelFunctionPermission RecipeFunction_ActionCopyToExistingRecipeAndUpdateSubRecipes;

        /// <summary>
        /// RecipeMultiblend has seven tab entries. Its batch processing texts say "Batch processing
        /// recipes" where other types say "Batch processing".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Tab - Recipes")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_Recipes;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Tab - Materials")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_Materials;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_Nutrients;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Tab - Consolidated external constraints")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_ConsolidatedExternalConstraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Tab - Consolidated materials")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_ConsolidatedMaterials;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Tab - Overview")]
        public static NorrorelFunctionPermission RecipeMultiblendEdit_Tab_Overview;

        /// <summary>
        /// "Button - Calculate sensitivity" appears only here.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Calculate sensitivity")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_CalculateSensitivity;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Optimize")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_Optimize;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Optimize with cost constraints")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_OptimizeWithCostConstraints;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Root optimization")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_RootOptimization;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Load results")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_LoadResults;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Material consumption report")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_MaterialConsumptionReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Recipe prices report")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_RecipePricesReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Load constraints")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_LoadConstraints;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Take snapshot")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_TakeSnapshot;

        /// <summary>
        /// The field name is just Export, while the text names multiblend projects.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Export multiblend projects")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_Export;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Site filter")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_SiteFilter;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Dimension filter")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_DimensionFilter;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Optimization parametrics")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_OptimizationParametrics;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Post processing")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_PostProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Calculate equation")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_CalculateEquation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Recipe item report")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_RecipeItemReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing;

        /// <summary>
        /// Parent text of the five "Composition - ..." entries that follow. RecipeMultiblend field
        /// names use BatchProcessing_ where Recipe uses Bp.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Batch processing recipes - Composition")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_Composition;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Batch processing recipes - Composition - Add materials")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_AddMaterial;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Batch processing recipes - Composition - Add to sub recipes")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_AddToSubRecipes;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Batch processing recipes - Composition - Replace materials")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_ReplaceMaterial;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Batch processing recipes - Composition - Remove materials")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_RemoveMaterial;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Batch processing recipes - Composition - Material constraints")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_MaterialConstraint;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Batch processing recipes - Nutrient constraints")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_BatchProcessing_NutrientConstraint;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Button - Compare snapshots - Clear snapshot")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_ClearSnapshot;

        /// <summary>
        /// These project-scoped availability actions have their own reset,
        /// RecipeMultiblendFunction_ResetAvailability. They are separate from
        /// RecipeFunction_MakeAllAvailable and its siblings.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Action - Make selected materials available for this project")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_MakeMaterialsAvailableForProject;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Action - Make selected materials not available for this project")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_MakeMaterialsNotAvailableForProject;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeMultiblend))]
        [DefaultTranslation("Action - Reset availability")]
        public static NorrorelFunctionPermission RecipeMultiblendFunction_ResetAvailability;

        /// <summary>
        /// The only entry for RecipePricelist.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipePricelist))]
        [DefaultTranslation("Tab - Prices")]
        public static NorrorelFunctionPermission RecipePricelist_TabPrices;

        /// <summary>
        /// nameof gives "Recipe", so this export is filed with the Recipe entries by type even
        /// though it sits after RecipePricelist_TabPrices in the source.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Recipe))]
        [DefaultTranslation("Button - Export recipe price lists")]
        public static NorrorelFunctionPermission RecipeFunction_ExportRecipePriceLists;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Tab - Recipes")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_Recipes;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Tab - Materials")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_Materials;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_Nutrients;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Tab - Overview")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_Overview;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Tab - Side by Side")]
        public static NorrorelFunctionPermission RecipeProjectEdit_Tab_SidebySide;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Button - Calculate equation")]
        public static NorrorelFunctionPermission RecipeProjectFunction_ProjectEquation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Button - Item report")]
        public static NorrorelFunctionPermission RecipeProjectFunction_ItemReport;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Button - Customer values")]
        public static NorrorelFunctionPermission RecipeProjectFunction_CustomerValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Button - Evaluation parametrics")]
        public static NorrorelFunctionPermission RecipeProjectFunction_EvalParametrics;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Button - Export recipe projects")]
        public static NorrorelFunctionPermission RecipeProjectFunction_ExportRecipeProjects;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Button - Site filter")]
        public static NorrorelFunctionPermission RecipeProjectFunction_SiteFilter;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.RecipeProject))]
        [DefaultTranslation("Button - Show result parameters")]
        public static NorrorelFunctionPermission RecipeProjectFunction_ShowResultParameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProjectTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission RecipeProjectTemplateEdit_Tab_ScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProjectTemplate))]
        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission RecipeProjectTemplateEdit_Tab_NutrientSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProjectTemplate))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RecipeProjectTemplateEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProjectTemplate))]
        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission RecipeProjectTemplateEdit_Tab_Reports;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeProjectTemplate))]
        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission RecipeProjectTemplateEdit_Tab_ExtraInformationOnTop;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Screen settings")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_ScreenSettings;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Nutrient selections")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_NutrientSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_Parameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Library")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_Library;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Reports")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_Reports;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Constraints")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_Constraints;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Extra information on top")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_ExtraInformationOnTop;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Additional nutritional information")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_NutritionalInfo;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Sub recipe templates")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_SubRecipeTemplates;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Allergen selections")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_AllergenSelections;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.RecipeTemplate))]
        [DefaultTranslation("Tab - Claim selections")]
        public static NorrorelFunctionPermission RecipeTemplateEdit_Tab_ClaimSelections;

        /// <summary>
        /// A Tab entry with no domain type. Every other Tab entry in the class passes one, so this
        /// tab alone is not tied to a BestmixDomainType member.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab)]
        [DefaultTranslation("Tab - Cross references")]
        public static NorrorelFunctionPermission RelationTableEdit_Tab_CrossReferences;

        /// <summary>
        /// ReportDefinition shares "Tab - Layout" with LabelDefinition and "Tab - Used items" with
        /// six other types.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ReportDefinition))]
        [DefaultTranslation("Tab - Layout")]
        public static NorrorelFunctionPermission ReportDefinition_TabLayout;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.ReportDefinition))]
        [DefaultTranslation("Tab - Used items")]
        public static NorrorelFunctionPermission ReportDefinition_TabUsedItems;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ReportDefinition))]
        [DefaultTranslation("Button - Export report definitions")]
        public static NorrorelFunctionPermission ReportDefinitionFunction_ExportReportDefinitions;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.ReportDefinition))]
        [DefaultTranslation("Button - Import report definitions")]
        public static NorrorelFunctionPermission ReportDefinitionFunction_ImportReportDefinitions;

        /// <summary>
        /// Sample field names mix the Sample_ and SampleFunction_ prefixes. Either way the category
        /// comes from the attribute.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Sample))]
        [DefaultTranslation("Item property - All authorized samples")]
        public static NorrorelFunctionPermission Sample_AllAuthorizedSamples;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Sample))]
        [DefaultTranslation("Tab - Analysis")]
        public static NorrorelFunctionPermission Sample_TabAnalysis;

        /// <summary>
        /// "Button - Sample processing" differs from IngredientFunction_SpBasis ("Button - Sample
        /// processing - Basis").
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Sample))]
        [DefaultTranslation("Button - Sample processing")]
        public static NorrorelFunctionPermission Sample_SampleProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Sample))]
        [DefaultTranslation("Button - Import samples")]
        public static NorrorelFunctionPermission Sample_ImportSamples;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Sample))]
        [DefaultTranslation("Button - Batch processing - Detail")]
        public static NorrorelFunctionPermission SampleFunction_BpDetail;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Sample))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission SampleFunction_BatchProcessing;

        /// <summary>
        /// SecurityRole has a batch processing entry and one child, "Functional".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.SecurityRole))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission SecurityRoleFunction_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.SecurityRole))]
        [DefaultTranslation("Button - Batch processing - Functional")]
        public static NorrorelFunctionPermission SecurityRoleFunction_BpFunctional;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Selection))]
        [DefaultTranslation("Tab - Selections")]
        public static NorrorelFunctionPermission Selection_TabSelections;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Selection))]
        [DefaultTranslation("Action - Create public item")]
        public static NorrorelFunctionPermission SelectionFunction_CreatePublicItem;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Site))]
        [DefaultTranslation("Tab - Contact info")]
        public static NorrorelFunctionPermission Site_TabContactInfo;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Site))]
        [DefaultTranslation("Tab - Assigned ingredients")]
        public static NorrorelFunctionPermission Site_AssignedIngredients;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Site))]
        [DefaultTranslation("Button - Site hierarchy")]
        public static NorrorelFunctionPermission Site_SiteHierarchy;

        /// <summary>
        /// Parent text of Site_ResetOverlays_Analysis and Site_ResetOverlays_Price.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Site))]
        [DefaultTranslation("Button - Reset overlays")]
        public static NorrorelFunctionPermission Site_ResetOverlays;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Site))]
        [DefaultTranslation("Button - Reset overlays - analysis")]
        public static NorrorelFunctionPermission Site_ResetOverlays_Analysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Site))]
        [DefaultTranslation("Button - Reset overlays - price")]
        public static NorrorelFunctionPermission Site_ResetOverlays_Price;

        /// <summary>
        /// The only text in the class beginning with "Filter -".
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.Site))]
        [DefaultTranslation("Filter - Option <All sites>")]
        public static NorrorelFunctionPermission Site_AllSitesFiltering;

        /// <summary>
        /// The Stocklist_ fields here and StockList_ImportStockLists below differ in case. C#
        /// identifiers are case sensitive, so each must be written exactly. The import entry also
        /// has no domain type, unlike the two tabs.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Stocklist))]
        [DefaultTranslation("Tab - Sites")]
        public static NorrorelFunctionPermission Stocklist_TabSites;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.Stocklist))]
        [DefaultTranslation("Tab - Stock")]
        public static NorrorelFunctionPermission Stocklist_TabStock;

        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Button - Import stock lists")]
        public static NorrorelFunctionPermission StockList_ImportStockLists;

        /// <summary>
        /// The only entry for TaskDefinition.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.TaskDefinition))]
        [DefaultTranslation("Action - Create public item")]
        public static NorrorelFunctionPermission TaskDefinitionFunction_CreatePublicItem;

        /// <summary>
        /// No domain type. The field name's TextLibrary prefix does not create one.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function)]
        [DefaultTranslation("Button - Import from ExESS")]
        public static NorrorelFunctionPermission TextLibraryFunction_ImportFromExess;

        /// <summary>
        /// UnitSystem has Parameters and Nutrients tabs and a batch processing entry with
        /// "Nutrient" and "Parameter" children.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.UnitSystem))]
        [DefaultTranslation("Tab - Parameters")]
        public static NorrorelFunctionPermission UnitSystem_TabParameters;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.UnitSystem))]
        [DefaultTranslation("Tab - Nutrients")]
        public static NorrorelFunctionPermission UnitSystem_TabNutrients;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UnitSystem))]
        [DefaultTranslation("Button - Batch processing")]
        public static NorrorelFunctionPermission UnitSystem_BatchProcessing;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UnitSystem))]
        [DefaultTranslation("Button - Batch processing - Nutrient")]
        public static NorrorelFunctionPermission UnitSystem_BpNutrient;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UnitSystem))]
        [DefaultTranslation("Button - Batch processing - Parameter")]
        public static NorrorelFunctionPermission UnitSystem_BpParameter;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.User))]
        [DefaultTranslation("Tab - Contact info")]
        public static NorrorelFunctionPermission User_TabContactInfo;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.User))]
        [DefaultTranslation("Tab - Security role")]
        public static NorrorelFunctionPermission User_TabSecurityRole;

        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.User))]
        [DefaultTranslation("Tab - Overview")]
        public static NorrorelFunctionPermission User_TabOverview;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.User))]
        [DefaultTranslation("Button - User in CalveTix")]
        public static NorrorelFunctionPermission User_UserInCalveTix;

        /// <summary>
        /// Every UserSetting entry is Function with a text starting "Setting -". Those under
        /// "Setting - User settings - ..." add the area (General, Recipe, Ration, Ingredient,
        /// Product, Ration project, Procision, Sample) as a third segment.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - Optimization settings")]
        public static NorrorelFunctionPermission UserSetting_OptimizationSettings;

        /// <summary>
        /// The field name says WhatsNew while the text says "Release notes". UserSetting_PatchNotes
        /// below is a different entry.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - Release notes")]
        public static NorrorelFunctionPermission UserSetting_WhatsNew;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - Documentation")]
        public static NorrorelFunctionPermission UserSetting_Documentation;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - Patch notes")]
        public static NorrorelFunctionPermission UserSetting_PatchNotes;

        /// <summary>
        /// The General group has eight entries, from general settings to hidden messages settings.
        /// InformationMessages_DoNotShowAgain near the top of the class is a separate entry.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - General - General settings")]
        public static NorrorelFunctionPermission UserSetting_General_GeneralSettings;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - General - Language")]
        public static NorrorelFunctionPermission UserSetting_General_Language;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - General - Working dataset")]
        public static NorrorelFunctionPermission UserSetting_General_WorkingDataset;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - General - Decimal settings")]
        public static NorrorelFunctionPermission UserSetting_General_DecimalSettings;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - General - Saving options for ingredient price lists")]
        public static NorrorelFunctionPermission UserSetting_General_SavingOptionsForIngredientPriceLists;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - General - Saving options for constraints")]
        public static NorrorelFunctionPermission UserSetting_General_SavingOptionsForConstraints;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - General - Color settings")]
        public static NorrorelFunctionPermission UserSetting_General_ColorSettings;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - General - Hidden messages settings")]
        public static NorrorelFunctionPermission UserSetting_General_HiddenMessagesSettings;

        /// <summary>
        /// "View parameters/composition/analysis" recurs for Recipe, Ration, Product and Procision.
        /// Recipe and Ration also get "Default constraint type ..." and "Equations" entries, while
        /// Procision has its own, differently worded default constraint type entry.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Recipe - View parameters/composition/analysis")]
        public static NorrorelFunctionPermission UserSetting_Recipe_ViewParametersCompositionAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Recipe - Default constraint type when adding materials in the composition")]
        public static NorrorelFunctionPermission UserSetting_Recipe_DefaultConstraintTypeWhenAddingMaterialsInTheComposition;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Recipe - Equations")]
        public static NorrorelFunctionPermission UserSetting_Recipe_Equations;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Recipe - Push / Pull framework")]
        public static NorrorelFunctionPermission UserSetting_Recipe_PushPullFramework;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Ration - View parameters/composition/analysis")]
        public static NorrorelFunctionPermission UserSetting_Ration_ViewParametersCompositionAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Ration - Default constraint type when adding materials in the composition")]
        public static NorrorelFunctionPermission UserSetting_Ration_DefaultConstraintTypeWhenAddingMaterialsInTheComposition;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Ration - Equations")]
        public static NorrorelFunctionPermission UserSetting_Ration_Equations;

        /// <summary>
        /// Worded like UserSetting_Sample_AnalysisValues except for the area segment.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Ingredient - Analysis values")]
        public static NorrorelFunctionPermission UserSetting_Ingredient_AnalysisValues;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Ingredient - Save as ingredient")]
        public static NorrorelFunctionPermission UserSetting_Ingredient_SaveAsIngredient;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Ingredient - Equations")]
        public static NorrorelFunctionPermission UserSetting_Ingredient_Equations;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Ingredient - Ingredient filter")]
        public static NorrorelFunctionPermission UserSetting_Ingredient_IngredientFilter;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Product - View parameters/composition/analysis")]
        public static NorrorelFunctionPermission UserSetting_Product_ViewParametersCompositionAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Ration project - Equations")]
        public static NorrorelFunctionPermission UserSetting_RationProject_Equations;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Procision - View parameters/composition/analysis")]
        public static NorrorelFunctionPermission UserSetting_Procision_ViewParametersCompositionAnalysis;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Procision - Default constraint type when adding materials to the Production order materials")]
        public static NorrorelFunctionPermission UserSetting_Procision_DefaultConstraintTypeForAddedPOMaterials;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Sample - Analysis values")]
        public static NorrorelFunctionPermission UserSetting_Sample_AnalysisValues;

        /// <summary>
        /// This setting entry under UserSetting is separate from the UserSettingsProfile domain
        /// type entries at the end of the class.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - User settings profile")]
        public static NorrorelFunctionPermission UserSetting_UserSettingsProfile;

        /// <summary>
        /// The Recipe and Ration snapshot settings are declared after the area groups, not inside
        /// them. The field name prefix, not the position, shows the area.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Recipe - Snapshot")]
        public static NorrorelFunctionPermission UserSetting_Recipe_Snapshot;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Recipe - Swing settings")]
        public static NorrorelFunctionPermission UserSetting_Recipe_SwingSettings;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Ration - Snapshot")]
        public static NorrorelFunctionPermission UserSetting_Ration_Snapshot;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Ration - CNCPS")]
        public static NorrorelFunctionPermission UserSetting_Ration_CNCPS;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSetting))]
        [DefaultTranslation("Setting - User settings - Product - Default tag folder")]
        public static NorrorelFunctionPermission UserSetting_Product_DefaultTagFolder;

        /// <summary>
        /// UserSettingsProfile has one tab and push and pull buttons. The pull entry is the last
        /// field in the class.
        /// </summary>
        [FunctionPermission(FunctionPermissionCategory.Tab, nameof(BestmixDomainType.UserSettingsProfile))]
        [DefaultTranslation("Tab - User settings")]
        public static NorrorelFunctionPermission UserSettingsProfile_TabUserSettings;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSettingsProfile))]
        [DefaultTranslation("Button - Push user settings")]
        public static NorrorelFunctionPermission UserSettingsProfile_PushUserSettings;

        [FunctionPermission(FunctionPermissionCategory.Function, nameof(BestmixDomainType.UserSettingsProfile))]
        [DefaultTranslation("Button - Pull user settings")]
        public static NorrorelFunctionPermission UserSettingsProfile_PullUserSettings;
    }
}
