/*
 * Defines a fixed set of configuration kinds as static enum fields, each with a default
 * translation, plus a catalogue that files each declared field under a configuration type, a main
 * item type, up to four related item types and an optional custom name. Initialize marks the kinds
 * tagged as domain-only. GetAllUserDefinedAllowed drops those kinds and any kind whose feature
 * flag is off; it reads the catalogue's configuration type for the batch processing, import and
 * export checks and uses fixed name lists for the rest. GetByTypes runs the other way, from a
 * tuple of type names back to a kind, and the report, detail and copy helpers map a domain type
 * name to a fixed kind. The catalogue is built once, on first use, and every static lookup shares
 * it read-only.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Configuration;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

// ReSharper disable InconsistentNaming

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Each public static field below is one kind, typed as the base NorrorelEnum, so reaching
/// IsDomainOnly or TranslateToken takes a cast or GetByName and GetAll with this subclass. Every
/// field name is also a key in the catalogue built by CreateConfigurationTypesByName. For a kind
/// without an entry, GetByComposedType throws NotImplementedException. That exception reaches
/// GetAllUserDefinedAllowed through the batch processing, import and export filters whenever the
/// matching flag is false.
/// </summary>
public sealed class BestmixConfigurationComposedType : NorrorelEnum, IHasTranslateToken
{
    #region Static Members

    /// <summary>
    /// Both unit system kinds are filed under BatchProcessing with UnitSystem as the main type.
    /// Only the related type tells them apart: Nutrient here, Parameter in the next field. No name
    /// list refers to either one, so only a false batch processing flag hides them from
    /// GetAllUserDefinedAllowed.
    /// </summary>
    [DefaultTranslation("Batch processing unit systems - Nutrients")]
    public static NorrorelEnum BatchProcessingUnitSystemsNutrients;


    [DefaultTranslation("Batch processing unit systems - Parameters")]
    public static NorrorelEnum BatchProcessingUnitSystemsParameters;


    /// <summary>
    /// The three price list kinds share BatchProcessing, IngredientPricelist and Ingredient.
    /// General prices stop there, while the site and customer kinds add Site or Customer as the
    /// third type. So GetByTypes(BatchProcessing, IngredientPricelist, Ingredient, Site, null,
    /// null, null) matches only the site prices kind, and null as the third type matches only this
    /// one.
    /// </summary>
    [DefaultTranslation("Batch processing ingredient price lists - Ingredient general prices")]
    public static NorrorelEnum BatchProcessingIngredientPricelistsIngredientBasePrices;


    [DefaultTranslation("Batch processing ingredient price lists - Ingredient site prices")]
    public static NorrorelEnum BatchProcessingIngredientPricelistsIngredientSitePrices;

    [DefaultTranslation("Batch processing ingredient price lists - Ingredient customer prices")]
    public static NorrorelEnum BatchProcessingIngredientPricelistsIngredientCustomerPrices;

    /// <summary>
    /// The analysis kinds follow the same pattern with Ingredient and Nutrient: this general kind
    /// has no third type, and the site and customer kinds add Site or Customer.
    /// ListReportIngredientAnalysisValues also uses Ingredient, Nutrient and Site, but it sits
    /// under ListReport, so it never collides with the site analysis kind.
    /// </summary>
    [DefaultTranslation("Batch processing ingredients - General analysis")]
    public static NorrorelEnum BatchProcessingIngredientsBaseAnalysis;


    [DefaultTranslation("Batch processing ingredients - Site analysis")]
    public static NorrorelEnum BatchProcessingIngredientsSiteAnalysis;

    [DefaultTranslation("Batch processing ingredients - Customer analysis")]
    public static NorrorelEnum BatchProcessingIngredientsCustomerAnalysis;


    /// <summary>
    /// Catalogued as Ingredient with Parameter. The recipe kind mirrors it with Recipe as the main
    /// type, while the products kind carries Recipe, Product and Parameter.
    /// </summary>
    [DefaultTranslation("Batch processing ingredients - Parameter values")]
    public static NorrorelEnum BatchProcessingIngredientsParameterValues;


    /// <summary>
    /// Filed as Ingredient with Site and the custom name ProductionProperties. The recipe and
    /// product production parameter kinds reuse that custom name and Site and differ only in main
    /// type, so a lookup must pass the exact main type to land on the right one.
    /// </summary>
    [DefaultTranslation("Batch processing ingredients - Production parameters")]
    public static NorrorelEnum BatchProcessingIngredientsProductionParameters;


    /// <summary>
    /// Catalogued with Ingredient as its only type, and returned by
    /// GetConfigurationComposedTypeFormulaDetail for Ingredient. It is the only BatchProcessing
    /// entry whose tuple is Ingredient with every other slot null, so GetByTypes finds it without
    /// ambiguity.
    /// </summary>
    [DefaultTranslation("Batch processing ingredients - Detail")]
    public static NorrorelEnum BatchProcessingIngredientsDetail;

    /// <summary>
    /// Catalogued as Ingredient with Allergen. The allergens and claims list report adds Claim as a
    /// third type under ListReport.
    /// </summary>
    [DefaultTranslation("Batch processing ingredients - Allergens")]
    public static NorrorelEnum BatchProcessingIngredientsAllergens;

    /// <summary>
    /// Has Ingredient as its only type plus the custom name PremixIngredients. Without that custom
    /// name its tuple would equal the ingredients detail kind's, and GetByTypes could return either
    /// one.
    /// </summary>
    [DefaultTranslation("Batch processing ingredients - Update premix ingredients")]
    public static NorrorelEnum BatchProcessingIngredientsUpdatePremixIngredients;

    /// <summary>
    /// Recipe with Site and the custom name ProductionProperties. A GetByTypes call for this kind
    /// must pass that custom name, because the same types with a null custom name resolve to
    /// BatchProcessingRecipesCopyToSites.
    /// </summary>
    [DefaultTranslation("Batch processing recipes - Production parameters")]
    public static NorrorelEnum BatchProcessingRecipesProductionParameters;

    /// <summary>
    /// Product with Site and ProductionProperties. Unlike most product batch kinds it is in neither
    /// the manage products list nor the use products list. With the batch processing flag on, it
    /// stays visible whatever the product flags say.
    /// </summary>
    [DefaultTranslation("Batch processing products - Production parameters")]
    public static NorrorelEnum BatchProcessingProductsProductionParameters;


    /// <summary>
    /// Recipe with the custom name RecipeDetail; GetConfigurationComposedTypeFormulaDetail returns
    /// it for Recipe. The custom name keeps it out of the group of BatchProcessing entries whose
    /// only type is Recipe, all of which are domain-only. A GetByTypes call with a null custom name
    /// therefore never returns this kind.
    /// </summary>
    [DefaultTranslation("Batch processing recipes - Detail")]
    public static NorrorelEnum BatchProcessingRecipesDetail;


    /// <summary>
    /// Recipe with Parameter. BatchProcessingProductsParameterValues also starts with Recipe but
    /// puts Product before Parameter, so the two differ in type2 and type3.
    /// </summary>
    [DefaultTranslation("Batch processing recipes - Parameter values")]
    public static NorrorelEnum BatchProcessingRecipesParameterValues;

    /// <summary>
    /// Recipe, RecipePricelist and Parameter. On top of the batch processing check,
    /// FilterRecipePricelist hides it when the recipe price list flag is false; no other kind
    /// depends on that flag.
    /// </summary>
    [DefaultTranslation("Batch processing recipes - Recipe price calculation")]
    public static NorrorelEnum BatchProcessingRecipePriceCalculation;


    /// <summary>
    /// Ration as its only type. GetConfigurationComposedTypeFormulaDetail returns it for Ration,
    /// and FilterRation hides it when the feed flag is false. Two domain-only ration kinds share
    /// its tuple; GetByTypes(BatchProcessing, Ration, null, null, null, null, null) sorts the entry
    /// that is not domain-only first and so returns this one.
    /// </summary>
    [DefaultTranslation("Batch processing rations - Detail")]
    public static NorrorelEnum BatchProcessingRationsDetail;


    /// <summary>
    /// Customer as its only type. No name list mentions it, so only the batch processing flag
    /// affects it.
    /// </summary>
    [DefaultTranslation("Batch processing customers - Detail")]
    public static NorrorelEnum BatchProcessingCustomersDetail;

    /// <summary>
    /// Both lot kinds are in the FilterProcision list, so they disappear when the procision flag is
    /// false even with batch processing on. The analysis kind is Lot with Nutrient, the same types
    /// as LotAnalysis, which is filed under ListReport instead.
    /// </summary>
    [DefaultTranslation("Batch processing lots - Detail")]
    public static NorrorelEnum BatchProcessingLotsDetail;

    [DefaultTranslation("Batch processing lots - Analysis")]
    public static NorrorelEnum BatchProcessingLotsAnalysis;

    /// <summary>
    /// SecurityRole with the custom name SecurityRoleFunctional and no related types; it is the
    /// only SecurityRole entry in the catalogue.
    /// </summary>
    [DefaultTranslation("Batch processing security roles - Functional")]
    public static NorrorelEnum BatchProcessingSecurityRolesFunctional;


    /// <summary>
    /// Sample as its only type. ImportSamples has the same main type but sits under Import.
    /// </summary>
    [DefaultTranslation("Batch processing samples - Detail")]
    public static NorrorelEnum BatchProcessingSamplesDetail;

    /// <summary>
    /// Marked domain-only, so Initialize sets IsDomainOnly and GetAllUserDefinedAllowed never lists
    /// it. Its catalogue tuple is BatchProcessing with Recipe alone, which ten other domain-only
    /// kinds share, so a type lookup cannot single it out.
    /// </summary>
    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing recipe - Change composition")]
    public static NorrorelEnum BatchProcessingRecipeChangeComposition;


    /// <summary>
    /// Domain-only; Recipe with Nutrient. ListReportRecipeNutrientDeviation carries the same two
    /// types, but under ListReport and with a custom name, so neither lookup can reach the other.
    /// </summary>
    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing recipe - Nutrient deviation")]
    public static NorrorelEnum BatchProcessingRecipeNutrientDeviation;


    /// <summary>
    /// Domain-only, with Recipe as both the main type and type2. DeviationReport uses the same pair
    /// under its own configuration type.
    /// </summary>
    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing sub recipe change composition")]
    public static NorrorelEnum BatchProcessingSubRecipeChangeComposition;

    /// <summary>
    /// Domain-only and catalogued with Ration alone, the same tuple as BatchProcessingRationsDetail
    /// and the nutrient constraints kind below. GetByTypes for that tuple prefers RationsDetail
    /// because it is not domain-only.
    /// </summary>
    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing ration - Change composition")]
    public static NorrorelEnum BatchProcessingRationChangeCompositionAddComposition;

    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing ration - Change nutrient constraints")]
    public static NorrorelEnum BatchProcessingRationChangeNutrientConstraints;

    /// <summary>
    /// Domain-only; Recipe with ExternalConstraint, the only entry that uses that related type. A
    /// type lookup for this pair returns it even though it is never offered to users.
    /// </summary>
    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing recipe composition - External constraints")]
    public static NorrorelEnum BatchProcessingRecipeChangeExternalConstraints;

    /// <summary>
    /// Domain-only with Recipe alone. The catalogue gives it no Product or ProductMaster type, so
    /// it shares the common Recipe-only tuple.
    /// </summary>
    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing recipe composition - Copy active product")]
    public static NorrorelEnum BatchProcessingRecipeCopyActiveProduct;

    /// <summary>
    /// ProductionOrder as its only type. It is in the FilterProcision list, so it needs both the
    /// batch processing and the procision flags.
    /// </summary>
    [DefaultTranslation("Batch processing production orders - Detail")]
    public static NorrorelEnum BatchProcessingProductionOrdersDetail;

    /// <summary>
    /// ProductMaster as its only type, and in the manage products list.
    /// BatchProcessingProductMastersDetail has the same main type plus a custom name, which keeps
    /// the two tuples apart.
    /// </summary>
    [DefaultTranslation("Batch processing products - Substitution")]
    public static NorrorelEnum BatchProcessingProductsSubstitution;

    /// <summary>
    /// Product with IngredientPricelist. It is in the manage products list, so both the manage
    /// products flag and the batch processing flag must be true for it to be offered.
    /// </summary>
    [DefaultTranslation("Batch processing products - Refresh")]
    public static NorrorelEnum BatchProcessingProductsRefresh;

    /// <summary>
    /// Recipe with Site and no custom name; GetConfigurationComposedTypeCopyToSites returns it for
    /// Recipe.
    /// </summary>
    [DefaultTranslation("Batch processing recipes - Copy to sites")]
    public static NorrorelEnum BatchProcessingRecipesCopyToSites;

    /// <summary>
    /// Ration with Site. GetConfigurationComposedTypeCopyToSites returns it for Ration, and
    /// FilterRation lists it, so it needs the feed flag.
    /// </summary>
    [DefaultTranslation("Batch processing rations - Copy to sites")]
    public static NorrorelEnum BatchProcessingRationsCopyToSites;

    /// <summary>
    /// Product with Ingredient; in the manage products list.
    /// </summary>
    [DefaultTranslation("Batch processing products - Recursive update")]
    public static NorrorelEnum BatchProcessingProductsRecursiveUpdate;

    /// <summary>
    /// Catalogued with Recipe as the main type and Product as type2, not with Product as the main
    /// type, so a type lookup must pass Recipe first. It is in the manage products list, and
    /// HasNumberOfMostRecentVersionsSetting returns true for it.
    /// </summary>
    [DefaultTranslation("Batch processing products - Detail")]
    public static NorrorelEnum BatchProcessingProductsDetail;

    /// <summary>
    /// Recipe, Product and Parameter. It has the same filters and the same most-recent-versions
    /// setting as the products detail kind above.
    /// </summary>
    [DefaultTranslation("Batch processing products - Parameter values")]
    public static NorrorelEnum BatchProcessingProductsParameterValues;

    /// <summary>
    /// Recipe with the custom name RecipesEquations. IsBatchProcessingRecipesRationsEquation
    /// returns true for this kind and for the ration equations kind, and for no other.
    /// </summary>
    [DefaultTranslation("Batch processing recipes - Equations")]
    public static NorrorelEnum BatchProcessingRecipesEquations;

    /// <summary>
    /// Ration with the custom name RationsEquations; listed in FilterRation.
    /// </summary>
    [DefaultTranslation("Batch processing rations - Equations")]
    public static NorrorelEnum BatchProcessingRationsEquations;

    /// <summary>
    /// Recipe with Dimension, the only BatchProcessing entry that uses that related type.
    /// </summary>
    [DefaultTranslation("Batch processing recipes - Copy to dimensions")]
    public static NorrorelEnum BatchProcessingRecipesCopyToDimensions;

    /// <summary>
    /// The multiblend composition kinds are all domain-only and catalogued with Recipe alone, so
    /// they share one tuple with the other domain-only recipe kinds. FilterMultiblend does not look
    /// at them; only the IsDomainOnly check excludes them.
    /// </summary>
    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing composition - Add materials")]
    public static NorrorelEnum BatchProcessingMultiblendChangeCompositionAddMaterials;

    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing composition - Add to sub recipes")]
    public static NorrorelEnum BatchProcessingMultiblendChangeCompositionAddToSubRecipes;

    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing composition - Replace materials")]
    public static NorrorelEnum BatchProcessingMultiblendChangeCompositionReplaceMaterials;

    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing composition - Remove materials")]
    public static NorrorelEnum BatchProcessingMultiblendChangeCompositionRemoveMaterials;

    /// <summary>
    /// Recipe with the custom name RecipesAssignLabels. It is not domain-only, so unlike its
    /// Recipe-only neighbours it can be offered to users and found by GetByTypes with that custom
    /// name.
    /// </summary>
    [DefaultTranslation("Batch processing recipes - Assign label")]
    public static NorrorelEnum BatchProcessingRecipesAssignLabelSelections;

    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing composition - Nutrient constraints")]
    public static NorrorelEnum BatchProcessingMultiblendChangeNutrientConstraints;

    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing composition - Material constraints")]
    public static NorrorelEnum BatchProcessingMultiblendChangeCompositionMaterialConstraints;

    /// <summary>
    /// CoefficientSet with Coefficient. The import and export coefficient set kinds use
    /// CoefficientSet alone.
    /// </summary>
    [DefaultTranslation("Batch processing coefficient sets - Coefficient values")]
    public static NorrorelEnum BatchProcessingCoefficientSetsCoeficientValues;

    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing recipe change material cost constraints")]
    public static NorrorelEnum BatchProcessingRecipeChangeMaterialCostConstraints;

    /// <summary>
    /// Domain-only with Recipe alone, like the cost constraint kinds on either side of it.
    /// </summary>
    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing recipe push framework")]
    public static NorrorelEnum BatchProcessingRecipePushFramework;

    [DomainOnlyConfigurationComposedType]
    [DefaultTranslation("Batch processing recipe change nutrient cost constraints")]
    public static NorrorelEnum BatchProcessingRecipeChangeNutrientCostConstraints;

    /// <summary>
    /// ProductMaster with the custom name ProductMastersDetail. It is not in the manage products
    /// list, so only the batch processing flag hides it.
    /// </summary>
    [DefaultTranslation("Batch processing product masters - Detail")]
    public static NorrorelEnum BatchProcessingProductMastersDetail;

    /// <summary>
    /// Every item report kind has ItemReport as its configuration type and ReportDefinition as its
    /// main type, with the reported domain type as type2. GetConfigurationComposedTypeReport maps
    /// the literal "Ingredient" to this field when isItemReport is true.
    /// </summary>
    [DefaultTranslation("Item report - Ingredients")]
    public static NorrorelEnum ItemReportIngredients;


    [DefaultTranslation("Item report - Recipes")]
    public static NorrorelEnum ItemReportRecipes;


    /// <summary>
    /// ReportDefinition with Ration; FilterRation hides it when the feed flag is false.
    /// </summary>
    [DefaultTranslation("Item report - Rations")]
    public static NorrorelEnum ItemReportRations;


    /// <summary>
    /// ReportDefinition with RecipeProject; FilterManageProjects hides it when the manage projects
    /// flag is false.
    /// </summary>
    [DefaultTranslation("Item report - Recipe projects")]
    public static NorrorelEnum ItemReportRecipeProjects;


    /// <summary>
    /// ReportDefinition with RationProject. It appears in both FilterManageProjects and
    /// FilterRation, so it needs the manage projects flag and the feed flag.
    /// </summary>
    [DefaultTranslation("Item report - Ration projects")]
    public static NorrorelEnum ItemReportRationProjects;

    /// <summary>
    /// ReportDefinition with Recipe, plus Product as type3, which is what tells it apart from
    /// ItemReportRecipes. FilterUseProducts hides it without the use products flag, and
    /// HasNumberOfMostRecentVersionsSetting returns true for it.
    /// </summary>
    [DefaultTranslation("Item report - Products")]
    public static NorrorelEnum ItemReportProducts;

    /// <summary>
    /// ReportDefinition with ProductionOrder, and in the FilterProcision list.
    /// GetConfigurationComposedTypeReport returns it for "ProductionOrder" when isItemReport is
    /// true.
    /// </summary>
    [DefaultTranslation("Item report - Production orders")]
    public static NorrorelEnum ItemReportProductionOrders;

    /// <summary>
    /// The catalogue files this kind under ListReport with ProductionOrderProject as its only type.
    /// GetConfigurationComposedTypeReport has no case for it, and FilterProcision hides it when the
    /// procision flag is false.
    /// </summary>
    [DefaultTranslation("Item report - Production order projects")]
    public static NorrorelEnum ListReportProductionOrderProjects;

    /// <summary>
    /// FlashReport with FlashReportDefinition and Recipe. It is the only flash report kind and the
    /// only value GetConfigurationFlashReport returns.
    /// </summary>
    [DefaultTranslation("Flash report - Recipes")]
    public static NorrorelEnum FlashReportRecipes;


    /// <summary>
    /// The overview report kinds mirror the item report layout under OverviewReport:
    /// ReportDefinition plus the domain type as type2. Only Ingredient, Recipe and Ration exist,
    /// matching the three cases GetConfigurationComposedTypeReport accepts when isItemReport is
    /// false.
    /// </summary>
    [DefaultTranslation("Overview report - Ingredients")]
    public static NorrorelEnum OverviewReportIngredients;


    [DefaultTranslation("Overview report - Recipes")]
    public static NorrorelEnum OverviewReportRecipes;


    /// <summary>
    /// FilterRation hides it when the feed flag is false.
    /// </summary>
    [DefaultTranslation("Overview report - Rations")]
    public static NorrorelEnum OverviewReportRations;

    /// <summary>
    /// Has its own configuration type, PostProcessing, with Recipe alone. It is in the manage
    /// products list, and no other filter names it.
    /// </summary>
    [DefaultTranslation("Post processing")]
    public static NorrorelEnum PostProcessing;

    /// <summary>
    /// Filed under the separate PostProcessingMultiblend configuration type. It is in the manage
    /// products list but FilterMultiblend does not check it, so the multiblend flag does not affect
    /// it.
    /// </summary>
    [DefaultTranslation("Post processing - Multiblend projects")]
    public static NorrorelEnum PostProcessingMultiblend;

    /// <summary>
    /// Each import kind has a distinct main type, and GetByTypes matches Import on configuration
    /// type and main type alone. This one is found with IngredientPricelist even if Ingredient is
    /// not passed as type2.
    /// </summary>
    [DefaultTranslation("Import - Ingredient price lists")]
    public static NorrorelEnum ImportIngredientPrices;

    [DefaultTranslation("Import - Report definitions")]
    public static NorrorelEnum ImportReportDefinitions;


    [DefaultTranslation("Import - Equations")]
    public static NorrorelEnum ImportEquations;

    [DefaultTranslation("Import - Samples")]
    public static NorrorelEnum ImportSamples;

    [DefaultTranslation("Import - Ingredients")]
    public static NorrorelEnum ImportIngredients;

    /// <summary>
    /// Lot as the main type; it needs both the import flag and the procision flag.
    /// </summary>
    [DefaultTranslation("Import - Lots")]
    public static NorrorelEnum ImportLots;

    /// <summary>
    /// ProductionOrder as the main type; it is also in the FilterProcision list.
    /// </summary>
    [DefaultTranslation("Import - Production orders")]
    public static NorrorelEnum ImportProductionOrders;

    [DefaultTranslation("Import - Stock lists")]
    public static NorrorelEnum ImportStockLists;

    [DefaultTranslation("Import - Forecast lists")]
    public static NorrorelEnum ImportForecastLists;

    [DefaultTranslation("Import - Coefficient sets")]
    public static NorrorelEnum ImportCoefficientSets;


    [DefaultTranslation("Import - Recipes")]
    public static NorrorelEnum ImportRecipes;

    /// <summary>
    /// Product as the main type. It is in the manage products list, so both the manage products
    /// flag and the import flag apply.
    /// </summary>
    [DefaultTranslation("Import - Products")]
    public static NorrorelEnum ImportProducts;

    /// <summary>
    /// RationTemplate as the main type; listed in FilterRation, so it also needs the feed flag.
    /// </summary>
    [DefaultTranslation("Import - Ration templates")]
    public static NorrorelEnum ImportRationTemplates;

    /// <summary>
    /// CompendiumRule as the main type. FilterUseCompendiumRules hides it, together with its export
    /// counterpart, when compendium rules are off.
    /// </summary>
    [DefaultTranslation("Import - Compendium rules")]
    public static NorrorelEnum ImportCompendiumRules;

    [DefaultTranslation("Import - Contracts")]
    public static NorrorelEnum ImportContracts;

    /// <summary>
    /// Recipe with Parameter and Dimension. Export lookups compare only configuration type and main
    /// type, so GetByTypes(Export, Recipe, null, null, null, null, null) still returns this kind.
    /// </summary>
    [DefaultTranslation("Export - Recipes")]
    public static NorrorelEnum ExportRecipes;

    /// <summary>
    /// Same layout as the recipe export, with Ration as the main type; listed in FilterRation.
    /// </summary>
    [DefaultTranslation("Export - Rations")]
    public static NorrorelEnum ExportRations;

    /// <summary>
    /// RecipePricelist with Recipe and ProductMaster. FilterRecipePricelist does not name it, so
    /// only the export flag controls it.
    /// </summary>
    [DefaultTranslation("Export - Recipe price lists")]
    public static NorrorelEnum ExportRecipePrices;

    /// <summary>
    /// RecipeProject with Parameter as both type2 and type3 and Dimension as type4.
    /// FilterManageProjects does not name it, so only the export flag hides it.
    /// </summary>
    [DefaultTranslation("Export - Recipe projects")]
    public static NorrorelEnum ExportRecipeProjects;

    /// <summary>
    /// Same layout as the recipe project export, with RationProject as the main type; listed in
    /// FilterRation.
    /// </summary>
    [DefaultTranslation("Export - Ration projects")]
    public static NorrorelEnum ExportRationProjects;

    /// <summary>
    /// RecipeMultiblend as its only type, and the only entry with that main type. FilterMultiblend
    /// does not name it.
    /// </summary>
    [DefaultTranslation("Export - Multiblend projects")]
    public static NorrorelEnum ExportMultiblendProjects;

    [DefaultTranslation("Export - Report definitions")]
    public static NorrorelEnum ExportReportDefinitions;


    [DefaultTranslation("Export - Equations")]
    public static NorrorelEnum ExportEquations;

    /// <summary>
    /// Ingredient, with Parameter, Site and Customer filling types two to four.
    /// </summary>
    [DefaultTranslation("Export - Ingredients")]
    public static NorrorelEnum ExportIngredients;

    [DefaultTranslation("Export - Contracts")]
    public static NorrorelEnum ExportContracts;

    [DefaultTranslation("Export - Coefficient sets")]
    public static NorrorelEnum ExportCoefficientSets;

    /// <summary>
    /// ProductionOrder with Parameter; only the export flag applies to it.
    /// </summary>
    [DefaultTranslation("Export - Production orders")]
    public static NorrorelEnum ExportProductionOrders;

    /// <summary>
    /// DataLanguage as the main type, which no other entry uses.
    /// </summary>
    [DefaultTranslation("Export - Translations")]
    public static NorrorelEnum ExportTranslations;

    /// <summary>
    /// IngredientPricelist, Ingredient and Site: the same three types as the batch site prices kind
    /// and ListReportIngredientPrices. Only the configuration type keeps the three apart.
    /// </summary>
    [DefaultTranslation("Export - Ingredient price lists")]
    public static NorrorelEnum ExportIngredientPrices;

    /// <summary>
    /// RationTemplate as the main type; listed in FilterRation.
    /// </summary>
    [DefaultTranslation("Export - Ration templates")]
    public static NorrorelEnum ExportRationTemplates;

    [DefaultTranslation("Export - Compendium rules")]
    public static NorrorelEnum ExportCompendiumRules;

    /// <summary>
    /// List report kinds sit under ListReport. This one has Recipe alone and is the only ListReport
    /// entry with that tuple, because the multiblend consumption report adds a custom name.
    /// </summary>
    [DefaultTranslation("List report - Recipe material consumption")]
    public static NorrorelEnum ListReportRecipeMaterialConsumption;


    /// <summary>
    /// Ingredient, Nutrient and Site under ListReport.
    /// </summary>
    [DefaultTranslation("List report - Ingredient analysis values")]
    public static NorrorelEnum ListReportIngredientAnalysisValues;


    /// <summary>
    /// Recipe, Nutrient and Product with the custom name ProductCompare. IsListReportFormulaCompare
    /// and HasNumberOfMostRecentVersionsSetting both return true for it, and FilterUseProducts
    /// hides it without the use products flag.
    /// </summary>
    [DefaultTranslation("List report - Product compare")]
    public static NorrorelEnum ListReportProductCompare;

    /// <summary>
    /// Recipe with Nutrient; one of the three formula compare kinds. ProductCompare starts with the
    /// same two types and differs by Product and its custom name.
    /// </summary>
    [DefaultTranslation("List report - Recipe compare")]
    public static NorrorelEnum ListReportRecipeCompare;

    /// <summary>
    /// ListReport with Recipe and a custom name equal to the field name. FilterMultiblend hides it
    /// when the multiblend flag is false, and it is the only kind that filter checks.
    /// </summary>
    [DefaultTranslation("Multiblend project material consumption")]
    public static NorrorelEnum MultiblendProjectMaterialConsumptionReport;


    /// <summary>
    /// Ration with Nutrient. It is a formula compare kind and is listed in FilterRation.
    /// </summary>
    [DefaultTranslation("List report - Ration compare")]
    public static NorrorelEnum ListReportRationCompare;


    /// <summary>
    /// Recipe with IngredientPricelist; IsListReportPrices is true for it and for the product
    /// prices kind. The product prices kind adds Product as type3, is hidden by FilterUseProducts,
    /// and is flagged by HasNumberOfMostRecentVersionsSetting.
    /// </summary>
    [DefaultTranslation("List report - Recipe prices")]
    public static NorrorelEnum ListReportRecipePrices;


    [DefaultTranslation("List report - Product prices")]
    public static NorrorelEnum ListReportProductPrices;

    /// <summary>
    /// ListReport with Lot and Nutrient; in the FilterProcision list.
    /// </summary>
    [DefaultTranslation("Lot analysis")]
    public static NorrorelEnum LotAnalysis;


    /// <summary>
    /// IngredientPricelist, Ingredient and Site. IsListReportPrices does not include it.
    /// </summary>
    [DefaultTranslation("List report - Ingredient prices")]
    public static NorrorelEnum ListReportIngredientPrices;

    /// <summary>
    /// ForecastList with Recipe and Ration.
    /// </summary>
    [DefaultTranslation("List report - Forecast list compare")]
    public static NorrorelEnum ListReportForecastListCompare;


    /// <summary>
    /// Ingredient with DeclarationSet.
    /// </summary>
    [DefaultTranslation("List report - Ingredient declaration")]
    public static NorrorelEnum ListReportIngredientDeclaration;


    /// <summary>
    /// Ingredient, Allergen and Claim.
    /// </summary>
    [DefaultTranslation("List report - Ingredient allergens and claims")]
    public static NorrorelEnum ListReportIngredientAllergensAndClaims;


    /// <summary>
    /// Recipe with Nutrient and the custom name RecipeNutrientDeviation. Unlike the batch recipe
    /// nutrient deviation kind, it is not domain-only.
    /// </summary>
    [DefaultTranslation("List report - Recipe nutrient deviation")]
    public static NorrorelEnum ListReportRecipeNutrientDeviation;

    /// <summary>
    /// LivestockFeeding with Ration; the only catalogue entry that passes isTypeFeedingLivestock:
    /// true. FilterLivestock hides it when the feed flag is false, the same flag FilterRation
    /// reads.
    /// </summary>
    [DefaultTranslation("Livestock feeding - Rations")]
    public static NorrorelEnum LivestockFeedingRations;

    /// <summary>
    /// Approve configuration type with Configuration as the main type; in the FilterProcision list.
    /// </summary>
    [DefaultTranslation("Approve - Production orders")]
    public static NorrorelEnum ApproveProductionOrders;

    /// <summary>
    /// MaterialEvaluation with Ingredient as its only type. FilterRation lists it, so the feed flag
    /// controls it.
    /// </summary>
    [DefaultTranslation("Material evaluation - Rations")]
    public static NorrorelEnum MaterialEvaluationRations;

    /// <summary>
    /// DeviationReport configuration type with Recipe as both the main type and type2; no filter
    /// names it.
    /// </summary>
    [DefaultTranslation("Deviation report")]
    public static NorrorelEnum DeviationReport;

    /// <summary>
    /// CompareRecipe configuration type with Configuration as the main type, like
    /// ApproveProductionOrders but with no filter naming it.
    /// </summary>
    [DefaultTranslation("Compare recipe")]
    public static NorrorelEnum CompareRecipe;
    #endregion

    #region Instance Members
    /// <summary>
    /// Required by IHasTranslateToken and publicly settable; nothing in this class assigns or reads
    /// it.
    /// </summary>
    public NorrorelTranslateToken TranslateToken { get; set; }
    /// <summary>
    /// Only Initialize writes it. GetAllUserDefinedAllowed drops kinds where it is true, and
    /// GetByTypes sorts those kinds last when several catalogue entries match.
    /// </summary>
    public bool IsDomainOnly { get; private set; }

    /// <summary>
    /// Takes the FieldInfo for this value. After the base setup, it reads the marker attribute from
    /// that same field, so the flag follows the attribute on the field and nothing in the
    /// catalogue.
    /// </summary>
    public override void Initialize(FieldInfo field)
    {
        base.Initialize(field);
        // GetCustomAttribute returns null when the attribute is absent, so the sixteen fields
        // marked DomainOnlyConfigurationComposedType get true and every other field gets false.
        IsDomainOnly = field.GetCustomAttribute<DomainOnlyConfigurationComposedTypeAttribute>() is not null;
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Typed wrapper over the base lookup. GetByTypes uses it to turn a catalogue entry's composed
    /// type name back into an instance, and to read IsDomainOnly while ranking matches.
    /// </summary>
    public static BestmixConfigurationComposedType GetByName(string name)
    {
        return GetByName<BestmixConfigurationComposedType>(name);
    }

    /// <summary>
    /// Returns the kinds a user may configure for the given feature flags. hasFeedFeature goes to
    /// both FilterLivestock and FilterRation, so one flag controls the livestock feeding kind and
    /// all twelve ration-related kinds. The &amp;&amp; chain stops at the first false filter. The
    /// IsDomainOnly test comes last, so domain-only kinds still go through the earlier catalogue
    /// lookups.
    /// </summary>
    public static System.Collections.Generic.List<BestmixConfigurationComposedType> GetAllUserDefinedAllowed(bool hasBatchProcessingFeature, bool hasImportFeature, bool hasExportFeature, bool hasProcisionFeature, bool hasFeedFeature, bool hasUseProductsFeature, bool hasManageProjectsFeature, bool hasManageProductsFeature, bool hasMultiblendFeature, bool hasRecipePricelistFeature, bool useCompendiumRules)
    {
        // Worked example: with hasImportFeature false and every other flag true, ImportLots passes
        // FilterBatchProcessing because its configuration type is Import. FilterImport then looks
        // it up, sees Import and returns false, so the kind is dropped. With every flag true, the
        // result is every kind whose IsDomainOnly is false.
        return GetAll<BestmixConfigurationComposedType>()
            .Where(x =>
                FilterBatchProcessing(x.Name, hasBatchProcessingFeature) &&
                FilterImport(x.Name, hasImportFeature) &&
                FilterExport(x.Name, hasExportFeature) &&
                FilterProcision(x.Name, hasProcisionFeature) &&
                FilterLivestock(x.Name, hasFeedFeature) &&
                FilterUseProducts(x.Name, hasUseProductsFeature) &&
                FilterManageProjects(x.Name, hasManageProjectsFeature) &&
                FilterManageProducts(x.Name, hasManageProductsFeature)&&
                FilterMultiblend(x.Name, hasMultiblendFeature) && 
                FilterRecipePricelist(x.Name, hasRecipePricelistFeature) &&
                FilterRation(x.Name, hasFeedFeature) &&
                FilterUseCompendiumRules(x.Name, useCompendiumRules) &&
                !x.IsDomainOnly)
            .ToList();
    }
    
    /// <summary>
    /// When the flag is false, hides every kind whose catalogue configuration type is
    /// BatchProcessing. When the flag is true the || returns before the lookup, so
    /// GetByComposedType, and its throw for an unknown name, runs only when the flag is false.
    /// </summary>
    private static bool FilterBatchProcessing(string composedTypeName, bool hasBatchProcessingFeature)
    {
        return hasBatchProcessingFeature || GetByComposedType(composedTypeName).ConfigurationTypeName != BestmixConfigurationType.BatchProcessing.Name;
    }

    /// <summary>
    /// Same shape as the batch processing check, keyed on the Import configuration type.
    /// ImportLots, for example, needs both this flag and the procision flag.
    /// </summary>
    private static bool FilterImport(string composedTypeName, bool hasImportFeature)
    {
        return hasImportFeature || GetByComposedType(composedTypeName).ConfigurationTypeName != BestmixConfigurationType.Import.Name;
    }

    /// <summary>
    /// Checks a fixed list of nine names, not the catalogue, and the list spans several
    /// configuration types: item and list reports, imports, batch processing lots and production
    /// orders, approval and lot analysis. With the flag true it returns true without comparing
    /// anything.
    /// </summary>
    private static bool FilterProcision(string composedTypeName, bool hasProcisionFeature)
    {
        if (!hasProcisionFeature)
        {
            if (composedTypeName == ItemReportProductionOrders.Name ||
                composedTypeName == ListReportProductionOrderProjects.Name ||
                composedTypeName == ImportLots.Name ||
                composedTypeName == ImportProductionOrders.Name ||
                composedTypeName == BatchProcessingLotsDetail.Name ||
                composedTypeName == BatchProcessingLotsAnalysis.Name ||
                composedTypeName == BatchProcessingProductionOrdersDetail.Name ||
                composedTypeName == ApproveProductionOrders.Name ||
                composedTypeName == LotAnalysis.Name)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Keyed on the Export configuration type. Export kinds listed in other filters, such as
    /// ExportRations, must pass those filters as well.
    /// </summary>
    private static bool FilterExport(string composedTypeName, bool hasExportFeature)
    {
        return hasExportFeature || GetByComposedType(composedTypeName).ConfigurationTypeName != BestmixConfigurationType.Export.Name;
    }

    /// <summary>
    /// Compares against the single livestock feeding kind; GetAllUserDefinedAllowed passes
    /// hasFeedFeature here.
    /// </summary>
    private static bool FilterLivestock(string composedTypeName, bool hasLivestockFeature)
    {
        return hasLivestockFeature || composedTypeName != LivestockFeedingRations.Name;
    }

    /// <summary>
    /// Holds twelve ration-related names across batch processing, item, overview and list reports,
    /// imports, exports and material evaluation. LivestockFeedingRations is not in this list, but
    /// FilterLivestock hides it under the same flag.
    /// </summary>
    private static bool FilterRation(string composedTypeName, bool hasRationFeature)
    {
        if (!hasRationFeature)
        {
            if (composedTypeName == BatchProcessingRationsDetail.Name ||
                composedTypeName == BatchProcessingRationsCopyToSites.Name ||
                composedTypeName == ItemReportRations.Name ||
                composedTypeName == ItemReportRationProjects.Name ||
                composedTypeName == OverviewReportRations.Name ||
                composedTypeName == ExportRations.Name ||
                composedTypeName == ExportRationProjects.Name ||
                composedTypeName == ExportRationTemplates.Name ||
                composedTypeName == ImportRationTemplates.Name ||
                composedTypeName == ListReportRationCompare.Name ||
                composedTypeName == MaterialEvaluationRations.Name ||
                composedTypeName == BatchProcessingRationsEquations.Name)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Three names: the product prices and product compare list reports and the product item
    /// report. FilterManageProducts handles the product batch kinds instead.
    /// </summary>
    private static bool FilterUseProducts(string composedTypeName, bool hasUseProductsFeature)
    {
        if (!hasUseProductsFeature)
        {
            if (composedTypeName == ListReportProductPrices.Name ||
                composedTypeName == ItemReportProducts.Name ||
                composedTypeName == ListReportProductCompare.Name)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Covers only the recipe and ration project item reports; the project export kinds are not
    /// listed here.
    /// </summary>
    private static bool FilterManageProjects(string composedTypeName, bool hasManageProjectsFeature)
    {
        if (!hasManageProjectsFeature)
        {
            if (composedTypeName == ItemReportRecipeProjects.Name ||
                composedTypeName == ItemReportRationProjects.Name)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Passes when the flag is true or when the name is outside the list kept by
    /// BelongsToManageProductsFeature.
    /// </summary>
    private static bool FilterManageProducts(string composedTypeName, bool hasManageProductsFeature)
    {
        return hasManageProductsFeature || !BelongsToManageProductsFeature(composedTypeName);
    }

    /// <summary>
    /// Eight names: both post processing kinds, the product substitution, refresh, recursive
    /// update, detail and parameter value batch kinds, and ImportProducts.
    /// BatchProcessingProductsProductionParameters and BatchProcessingProductMastersDetail are not
    /// members.
    /// </summary>
    private static bool BelongsToManageProductsFeature(string composedTypeName)
    {
        return composedTypeName == PostProcessing.Name ||
               composedTypeName == PostProcessingMultiblend.Name ||
               composedTypeName == BatchProcessingProductsSubstitution.Name ||
               composedTypeName == BatchProcessingProductsRefresh.Name ||
               composedTypeName == BatchProcessingProductsRecursiveUpdate.Name ||
               composedTypeName == ImportProducts.Name ||
               composedTypeName == BatchProcessingProductsDetail.Name ||
               composedTypeName == BatchProcessingProductsParameterValues.Name;
    }

    /// <summary>
    /// Ties only the multiblend material consumption list report to this flag; the multiblend
    /// export and post processing kinds do not depend on it.
    /// </summary>
    private static bool FilterMultiblend(string composedTypeName, bool hasMultiblend)
    {
        return hasMultiblend || composedTypeName != MultiblendProjectMaterialConsumptionReport.Name;
    }

    /// <summary>
    /// Ties only the recipe price calculation batch kind to this flag.
    /// </summary>
    private static bool FilterRecipePricelist(string composedTypeName, bool hasRecipePricelistFeature)
    {
        return hasRecipePricelistFeature || composedTypeName != BatchProcessingRecipePriceCalculation.Name;
    }

    /// <summary>
    /// Hides the import and export compendium rule kinds together when compendium rules are off.
    /// </summary>
    private static bool FilterUseCompendiumRules(string composedTypeName, bool useCompendiumRules)
    {
        if (!useCompendiumRules)
        {
            if (composedTypeName == ExportCompendiumRules.Name || composedTypeName == ImportCompendiumRules.Name)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reverse lookup from a configuration type name and up to six item type names to a kind. It
    /// returns null when every argument is null or when no catalogue entry matches. Import and
    /// Export match on configuration type and main type only; every other configuration type needs
    /// all seven values to match, with null standing for an unset slot. GetByName turns the match
    /// back into an instance.
    /// </summary>
    public static BestmixConfigurationComposedType GetByTypes(
        string configurationTypeName,
        string mainTypeName,
        string type2Name,
        string type3Name,
        string type4Name,
        string type5Name,
        string customTypeName)
    {
        // Returns early only for an all-null call. With just some arguments null, the search still
        // runs, and each null must match an unset slot.
        if (configurationTypeName is null &&
            mainTypeName is null &&
            type2Name is null &&
            type3Name is null &&
            type4Name is null &&
            type5Name is null &&
            customTypeName is null)
        {
            return null;
        }

        // The first access here can trigger the one-time catalogue build.
        var configurationTypes = GetConfigurationTypes();

        ConfigurationType configurationType;
        // Within Import and within Export each main type occurs once in the catalogue.
        // Configuration type and main type are therefore enough to pick one entry, and the
        // remaining arguments are ignored.
        if ((configurationTypeName == BestmixConfigurationType.Import.Name) ||
            (configurationTypeName == BestmixConfigurationType.Export.Name))
        {
            // Example: GetByTypes(Export, Ration, null, null, null, null, null) returns
            // ExportRations even though its entry also lists Parameter and Dimension. Passing
            // those extra names returns the same kind.
            configurationType = configurationTypes.FirstOrDefault(x =>
                x.ConfigurationTypeName == configurationTypeName &&
                x.MainTypeName == mainTypeName);
        }
        else
        {
            // All seven names must match exactly, and a type that is not set must match the null
            // that is passed in. Entries with the same tuple, such as the batch processing recipe
            // kinds whose only type is Recipe, cannot be told apart here. A kind that is not
            // domain-only is preferred; otherwise the first one found is returned.
            configurationType = configurationTypes.Where(x =>
                x.ConfigurationTypeName == configurationTypeName &&
                x.MainTypeName == mainTypeName &&
                x.Type2Name == type2Name &&
                x.Type3Name == type3Name &&
                x.Type4Name == type4Name &&
                x.Type5Name == type5Name &&
                x.CustomTypeName == customTypeName)
                .OrderBy(x => GetByName(x.ConfigurationComposedTypeName).IsDomainOnly)
                .FirstOrDefault();
        }

        // Reached when nothing matches. Examples are an unknown name, a related type passed in the
        // wrong slot, or a missing custom name, as with (BatchProcessing, Ingredient, Site)
        // without ProductionProperties.
        if (configurationType is null)
        {
            return null;
        }

        // The entry's ConfigurationComposedTypeName comes from nameof on the field it was built
        // for, so it names that field's kind.
        return GetByName(configurationType.ConfigurationComposedTypeName);
    }

    /// <summary>
    /// Forward lookup from a kind's name to its catalogue entry. A null name returns null. A name
    /// with no entry throws NotImplementedException instead of returning null, so the batch, import
    /// and export filters never receive null for a non-null name.
    /// </summary>
    public static ConfigurationType GetByComposedType(string configurationComposedTypeName)
    {
        if (configurationComposedTypeName is null)
        {
            return null;
        }

        // The keys are field names from nameof under the default string comparer, so matching is
        // ordinal and case-sensitive.
        if (!s_configurationTypesByName.TryGetValue(configurationComposedTypeName, out var composedType))
        {
            throw new NotImplementedException("Composed configuration type does not exist");
        }

        return composedType;
    }

    /// <summary>
    /// Exposes every catalogue entry as a read-only list. GetByTypes searches it, and
    /// FirstOrDefault there picks by this enumeration order.
    /// </summary>
    public static IReadOnlyList<ConfigurationType> GetConfigurationTypes()
    {
        return s_configurationTypesByName.Values;
    }

    /// <summary>
    /// Maps a domain type name to the item report kind when isItemReport is true, and to the
    /// overview report kind otherwise. The string literals match exactly and case-sensitively.
    /// Example: ("Product", true) gives ItemReportProducts, while ("Product", false) throws
    /// NotImplementedException because no overview report exists for products.
    /// </summary>
    public static NorrorelEnum GetConfigurationComposedTypeReport(string domainTypeName, bool isItemReport)
    {
        if (isItemReport)
        {
            return domainTypeName switch
            {
                "Ingredient" => ItemReportIngredients,
                "Recipe" => ItemReportRecipes,
                "Ration" => ItemReportRations,
                "RecipeProject" => ItemReportRecipeProjects,
                "RationProject" => ItemReportRationProjects,
                "Product" => ItemReportProducts,
                "ProductionOrder" => ItemReportProductionOrders,
                _ => throw new NotImplementedException()
            };
        }

        return domainTypeName switch
        {
            "Ingredient" => OverviewReportIngredients,
            "Recipe" => OverviewReportRecipes,
            "Ration" => OverviewReportRations,
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Only "Recipe" has a flash report kind. Any other name, null included, falls to the discard
    /// arm and throws with a message naming the domain type.
    /// </summary>
    public static NorrorelEnum GetConfigurationFlashReport(string domainTypeName)
    {
        return domainTypeName switch
        {
            "Recipe" => FlashReportRecipes,
            _ => throw new NotImplementedException(
                $"Flash report for DomainType {domainTypeName} is not implemented yet in BestmixConfigurationComposedType.GetConfigurationFlashReport")
        };
    }
    
    /// <summary>
    /// Compares against BestmixDomainType names, not literals, and checks Recipe, Ration and
    /// Ingredient in turn; each returns its batch processing detail kind.
    /// </summary>
    public static NorrorelEnum GetConfigurationComposedTypeFormulaDetail(string domainTypeName)
    {
        if (domainTypeName == BestmixDomainType.Recipe.Name)
        {
            return BatchProcessingRecipesDetail;
        }

        if (domainTypeName == BestmixDomainType.Ration.Name)
        {
            return BatchProcessingRationsDetail;
        }

        if (domainTypeName == BestmixDomainType.Ingredient.Name)
        {
            return BatchProcessingIngredientsDetail;
        }

        // Any other domain type name ends here.
        throw new NotImplementedException();
    }

    /// <summary>
    /// Only Recipe and Ration have copy-to-sites kinds; any other name throws
    /// NotImplementedException.
    /// </summary>
    public static NorrorelEnum GetConfigurationComposedTypeCopyToSites(string domainTypeName)
    {
        if (domainTypeName == BestmixDomainType.Recipe.Name)
        {
            return BatchProcessingRecipesCopyToSites;
        }

        if (domainTypeName == BestmixDomainType.Ration.Name)
        {
            return BatchProcessingRationsCopyToSites;
        }
        
        throw new NotImplementedException();
    }

    /// <summary>
    /// True for the recipe, ration and product compare list reports; ListReportForecastListCompare
    /// is not included.
    /// </summary>
    public static bool IsListReportFormulaCompare(string configurationComposedTypeName)
    {
        return configurationComposedTypeName == ListReportRecipeCompare.Name ||
               configurationComposedTypeName == ListReportRationCompare.Name ||
               configurationComposedTypeName == ListReportProductCompare.Name;
    }
    
    /// <summary>
    /// True only for the recipe and product price list reports; ListReportIngredientPrices returns
    /// false.
    /// </summary>
    public static bool IsListReportPrices(string configurationComposedTypeName)
    {
        return configurationComposedTypeName == ListReportRecipePrices.Name ||
               configurationComposedTypeName == ListReportProductPrices.Name;
    }

    /// <summary>
    /// Matches the two batch processing equation kinds by name.
    /// </summary>
    public static bool IsBatchProcessingRecipesRationsEquation(string configurationComposedTypeName)
    {
        return configurationComposedTypeName == BatchProcessingRecipesEquations.Name ||
               configurationComposedTypeName == BatchProcessingRationsEquations.Name;
    }
    
    /// <summary>
    /// Takes a domain type name, not a kind name. It is true for Recipe, Ration and Ingredient, the
    /// same three types GetConfigurationComposedTypeFormulaDetail accepts.
    /// </summary>
    public static bool CanUseSelectionOrQueryDefinitionSelect(string domainTypeName)
    {
        return domainTypeName == BestmixDomainType.Recipe.Name ||
               domainTypeName == BestmixDomainType.Ration.Name ||
               domainTypeName == BestmixDomainType.Ingredient.Name;
    }

    /// <summary>
    /// True for five product-related kinds: the product compare and product prices list reports,
    /// the product item report, and the product detail and parameter value batch kinds.
    /// </summary>
    public static bool HasNumberOfMostRecentVersionsSetting(string configurationComposedTypeName)
    {
        return configurationComposedTypeName == ListReportProductCompare.Name ||
               configurationComposedTypeName == ListReportProductPrices.Name ||
               configurationComposedTypeName == ItemReportProducts.Name ||
               configurationComposedTypeName == BatchProcessingProductsParameterValues.Name ||
               configurationComposedTypeName == BatchProcessingProductsDetail.Name;
    }
    #endregion

    #region Private Members
    /// <summary>
    /// This catalogue maps each kind's field name to its configuration type and its main and
    /// related item types. customName separates entries whose types would otherwise be the same:
    /// for example, recipe production parameters and recipe copy to sites both have Recipe and
    /// Site.
    /// </summary>
    /// <remarks>
    /// Built on first use rather than in the type initializer: the entries read other catalogues
    /// (BestmixConfigurationType, BestmixDomainType), and the enum initializer touches this type's
    /// fields before it has filled those catalogues, which left them null here.
    /// </remarks>
    private static FrozenDictionary<string, ConfigurationType> s_configurationTypesByName => s_lazyConfigurationTypesByName.Value;

    /// <summary>
    /// A Lazy built from only a factory uses thread-safe execution and publication, so concurrent
    /// first calls build the catalogue once and all see the same dictionary. If the factory throws,
    /// that exception is cached and rethrown on every later access.
    /// </summary>
    private static readonly Lazy<FrozenDictionary<string, ConfigurationType>> s_lazyConfigurationTypesByName = new(CreateConfigurationTypesByName);

    /// <summary>
    /// Builds the catalogue with indexer initializers, so a repeated key would replace the earlier
    /// entry rather than throw. Each key and its configurationComposedTypeName come from the same
    /// nameof, so they stay equal when a field is renamed. An entry lists only the slots it uses,
    /// and GetByTypes compares every slot for most configuration types. ToFrozenDictionary copies
    /// the result into a read-only dictionary built for fast lookups.
    /// </summary>
    private static FrozenDictionary<string, ConfigurationType> CreateConfigurationTypesByName() => new System.Collections.Generic.Dictionary<string, ConfigurationType>
    {
        [nameof(BatchProcessingUnitSystemsNutrients)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingUnitSystemsNutrients),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.UnitSystem.Name,
            type2Name: BestmixDomainType.Nutrient.Name),
        [nameof(BatchProcessingUnitSystemsParameters)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingUnitSystemsParameters),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.UnitSystem.Name,
            type2Name: BestmixDomainType.Parameter.Name),
        [nameof(BatchProcessingIngredientPricelistsIngredientBasePrices)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientPricelistsIngredientBasePrices),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.IngredientPricelist.Name,
            type2Name: BestmixDomainType.Ingredient.Name),
        [nameof(BatchProcessingIngredientPricelistsIngredientCustomerPrices)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientPricelistsIngredientCustomerPrices),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.IngredientPricelist.Name,
            type2Name: BestmixDomainType.Ingredient.Name,
            type3Name: BestmixDomainType.Customer.Name),
        [nameof(BatchProcessingIngredientPricelistsIngredientSitePrices)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientPricelistsIngredientSitePrices),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.IngredientPricelist.Name,
            type2Name: BestmixDomainType.Ingredient.Name,
            type3Name: BestmixDomainType.Site.Name),
        [nameof(BatchProcessingIngredientsBaseAnalysis)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientsBaseAnalysis),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            type2Name: BestmixDomainType.Nutrient.Name),
        [nameof(BatchProcessingIngredientsCustomerAnalysis)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientsCustomerAnalysis),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            type2Name: BestmixDomainType.Nutrient.Name,
            type3Name: BestmixDomainType.Customer.Name),
        [nameof(BatchProcessingIngredientsSiteAnalysis)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientsSiteAnalysis),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            type2Name: BestmixDomainType.Nutrient.Name,
            type3Name: BestmixDomainType.Site.Name),
        [nameof(BatchProcessingIngredientsParameterValues)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientsParameterValues),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            type2Name: BestmixDomainType.Parameter.Name),
        [nameof(BatchProcessingIngredientsProductionParameters)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientsProductionParameters),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            type2Name: BestmixDomainType.Site.Name,
            customName: "ProductionProperties"),
        [nameof(BatchProcessingIngredientsDetail)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientsDetail),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name),
        [nameof(BatchProcessingIngredientsAllergens)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientsAllergens),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            type2Name: BestmixDomainType.Allergen.Name),
        [nameof(BatchProcessingIngredientsUpdatePremixIngredients)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingIngredientsUpdatePremixIngredients),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            customName: "PremixIngredients"),
        [nameof(BatchProcessingRecipesProductionParameters)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipesProductionParameters),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Site.Name,
            customName: "ProductionProperties"),
        [nameof(BatchProcessingProductsProductionParameters)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingProductsProductionParameters),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Product.Name,
            type2Name: BestmixDomainType.Site.Name,
            customName: "ProductionProperties"),
        [nameof(BatchProcessingRecipesDetail)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipesDetail),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            customName: "RecipeDetail"),
        [nameof(BatchProcessingRecipesParameterValues)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipesParameterValues),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Parameter.Name),
        [nameof(BatchProcessingRationsDetail)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRationsDetail),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ration.Name),
        [nameof(BatchProcessingCustomersDetail)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingCustomersDetail),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Customer.Name),
        [nameof(BatchProcessingLotsDetail)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingLotsDetail),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Lot.Name),
        [nameof(BatchProcessingLotsAnalysis)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingLotsAnalysis),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Lot.Name,
            type2Name: BestmixDomainType.Nutrient.Name),
        [nameof(BatchProcessingSamplesDetail)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingSamplesDetail),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Sample.Name),
        [nameof(BatchProcessingProductionOrdersDetail)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingProductionOrdersDetail),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.ProductionOrder.Name),
        [nameof(BatchProcessingRecipeChangeComposition)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipeChangeComposition),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingSubRecipeChangeComposition)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingSubRecipeChangeComposition),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingRationChangeCompositionAddComposition)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRationChangeCompositionAddComposition),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ration.Name),
        [nameof(BatchProcessingRationChangeNutrientConstraints)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRationChangeNutrientConstraints),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ration.Name),
        [nameof(BatchProcessingRecipeChangeExternalConstraints)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipeChangeExternalConstraints),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.ExternalConstraint.Name),
        [nameof(BatchProcessingRecipeCopyActiveProduct)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipeCopyActiveProduct),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingRecipeNutrientDeviation)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipeNutrientDeviation),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Nutrient.Name),
        [nameof(BatchProcessingProductsSubstitution)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingProductsSubstitution),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.ProductMaster.Name),
        [nameof(BatchProcessingSecurityRolesFunctional)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingSecurityRolesFunctional),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.SecurityRole.Name,
            customName: "SecurityRoleFunctional"),
        [nameof(BatchProcessingProductsRefresh)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingProductsRefresh),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Product.Name,
            type2Name: BestmixDomainType.IngredientPricelist.Name),
        [nameof(BatchProcessingRecipesCopyToSites)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipesCopyToSites),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Site.Name),
        [nameof(BatchProcessingRationsCopyToSites)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRationsCopyToSites),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ration.Name,
            type2Name: BestmixDomainType.Site.Name),
        [nameof(BatchProcessingProductsRecursiveUpdate)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingProductsRecursiveUpdate),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Product.Name,
            type2Name: BestmixDomainType.Ingredient.Name),
        [nameof(BatchProcessingRecipePriceCalculation)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipePriceCalculation),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.RecipePricelist.Name,
            type3Name: BestmixDomainType.Parameter.Name),
        [nameof(BatchProcessingRecipesEquations)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipesEquations),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            customName: "RecipesEquations"),
        [nameof(BatchProcessingRationsEquations)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRationsEquations),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Ration.Name,
            customName: "RationsEquations"),
        [nameof(BatchProcessingRecipesCopyToDimensions)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipesCopyToDimensions),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Dimension.Name),
                [nameof(BatchProcessingMultiblendChangeCompositionAddMaterials)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingMultiblendChangeCompositionAddMaterials),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingMultiblendChangeCompositionAddToSubRecipes)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingMultiblendChangeCompositionAddToSubRecipes),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingProductsParameterValues)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingProductsParameterValues),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Product.Name,
            type3Name: BestmixDomainType.Parameter.Name),
        [nameof(BatchProcessingProductsDetail)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingProductsDetail),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Product.Name),
        [nameof(BatchProcessingMultiblendChangeCompositionReplaceMaterials)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingMultiblendChangeCompositionReplaceMaterials),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingRecipesAssignLabelSelections)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipesAssignLabelSelections),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            customName: "RecipesAssignLabels"),
        [nameof(BatchProcessingMultiblendChangeCompositionRemoveMaterials)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingMultiblendChangeCompositionRemoveMaterials),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingMultiblendChangeNutrientConstraints)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingMultiblendChangeNutrientConstraints),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingMultiblendChangeCompositionMaterialConstraints)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingMultiblendChangeCompositionMaterialConstraints),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingCoefficientSetsCoeficientValues)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingCoefficientSetsCoeficientValues),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.CoefficientSet.Name,
            type2Name: BestmixDomainType.Coefficient.Name),
        [nameof(BatchProcessingRecipeChangeMaterialCostConstraints)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipeChangeMaterialCostConstraints),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingRecipeChangeNutrientCostConstraints)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipeChangeNutrientCostConstraints),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingRecipePushFramework)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingRecipePushFramework),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(BatchProcessingProductMastersDetail)] = new ConfigurationType(
            configurationComposedTypeName: nameof(BatchProcessingProductMastersDetail),
            configurationTypeName: BestmixConfigurationType.BatchProcessing.Name,
            mainTypeName: BestmixDomainType.ProductMaster.Name,
            customName: "ProductMastersDetail"),
        [nameof(PostProcessing)] = new ConfigurationType(
            configurationComposedTypeName: nameof(PostProcessing),
            configurationTypeName: BestmixConfigurationType.PostProcessing.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(PostProcessingMultiblend)] = new ConfigurationType(
            configurationComposedTypeName: nameof(PostProcessingMultiblend),
            configurationTypeName: BestmixConfigurationType.PostProcessingMultiblend.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(ItemReportIngredients)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ItemReportIngredients),
            configurationTypeName: BestmixConfigurationType.ItemReport.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name,
            type2Name: BestmixDomainType.Ingredient.Name),
        [nameof(ItemReportRecipes)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ItemReportRecipes),
            configurationTypeName: BestmixConfigurationType.ItemReport.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name,
            type2Name: BestmixDomainType.Recipe.Name),
        [nameof(ItemReportRations)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ItemReportRations),
            configurationTypeName: BestmixConfigurationType.ItemReport.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name,
            type2Name: BestmixDomainType.Ration.Name),
        [nameof(ItemReportRecipeProjects)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ItemReportRecipeProjects),
            configurationTypeName: BestmixConfigurationType.ItemReport.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name,
            type2Name: BestmixDomainType.RecipeProject.Name),
        [nameof(ItemReportRationProjects)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ItemReportRationProjects),
            configurationTypeName: BestmixConfigurationType.ItemReport.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name,
            type2Name: BestmixDomainType.RationProject.Name),
        [nameof(ItemReportProducts)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ItemReportProducts),
            configurationTypeName: BestmixConfigurationType.ItemReport.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name,
            type2Name: BestmixDomainType.Recipe.Name,
            type3Name: BestmixDomainType.Product.Name),
        [nameof(ItemReportProductionOrders)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ItemReportProductionOrders),
            configurationTypeName: BestmixConfigurationType.ItemReport.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name,
            type2Name: BestmixDomainType.ProductionOrder.Name),
        [nameof(OverviewReportIngredients)] = new ConfigurationType(
            configurationComposedTypeName: nameof(OverviewReportIngredients),
            configurationTypeName: BestmixConfigurationType.OverviewReport.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name,
            type2Name: BestmixDomainType.Ingredient.Name),
        [nameof(OverviewReportRecipes)] = new ConfigurationType(
            configurationComposedTypeName: nameof(OverviewReportRecipes),
            configurationTypeName: BestmixConfigurationType.OverviewReport.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name,
            type2Name: BestmixDomainType.Recipe.Name),
        [nameof(OverviewReportRations)] = new ConfigurationType(
            configurationComposedTypeName: nameof(OverviewReportRations),
            configurationTypeName: BestmixConfigurationType.OverviewReport.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name,
            type2Name: BestmixDomainType.Ration.Name),
        [nameof(ImportIngredientPrices)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportIngredientPrices),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.IngredientPricelist.Name,
            type2Name: BestmixDomainType.Ingredient.Name),
        [nameof(ImportReportDefinitions)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportReportDefinitions),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name),
        [nameof(ImportEquations)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportEquations),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.Equation.Name),
        [nameof(ImportSamples)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportSamples),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.Sample.Name),
        [nameof(ImportIngredients)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportIngredients),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name),
        [nameof(ImportLots)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportLots),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.Lot.Name),
        [nameof(ImportProductionOrders)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportProductionOrders),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.ProductionOrder.Name),
        [nameof(ImportStockLists)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportStockLists),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.Stocklist.Name),
        [nameof(ImportForecastLists)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportForecastLists),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.ForecastList.Name),
        [nameof(ImportCoefficientSets)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportCoefficientSets),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.CoefficientSet.Name),
        [nameof(ImportRecipes)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportRecipes),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(ImportProducts)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportProducts),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.Product.Name),
        [nameof(ImportRationTemplates)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportRationTemplates),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.RationTemplate.Name),
        [nameof(ImportCompendiumRules)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportCompendiumRules),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.CompendiumRule.Name),
        [nameof(ImportContracts)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ImportContracts),
            configurationTypeName: BestmixConfigurationType.Import.Name,
            mainTypeName: BestmixDomainType.Contract.Name),
        [nameof(ExportRecipes)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportRecipes),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Parameter.Name,
            type3Name: BestmixDomainType.Dimension.Name),
        [nameof(ExportRations)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportRations),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.Ration.Name,
            type2Name: BestmixDomainType.Parameter.Name,
            type3Name: BestmixDomainType.Dimension.Name),
        [nameof(ExportRecipePrices)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportRecipePrices),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.RecipePricelist.Name,
            type2Name: BestmixDomainType.Recipe.Name,
            type3Name: BestmixDomainType.ProductMaster.Name),
        [nameof(ExportRecipeProjects)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportRecipeProjects),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.RecipeProject.Name,
            type2Name: BestmixDomainType.Parameter.Name,
            type3Name: BestmixDomainType.Parameter.Name,
            type4Name: BestmixDomainType.Dimension.Name),
        [nameof(ExportRationProjects)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportRationProjects),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.RationProject.Name,
            type2Name: BestmixDomainType.Parameter.Name,
            type3Name: BestmixDomainType.Parameter.Name,
            type4Name: BestmixDomainType.Dimension.Name),
        [nameof(ExportMultiblendProjects)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportMultiblendProjects),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.RecipeMultiblend.Name),
        [nameof(ExportReportDefinitions)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportReportDefinitions),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.ReportDefinition.Name),
        [nameof(ExportEquations)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportEquations),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.Equation.Name),
        [nameof(ExportIngredients)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportIngredients),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            type2Name: BestmixDomainType.Parameter.Name,
            type3Name: BestmixDomainType.Site.Name,
            type4Name: BestmixDomainType.Customer.Name),
        [nameof(ExportContracts)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportContracts),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.Contract.Name),
        [nameof(ExportCoefficientSets)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportCoefficientSets),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.CoefficientSet.Name),
        [nameof(ExportCompendiumRules)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportCompendiumRules),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.CompendiumRule.Name),
        [nameof(ExportProductionOrders)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportProductionOrders),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.ProductionOrder.Name,
            type2Name: BestmixDomainType.Parameter.Name),
        [nameof(ExportTranslations)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportTranslations),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.DataLanguage.Name),
        [nameof(ExportIngredientPrices)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportIngredientPrices),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.IngredientPricelist.Name,
            type2Name: BestmixDomainType.Ingredient.Name,
            type3Name: BestmixDomainType.Site.Name),
        [nameof(ExportRationTemplates)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ExportRationTemplates),
            configurationTypeName: BestmixConfigurationType.Export.Name,
            mainTypeName: BestmixDomainType.RationTemplate.Name),
        [nameof(ListReportRecipeMaterialConsumption)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportRecipeMaterialConsumption),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Recipe.Name),
        [nameof(ListReportIngredientAnalysisValues)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportIngredientAnalysisValues),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            type2Name: BestmixDomainType.Nutrient.Name,
            type3Name: BestmixDomainType.Site.Name),
        [nameof(ListReportProductCompare)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportProductCompare),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Nutrient.Name,
            type3Name: BestmixDomainType.Product.Name,
            customName: "ProductCompare"),
        [nameof(ListReportRecipeCompare)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportRecipeCompare),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Nutrient.Name),
        [nameof(ListReportRationCompare)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportRationCompare),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Ration.Name,
            type2Name: BestmixDomainType.Nutrient.Name),
        [nameof(ListReportRecipePrices)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportRecipePrices),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.IngredientPricelist.Name),
        [nameof(ListReportProductPrices)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportProductPrices),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.IngredientPricelist.Name,
            type3Name: BestmixDomainType.Product.Name),
        [nameof(ListReportIngredientPrices)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportIngredientPrices),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.IngredientPricelist.Name,
            type2Name: BestmixDomainType.Ingredient.Name,
            type3Name: BestmixDomainType.Site.Name),
        [nameof(ListReportProductionOrderProjects)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportProductionOrderProjects),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.ProductionOrderProject.Name),
        [nameof(MultiblendProjectMaterialConsumptionReport)] = new ConfigurationType(
            configurationComposedTypeName: nameof(MultiblendProjectMaterialConsumptionReport),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            customName: "MultiblendProjectMaterialConsumptionReport"),
        [nameof(LotAnalysis)] = new ConfigurationType(
            configurationComposedTypeName: nameof(LotAnalysis),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Lot.Name,
            type2Name: BestmixDomainType.Nutrient.Name),
        [nameof(ListReportForecastListCompare)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportForecastListCompare),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.ForecastList.Name,
            type2Name: BestmixDomainType.Recipe.Name,
            type3Name: BestmixDomainType.Ration.Name),
        [nameof(ListReportIngredientDeclaration)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportIngredientDeclaration),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            type2Name: BestmixDomainType.DeclarationSet.Name),
        [nameof(ListReportIngredientAllergensAndClaims)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportIngredientAllergensAndClaims),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name,
            type2Name: BestmixDomainType.Allergen.Name,
            type3Name: BestmixDomainType.Claim.Name),
        [nameof(ListReportRecipeNutrientDeviation)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ListReportRecipeNutrientDeviation),
            configurationTypeName: BestmixConfigurationType.ListReport.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Nutrient.Name,
            customName: "RecipeNutrientDeviation"),
        [nameof(LivestockFeedingRations)] = new ConfigurationType(
            configurationComposedTypeName: nameof(LivestockFeedingRations),
            configurationTypeName: BestmixConfigurationType.LivestockFeeding.Name,
            mainTypeName: BestmixDomainType.Ration.Name,
            isTypeFeedingLivestock: true),
        [nameof(ApproveProductionOrders)] = new ConfigurationType(
            configurationComposedTypeName: nameof(ApproveProductionOrders),
            configurationTypeName: BestmixConfigurationType.Approve.Name,
            mainTypeName: BestmixDomainType.Configuration.Name),
        [nameof(MaterialEvaluationRations)] = new ConfigurationType(
            configurationComposedTypeName: nameof(MaterialEvaluationRations),
            configurationTypeName: BestmixConfigurationType.MaterialEvaluation.Name,
            mainTypeName: BestmixDomainType.Ingredient.Name),
        [nameof(DeviationReport)] = new ConfigurationType(
            configurationComposedTypeName: nameof(DeviationReport),
            configurationTypeName: BestmixConfigurationType.DeviationReport.Name,
            mainTypeName: BestmixDomainType.Recipe.Name,
            type2Name: BestmixDomainType.Recipe.Name),
        [nameof(CompareRecipe)] = new ConfigurationType(
            configurationComposedTypeName: nameof(CompareRecipe),
            configurationTypeName: BestmixConfigurationType.CompareRecipe.Name,
            mainTypeName: BestmixDomainType.Configuration.Name),
        [nameof(FlashReportRecipes)] = new ConfigurationType(
            configurationComposedTypeName: nameof(FlashReportRecipes),
            configurationTypeName: BestmixConfigurationType.FlashReport.Name,
            mainTypeName: BestmixDomainType.FlashReportDefinition.Name,
            type2Name: BestmixDomainType.Recipe.Name),
    }.ToFrozenDictionary();

    #endregion
}
