/*
 * Declares the application's setting keys as public static fields typed as the base setting-key
 * class, one field per setting. Each field carries a DataType attribute, a DefaultTranslation
 * attribute and, for every BlobObject key, a BlobDataType attribute. DataType names the kind of
 * value as a string literal, DefaultTranslation gives a display label, and BlobDataType names the
 * type the blob's contents take. The class has no methods and no other logic, so the attributes
 * are the only per-key data, and code can only get at them through the field metadata, that is,
 * through reflection. Keys are grouped by area: general options, pricing, optimization, folder
 * templates, audit trail, reporting, then one block per external connector. Labels repeat across
 * groups, so the field name, not the label, tells one key from another.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.SyncSettings;
using System;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// The class derives from the base setting-key type, and its fields are also typed as the base
    /// type, so keys declared here and keys of the base can share parameters and collections typed
    /// as the base. Each field is static and has no initializer. The language sets each one to null
    /// until some code assigns it, so reading a field before then gives null, not an object
    /// carrying these attributes. The attributes belong to the field's metadata, not to whatever
    /// value the field later holds.
    /// </summary>
    public class BestmixApplicationSettingKey : NorrorelApplicationSettingKey
    {
        /// <summary>
        /// typeof inside BlobDataType takes a type name only. Name lookup therefore skips the
        /// same-named field declared just below and binds to a type called SystemSettings that is
        /// in scope, such as one from the imported Blobs namespaces. If the type is renamed, this
        /// line compiles only while some type of the old name is still in scope. The same applies
        /// to CodeSettingsDetails and EvaluationOptimizationSettings further down.
        /// </summary>
        [DataType("BlobObject")]
        [BlobDataType(typeof(SystemSettings))]
        [DefaultTranslation("System settings")]
        public static NorrorelApplicationSettingKey SystemSettings;

        /// <summary>
        /// DataType takes a plain string, so the compiler checks no spelling. A new key should copy
        /// one of the literals already used in this class: BlobObject, NumericInt, Numeric, Bool,
        /// Date, Text or SecureString. NumericInt is used for keys whose labels name an id, unit,
        /// language, count, period or cross reference. Numeric is used for weights, prices,
        /// percentages and tolerances.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("System nutrient dry matter")]
        public static NorrorelApplicationSettingKey SystemNutrientDryMatter;

        [DataType("NumericInt")]
        [DefaultTranslation("System nutrient moisture")]
        public static NorrorelApplicationSettingKey SystemNutrientMoisture;
        
        [DataType("NumericInt")]
        [DefaultTranslation("System nutrient density")]
        public static NorrorelApplicationSettingKey SystemNutrientDensity;
        
        /// <summary>
        /// Like the three system nutrient keys above, this one is NumericInt, but nothing in the
        /// class links it to them. Each is a separate field with its own stored value.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("External sum to use as ref")]
        public static NorrorelApplicationSettingKey ReferenceExternalConstraint;

        /// <summary>
        /// The Bool keys from here on each stand alone. This class expresses no dependency between
        /// switches, for example between recipe statuses and recipe versions, so enabling one sets
        /// nothing else.
        /// </summary>
        [DataType("Bool")]
        [DefaultTranslation("Enable recipe versions")]
        public static NorrorelApplicationSettingKey UseRecipeVersions;

        [DataType("Bool")]
        [DefaultTranslation("Enable statuses for recipes")]
        public static NorrorelApplicationSettingKey UseRecipeStatuses;

        [DataType("Bool")]
        [DefaultTranslation("Enable statuses for other items")]
        public static NorrorelApplicationSettingKey UseStatuses;
        
        [DataType("Bool")]
        [DefaultTranslation("Enable customer overview filter")]
        public static NorrorelApplicationSettingKey EnableCustomerOverViewFilter;

        [DataType("Bool")]
        [DefaultTranslation("Enable packaging")]
        public static NorrorelApplicationSettingKey EnablePackaging;

        [DataType("Bool")]
        [DefaultTranslation("Enable dimensions")]
        public static NorrorelApplicationSettingKey UseDimensions;

        [DataType("Bool")]
        [DefaultTranslation("Enable articles")]
        public static NorrorelApplicationSettingKey UseArticles;

        [DataType("Bool")]
        [DefaultTranslation("Enable premix")]
        public static NorrorelApplicationSettingKey UsePremix;

        [DataType("Bool")]
        [DefaultTranslation("Enable approval roles")]
        public static NorrorelApplicationSettingKey UseApprovalRoles;

        /// <summary>
        /// The from and till keys are two separate Date fields. Nothing in this declaration ties
        /// them together or orders them, so whoever changes one should also check the other.
        /// </summary>
        [DataType("Date")]
        [DefaultTranslation("Timeslot for maintenance from")]
        public static NorrorelApplicationSettingKey TimeslotForMaintenanceFrom;

        [DataType("Date")]
        [DefaultTranslation("Timeslot for maintenance till")]
        public static NorrorelApplicationSettingKey TimeslotForMaintenanceTill;

        /// <summary>
        /// All four solver keys are Text and hold free strings. The linear and non-linear options
        /// are kept in separate keys. The label of the linear options key is reused by another
        /// group's solver options key further down, so only the field name tells the two apart.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Singleblend solver")]
        public static NorrorelApplicationSettingKey SingleblendSolver;

        [DataType("Text")]
        [DefaultTranslation("Non-linear solver")]
        public static NorrorelApplicationSettingKey SingleblendNonLinearSolver;

        [DataType("Text")]
        [DefaultTranslation("Linear optimization solver options")]
        public static NorrorelApplicationSettingKey SingleblendOptimizationSolverOptions;

        [DataType("Text")]
        [DefaultTranslation("Non-linear optimization solver options")]
        public static NorrorelApplicationSettingKey SingleblendNonLinearOptimizationSolverOptions;

        [DataType("Bool")]
        [DefaultTranslation("Enable assigned ingredients")]
        public static NorrorelApplicationSettingKey UseAssignedIngredients;

        [DataType("Bool")]
        [DefaultTranslation("Apply site and customer permission when removing prices in a recipe or a ration")]
        public static NorrorelApplicationSettingKey CheckRightsUponRemovingPrices;

        [DataType("Bool")]
        [DefaultTranslation("Apply lower/upper limit during optimization")]
        public static NorrorelApplicationSettingKey ApplyLowerUpperLimitInOptimization;

        /// <summary>
        /// This key has the same label as the global reporting price weight unit key further down.
        /// They are separate fields with independent values, so changing one leaves the other
        /// unchanged.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Price weight unit")]
        public static NorrorelApplicationSettingKey EvaluationOptimizationPriceUnitWeight;

        /// <summary>
        /// This Bool and the NumericInt dimension key just below belong together by name only. The
        /// class keeps no link between them, so setting the switch does not fill in a dimension,
        /// and storing a dimension does not turn the switch on.
        /// </summary>
        [DataType("Bool")]
        [DefaultTranslation("Execute evaluation optimization when saving per dimension")]
        public static NorrorelApplicationSettingKey ExecuteEvaluationOptimizationWhenSavingPerDimension;

        [DataType("NumericInt")]
        [DefaultTranslation("Dimension")]
        public static NorrorelApplicationSettingKey ExecuteEvaluationOptimizationWhenSavingDimensionId;

        /// <summary>
        /// The four base unit keys (weight, currency, volume and other) are all NumericInt. Each
        /// stores a unit as a number, not as an object, and nothing here checks that the stored
        /// number matches the unit kind in the key's name.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Base unit weight")]
        public static NorrorelApplicationSettingKey BaseUnitWeight;

        [DataType("NumericInt")]
        [DefaultTranslation("Base unit currency")]
        public static NorrorelApplicationSettingKey BaseUnitCurrency;

        [DataType("NumericInt")]
        [DefaultTranslation("Base unit volume")]
        public static NorrorelApplicationSettingKey BaseUnitVolume;

        [DataType("NumericInt")]
        [DefaultTranslation("Base unit other")]
        public static NorrorelApplicationSettingKey BaseUnitOther;

        [DataType("NumericInt")]
        [DefaultTranslation("Default user settings profile")]
        public static NorrorelApplicationSettingKey DefaultUserSettingsProfile;

        /// <summary>
        /// BatchWeight is the first Numeric key in the class. It sits among NumericInt keys, so
        /// anyone copying a neighbouring declaration should check which of the two spellings fits
        /// the value.
        /// </summary>
        [DataType("Numeric")]
        [DefaultTranslation("Batch weight")]
        public static NorrorelApplicationSettingKey BatchWeight;

        [DataType("Bool")]
        [DefaultTranslation("Remove materials without permission from the composition")]
        public static NorrorelApplicationSettingKey RemoveFormulaMaterialsWithoutPermission;
        [DataType("Bool")]
        [DefaultTranslation("Save main constraints with sub recipes")]
        public static NorrorelApplicationSettingKey SaveMainConstraintsWithSubrecipe;

        /// <summary>
        /// This key is Text even though its label reads like a yes-or-no choice. Its stored value
        /// is a string, so reading it as a Bool would not match its declared type.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Including query results with empty values")]
        public static NorrorelApplicationSettingKey QueryEmptyValues;
        [DataType("Bool")]
        [DefaultTranslation("Enable compendium rules")]
        public static NorrorelApplicationSettingKey UseCompendiumRules;

        [DataType("Bool")]
        [DefaultTranslation("Export to word in non-compatibility mode")]
        public static NorrorelApplicationSettingKey ExportToWordInNonCompatibilityMode;

        /// <summary>
        /// The iteration count is NumericInt. Nothing here sets a range, so a lower or upper limit
        /// on the count is not part of this declaration.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Number of iterations allowed")]
        public static NorrorelApplicationSettingKey AllowedCostConstraintOptimizationIterations;


        /// <summary>
        /// The price SaveAs keys are Text, not Bool, even though their labels begin with "If". The
        /// recipe key and the ration key in each pair share the same label, so a lookup by label
        /// alone cannot tell them apart, and code should refer to the fields by name.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("If customer prices can be modified")]
        public static NorrorelApplicationSettingKey RecipePriceCustomerSaveAs;

        [DataType("Text")]
        [DefaultTranslation("If site prices can be modified")]
        public static NorrorelApplicationSettingKey RecipePriceSiteSaveAs;
        

        [DataType("Text")]
        [DefaultTranslation("If customer prices can be modified")]
        public static NorrorelApplicationSettingKey RationPriceCustomerSaveAs;

        [DataType("Text")]
        [DefaultTranslation("If site prices can be modified")]
        public static NorrorelApplicationSettingKey RationPriceSiteSaveAs;
        
        /// <summary>
        /// The ingredient analysis SaveAs pair follows the same Text pattern as the price keys,
        /// split into a site key and a customer key.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("If site specific analysis can be modified")]
        public static NorrorelApplicationSettingKey IngredientAnalysisSiteSaveAs;

        [DataType("Text")]
        [DefaultTranslation("If customer specific analysis can be modified")]
        public static NorrorelApplicationSettingKey IngredientAnalysisCustomerSaveAs;

        [DataType("Bool")]
        [DefaultTranslation("If ingredient descriptions can be updated")]
        public static NorrorelApplicationSettingKey UpdateIngredientDecriptions;
        
        /// <summary>
        /// This Bool covers ingredients. The matching switch for recipes is declared later as its
        /// own key with its own label, and the two are set independently.
        /// </summary>
        [DataType("Bool")]
        [DefaultTranslation("Ingredients default available when creating a new one")]
        public static NorrorelApplicationSettingKey IngredientsDefaultSiteAvailability;

        [DataType("Bool")]
        [DefaultTranslation("Use fixed costs")]
        public static NorrorelApplicationSettingKey UseFixedCosts;

        /// <summary>
        /// The recipe missing-price group has three keys: an Ask switch (Bool), an Action (Text)
        /// and a fallback Price (Numeric). The ration group below repeats all three labels and the
        /// same types, so the Recipe and Ration prefixes are the only difference.
        /// </summary>
        [DataType("Bool")]
        [DefaultTranslation("Ask price if ingredient price is missing")]
        public static NorrorelApplicationSettingKey RecipeNoIngredientPriceAsk;
        
        [DataType("Text")]
        [DefaultTranslation("If no ingredient price")]
        public static NorrorelApplicationSettingKey RecipeNoIngredientPriceAction;

        [DataType("Numeric")]
        [DefaultTranslation("Price if ingredient price is missing")]
        public static NorrorelApplicationSettingKey RecipeNoIngredientPricePrice;

        /// <summary>
        /// The ration trio matches the recipe trio type for type. Changing the types in one trio
        /// does not touch the other, so compare them whenever the two must stay alike.
        /// </summary>
        [DataType("Bool")]
        [DefaultTranslation("Ask price if ingredient price is missing")]
        public static NorrorelApplicationSettingKey RationNoIngredientPriceAsk;
        
        [DataType("Text")]
        [DefaultTranslation("If no ingredient price")]
        public static NorrorelApplicationSettingKey RationNoIngredientPriceAction;

        [DataType("Numeric")]
        [DefaultTranslation("Price if ingredient price is missing")]
        public static NorrorelApplicationSettingKey RationNoIngredientPricePrice;
        
        /// <summary>
        /// The threshold, max capacity and rounding factor switches come in recipe and ration
        /// pairs, and each pair shares one label. The two members of a pair are not always next to
        /// each other: threshold and capacity come first for both, then rounding. Search by the
        /// name suffix to find a key's twin.
        /// </summary>
        [DataType("Bool")]
        [DefaultTranslation("Use material threshold for integer optimization")]
        public static NorrorelApplicationSettingKey RecipeUseThresholdAsProductionMinimum;
        
        [DataType("Bool")]
        [DefaultTranslation("Use material max capacity for optimization")]
        public static NorrorelApplicationSettingKey RecipeUseMaterialMaxCapacityForOptimization;

        [DataType("Bool")]
        [DefaultTranslation("Use material threshold for integer optimization")]
        public static NorrorelApplicationSettingKey RationUseThresholdAsProductionMinimum;
        
        [DataType("Bool")]
        [DefaultTranslation("Use material max capacity for optimization")]
        public static NorrorelApplicationSettingKey RationUseMaterialMaxCapacityForOptimization;

        [DataType("Bool")]
        [DefaultTranslation("Use material rounding factor for integer optimization")]
        public static NorrorelApplicationSettingKey RecipeUseRoundingFactorAsStepValue;

        [DataType("Bool")]
        [DefaultTranslation("Use material rounding factor for integer optimization")]
        public static NorrorelApplicationSettingKey RationUseRoundingFactorAsStepValue;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey CompoundRecipeApplyIngAvailability;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey CompoundRecipeReportIngAvailability;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey RecipeCalculateSupplySumRatio;

        [DataType("Bool")]
        [DefaultTranslation("Recipes default available when creating a new one")]
        public static NorrorelApplicationSettingKey RecipesDefaultSiteAvailability;

        [DataType("Bool")]
        [DefaultTranslation("Set general sub recipes unavailable in customer specific recipes")]
        public static NorrorelApplicationSettingKey GeneralSubRecipesUnavailableInCustomerRecipes;

        /// <summary>
        /// Seven keys use FolderDefaultTemplates as their blob type: recipe, ration, recipe
        /// project, ration project, customer, ingredient and product master. A change to that type
        /// changes the stored shape of all seven settings at once, while each key keeps its own
        /// contents.
        /// </summary>
        [DataType("BlobObject")]
        [BlobDataType(typeof(FolderDefaultTemplates))]
        [DefaultTranslation("Synchronisation recipe template")]
        public static NorrorelApplicationSettingKey RecipeFoldersDefaultTemplate;

        /// <summary>
        /// The underscore is part of the field's identifier. Any code that refers to a key by its
        /// field name as a string has to match this spelling exactly, and the same goes for the
        /// underscored evaluation optimization keys near the end.
        /// </summary>
        [DataType("BlobObject")]
        [BlobDataType(typeof(ProductMasterDetailSettings))]
        [DefaultTranslation("Product - Product master details")]
        public static NorrorelApplicationSettingKey Product_ProductMasterDetails;
        
        [DataType("Text")]
        [DefaultTranslation("Reference recipe type")]
        public static NorrorelApplicationSettingKey ReferenceRecipeType;

        [DataType("Text")]
        [DefaultTranslation("Copy framework link")]
        public static NorrorelApplicationSettingKey CopyFrameworkLink;

        /// <summary>
        /// This status key is Text, so the minimal status is held as a string. The approval status
        /// key further down is also Text and is stored separately.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Minimal optimization status for post processing")]
        public static NorrorelApplicationSettingKey PostProcessingMinimalOptimizationStatus;

        [DataType("Text")]
        [DefaultTranslation("Sorting order products in the post processing")]
        public static NorrorelApplicationSettingKey PostProcessingSortingOrder;

        [DataType("Numeric")]
        [DefaultTranslation("Recipe minimum difference percentage")]
        public static NorrorelApplicationSettingKey RecipeMinimumDifferencePerc;
        
        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey AbsoluteRationApplyIngAvailability;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey RationCalculateSupplySumRatio;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey AbsoluteRationReportIngAvailability;

        /// <summary>
        /// The ration template uses the same blob type as the recipe template. Values of both keys
        /// therefore have one shape, but their contents are stored independently.
        /// </summary>
        [DataType("BlobObject")]
        [BlobDataType(typeof(FolderDefaultTemplates))]
        [DefaultTranslation("Synchronisation ration template")]
        public static NorrorelApplicationSettingKey RationFoldersDefaultTemplate;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey RationAllowSuboptimalDM;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey RationCalculateConstraintsForSubrecipes;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey RationUseSubRecipeOverlayPriceDuringOptimization;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey RationOverwriteLowerUpperLimitWhenUpdatingConcentrate;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey RationAddCostConcentrateToRecipeFromRation;

        [DataType("BlobObject")]
        [BlobDataType(typeof(FolderDefaultTemplates))]
        [DefaultTranslation("Synchronisation recipe project template")]
        public static NorrorelApplicationSettingKey RecipeProjectFoldersDefaultTemplate;

        [DataType("BlobObject")]
        [BlobDataType(typeof(FolderDefaultTemplates))]
        [DefaultTranslation("Synchronisation ration project template")]
        public static NorrorelApplicationSettingKey RationProjectFoldersDefaultTemplate;

        [DataType("BlobObject")]
        [BlobDataType(typeof(FolderDefaultTemplates))]
        [DefaultTranslation("Synchronisation customer template")]
        public static NorrorelApplicationSettingKey CustomerFoldersDefaultTemplate;

        [DataType("BlobObject")]
        [BlobDataType(typeof(FolderDefaultTemplates))]
        [DefaultTranslation("Synchronisation ingredient template")]
        public static NorrorelApplicationSettingKey IngredientFoldersDefaultTemplate;

        /// <summary>
        /// This output language and unit system pair is its own setting. Global reporting has a
        /// separate language and unit system pair, and several connector blocks have their own unit
        /// system keys, so none of them share values through this class.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Output language")]
        public static NorrorelApplicationSettingKey CalculateIngredientOutputLanguage;

        [DataType("NumericInt")]
        [DefaultTranslation("Output unit system")]
        public static NorrorelApplicationSettingKey CalculateIngredientOutputUnitSystem;

        /// <summary>
        /// This switch and the start value below are a Bool and a NumericInt with no link in this
        /// class. Nothing here bounds the start value, so a negative or zero number is not rejected
        /// by the declaration.
        /// </summary>
        [DataType("Bool")]
        [DefaultTranslation("Automatically create product master when creating recipe")]
        public static NorrorelApplicationSettingKey AutomaticallyCreateProductMaster;

        [DataType("NumericInt")]
        [DefaultTranslation("Start numbering")]
        public static NorrorelApplicationSettingKey ProductVersionStartValue;

        /// <summary>
        /// The tag switch is a Bool, and the default tag folder below is a NumericInt folder id,
        /// not a folder object. The two are set independently.
        /// </summary>
        [DataType("Bool")]
        [DefaultTranslation("Use tags")]
        public static NorrorelApplicationSettingKey UseTags;

        [DataType("NumericInt")]
        [DefaultTranslation("Default product tag folder")]
        public static NorrorelApplicationSettingKey DefaultProductTagFolderId;

        [DataType("BlobObject")]
        [BlobDataType(typeof(FolderDefaultTemplates))]
        [DefaultTranslation("Synchronisation product master template")]
        public static NorrorelApplicationSettingKey ProductMasterFoldersDefaultTemplate;

        /// <summary>
        /// The ingredient, recipe and production order audit trail blocks each open with a
        /// NumericInt keep period and an Ask reason Bool, followed by Bool switches per area.
        /// Labels such as "Analysis values", "Parameters", "Claims" and "Production parameters"
        /// repeat between blocks, so the prefix decides which block a key belongs to.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Keep audit trail information for")]
        public static NorrorelApplicationSettingKey IngredientAuditTrailKeepInformationFor;

        [DataType("Bool")]
        [DefaultTranslation("Ask reason for change")]
        public static NorrorelApplicationSettingKey IngredientAuditTrailAskReasonForChange;
        
        [DataType("Bool")]
        [DefaultTranslation("Analysis values")]
        public static NorrorelApplicationSettingKey IngredientAuditTrailAnalysisValues;
        
        [DataType("Bool")]
        [DefaultTranslation("Parameters")]
        public static NorrorelApplicationSettingKey IngredientAuditTrailParameters;
        
        [DataType("Bool")]
        [DefaultTranslation("Allergen values")]
        public static NorrorelApplicationSettingKey IngredientAuditTrailAllergenValues;

        [DataType("Bool")]
        [DefaultTranslation("Production parameters")]
        public static NorrorelApplicationSettingKey IngredientAuditTrailProductionParameters;
        
        [DataType("Bool")]
        [DefaultTranslation("Claims")]
        public static NorrorelApplicationSettingKey IngredientAuditTrailClaimValues;
        
        [DataType("Bool")]
        [DefaultTranslation("Declaration")]
        public static NorrorelApplicationSettingKey IngredientAuditTrailDeclarationValues;

        [DataType("NumericInt")]
        [DefaultTranslation("Keep audit trail information for")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailKeepInformationFor;

        [DataType("Bool")]
        [DefaultTranslation("Ask reason for change")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailAskReasonForChange;

        [DataType("Bool")]
        [DefaultTranslation("General information")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailGeneralInformation;
        
        [DataType("Bool")]
        [DefaultTranslation("Include audit trail information of sub recipes")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailIncludeSubRecipes;
        
        [DataType("Bool")]
        [DefaultTranslation("Settings Information")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailParameterSettings;

        [DataType("Bool")]
        [DefaultTranslation("Material constraints")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailMaterialConstraints;

        [DataType("Bool")]
        [DefaultTranslation("Analysis values")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailAnalysisValues;
        
        /// <summary>
        /// This key is NumericInt among Bool switches. It holds a reference number, not a flag, so
        /// code that reads the recipe audit switches as Bools has to handle this one separately.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Nutrient selection table")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailNutrientSelectionTable;
        

        [DataType("Bool")]
        [DefaultTranslation("Nutrient constraints")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailNutrientConstraints;
        
        [DataType("Bool")]
        [DefaultTranslation("Parameters")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailParameters;
        
        [DataType("Bool")]
        [DefaultTranslation("Allergens")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailAllergens;

        [DataType("Bool")]
        [DefaultTranslation("Claims")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailClaims;
        
        [DataType("Bool")]
        [DefaultTranslation("Declaration")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailDeclaration;

        [DataType("Bool")]
        [DefaultTranslation("Production parameters")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailProductionParameters;

        [DataType("Bool")]
        [DefaultTranslation("Composition")]
        public static NorrorelApplicationSettingKey RecipeAuditTrailComposition;

        /// <summary>
        /// The production order block follows the same opening pattern as the other two audit
        /// blocks, then has its own set of Bool switches for constraints and extra materials.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Keep audit trail information for")]
        public static NorrorelApplicationSettingKey ProductionOrderAuditTrailKeepInformationFor;

        [DataType("Bool")]
        [DefaultTranslation("Ask reason for change")]
        public static NorrorelApplicationSettingKey ProductionOrderAuditTrailAskReasonForChange;

        [DataType("Bool")]
        [DefaultTranslation("Material constraints")]
        public static NorrorelApplicationSettingKey ProductionOrderAuditTrailMaterialConstraints;
        
        [DataType("Bool")]
        [DefaultTranslation("Nutrient constraints")]
        public static NorrorelApplicationSettingKey ProductionOrderAuditTrailNutrientConstraints;
        
        [DataType("Bool")]
        [DefaultTranslation("Exclude extra materials/Use")]
        public static NorrorelApplicationSettingKey ProductionOrderAuditTrailExcludeExtraMaterials;

        /// <summary>
        /// The four global reporting keys are all NumericInt: language, unit system, consumption
        /// weight unit and price weight unit. Each stores a number, not a language or unit object.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Language")]
        public static NorrorelApplicationSettingKey GlobalReportingLanguage;

        [DataType("NumericInt")]
        [DefaultTranslation("Unit System")]
        public static NorrorelApplicationSettingKey GlobalReportingUnitSystem;

        [DataType("NumericInt")]
        [DefaultTranslation("Consumption weight unit")]
        public static NorrorelApplicationSettingKey GlobalReportingConsumptionWeightUnit;

        [DataType("NumericInt")]
        [DefaultTranslation("Price weight unit")]
        public static NorrorelApplicationSettingKey GlobalReportingPriceWeightUnit;

        /// <summary>
        /// This first connector block has a URL, an API user and an API key, all Text. The later
        /// connector blocks broadly follow the pattern of an address or environment key, then
        /// identifying or credential keys, sometimes a blob of cross-reference table selections,
        /// then NumericInt cross-reference keys.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("URL MySFR connector")]
        public static NorrorelApplicationSettingKey MySfrConnectorUrl;

        [DataType("Text")]
        [DefaultTranslation("API User")]
        public static NorrorelApplicationSettingKey MySfrConnectorApiUser;

        [DataType("Text")]
        [DefaultTranslation("API Key")]
        public static NorrorelApplicationSettingKey MySfrConnectorApiKey;

        [DataType("Text")]
        [DefaultTranslation("URL MyAFZ connector")]
        public static NorrorelApplicationSettingKey MyAfzConnectorUrl;

        [DataType("Text")]
        [DefaultTranslation("MyAFZ API Tenant GUID")]
        public static NorrorelApplicationSettingKey MyAfzConnectorApiTenantGuid;

        /// <summary>
        /// This token key is typed SecureString. That spelling appears here and on the matching
        /// token key in the next connector block, and nowhere else in the class.
        /// </summary>
        [DataType("SecureString")]
        [DefaultTranslation("MyAFZ API PAT")]
        public static NorrorelApplicationSettingKey MyAfzConnectorApiPersonalAccessToken;

        /// <summary>
        /// Six connector blocks each declare their own ConnectorCrossReferenceTableSelections blob
        /// key. Because the fields are distinct, no two connectors share one stored selection
        /// through this class.
        /// </summary>
        [DataType("BlobObject")]
        [BlobDataType(typeof(ConnectorCrossReferenceTableSelections))]
        [DefaultTranslation("MyAFZ Cross Reference Tables")]
        public static NorrorelApplicationSettingKey MyAfzConnectorCrossReferenceTables;

        /// <summary>
        /// Each cross-reference key is NumericInt and holds a number that refers to a cross
        /// reference. This block has one such key for each entity kind: ingredient, customer, site,
        /// nutrient and unit.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("MyAFZ ingredient cross reference")]
        public static NorrorelApplicationSettingKey MyAfzIngredientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyAFZ customer cross reference")]
        public static NorrorelApplicationSettingKey MyAfzCustomerCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyAFZ site cross reference")]
        public static NorrorelApplicationSettingKey MyAfzSiteCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyAFZ nutrient cross reference")]
        public static NorrorelApplicationSettingKey MyAfzNutrientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyAFZ unit cross reference")]
        public static NorrorelApplicationSettingKey MyAfzUnitCrossReference;

        /// <summary>
        /// This block matches the previous one key for key, with the same data types, and the token
        /// key is again SecureString. Compare the two blocks when changing either one.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("URL MyCVB connector")]
        public static NorrorelApplicationSettingKey MyCvbConnectorUrl;

        [DataType("Text")]
        [DefaultTranslation("MyCVB API tenant GUID")]
        public static NorrorelApplicationSettingKey MyCvbConnectorApiTenantGuid;

        [DataType("SecureString")]
        [DefaultTranslation("MyCVB API PAT")]
        public static NorrorelApplicationSettingKey MyCvbConnectorApiPersonalAccessToken;

        [DataType("BlobObject")]
        [BlobDataType(typeof(ConnectorCrossReferenceTableSelections))]
        [DefaultTranslation("MyCVB Cross Reference Tables")]
        public static NorrorelApplicationSettingKey MyCvbConnectorCrossReferenceTables;

        [DataType("NumericInt")]
        [DefaultTranslation("MyCVB ingredient cross reference")]
        public static NorrorelApplicationSettingKey MyCvbIngredientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyCVB customer cross reference")]
        public static NorrorelApplicationSettingKey MyCvbCustomerCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyCVB site cross reference")]
        public static NorrorelApplicationSettingKey MyCvbSiteCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyCVB nutrient cross reference")]
        public static NorrorelApplicationSettingKey MyCvbNutrientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyCVB unit cross reference")]
        public static NorrorelApplicationSettingKey MyCvbUnitCrossReference;

        /// <summary>
        /// This block has a Text URL, API user and API key, then a cross-reference tables blob,
        /// followed by two NumericInt keys.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("URL MyLivestock connector")]
        public static NorrorelApplicationSettingKey MyLivestockConnectorUrl;

        [DataType("Text")]
        [DefaultTranslation("API User")]
        public static NorrorelApplicationSettingKey MyLivestockConnectorApiUser;

        [DataType("Text")]
        [DefaultTranslation("API Key")]
        public static NorrorelApplicationSettingKey MyLivestockConnectorApiKey;

        [DataType("BlobObject")]
        [BlobDataType(typeof(ConnectorCrossReferenceTableSelections))]
        [DefaultTranslation("MyLivestock Cross Reference Tables")]
        public static NorrorelApplicationSettingKey MyLivestockConnectorCrossReferenceTables;

        [DataType("NumericInt")]
        [DefaultTranslation("MyLivestock parameter cross reference")]
        public static NorrorelApplicationSettingKey MyLivestockParameterCrossReference;

        /// <summary>
        /// This NumericInt key stores a parameter reference, not a cross reference, although it
        /// sits right after the parameter cross-reference key.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("MyLivestock API parameter")]
        public static NorrorelApplicationSettingKey MyLivestockApiParameter;

        /// <summary>
        /// This block starts with a Text environment key instead of a URL, then a Text API key, a
        /// tables blob and NumericInt cross references.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("MyFeedPrint environment")]
        public static NorrorelApplicationSettingKey MyFeedPrintEnvironment;

        [DataType("Text")]
        [DefaultTranslation("Api key")]
        public static NorrorelApplicationSettingKey MyFeedPrintConnectorApiKey;

        [DataType("BlobObject")]
        [BlobDataType(typeof(ConnectorCrossReferenceTableSelections))]
        [DefaultTranslation("MyFeedPrint Cross Reference Tables")]
        public static NorrorelApplicationSettingKey MyFeedPrintCrossReferenceTables;

        [DataType("NumericInt")]
        [DefaultTranslation("MyFeedPrint ingredient cross reference")]
        public static NorrorelApplicationSettingKey MyFeedPrintIngredientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyFeedPrint origin cross reference")]
        public static NorrorelApplicationSettingKey MyFeedPrintOriginCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyFeedPrint site cross reference")]
        public static NorrorelApplicationSettingKey MyFeedPrintSiteCrossReference;

        /// <summary>
        /// This connector's unit system key is independent of the global reporting unit system.
        /// Each connector block that has a unit system keeps its own.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("MyFeedPrint unit system")]
        public static NorrorelApplicationSettingKey MyFeedPrintUnitSystem;

        [DataType("NumericInt")]
        [DefaultTranslation("MyFeedPrint input nutrient cross reference")]
        public static NorrorelApplicationSettingKey MyFeedPrintInputNutrientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("MyFeedPrint result nutrient cross reference")]
        public static NorrorelApplicationSettingKey MyFeedPrintResultNutrientCrossReference;

        /// <summary>
        /// The GHS version is Text, and the folder for new texts is a NumericInt folder id.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("URL ExESS connector")]
        public static NorrorelApplicationSettingKey ExESSConnectorUrl;

        [DataType("Text")]
        [DefaultTranslation("GHS Version")]
        public static NorrorelApplicationSettingKey ExESSConnectorGHSVersion;

        [DataType("NumericInt")]
        [DefaultTranslation("Folder for new texts")]
        public static NorrorelApplicationSettingKey ExESSConnectorFolderForText;

        [DataType("BlobObject")]
        [BlobDataType(typeof(ConnectorCrossReferenceTableSelections))]
        [DefaultTranslation("ExESS Cross Reference Tables")]
        public static NorrorelApplicationSettingKey ExESSConnectorCrossReferenceTables;

        [DataType("NumericInt")]
        [DefaultTranslation("ExESS ingredient cross reference")]
        public static NorrorelApplicationSettingKey ExESSIngredientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("ExESS recipe cross reference")]
        public static NorrorelApplicationSettingKey ExESSRecipeCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("ExESS product master cross reference")]
        public static NorrorelApplicationSettingKey ExESSProductMasterCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("ExESS language cross reference")]
        public static NorrorelApplicationSettingKey ExESSLanguageCrossReference;

        /// <summary>
        /// This is the only Bool in its connector block. It sits among NumericInt cross references
        /// and is read as a switch, not a reference.
        /// </summary>
        [DataType("Bool")]
        [DefaultTranslation("ExESS use prefixes for ingredient")]
        public static NorrorelApplicationSettingKey ExESSUsePrefixesForIngredient;

        /// <summary>
        /// This key stands alone between connector blocks. It stores a configuration as a
        /// NumericInt reference.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Default configuration for import samples")]
        public static NorrorelApplicationSettingKey ImportSamplesDefaultConfiguration;

        /// <summary>
        /// This block starts with two Text keys, an environment and an organization id. No URL or
        /// credential key for it is declared in this class.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("CalveTix environment")]
        public static NorrorelApplicationSettingKey CalveTixEnvironment;

        [DataType("Text")]
        [DefaultTranslation("Organization ID")]
        public static NorrorelApplicationSettingKey CalveTixOrganizationId;

        /// <summary>
        /// CalveTix, Sustell, DairySim and the other connectors each repeat labels such as
        /// "Ingredient cross reference". The field prefix is what ties a key to its service.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Ingredient cross reference")]
        public static NorrorelApplicationSettingKey CalveTixIngredientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("CalveTix unit system")]
        public static NorrorelApplicationSettingKey CalveTixUnitSystem;

        [DataType("NumericInt")]
        [DefaultTranslation("Input parameter cross reference")]
        public static NorrorelApplicationSettingKey CalveTixInputParameterCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Recipe/ration parameter cross reference")]
        public static NorrorelApplicationSettingKey CalveTixInputRecipeRationParameterCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Life cycle stage parameter cross reference")]
        public static NorrorelApplicationSettingKey CalveTixLifeCycleStageParameterCrossReference;

        /// <summary>
        /// This key and the cross-reference key above are both NumericInt. One names a parameter
        /// and the other a parameter cross reference, so they hold different references.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Life cycle stage parameter")]
        public static NorrorelApplicationSettingKey CalveTixLifeCycleStageParameter;

        [DataType("NumericInt")]
        [DefaultTranslation("Result parameter cross reference")]
        public static NorrorelApplicationSettingKey CalveTixResultParameterCrossReference;

        /// <summary>
        /// Like the previous block, this one opens with Text keys for environment and customer id,
        /// then lists NumericInt references.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Sustell environment")]
        public static NorrorelApplicationSettingKey SustellEnvironment;

        [DataType("Text")]
        [DefaultTranslation("Customer Id")]
        public static NorrorelApplicationSettingKey SustellCustomerId;

        [DataType("NumericInt")]
        [DefaultTranslation("Ingredient cross reference")]
        public static NorrorelApplicationSettingKey SustellIngredientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Nutrient cross reference")]
        public static NorrorelApplicationSettingKey SustellNutrientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Origin cross reference")]
        public static NorrorelApplicationSettingKey SustellOriginCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Animal type cross reference")]
        public static NorrorelApplicationSettingKey SustellAnimalTypeCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Sustell unit system")]
        public static NorrorelApplicationSettingKey SustellUnitSystem;

        [DataType("NumericInt")]
        [DefaultTranslation("Input parameter cross reference")]
        public static NorrorelApplicationSettingKey SustellInputParameterCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Result parameter cross reference")]
        public static NorrorelApplicationSettingKey SustellResultParameterCrossReference;

        /// <summary>
        /// This block has four keys in all: a Text environment, a nutrient cross reference, a
        /// library item and a unit system. It declares no URL or credential keys here.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("UpH prediction environment")]
        public static NorrorelApplicationSettingKey UpHPredictionEnvironment;

        [DataType("NumericInt")]
        [DefaultTranslation("Nutrient cross reference")]
        public static NorrorelApplicationSettingKey UpHPredictionNutrientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("UpH prediction library item")]
        public static NorrorelApplicationSettingKey UpHPredictionLibraryItem;

        [DataType("NumericInt")]
        [DefaultTranslation("UpH unit system")]
        public static NorrorelApplicationSettingKey UpHPredictionUnitSystem;

        /// <summary>
        /// This block's first six keys are all Text: connector URL, authenticator URL, API key,
        /// company key, client id and client secret. Each is a separate string.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("DairySim URL connector")]
        public static NorrorelApplicationSettingKey DairySimURLConnector;

        [DataType("Text")]
        [DefaultTranslation("DairySim URL authenticator")]
        public static NorrorelApplicationSettingKey DairySimURLAuthenticator;

        [DataType("Text")]
        [DefaultTranslation("DairySim API key")]
        public static NorrorelApplicationSettingKey DairySimAPIKey;

        [DataType("Text")]
        [DefaultTranslation("DairySim Company key")]
        public static NorrorelApplicationSettingKey DairySimCompanyKey;

        [DataType("Text")]
        [DefaultTranslation("DairySim Client id")]
        public static NorrorelApplicationSettingKey DairySimClientId;

        [DataType("Text")]
        [DefaultTranslation("DairySim Client secret")]
        public static NorrorelApplicationSettingKey DairySimClientSecret;

        [DataType("BlobObject")]
        [BlobDataType(typeof(ConnectorCrossReferenceTableSelections))]
        [DefaultTranslation("DairySim Cross Reference Tables")]
        public static NorrorelApplicationSettingKey DairySimConnectorCrossReferenceTables;

        [DataType("NumericInt")]
        [DefaultTranslation("Customer cross reference")]
        public static NorrorelApplicationSettingKey DairySimCustomerCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Ingredient cross reference")]
        public static NorrorelApplicationSettingKey DairySimCoefficientSetCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Language cross reference")]
        public static NorrorelApplicationSettingKey DairySimLanguageCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Nutrient cross reference")]
        public static NorrorelApplicationSettingKey DairySimNutrientCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Input parameter cross reference")]
        public static NorrorelApplicationSettingKey DairySimInputParameterCrossReference;

        [DataType("NumericInt")]
        [DefaultTranslation("Result parameter cross reference")]
        public static NorrorelApplicationSettingKey DairySimResultParameterCrossReference;

        [DataType("Text")]
        [DefaultTranslation("URL connector")]
        public static NorrorelApplicationSettingKey BestmixConnectUrl;

        [DataType("Text")]
        [DefaultTranslation("API key")]
        public static NorrorelApplicationSettingKey BestmixConnectApiKey;

        /// <summary>
        /// This key is NumericInt, so it stores an id for an email address, not the address text
        /// itself.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Key user email address ID")]
        public static NorrorelApplicationSettingKey KeyUserEmailAddressId;

        /// <summary>
        /// typeof binds to the type called CodeSettingsDetails, not to the same-named field below,
        /// because a type name is expected here.
        /// </summary>
        [DataType("BlobObject")]
        [BlobDataType(typeof(CodeSettingsDetails))]
        [DefaultTranslation("Code settings")]
        public static NorrorelApplicationSettingKey CodeSettingsDetails;


        /// <summary>
        /// The Dratavik keys mix types: integer references, Numeric thresholds and tolerances, and a
        /// Bool report switch.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Nutrient to use as ref for material constraints")]
        public static NorrorelApplicationSettingKey DratavikReferenceNutrient;

        [DataType("Numeric")]
        [DefaultTranslation("Minimum weight lot is taken")]
        public static NorrorelApplicationSettingKey DratavikMinWeightLot;

        [DataType("Numeric")]
        [DefaultTranslation("Tolerance on total quantity")]
        public static NorrorelApplicationSettingKey DratavikToleranceOnTotal;

        [DataType("Bool")]
        [DefaultTranslation("Report unavailable materials with a min constraint ")]
        public static NorrorelApplicationSettingKey DratavikReportUnavailableMaterials;

        [DataType("NumericInt")]
        [DefaultTranslation("Dry matter to be printed on report")]
        public static NorrorelApplicationSettingKey DratavikDryMatterToBePrintedOnReport;

        /// <summary>
        /// The approval status key is Text, like the post-processing status key earlier, and holds
        /// its status as a string.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Minimal optimization status for approval")]
        public static NorrorelApplicationSettingKey MinimalStatusForApproval;

        /// <summary>
        /// The default product version key is Text. The valid-versions switch below is a separate
        /// Bool with no link to it in this class.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Default product version for production order")]
        public static NorrorelApplicationSettingKey DefaultProductVersionForProductionOrder;

        [DataType("Bool")]
        [DefaultTranslation("Allow to only select valid product versions")]
        public static NorrorelApplicationSettingKey ProcisionOnlyAllowValidProductVersions;
        
        /// <summary>
        /// This key has the same label as the singleblend linear options key earlier. The two are
        /// separate fields with independent values.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Linear optimization solver options")]
        public static NorrorelApplicationSettingKey DratavikOptimizationSolverOptions;

        /// <summary>
        /// The multiblend options are Text, kept apart from the singleblend and other solver option
        /// keys.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Optimization solver options")]
        public static NorrorelApplicationSettingKey MultiblendOptimizationSolverOptions;

        [DataType("Text")]
        [DefaultTranslation("Leading weight in a production order")]
        public static NorrorelApplicationSettingKey LeadingWeightInProductionOrder;

        /// <summary>
        /// The basal and meat mix keys are NumericInt parameter references, one per mix kind.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Parameter for basal")]
        public static NorrorelApplicationSettingKey ParameterForBasal;

        [DataType("NumericInt")]
        [DefaultTranslation("Parameter for meat mix")]
        public static NorrorelApplicationSettingKey ParameterForMeatMix;

        [DataType("Bool")]
        [DefaultTranslation("Remove unallocated lots when approving")]
        public static NorrorelApplicationSettingKey RemoveUnallocatedLotsWhenApproving;

        /// <summary>
        /// This blob key uses GeneralSyncSettings, one of the types imported through the Blobs
        /// usings.
        /// </summary>
        [DataType("BlobObject")]
        [BlobDataType(typeof(GeneralSyncSettings))]
        [DefaultTranslation("General integration settings")]
        public static NorrorelApplicationSettingKey SynchronizationSettingsGeneral;

        /// <summary>
        /// The label contains a {0} placeholder. When it is shown through composite formatting such
        /// as string.Format, one argument must be supplied, or string.Format throws
        /// FormatException. For example, passing a date fills the placeholder with that date's
        /// text.
        /// </summary>
        [DataType("Date")]
        [DefaultTranslation("Last refmap regenerate date : {0}")]
        public static NorrorelApplicationSettingKey LastRefMapRegenerateDate;

        [DataType("Text")]
        [DefaultTranslation("Custom export product mode")]
        public static NorrorelApplicationSettingKey CustomExportProductMode;

        /// <summary>
        /// This Date key holds an expiry date. Nothing in the declaration compares it with the
        /// current date.
        /// </summary>
        [DataType("Date")]
        [DefaultTranslation("Gurobi On Premise Expires On")]
        public static NorrorelApplicationSettingKey GurobiOnPremiseExpiresOn;

        [DataType("Bool")]
        [DefaultTranslation("Monitor read tables")]
        public static NorrorelApplicationSettingKey MonitorReadTables;

        /// <summary>
        /// The two thread count keys are NumericInt. Nothing here sets a lower bound, so a zero or
        /// negative stored value is not rejected by the declaration.
        /// </summary>
        [DataType("NumericInt")]
        [DefaultTranslation("Thread count recipe multiblend execute post processing")]
        public static NorrorelApplicationSettingKey ThreadCountRecipeMultiblendExecutePostProcessing;

        [DataType("NumericInt")]
        [DefaultTranslation("Thread count batch processing execute post processing")]
        public static NorrorelApplicationSettingKey ThreadCountBatchProcessingExecutePostProcessing;

        /// <summary>
        /// This fallback price is Numeric, like the missing-price keys for recipes and rations, but
        /// it is a separate field with its own value.
        /// </summary>
        [DataType("Numeric")]
        [DefaultTranslation("Default price in multiblend reports when ingredient price is missing")]
        public static NorrorelApplicationSettingKey DefaultIngredientPriceInReports;

        [DataType("Bool")]
        [DefaultTranslation("")]
        public static NorrorelApplicationSettingKey SkipDotNetFrameworkCompliance;

        /// <summary>
        /// typeof binds to the EvaluationOptimizationSettings type, not to the field of that name,
        /// for the same name-lookup reason as the first blob key.
        /// </summary>
        [DataType("BlobObject")]
        [BlobDataType(typeof(EvaluationOptimizationSettings))]
        [DefaultTranslation("Evaluation optimization")]
        public static NorrorelApplicationSettingKey EvaluationOptimizationSettings;

        /// <summary>
        /// The evaluation optimization keys from here on are Text and are separate keys. They are
        /// not members of the blob type declared just above.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Singleblend optimization")]
        public static NorrorelApplicationSettingKey EvaluationOptimization_Singleblend;

        [DataType("Text")]
        [DefaultTranslation("Multiblend optimization")]
        public static NorrorelApplicationSettingKey EvaluationOptimization_Multiblend;

        [DataType("Text")]
        [DefaultTranslation("Optimize without site overlays")]
        public static NorrorelApplicationSettingKey EvaluationOptimization_WithoutOverlays;

        [DataType("Text")]
        [DefaultTranslation("Optimize without integer constraints")]
        public static NorrorelApplicationSettingKey EvaluationOptimization_WithoutIntConstraints;

        [DataType("Text")]
        [DefaultTranslation("Optimize without swing constraints")]
        public static NorrorelApplicationSettingKey EvaluationOptimization_WithoutSwing;

        [DataType("Text")]
        [DefaultTranslation("Optimize without min/max material constraints")]
        public static NorrorelApplicationSettingKey EvaluationOptimization_WithoutMinMax;

        /// <summary>
        /// This label also contains {0}. Formatting it with one argument, for example string.Format
        /// with "A", gives "Optimize without limit type A".
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Optimize without limit type {0}")]
        public static NorrorelApplicationSettingKey EvaluationOptimization_WithoutLimitType;

        /// <summary>
        /// This is the last key. It is Text, and it is related to the NumericInt iteration count
        /// key earlier only by name.
        /// </summary>
        [DataType("Text")]
        [DefaultTranslation("Cost constraint optimization")]
        public static NorrorelApplicationSettingKey EvaluationOptimization_CostConstraintOptimization;
    }
}
