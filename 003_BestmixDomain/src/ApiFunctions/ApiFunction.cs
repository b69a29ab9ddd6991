/*
 * Declares one public static field per API function the domain offers. Nothing in this class
 * assigns the fields, so each reads null until they are filled. [ExecutesOnDomainType] binds every
 * entry to a domain class or interface. Fields are grouped by that type in alphabetical order,
 * with the IDomainObject group first and the interface-bound groups last. The binding comes from
 * the attribute, not from where a field sits: one Recipe-bound entry sits among the Ingredient
 * entries and one Product-bound entry among the ProductionOrder entries. Beyond the binding, an
 * entry may add [NoWorkingCopy] or [QueuedFunction] but never both, and four entries add
 * [RequiredPermission] with a [DefaultTranslation].
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.Enums;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.ApiFunctions;

/// <summary>
/// Catalogue of the API functions the Bestmix domain exposes. Each entry is a public static field
/// typed as the base NorrorelApiFunction, filled at start-up by NorrorelEnumInitializer, which
/// requires [ExecutesOnDomainType] on every field. [NoWorkingCopy] marks the entries that callers
/// run by id or on a fresh instance, [QueuedFunction] those they enqueue.
/// </summary>
public class ApiFunction : Norrorel.Framework.NorrorelEnums.NorrorelApiFunction
{
    /// <summary>
    /// This first group is bound to the IDomainObject interface rather than to one domain class. Of
    /// all its entries only DataMigration carries an extra attribute, and none of them is queued.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction AddDeclarationCategoryInDeclarationSet;

    /// <summary>
    /// The three Add...InDeclarationSet entries are bound to IDomainObject. Their
    /// Update...InDeclarationSet counterparts are bound to DeclarationCategory,
    /// DeclarationIngredient and DeclarationMethod, and the Remove...InDeclarationSet entries to
    /// DeclarationSet. Changing one of these bindings does not move the others.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction AddDeclarationIngredientInDeclarationSet;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction AddDeclarationMethodInDeclarationSet;

    /// <summary>
    /// Pairs by name with RemoveLibrariesFromLibraryValues further down this group; both are plain
    /// and bound to IDomainObject.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction AddLibrariesToLibraryValueCollection;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction AddMissingConfigurationCustomValues;

    /// <summary>
    /// Both the add and the remove entry for customer animal groups sit on IDomainObject. The
    /// location add and remove entries for customers are bound to Customer instead.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction AddNewAnimalGroupToCustomer;

    /// <summary>
    /// Its removal twin, RemoveNutrientSelectionFromNutrientSelectionFeedingSheetCollection, is
    /// also in this group. Both are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction AddNutrientSelectionToNutrientSelectionFeedingSheetCollection;

    /// <summary>
    /// The removal side is not in this group: RemoveStatusSelectionFromStatuses is bound to the
    /// IHasStatuses interface near the end of the class.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction AddStatusToStatusSelection;

    /// <summary>
    /// A plain, type-agnostic archive entry. ProductionOrderSetArchive is a separate entry bound to
    /// ProductionOrder and carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction Archive;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateAverageSampleValues;

    /// <summary>
    /// Batch-processing row calculators for ingredient overlays, ingredient parameters, pricelists,
    /// production parameters and unit systems are bound to IDomainObject. Most of them have an
    /// Execute... entry of the same stem in this group. Batch processing for customers, lots,
    /// recipe details and similar areas is bound to Configuration instead.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateBatchProcessingIngredientOverlayAnalysisRows;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateBatchProcessingIngredientParameterRows;

    /// <summary>
    /// Its overlay-prices stem also has ExecuteBatchProcessingIngredientPricelistOverlayPrices and
    /// the recalculation entry ReCalculateBatchProcessingIngredientPricelistOverlayPricesRows, both
    /// in this group.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateBatchProcessingIngredientPricelistOverlayPricesRows;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateBatchProcessingIngredientPricelistPricesRows;

    /// <summary>
    /// Unlike its neighbours, this stem has no ExecuteBatchProcessing... entry. The matching setter
    /// in this group is SetIngredientProductionParameterValueBatchProcessing.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateBatchProcessingIngredientProductionParameterRows;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateBatchProcessingProductProductionParameterRows;

    /// <summary>
    /// The recipe production-parameter stem continues in
    /// ExecuteBatchProcessingRecipeProductionParameter and
    /// SetRecipeProductionParameterValueBatchProcessing, both also bound to IDomainObject.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateBatchProcessingRecipeProductionParameterRows;

    /// <summary>
    /// The two unit-system calculators map to ExecuteBatchProcessingUnitSystemNutrient and
    /// ExecuteBatchProcessingUnitSystemParameter. The UnitSystem class has its own setters in the
    /// UnitSystem group.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateBatchProcessingUnitSystemNutrientRows;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateBatchProcessingUnitSystemParameterRows;

    /// <summary>
    /// Pairs with ResetIngredientOverlayValues in this group. The batch-processing reset,
    /// ResetIngredientOverlayValuesBatchProcessing, is bound to Configuration instead.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateIngredientOverlayValues;

    /// <summary>
    /// Shares the sample-processing stem with ExecuteEquationForSampleProcessing and
    /// SetFinalSampleProcessingValue. All three are plain IDomainObject entries.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CalculateSampleProcessingRows;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ChangeNutrientType;

    /// <summary>
    /// Bound to IDomainObject. The template-copy entry for customers,
    /// CopyTemplateDataInNewCustomer, lives in the Customer group.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CopyCustomer;

    /// <summary>
    /// Carries no [NoWorkingCopy], unlike FormulaCopySelectiveToExisting and
    /// IngredientCopySelectiveToExisting, which both do.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CopyRecipeToRationSelectiveToExisting;

    /// <summary>
    /// Bound to IDomainObject, not to User, so it is not listed with the User group's entries.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction CreateOrEditUser;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    [NoWorkingCopy]
    public static NorrorelApiFunction DataMigration;

    /// <summary>
    /// The single-version entry is plain and type-agnostic. BatchDeactivateRecipeVersion is bound
    /// to Recipe and carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction DeactivateRecipeVersion;

    /// <summary>
    /// This variant stays on IDomainObject. The plain
    /// ExecuteBatchProcessingIngredientOverlayAnalysis is bound to Configuration, although both
    /// share the row calculator in this group.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ExecuteBatchProcessingIngredientOverlayAnalysisWithoutRunningEquation;

    /// <summary>
    /// This entry and ExecuteBatchProcessingIngredientParameterProperty both share the
    /// CalculateBatchProcessingIngredientParameterRows stem.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ExecuteBatchProcessingIngredientParameter;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ExecuteBatchProcessingIngredientParameterProperty;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ExecuteBatchProcessingIngredientPricelistOverlayPrices;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ExecuteBatchProcessingIngredientPricelistPrices;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ExecuteBatchProcessingProductProductionParameter;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ExecuteBatchProcessingRecipeProductionParameter;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ExecuteBatchProcessingUnitSystemNutrient;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ExecuteBatchProcessingUnitSystemParameter;

    /// <summary>
    /// The general equation entry, ExecuteEquation, is bound to the IHasEquation interface rather
    /// than to IDomainObject.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ExecuteEquationForSampleProcessing;

    /// <summary>
    /// Paired by name with SaveLibraryValuesPicture further down this group.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction GetAllLibraryValuesPictures;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction GetCalveTixUrl;

    /// <summary>
    /// The two GetReportData... entries here are plain. FormulaGetReportData and
    /// FormulasGetReportData are bound to Recipe and carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction GetReportDataFromEntity;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction GetReportDataOutsideEntity;

    /// <summary>
    /// The other supplier checks, HasSupplierCopy and HasSupplierUpdate, are bound to Supplier, and
    /// only the update one carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction HasSupplierLoad;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ImportTranslations;

    /// <summary>
    /// The initializers for parametrics and side-by-side sit here on IDomainObject, while the
    /// operations on those objects have their own Parametrics and SideBySide groups.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction InitializeParametrics;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction InitializeSideBySide;

    /// <summary>
    /// These Project... entries are bound to IDomainObject, unlike the many Project... entries
    /// bound to FormulaProject.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ProjectCopyIncludedFormulasToNew;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ProjectCopyIncludedFormulasToSpecific;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ProjectSetTemplate;

    /// <summary>
    /// Spelled with a capital C after "Re". A search for "Recalculate" therefore misses it, though
    /// it shares the stem of CalculateBatchProcessingIngredientPricelistOverlayPricesRows.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ReCalculateBatchProcessingIngredientPricelistOverlayPricesRows;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction RemoveAnimalGroupFromCustomer;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction RemoveLibrariesFromLibraryValues;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction RemoveNutrientSelectionFromNutrientSelectionFeedingSheetCollection;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ResetIngredientOverlayValues;

    /// <summary>
    /// SaveCopyFormulaMultiple and SaveCopyStocklist are both plain IDomainObject entries. The
    /// Formula group has its own FormulaSaveCopyWith... entries.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SaveCopyFormulaMultiple;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SaveCopyStocklist;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SaveLibraryValuesPicture;

    /// <summary>
    /// A plain IDomainObject entry. SetModelAnimalGroup is a separate entry bound to
    /// FormulaTemplate.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetAnimalGroup;

    /// <summary>
    /// Written with a lower-case g in "Animalgroup", unlike the other animal-group names, so
    /// case-sensitive searches treat it apart.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetCustomerAnimalgroupParameterValue;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetCustomerResponsible;

    /// <summary>
    /// Batch-weight setters are spread over several bindings: this one,
    /// ProjectSetDefaultBatchWeight and ProjectSetBatchWeight on FormulaProject,
    /// SetConfigurationSettingsBatchWeight on Configuration, and SetBatchWeight on IHasBatchWeight.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetDefaultBatchWeight;

    /// <summary>
    /// The feeding-sheet setters here are type-agnostic. The balanced, complement, robot and
    /// template feeding-sheet setters are bound to RationTemplate.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetFeedingSheetCalculationProperty;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetFeedingSheetParameter;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetFinalSampleProcessingValue;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetIngredientCoefficientSet;

    /// <summary>
    /// Enzyme type is set here on IDomainObject, while SetIngredientEnzymeModel is bound to
    /// Ingredient.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetIngredientEnzymeType;

    /// <summary>
    /// The Set...BatchProcessing setters in this group cover the same areas as the IDomainObject
    /// calculators above. For fixed costs and overlay prices, Configuration adds Replace... entries
    /// with the same stem.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetIngredientFixedCostValuesBatchProcessing;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetIngredientOverlayAnalysisValuesBatchProcessing;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetIngredientOverlayPriceValuesBatchProcessing;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetIngredientParameterValueBatchProcessing;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetIngredientPriceBase;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetIngredientProductionParameterValueBatchProcessing;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetLocation;

    /// <summary>
    /// A separate entry from SetSize, which is bound to LotPackaging.
    /// </summary>
    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetLotPackagingSize;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetPrivate;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetProductProductionParameterValueBatchProcessing;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetRecipeProductionParameterValueBatchProcessing;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction SetUserOptions;

    [ExecutesOnDomainType(typeof(IDomainObject))]
    public static NorrorelApiFunction ValidateUnicityOfDomainKeys;

    /// <summary>
    /// Only the getter of this group carries [NoWorkingCopy]. Selection tables are attached to
    /// their owners through the IHasAllergenSelectionTableSelection entries at the end of the
    /// class.
    /// </summary>
    [ExecutesOnDomainType(typeof(AllergenSelectionTable))]
    public static NorrorelApiFunction AddAllergensToAllergenSelection;

    [ExecutesOnDomainType(typeof(AllergenSelectionTable))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAllergenSelection;

    [ExecutesOnDomainType(typeof(AllergenSelectionTable))]
    public static NorrorelApiFunction RemoveAllergensFromAllergenSelection;

    /// <summary>
    /// Hierarchy setters also exist for Folder and Site. The Folder one is plain; the Site one
    /// carries [QueuedFunction].
    /// </summary>
    [ExecutesOnDomainType(typeof(AllergenSelectionTable))]
    public static NorrorelApiFunction SetHierarchicalStructureForAllergenSelection;

    /// <summary>
    /// User membership is edited from this side through ApprovalRoleAddUsers and
    /// ApprovalRoleRemoveUsers, and from the User side through AddApprovalRolesToUser and
    /// RemoveApprovalRolesFromUser. Only the last two entries of this group carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(ApprovalRole))]
    public static NorrorelApiFunction ApprovalRoleAddUsers;

    [ExecutesOnDomainType(typeof(ApprovalRole))]
    public static NorrorelApiFunction ApprovalRoleRemoveUsers;

    [ExecutesOnDomainType(typeof(ApprovalRole))]
    public static NorrorelApiFunction ApprovalRoleSetSubType;

    [ExecutesOnDomainType(typeof(ApprovalRole))]
    [NoWorkingCopy]
    public static NorrorelApiFunction DeleteRoleStatusesAndUpdateProducts;

    [ExecutesOnDomainType(typeof(ApprovalRole))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductsWithApprovalRoleLinks;

    /// <summary>
    /// Same Add, Get and Remove shape as the allergen table group, without a hierarchy setter.
    /// Again only the getter carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(ClaimSelectionTable))]
    public static NorrorelApiFunction AddClaimsToClaimSelection;

    [ExecutesOnDomainType(typeof(ClaimSelectionTable))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetClaimSelection;

    [ExecutesOnDomainType(typeof(ClaimSelectionTable))]
    public static NorrorelApiFunction RemoveClaimsFromClaimSelection;

    /// <summary>
    /// Carries [NoWorkingCopy], while GetNutrientByEquationCode on Nutrient and
    /// GetParameterByEquationCode on Parameter have the same shape but carry no extra attribute.
    /// </summary>
    [ExecutesOnDomainType(typeof(Coefficient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetCoefficientByEquationCode;

    /// <summary>
    /// All three CommunicationRoute entries are plain. SetCommunicationRouteSettingsBlobForeignKey
    /// mirrors SetConfigurationSettingsBlobForeignKey in the Configuration group.
    /// </summary>
    [ExecutesOnDomainType(typeof(CommunicationRoute))]
    public static NorrorelApiFunction AddSelectionsToCommunicationRoute;

    [ExecutesOnDomainType(typeof(CommunicationRoute))]
    public static NorrorelApiFunction RemoveSelectionsFromCommunicationRoute;

    [ExecutesOnDomainType(typeof(CommunicationRoute))]
    public static NorrorelApiFunction SetCommunicationRouteSettingsBlobForeignKey;

    /// <summary>
    /// A plain add/remove pair. ProductMasterSaveUsedCompendiumRules (ProductMaster) and
    /// RecipeDeclarationValidateCompendiumRules (Recipe) carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(CompendiumRule))]
    public static NorrorelApiFunction AddCompendiumLibraries;

    [ExecutesOnDomainType(typeof(CompendiumRule))]
    public static NorrorelApiFunction RemoveCompendiumLibraries;

    /// <summary>
    /// In this group the getter carries [NoWorkingCopy] and the setter does not.
    /// </summary>
    [ExecutesOnDomainType(typeof(ComplianceFramework))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetActiveComplianceFrameworks;

    [ExecutesOnDomainType(typeof(ComplianceFramework))]
    public static NorrorelApiFunction SetComplianceLevelName;

    /// <summary>
    /// Configuration holds the largest group. Every ...SaveChanges entry carries [NoWorkingCopy],
    /// as do the product-parameter steps and the constraint and deviation row calculators. Eight
    /// entries carry [QueuedFunction], and the rest are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction AddIdsToFeedingLivestockNutrientObjectCollection;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction AddIdsToFeedingLivestockParameterObjectCollection;

    /// <summary>
    /// Each AddIdsTo... collection entry here has a RemoveIds... counterpart further down. Three of
    /// those counterparts omit "From" (both feeding-livestock ones and the report-definition
    /// file-path one), so a search for "RemoveIdsFrom" misses them.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction AddIdsToMainObjectCollection;

    /// <summary>
    /// The numbered collections 2 to 5 have both adders here and removers
    /// RemoveIdsFromObjectCollection2 to RemoveIdsFromObjectCollection5. Adding a sixth collection
    /// means adding both entries.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction AddIdsToObjectCollection2;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction AddIdsToObjectCollection3;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction AddIdsToObjectCollection4;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction AddIdsToObjectCollection5;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction AddIdsToReportDefinitionFilePathObjectCollection;

    /// <summary>
    /// This ...SaveChanges entry carries [NoWorkingCopy], like every other one in the block. The
    /// calculators of the ration and recipe constraint and deviation grids carry it too, while the
    /// detail-row calculators they save for do not.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingIngredientDetailSaveChanges;

    /// <summary>
    /// No CalculateBatchProcessing... entry with the ProductMasterDetail stem exists in this class.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingProductMasterDetailSaveChanges;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingRationDetailSaveChanges;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingRationNutrientConstraintsSaveChanges;

    /// <summary>
    /// Named ...RemoveCompositionSave rather than ...SaveChanges.
    /// BatchProcessingRationChangeCompositionSave (Ration) and
    /// BatchProcessingRecipeChangeCompositionSave (Recipe) follow the same pattern and also carry
    /// [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingRationRemoveCompositionSave;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingRecipeDetailSaveChanges;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingRecipeMaterialCostConstraintsSaveChanges;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingRecipeNutrientConstraintsSaveChanges;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingRecipeNutrientCostConstraintsSaveChanges;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingRecipeNutrientDeviationSaveChanges;

    /// <summary>
    /// The four Calculate...PerRecipeRows calculators for composition changes are plain. Execute
    /// entries exist for consolidated, external and plain material constraints, but the composition
    /// stem has none. Its setters are the Set...ChangeComposition... entries.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingChangeCompositionPerRecipeRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingChangeConsolidatedMaterialConstraintsPerRecipeRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingChangeExternalConstraintsPerRecipeRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingChangeMaterialConstraintsPerRecipeRows;

    /// <summary>
    /// Its Execute counterpart keeps "Rows" in its name:
    /// ExecuteBatchProcessingCopyActiveProductRows.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingCopyActiveProductRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingCustomerDetailRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingIngredientAllergensRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingIngredientAnalysisRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingIngredientDetailRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingLotDetailRows;

    /// <summary>
    /// Every product-parameter batch step carries [NoWorkingCopy]: this calculator,
    /// ExecuteBatchProcessingProductParameterValues and SetProductParameterValueBatchProcessing.
    /// The recipe-parameter calculator, executor and setter are all plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CalculateBatchProcessingProductParameterRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingProductSubstitutionRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingProductionOrderDetailRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingRationDetailRows;

    /// <summary>
    /// Constraint and deviation calculators in this group carry [NoWorkingCopy], matching their
    /// ...SaveChanges entries above. Neighbouring detail and parameter calculators do not.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CalculateBatchProcessingRationNutrientConstraintsRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingRecipeDetailRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CalculateBatchProcessingRecipeMaterialCostConstraintRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CalculateBatchProcessingRecipeNutrientConstraintsRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CalculateBatchProcessingRecipeNutrientCostConstraintRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CalculateBatchProcessingRecipeNutrientDeviationRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingRecipeParameterRows;

    /// <summary>
    /// Its results pair by name with SavePricesAfterBatchProcessingCalculateRecipePrices further
    /// down, which carries [NoWorkingCopy] while this calculator does not.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingRecipePriceCalculationRows;

    /// <summary>
    /// Ends in the singular "Row", unlike the other calculators. Its executor is
    /// ExecuteBatchProcessingRemoveMaterials.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingRemoveMaterialsPerRecipeRow;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingReplaceMaterialsRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingSampleDetailRows;

    /// <summary>
    /// The security-role stem continues in ExecuteBatchProcessingSecurityRoleFunctional. Its setter
    /// is named SetFunctionPermissionValueBatchProcessing rather than after the stem.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateBatchProcessingSecurityRoleFunctionalRows;

    /// <summary>
    /// The Calculate...ReportRows entries in this group are all plain and bound to Configuration,
    /// whatever domain the report covers.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateForecastListCompareReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateIngredientAllergenReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateIngredientAnalysisReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateIngredientClaimReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateIngredientDeclarationReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateIngredientPricesReportRows;

    /// <summary>
    /// The three animal-level livestock calculators are bound to Configuration.
    /// CalculateLivestockAverageParameterValues and CalculateLivestockStageForAnimals are bound to
    /// Customer.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateLivestockAnimalAverageInputParameterValues;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateLivestockAnimalAverageResultParameterValues;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateLivestockAnimalIndividualParameterValues;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateLotAnalysisReportRows;

    /// <summary>
    /// GetIncludedMaterialIdsForMaterialConsumption, further down this group, shares the
    /// material-consumption stem.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateMaterialConsumptionReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateProductCompareReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateProductPricesReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateRationCompareReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateRecipeCompareReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateRecipeNutrientDeviationsReportRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CalculateRecipePricesReportRows;

    /// <summary>
    /// Breaks the Set...BatchProcessing prefix used by the other composition setters in this group,
    /// so it sorts apart from them.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ChangeMaterialCompositionValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CleanupTempStoreRecords;

    /// <summary>
    /// Its removal twin is RemoveIdsFromMaterialEvaluationIngredientsObjectCollection, with
    /// "Ingredients" in the plural. FormulaExecuteMaterialEvaluation is bound to Recipe.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ConfigurationAddMaterialEvaluationIngredientIdsToCollection;

    /// <summary>
    /// The four Create...PreviewRows import-preview entries are plain. SaveAfterPreview, further
    /// down, carries [QueuedFunction].
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CreateForecastImportPreviewRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CreateImportIngredientsPreviewRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CreateIngredientPriceListImportPreviewRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction CreateStockListImportPreviewRows;

    /// <summary>
    /// Deriving material ids from product masters is plain here. The recipe variant that follows
    /// carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction DetermineMaterialTypedIdsFromProductMasters;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction DetermineMaterialTypedIdsFromRecipes;

    /// <summary>
    /// The ExecuteBatchProcessing... entries in this group are plain except
    /// ExecuteBatchProcessingProductDetail and ExecuteBatchProcessingProductParameterValues.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingAddMaterials;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingAddToSubRecipes;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingChangeConsolidatedMaterialConstraints;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingChangeExternalMaterialConstraints;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingChangeMaterialConstraints;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingCopyActiveProductRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingCustomerDetail;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingIngredientAllergensRows;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingIngredientAnalysis;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingIngredientDetail;

    /// <summary>
    /// This is the Configuration-bound executor. Its "WithoutRunningEquation" variant is bound to
    /// IDomainObject.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingIngredientOverlayAnalysis;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingLotDetail;

    /// <summary>
    /// No CalculateBatchProcessingProductDetailRows entry exists. The product-side calculator in
    /// this group is CalculateBatchProcessingProductParameterRows.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteBatchProcessingProductDetail;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteBatchProcessingProductParameterValues;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingProductionOrderDetail;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingRationDetail;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingRecipeDetail;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingRecipeParameter;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingRemoveMaterials;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingReplaceMaterials;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingSampleDetail;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ExecuteBatchProcessingSecurityRoleFunctional;

    /// <summary>
    /// Six consecutive [QueuedFunction] entries start here. ImportQueued and SaveAfterPreview are
    /// the only other queued Configuration entries.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [QueuedFunction]
    public static NorrorelApiFunction ExecuteFormulasEquation;

    [ExecutesOnDomainType(typeof(Configuration))]
    [QueuedFunction]
    public static NorrorelApiFunction ExecuteIngredientUpdatePremixIngredients;

    [ExecutesOnDomainType(typeof(Configuration))]
    [QueuedFunction]
    public static NorrorelApiFunction ExecuteProductRecursiveUpdate;

    [ExecutesOnDomainType(typeof(Configuration))]
    [QueuedFunction]
    public static NorrorelApiFunction ExecuteRefreshProductsPostProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    [QueuedFunction]
    public static NorrorelApiFunction ExecuteSubstituteProductsPostProcessing;

    /// <summary>
    /// "Queued" in the names of ExportQueued and ImportQueued matches their [QueuedFunction]
    /// attribute. The attribute, not the name, is what marks them.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [QueuedFunction]
    public static NorrorelApiFunction ExportQueued;

    /// <summary>
    /// Among the Get entries here, GetConfigurationsById and GetQuantityVisibleByRecipeId carry
    /// [NoWorkingCopy], and the other three are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetConfigurationsById;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction GetImportEntities;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction GetIncludedMaterialIdsForMaterialConsumption;

    /// <summary>
    /// Bound to Configuration and plain, while every other GetListProducts... entry is bound to
    /// Product and carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction GetListProductsByProductMasterIdsAndAmountOfVersions;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetQuantityVisibleByRecipeId;

    [ExecutesOnDomainType(typeof(Configuration))]
    [QueuedFunction]
    public static NorrorelApiFunction ImportQueued;

    /// <summary>
    /// The two batch-processing detail initializers carry [NoWorkingCopy].
    /// InitializeLivestockFeeding and LivestockInitializeRations that follow are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction InitializeBatchProcessingRationDetail;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction InitializeBatchProcessingRecipeDetail;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction InitializeLivestockFeeding;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction LivestockInitializeRations;

    /// <summary>
    /// Another product-side batch entry carrying [NoWorkingCopy], in line with the product detail
    /// and parameter steps.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductBatchProcessingGeneralValidation;

    /// <summary>
    /// Removal counterparts of the AddIdsTo... entries above. The first two and
    /// RemoveIdsReportDefinitionFilePathObjectCollection omit "From" in their names.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction RemoveIdsFeedingLivestockNutrientObjectCollection;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction RemoveIdsFeedingLivestockParameterObjectCollection;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction RemoveIdsFromMainObjectCollection;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction RemoveIdsFromMaterialEvaluationIngredientsObjectCollection;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction RemoveIdsFromObjectCollection2;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction RemoveIdsFromObjectCollection3;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction RemoveIdsFromObjectCollection4;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction RemoveIdsFromObjectCollection5;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction RemoveIdsReportDefinitionFilePathObjectCollection;

    /// <summary>
    /// The Replace... entries pair with the IDomainObject setters
    /// SetIngredientFixedCostValuesBatchProcessing and
    /// SetIngredientOverlayPriceValuesBatchProcessing. The two Reset... entries that follow are the
    /// batch counterparts of ResetIngredientOverlayValues.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ReplaceIngredientFixedCostValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ReplaceIngredientOverlayPriceValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ResetIngredientOverlayValuesBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction ResetIngredientPricelistOverlayValuesBatchProcessing;

    /// <summary>
    /// The save step after the Create...PreviewRows entries. Unlike them, it carries
    /// [QueuedFunction].
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    [QueuedFunction]
    public static NorrorelApiFunction SaveAfterPreview;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SavePricesAfterBatchProcessingCalculateRecipePrices;

    /// <summary>
    /// The Set...ChangeComposition..., Set...ChangeConsolidated... and Set...ChangeExternal...
    /// setters in this group are all plain, like their row calculators.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetCompositionValueChangeCompositionBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetCompositionValueReplaceMaterialBatchProcessing;

    /// <summary>
    /// The SetConfiguration... setters are all plain. The blob foreign-key setter has a plural
    /// twin, SetConfigurationSettingsBlobForeignKeys.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConfigurationComposedType;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConfigurationFormSelections;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConfigurationSelections;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConfigurationSettings;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConfigurationSettingsBatchWeight;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConfigurationSettingsBlobForeignKey;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConfigurationSettingsBlobForeignKeys;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConfigurationSettingsParameterValue;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConsolidatedCompositionValueChangeCompositionBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConstraintTypeChangeCompositionBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConstraintTypeChangeConsolidatedCompositionBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetConstraintTypeChangeExternalMaterialConstraintBatchProcessing;

    /// <summary>
    /// Each Set...DetailValueBatchProcessing entry here pairs by stem with a
    /// CalculateBatchProcessing...DetailRows entry and an ExecuteBatchProcessing...Detail entry in
    /// this group. This holds for customer, ingredient, lot, production-order, ration, recipe and
    /// sample details.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetCustomerDetailValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetExternalMaterialConstraintValueChangeCompositionBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetFunctionPermissionValueBatchProcessing;

    /// <summary>
    /// Shares its stem with CalculateBatchProcessingIngredientAnalysisRows and
    /// ExecuteBatchProcessingIngredientAnalysis, all plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetIngredientAnalysisValuesBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetIngredientDetailValueBatchProcessing;

    /// <summary>
    /// The animal setters here are bound to Configuration. SetCustomerLivestockAnimalLivestockStage
    /// and SetCustomerLivestockAnimalParameterValue are bound to Customer.
    /// </summary>
    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetLivestockAnimalLivestockStage;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetLivestockAnimalParameterValue;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetLotDetailValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SetProductParameterValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetProductionOrderDetailValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetRationDetailValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetRecipeDetailValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetRecipeParameterValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetSampleDetailValueBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SetUseChangeCompositionBatchProcessing;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SyncLivestockCustomer;

    [ExecutesOnDomainType(typeof(Configuration))]
    public static NorrorelApiFunction SyncLivestockRationOverviewData;

    /// <summary>
    /// A plain add/remove pair. The customer side reads and saves cross-reference tables through
    /// GetCustomerCrossReferenceTables and SaveCustomerCrossReferenceTables in the Customer group.
    /// </summary>
    [ExecutesOnDomainType(typeof(CrossReferenceTable))]
    public static NorrorelApiFunction AddIdsToCrossReferenceTableSelections;

    [ExecutesOnDomainType(typeof(CrossReferenceTable))]
    public static NorrorelApiFunction RemoveIdsFromCrossReferenceTableSelections;

    /// <summary>
    /// Five Customer entries carry [NoWorkingCopy]: CanResetAllOverlaysForCustomers,
    /// DeleteCustomer, DeleteCustomerSearchWhereReferenced, GetCustomer and
    /// GetMaterialDiscountsByCustomerIds. ResetOverlaysForCustomers carries [QueuedFunction], and
    /// the rest are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction AddLivestockStageToCustomerLivestock;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction AddMaterialProductionPropertyToCustomer;

    /// <summary>
    /// Adding locations is bound to Customer here, and so is RemoveLocationsFromCustomer. The
    /// animal-group equivalents are bound to IDomainObject.
    /// </summary>
    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction AddNewLocationToCustomer;

    /// <summary>
    /// The sharing entries are all plain: this adder, RemoveSharedCustomersForCustomer,
    /// CanCurrentUserShareCustomer and GetPossibleUsersToShareCustomerWith.
    /// </summary>
    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction AddSharedCustomersForCustomer;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction CalculateLivestockAverageParameterValues;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction CalculateLivestockStageForAnimals;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction CanCurrentUserShareCustomer;

    /// <summary>
    /// Carries [NoWorkingCopy], while the reset it is named for, ResetOverlaysForCustomers, carries
    /// [QueuedFunction]. The Site group repeats this pairing.
    /// </summary>
    [ExecutesOnDomainType(typeof(Customer))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CanResetAllOverlaysForCustomers;

    /// <summary>
    /// Every CopyTemplateDataInNew... entry is plain, whichever type it is bound to: Customer,
    /// FormulaProject, Ingredient, Lot, PackagingMaterial, ProductMaster, ProductionOrder or
    /// RecipeMultiblend.
    /// </summary>
    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction CopyTemplateDataInNewCustomer;

    /// <summary>
    /// The own-materials adder and remover here are plain. UpdateCustomerOwnMaterials is bound to
    /// the IHasCustomer interface near the end.
    /// </summary>
    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction CustomerAddIdsToOwnMaterials;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction CustomerRemoveIdsFromOwnMaterials;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction CustomerSetMaterialCapacity;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction CustomerSetMaterialThreshold;

    [ExecutesOnDomainType(typeof(Customer))]
    [NoWorkingCopy]
    public static NorrorelApiFunction DeleteCustomer;

    [ExecutesOnDomainType(typeof(Customer))]
    [NoWorkingCopy]
    public static NorrorelApiFunction DeleteCustomerSearchWhereReferenced;

    [ExecutesOnDomainType(typeof(Customer))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetCustomer;

    /// <summary>
    /// Plain, unlike GetCustomer just above it, which carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction GetCustomerCrossReferenceTables;

    [ExecutesOnDomainType(typeof(Customer))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetMaterialDiscountsByCustomerIds;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction GetPossibleUsersToShareCustomerWith;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction ImportCustomerAnimals;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction InitializeCustomerData;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction RemoveCustomerLivestockAnimalParameterValues;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction RemoveLivestockStageFromCustomerLivestock;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction RemoveLocationsFromCustomer;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction RemoveMaterialProductionPropertyFromCustomer;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction RemoveSharedCustomersForCustomer;

    [ExecutesOnDomainType(typeof(Customer))]
    [QueuedFunction]
    public static NorrorelApiFunction ResetOverlaysForCustomers;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction SaveCustomerCrossReferenceTables;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction SetCustomerLivestockAnimalLivestockStage;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction SetCustomerLivestockAnimalParameterValue;

    /// <summary>
    /// The customer livestock setters for boundary, criteria and stage priority are all plain
    /// Customer entries.
    /// </summary>
    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction SetCustomerLivestockBoundaryValue;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction SetCustomerLivestockCriteriaValue;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction SetCustomerLivestockStagePriority;

    [ExecutesOnDomainType(typeof(Customer))]
    public static NorrorelApiFunction SetCustomerLocationParameterValue;

    /// <summary>
    /// All CustomerTemplate entries are plain. They come in Add, Remove and Set sets for customer
    /// template, livestock, location and model animal group parameters.
    /// </summary>
    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction AddCustomerTemplateParameterValues;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction AddLivestockParameters;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction AddLocationsParameterValues;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction AddModelAnimalGroupParameterValues;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction RemoveCustomerTemplateParameterValues;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction RemoveLivestockParameters;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction RemoveLocationsParameterValues;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction RemoveModelAnimalGroupParameterValues;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction SetCustomerTemplateParameterValue;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction SetLivestockParameterValue;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction SetLocationsParameterValue;

    [ExecutesOnDomainType(typeof(CustomerTemplate))]
    public static NorrorelApiFunction SetModelAnimalGroupParameterValue;

    /// <summary>
    /// The category setters here are mirrored one to one by the DeclarationIngredient group below.
    /// </summary>
    [ExecutesOnDomainType(typeof(DeclarationCategory))]
    public static NorrorelApiFunction SetActionForThresholdForDeclarationCategory;

    [ExecutesOnDomainType(typeof(DeclarationCategory))]
    public static NorrorelApiFunction SetTypeForDeclarationCategory;

    [ExecutesOnDomainType(typeof(DeclarationCategory))]
    public static NorrorelApiFunction UpdateDeclarationCategoryInDeclarationSet;

    [ExecutesOnDomainType(typeof(DeclarationIngredient))]
    public static NorrorelApiFunction SetActionForThresholdForDeclarationIngredient;

    [ExecutesOnDomainType(typeof(DeclarationIngredient))]
    public static NorrorelApiFunction SetTypeForDeclarationIngredient;

    [ExecutesOnDomainType(typeof(DeclarationIngredient))]
    public static NorrorelApiFunction UpdateDeclarationIngredientInDeclarationSet;

    /// <summary>
    /// Methods get only the Update...InDeclarationSet entry. There is no threshold or type setter
    /// for them.
    /// </summary>
    [ExecutesOnDomainType(typeof(DeclarationMethod))]
    public static NorrorelApiFunction UpdateDeclarationMethodInDeclarationSet;

    /// <summary>
    /// Only GetIngredientDeclarationRows and UpdateLinkedIngredients in this group carry
    /// [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction AddParametersToDeclarationSet;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction AddTextLibraryToDeclarationSet;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientDeclarationRows;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction RemoveDeclarationCategoriesInDeclarationSet;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction RemoveDeclarationIngredientsInDeclarationSet;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction RemoveDeclarationMethodsInDeclarationSet;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction RemoveParametersFromDeclarationSet;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction RemoveTextLibraryFromDeclarationSet;

    /// <summary>
    /// Save...WithChanges exists for categories and ingredients but not for methods.
    /// </summary>
    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction SaveDeclarationCategoriesWithChanges;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction SaveDeclarationIngredientsWithChanges;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction SetAlternativeSetForDeclarationSet;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction SetDeclarationSetForDeclarationCategory;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction SetDeclarationSetForDeclarationIngredient;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    public static NorrorelApiFunction SetDeclarationSetForDeclarationMethod;

    [ExecutesOnDomainType(typeof(DeclarationSet))]
    [NoWorkingCopy]
    public static NorrorelApiFunction UpdateLinkedIngredients;

    /// <summary>
    /// All EnzymeModel entries are plain. The per-ingredient raise setter,
    /// SetEnzymePerIngredientInclusionRateNutritionalRaise, is bound to IHasEnzymeInclusionRates,
    /// while the per-step one is here.
    /// </summary>
    [ExecutesOnDomainType(typeof(EnzymeModel))]
    public static NorrorelApiFunction AddNutrientsToDiminishingEffectiveness;

    [ExecutesOnDomainType(typeof(EnzymeModel))]
    public static NorrorelApiFunction CalculateEnzymeInclusionRateDerivates;

    [ExecutesOnDomainType(typeof(EnzymeModel))]
    public static NorrorelApiFunction CalculateEnzymePhytaseCumulativeValues;

    [ExecutesOnDomainType(typeof(EnzymeModel))]
    public static NorrorelApiFunction RemoveNutrientsFromDiminishingEffectiveness;

    [ExecutesOnDomainType(typeof(EnzymeModel))]
    public static NorrorelApiFunction SetEnzymeDefaultValue;

    [ExecutesOnDomainType(typeof(EnzymeModel))]
    public static NorrorelApiFunction SetEnzymeInclusionRate;

    [ExecutesOnDomainType(typeof(EnzymeModel))]
    public static NorrorelApiFunction SetEnzymePerStepInclusionRateNutritionalRaise;

    [ExecutesOnDomainType(typeof(Equation))]
    public static NorrorelApiFunction EquationSetPassword;

    /// <summary>
    /// The only Equation entry carrying [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Equation))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetUsedEntitiesIdsFromEquation;

    /// <summary>
    /// The UpdateReferencesIn... entries for Equation, LabelDefinition, Nutrient and
    /// IReportDefinitionLayout are all plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Equation))]
    public static NorrorelApiFunction UpdateReferencesInEquation;

    [ExecutesOnDomainType(typeof(EquationModel))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetCNCPSConnectorAMTSData;

    /// <summary>
    /// The Open... entries for EquationModel, Formula, Ration and Recipe all carry [NoWorkingCopy],
    /// as does ProductionOrderOpenEntity. RecipeMultiblendOpen is plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(EquationModel))]
    [NoWorkingCopy]
    public static NorrorelApiFunction OpenEquationModel;

    [ExecutesOnDomainType(typeof(EquationModel))]
    public static NorrorelApiFunction SaveEquationModelSettings;

    /// <summary>
    /// All four ExternalConstraint entries are plain add/remove pairs, one pair for the numerator
    /// ids and one for the denominator ids.
    /// </summary>
    [ExecutesOnDomainType(typeof(ExternalConstraint))]
    public static NorrorelApiFunction AddIdsToDenominatorConstraint;

    [ExecutesOnDomainType(typeof(ExternalConstraint))]
    public static NorrorelApiFunction AddIdsToNumeratorConstraint;

    [ExecutesOnDomainType(typeof(ExternalConstraint))]
    public static NorrorelApiFunction RemoveIdsFromDenominatorConstraint;

    [ExecutesOnDomainType(typeof(ExternalConstraint))]
    public static NorrorelApiFunction RemoveIdsFromNumeratorConstraint;

    [ExecutesOnDomainType(typeof(FlashReportDefinition))]
    public static NorrorelApiFunction GetFlashReportData;

    [ExecutesOnDomainType(typeof(Folder))]
    public static NorrorelApiFunction SetHierarchicalStructureForFolder;

    /// <summary>
    /// Getters by id and by list-and-formula carry [NoWorkingCopy]. The single-value and subtype
    /// setters are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(ForecastList))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetForecastListsByIds;

    [ExecutesOnDomainType(typeof(ForecastList))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetForecastValuesForForecastListAndFormula;

    [ExecutesOnDomainType(typeof(ForecastList))]
    public static NorrorelApiFunction SetCustomerForForecastList;

    [ExecutesOnDomainType(typeof(ForecastList))]
    public static NorrorelApiFunction SetForecastListDomainSubType;

    /// <summary>
    /// The single-value setter is plain. SetForecastValuesForForecastListAndFormula carries
    /// [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(ForecastList))]
    public static NorrorelApiFunction SetForecastValue;

    [ExecutesOnDomainType(typeof(ForecastList))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SetForecastValuesForForecastListAndFormula;

    /// <summary>
    /// Formula entries are mostly plain. Five carry [NoWorkingCopy], the two copy-to-sites entries
    /// carry [QueuedFunction], and three carry [RequiredPermission].
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction ApplyEditedFormula;

    /// <summary>
    /// One of four entries with [RequiredPermission] for Read in ExplicitGrantedInSecurityRole mode
    /// plus a [DefaultTranslation]. The others are the round-whole setter below, OrderCreate in
    /// this group, and ProjectOptimize on FormulaProject.
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ExplicitGrantedInSecurityRole)]
    [DefaultTranslation("Historical ration composition correction")]
    public static NorrorelApiFunction BestmixHistoricalRationCompositionCorrection;

    /// <summary>
    /// Sits between the two permission entries but carries no attribute beyond its binding.
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction BestmixRecipeSetLimitType;

    [ExecutesOnDomainType(typeof(Formula))]
    [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ExplicitGrantedInSecurityRole)]
    [DefaultTranslation("Recipe set round whole")]
    public static NorrorelApiFunction BestmixRecipeSetRoundWhole;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction DisableProductActiveVersionForSpecifiedProductMasterId;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaAddMaterialsToComposition;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaCheckIngredientPricesPermissions;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaCheckProductMasters;

    /// <summary>
    /// The four FormulaClear... entries (general data, input/result parameters, library values,
    /// settings) are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaClearGeneralData;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaClearInputResultParameters;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaClearLibraryValues;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaClearSettings;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaCloneForEditInProject;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaCopyCustomerSpecificToNewSpecific;

    /// <summary>
    /// Copying selectively to an existing formula carries [NoWorkingCopy], and copying to a new one
    /// does not. The Ingredient group shows the same split.
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaCopySelectiveToExisting;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaCopySelectiveToNew;

    /// <summary>
    /// Both copy-to-sites entries carry [QueuedFunction], and they differ in name only by Replace
    /// or Update.
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    [QueuedFunction]
    public static NorrorelApiFunction FormulaCopyToSitesReplaceSubRecipes;

    [ExecutesOnDomainType(typeof(Formula))]
    [QueuedFunction]
    public static NorrorelApiFunction FormulaCopyToSitesUpdateSubRecipes;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaGetActiveProduct;

    [ExecutesOnDomainType(typeof(Formula))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaGetFormulas;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaGetIngredientProductionProperties;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaGetProductVersions;

    /// <summary>
    /// Template getters carry [NoWorkingCopy] here and on ProductMaster. The ...SetTemplate setters
    /// on Ingredient, PackagingMaterial, ProductMaster and IDomainObject are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaGetTemplate;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaInitializeForClient;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaMoveMaterials;

    /// <summary>
    /// Carries [NoWorkingCopy], while FormulaRefreshFormulaRelatedData just below it is plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaRefreshDimensionAfterCopy;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaRefreshFormulaRelatedData;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSaveCopyWithCopyArgument;

    /// <summary>
    /// Carries only the binding. The "WithoutWorkingCopy" in its name does not add [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSaveCopyWithCopyArgumentWithoutWorkingCopy;

    /// <summary>
    /// Dimension saves on Formula are plain. FormulaSaveRecipeDimensions and FormulaSaveRecipes are
    /// bound to Recipe and carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSaveDimension;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSaveInDimension;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetBalance;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetCompositionSequence;

    /// <summary>
    /// A separate entry from SetCompositionStateInc, which is bound to RecipeTemplate.
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetCompositionStateInc;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetConcentrateRatioNutrientValue;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetFloater;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetMaterialPrice;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetMaterialPrintOption;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetMaterialRestrictionType;

    /// <summary>
    /// Singular and plural user-availability setters both exist and are both plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetMaterialUserAvailable;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetMaterialValue;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetMaterialsUserAvailable;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSetNutrientValue;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction FormulaSyncDimensionCompositionRemarks;

    [ExecutesOnDomainType(typeof(Formula))]
    [NoWorkingCopy]
    public static NorrorelApiFunction OpenFormula;

    [ExecutesOnDomainType(typeof(Formula))]
    [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ExplicitGrantedInSecurityRole)]
    [DefaultTranslation("Order create")]
    public static NorrorelApiFunction OrderCreate;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction RationCalculateBasisAnalysis;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction RationSaveProductMasterCustomerPrices;

    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction RecipeDeleteNewSubRecipe;

    /// <summary>
    /// The push/pull command entries are spread across types. Saving one is plain here,
    /// DeleteFormulaPushPullCommands is plain on Recipe, and the getters on PushPullFramework carry
    /// [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction SaveFormulaPushPullCommand;

    /// <summary>
    /// Ingredient prices are also saved through FormulaProjectSaveIngredientPrices and
    /// RecipeMultiblendSaveIngredientPrices, both plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Formula))]
    public static NorrorelApiFunction SaveIngredientPrices;

    /// <summary>
    /// Every FormulaProject entry is plain except ProjectOptimize, which carries the permission and
    /// translation attributes.
    /// </summary>
    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction CopyTemplateDataInNewProject;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction CreateConstraintCollectionBackupState;

    /// <summary>
    /// Plain, despite "WorkingCopy" in its name.
    /// </summary>
    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction CreateWorkingCopyAndExecuteFunction;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction FormulaProjectGetIngredientIds;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction FormulaProjectSaveIngredientPrices;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction InitializeProject;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction LoadCustomerParameterValues;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectAddFormulas;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectFormulaExecuteEquations;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectFormulaExecutePriceCalculation;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectInitializeSubWorkingCopies;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectMaterialDetail;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectNutrientDetail;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    [RequiredPermission(EntityPermission.Read, ApiFunctionPermissionMode.ExplicitGrantedInSecurityRole)]
    [DefaultTranslation("Project optimize")]
    public static NorrorelApiFunction ProjectOptimize;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectOverviewParameters;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectOverviewParametersByEquation;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectRefreshMaterials;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectRefreshNutrients;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectSetBatchWeight;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectSetCustomer;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectSetDefaultBatchWeight;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ProjectSetIngredientPricelist;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction RationProjectChangeCompositionType;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction RemoveFormulaFromProject;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction ResetConstraintsOnFormulas;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction SetProjectType;

    [ExecutesOnDomainType(typeof(FormulaProject))]
    public static NorrorelApiFunction UpdateMultipleFormulasWithWorkingCopies;

    /// <summary>
    /// All FormulaTemplate entries are plain. The nutrient and parameter nutritional-info entries
    /// combine add and update in one entry, and a single entry removes either kind.
    /// </summary>
    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction FormulaTemplateAddOrUpdateNutrientNutritionalInfo;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction FormulaTemplateAddOrUpdateParameterNutritionalInfo;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction FormulaTemplateAddSubRecipeTemplates;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction FormulaTemplateRemoveNutritionalInfo;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction FormulaTemplateRemoveSubRecipeTemplates;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction FormulaTemplateSetConstraintsParameter;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction FormulaTemplateSetConstraintsParameterListFormula;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction FormulaTemplateSetDefaultSubRecipeTemplate;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction FormulaTemplateSetPriceDifference;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction SetModelAnimalGroup;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction SetReferenceNutrient;

    [ExecutesOnDomainType(typeof(FormulaTemplate))]
    public static NorrorelApiFunction SetReferenceNutrientValue;

    /// <summary>
    /// Ingredient entries mix plain, [NoWorkingCopy] and two [QueuedFunction] entries. Most getters
    /// here carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction AddSelectedDeclarationsToIngredient;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchSaveIngredients;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction CalculateIngredientCustomerOriginRows;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction CalculateIngredientSiteOriginRows;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CompareIngredientAnalysisOverlayReadData;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction CopyTemplateDataInNewIngredient;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAuditRecordsForIngredient;

    /// <summary>
    /// Bound to Recipe although it sits among the Ingredient entries.
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAuditRecordsForRecipe;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetDeclarationSetsWithDeclarationMethods;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientCustomerOverlaysForCustomers;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientGhsCasValues;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientIdsThatHaveProductSources;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientOriginsForSiteCustomer;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientOverlayDescriptionsForCustomer;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientSiteOverlaysForSites;

    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetMyFeedPrintInputData;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction IngredientAddIdsToProductSources;

    /// <summary>
    /// As in the Formula group, copying to an existing entity carries [NoWorkingCopy] and copying
    /// to a new one does not.
    /// </summary>
    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction IngredientCopySelectiveToExisting;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction IngredientCopySelectiveToNew;

    /// <summary>
    /// The ingredient push is queued. ExecuteIngredientPushFrameworkQuery on PushPullFramework is
    /// plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Ingredient))]
    [QueuedFunction]
    public static NorrorelApiFunction IngredientPushFramework;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction IngredientRemoveIdsFromProductSources;

    /// <summary>
    /// Carries [QueuedFunction], while the id-based product-source adder and remover nearby are
    /// plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Ingredient))]
    [QueuedFunction]
    public static NorrorelApiFunction IngredientRemoveProductSourcesForTemplate;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction IngredientRestoreTarget;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction IngredientSetTemplate;

    /// <summary>
    /// Carries [NoWorkingCopy], like TableParametersCleanup in the Ration group.
    /// </summary>
    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ParameterValuesCleanup;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction RemoveDeclarationIngredientsInIngredient;

    /// <summary>
    /// Carries [NoWorkingCopy], while IngredientRestoreTarget above it is plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Ingredient))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RestoreIngredient;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction SaveAsIngredientProcessAnalysisValues;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction SaveAsIngredientProcessPrice;

    /// <summary>
    /// The customer and site origin values have both Save... and Set... entries here, all plain.
    /// Their row calculators are plain too, while GetIngredientOriginsForSiteCustomer carries
    /// [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction SaveIngredientCustomerOriginValues;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction SaveIngredientDeclarations;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction SaveIngredientSiteOriginValues;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction SetGhsPhysicalStateName;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction SetGhsTypeName;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction SetIngredientCustomerOriginValues;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction SetIngredientEnzymeModel;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction SetIngredientSiteOriginValues;

    [ExecutesOnDomainType(typeof(Ingredient))]
    public static NorrorelApiFunction UpdateWorkingCopyWithSaveData;

    /// <summary>
    /// Every BatchSave... entry carries [NoWorkingCopy]: ingredients, customer overlays, site
    /// overlays and lots.
    /// </summary>
    [ExecutesOnDomainType(typeof(IngredientCustomerOverlay))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchSaveIngredientCustomerOverlays;

    /// <summary>
    /// Both IngredientOverlay entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(IngredientOverlay))]
    public static NorrorelApiFunction CalculateIngredientParentOverlays;

    [ExecutesOnDomainType(typeof(IngredientOverlay))]
    public static NorrorelApiFunction InitializeIngredientOverlay;

    /// <summary>
    /// Pricelist execute and get entries carry [NoWorkingCopy], the recalculation and customer
    /// setter are plain, and SavePriceAsNutrient is queued.
    /// </summary>
    [ExecutesOnDomainType(typeof(IngredientPricelist))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteIngredientPricelistCustomerOverlayPrices;

    [ExecutesOnDomainType(typeof(IngredientPricelist))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteIngredientPricelistSiteOverlayPrices;

    [ExecutesOnDomainType(typeof(IngredientPricelist))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientPricelistCustomerOverlayPricesData;

    [ExecutesOnDomainType(typeof(IngredientPricelist))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientPricelistSiteOverlayPricesData;

    [ExecutesOnDomainType(typeof(IngredientPricelist))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetPriceListsForPriceDataCreation;

    [ExecutesOnDomainType(typeof(IngredientPricelist))]
    public static NorrorelApiFunction RecalculateIngredientPriceValues;

    [ExecutesOnDomainType(typeof(IngredientPricelist))]
    [QueuedFunction]
    public static NorrorelApiFunction SavePriceAsNutrient;

    [ExecutesOnDomainType(typeof(IngredientPricelist))]
    public static NorrorelApiFunction SetCustomerForIngredientPricelist;

    /// <summary>
    /// Availability entries carry [NoWorkingCopy] here and in the RecipeProductionProperty group.
    /// </summary>
    [ExecutesOnDomainType(typeof(IngredientProductionProperty))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAllIngredientsAvailableForSite;

    [ExecutesOnDomainType(typeof(IngredientProductionProperty))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SetIngredientsDefaultSiteAvailability;

    /// <summary>
    /// Every IngredientSiteOverlay entry carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(IngredientSiteOverlay))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchSaveIngredientSiteOverlays;

    [ExecutesOnDomainType(typeof(IngredientSiteOverlay))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientOverlayIdByDomainKey;

    [ExecutesOnDomainType(typeof(IngredientSiteOverlay))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientOverlaysByDomainKey;

    [ExecutesOnDomainType(typeof(IngredientSiteOverlay))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientSiteOvlForDebug;

    [ExecutesOnDomainType(typeof(IngredientTemplate))]
    public static NorrorelApiFunction SetProductSourceTypeName;

    /// <summary>
    /// All three Label entries carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Label))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CreateLabels;

    [ExecutesOnDomainType(typeof(Label))]
    [NoWorkingCopy]
    public static NorrorelApiFunction PublicApiCreateBulkBlendingLabel;

    [ExecutesOnDomainType(typeof(Label))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SaveLabel;

    /// <summary>
    /// The label generator and the missing-data check carry [NoWorkingCopy], and the product-data,
    /// layout and reference entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(LabelDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GenerateBulkBlendingLabelPrnxOrPdf;

    [ExecutesOnDomainType(typeof(LabelDefinition))]
    public static NorrorelApiFunction GetLabelProductData;

    [ExecutesOnDomainType(typeof(LabelDefinition))]
    public static NorrorelApiFunction GetLabelProductDataForLabelEdit;

    [ExecutesOnDomainType(typeof(LabelDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetMissingRawDataLabelInformation;

    [ExecutesOnDomainType(typeof(LabelDefinition))]
    public static NorrorelApiFunction LoadLabelLayout;

    [ExecutesOnDomainType(typeof(LabelDefinition))]
    public static NorrorelApiFunction UpdateReferencesInLabelDefinition;

    /// <summary>
    /// All LayoutComponent entries are plain. The preview variant bound to Recipe,
    /// GetLayoutComponentDataForPreviewInRecipe, carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(LayoutComponent))]
    public static NorrorelApiFunction AddSelectedLayoutComponentToCombination;

    [ExecutesOnDomainType(typeof(LayoutComponent))]
    public static NorrorelApiFunction GetLayoutComponentDataForPreview;

    [ExecutesOnDomainType(typeof(LayoutComponent))]
    public static NorrorelApiFunction SetGhsLayoutComponentSubType;

    [ExecutesOnDomainType(typeof(LayoutComponent))]
    public static NorrorelApiFunction SetNutrientSetForCombinationAnalysis;

    [ExecutesOnDomainType(typeof(LayoutComponent))]
    public static NorrorelApiFunction SetNutrientSetForRiForCombinationServing;

    /// <summary>
    /// Both id-based entries carry [NoWorkingCopy], and the list-value remover is plain, as is
    /// RemoveListValueFromParameter.
    /// </summary>
    [ExecutesOnDomainType(typeof(Library))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetLibraryIdsByExessIdentifiers;

    [ExecutesOnDomainType(typeof(Library))]
    public static NorrorelApiFunction RemoveListValueFromLibrary;

    [ExecutesOnDomainType(typeof(Library))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SaveExessLibraries;

    /// <summary>
    /// All six LookupTable entries are plain add/remove pairs for parameter values, nutrient
    /// constraints and parameters.
    /// </summary>
    [ExecutesOnDomainType(typeof(LookupTable))]
    public static NorrorelApiFunction AddNewLookupTableParameterValue;

    [ExecutesOnDomainType(typeof(LookupTable))]
    public static NorrorelApiFunction AddNutrientConstraintToLookupTable;

    [ExecutesOnDomainType(typeof(LookupTable))]
    public static NorrorelApiFunction AddParametersToLookupTable;

    [ExecutesOnDomainType(typeof(LookupTable))]
    public static NorrorelApiFunction RemoveLookupTableParameterValues;

    [ExecutesOnDomainType(typeof(LookupTable))]
    public static NorrorelApiFunction RemoveNutrientConstraintsFromLookupTable;

    [ExecutesOnDomainType(typeof(LookupTable))]
    public static NorrorelApiFunction RemoveParametersFromLookupTable;

    /// <summary>
    /// Lot entries are plain except the batch save, the two getters and LotsResetOverlays, which
    /// carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Lot))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchSaveLots;

    [ExecutesOnDomainType(typeof(Lot))]
    public static NorrorelApiFunction CalculateLotOverlayAnalysis;

    [ExecutesOnDomainType(typeof(Lot))]
    public static NorrorelApiFunction CalculateLotTolerance;

    [ExecutesOnDomainType(typeof(Lot))]
    public static NorrorelApiFunction CopyTemplateDataInNewLot;

    [ExecutesOnDomainType(typeof(Lot))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetActiveListLots;

    [ExecutesOnDomainType(typeof(Lot))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAnalysisValuesForLotOverview;

    [ExecutesOnDomainType(typeof(Lot))]
    public static NorrorelApiFunction InitializeLotAnalysis;

    [ExecutesOnDomainType(typeof(Lot))]
    public static NorrorelApiFunction InitializeLotFromProductionOrder;

    [ExecutesOnDomainType(typeof(Lot))]
    public static NorrorelApiFunction LotSetPrice;

    /// <summary>
    /// Carries [NoWorkingCopy], whereas the overlay resets for customers and sites carry
    /// [QueuedFunction].
    /// </summary>
    [ExecutesOnDomainType(typeof(Lot))]
    [NoWorkingCopy]
    public static NorrorelApiFunction LotsResetOverlays;

    [ExecutesOnDomainType(typeof(Lot))]
    public static NorrorelApiFunction SetLotAvailableQuantity;

    [ExecutesOnDomainType(typeof(Lot))]
    public static NorrorelApiFunction VisualizeLotTolerance;

    /// <summary>
    /// Bound to LotPackaging. A differently named SetLotPackagingSize sits on IDomainObject.
    /// </summary>
    [ExecutesOnDomainType(typeof(LotPackaging))]
    public static NorrorelApiFunction SetSize;

    /// <summary>
    /// All four MaterialPriceList entries carry [NoWorkingCopy]. They mirror the customer and site
    /// overlay-price getters of IngredientPricelist and add savers.
    /// </summary>
    [ExecutesOnDomainType(typeof(MaterialPriceList))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetMaterialPriceListCustomerOverlayPricesData;

    [ExecutesOnDomainType(typeof(MaterialPriceList))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetMaterialPriceListSiteOverlayPricesData;

    [ExecutesOnDomainType(typeof(MaterialPriceList))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SaveMaterialPriceListCustomerOverlayPricesData;

    [ExecutesOnDomainType(typeof(MaterialPriceList))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SaveMaterialPriceListSiteOverlayPricesData;

    [ExecutesOnDomainType(typeof(NameSystem))]
    public static NorrorelApiFunction VerifyNameSystemIngredientOverlayValues;

    /// <summary>
    /// All Nutrient entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Nutrient))]
    public static NorrorelApiFunction AddNutrientSumNutrient;

    [ExecutesOnDomainType(typeof(Nutrient))]
    public static NorrorelApiFunction GetNutrientByEquationCode;

    [ExecutesOnDomainType(typeof(Nutrient))]
    public static NorrorelApiFunction RemoveNutrientSumNutrients;

    [ExecutesOnDomainType(typeof(Nutrient))]
    public static NorrorelApiFunction SetNutrientRatioNutrient;

    [ExecutesOnDomainType(typeof(Nutrient))]
    public static NorrorelApiFunction SetUnitTypeForNutrient;

    [ExecutesOnDomainType(typeof(Nutrient))]
    public static NorrorelApiFunction UpdateReferencesInNutrient;

    /// <summary>
    /// Mirrored by ValidateParameterUserExpression in the Parameter group, also plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Nutrient))]
    public static NorrorelApiFunction ValidateNutrientUserExpression;

    /// <summary>
    /// Only the two selection getters carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(NutrientSelectionTable))]
    public static NorrorelApiFunction AddNutrientsToNutrientSelection;

    [ExecutesOnDomainType(typeof(NutrientSelectionTable))]
    [NoWorkingCopy]
    public static NorrorelApiFunction NutrientSelectionTableGetNutrientSelection;

    [ExecutesOnDomainType(typeof(NutrientSelectionTable))]
    [NoWorkingCopy]
    public static NorrorelApiFunction NutrientSelectionTableGetNutrientSelectionWitSequence;

    [ExecutesOnDomainType(typeof(NutrientSelectionTable))]
    public static NorrorelApiFunction RemoveNutrientFromNutrientSelection;

    /// <summary>
    /// The SetAll... setters and the per-selection Set...ForNutrientSelection setters are separate
    /// entries, all plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(NutrientSelectionTable))]
    public static NorrorelApiFunction SetAllAnimalTypesForNutrients;

    [ExecutesOnDomainType(typeof(NutrientSelectionTable))]
    public static NorrorelApiFunction SetAllValueTypesForNutrients;

    [ExecutesOnDomainType(typeof(NutrientSelectionTable))]
    public static NorrorelApiFunction SetAnimalTypeForNutrientSelection;

    [ExecutesOnDomainType(typeof(NutrientSelectionTable))]
    public static NorrorelApiFunction SetValueTypeForNutrientSelection;

    /// <summary>
    /// All three tolerance entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(NutrientToleranceTable))]
    public static NorrorelApiFunction AddValuesToNutrientToleranceValues;

    [ExecutesOnDomainType(typeof(NutrientToleranceTable))]
    public static NorrorelApiFunction RemoveValuesFromNutrientToleranceValues;

    [ExecutesOnDomainType(typeof(NutrientToleranceTable))]
    public static NorrorelApiFunction SetMinMaxValuesForNutrientToleranceValues;

    [ExecutesOnDomainType(typeof(Origin))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ImportOriginsFromCalveTixApi;

    [ExecutesOnDomainType(typeof(PackagingMaterial))]
    public static NorrorelApiFunction CopyTemplateDataInNewPackagingMaterial;

    [ExecutesOnDomainType(typeof(PackagingMaterial))]
    public static NorrorelApiFunction PackagingMaterialSetTemplate;

    [ExecutesOnDomainType(typeof(PackagingSet))]
    public static NorrorelApiFunction PackagingSetSetRecipeId;

    /// <summary>
    /// Row add and remove each come in a plain entry and a ...WithoutWorkingCopy twin that carries
    /// [NoWorkingCopy]. GetReportParameters also carries it.
    /// </summary>
    [ExecutesOnDomainType(typeof(Parameter))]
    public static NorrorelApiFunction AddNewTableParameterRow;

    [ExecutesOnDomainType(typeof(Parameter))]
    [NoWorkingCopy]
    public static NorrorelApiFunction AddNewTableParameterRowWithoutWorkingCopy;

    [ExecutesOnDomainType(typeof(Parameter))]
    public static NorrorelApiFunction AddParametersToParameter;

    [ExecutesOnDomainType(typeof(Parameter))]
    public static NorrorelApiFunction CalculateReferencesInParameter;

    [ExecutesOnDomainType(typeof(Parameter))]
    public static NorrorelApiFunction GetParameterByEquationCode;

    [ExecutesOnDomainType(typeof(Parameter))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetReportParameters;

    [ExecutesOnDomainType(typeof(Parameter))]
    public static NorrorelApiFunction RemoveListValueFromParameter;

    [ExecutesOnDomainType(typeof(Parameter))]
    public static NorrorelApiFunction RemoveParametersFromParameter;

    [ExecutesOnDomainType(typeof(Parameter))]
    public static NorrorelApiFunction RemoveTableParameterRows;

    [ExecutesOnDomainType(typeof(Parameter))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RemoveTableParameterRowsWithoutWorkingCopy;

    [ExecutesOnDomainType(typeof(Parameter))]
    public static NorrorelApiFunction SetParameterUnitId;

    [ExecutesOnDomainType(typeof(Parameter))]
    public static NorrorelApiFunction SetUnitTypeForParameter;

    [ExecutesOnDomainType(typeof(Parameter))]
    public static NorrorelApiFunction ValidateParameterUserExpression;

    /// <summary>
    /// All Parametrics entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Parametrics))]
    public static NorrorelApiFunction ParametricsCalculateEquationResult;

    [ExecutesOnDomainType(typeof(Parametrics))]
    public static NorrorelApiFunction ParametricsSetAnalysisBase;

    [ExecutesOnDomainType(typeof(Parametrics))]
    public static NorrorelApiFunction ParametricsSetFromTillStepValue;

    [ExecutesOnDomainType(typeof(Parametrics))]
    public static NorrorelApiFunction ParametricsSetParameter;

    [ExecutesOnDomainType(typeof(Parametrics))]
    public static NorrorelApiFunction ParametricsSetParametricsByDomainType;

    [ExecutesOnDomainType(typeof(Parametrics))]
    public static NorrorelApiFunction ParametricsSetParametricsIngredientBy;

    /// <summary>
    /// Every Product entry carries [NoWorkingCopy] except ProductGetDeclarationTreeViewRows (plain)
    /// and SetAllProductsToApproved (queued).
    /// </summary>
    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ActivateProducts;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ApplyStatusToApprovalRoleStatuses;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CalculateConsolidatedCompositionForProducts;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetActiveProductIdByMasterId;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetActiveProductIdsToAddToComposition;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetActiveProductInitializedForClientByMasterId;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetActiveProductsIdsByMasterIdsByMasterIds;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetActiveProductsToAddToComposition;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAllListProducts;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetApprovalRoleStatusesByApprovalRoleIds;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetApprovalRoleStatusesByProductIds;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetListProductByProductMasterIdAndVersion;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetListProductsById;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetListProductsByProductMasterIds;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductAnalysis;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductIdsLinkedToMaster;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductInitializedForClientByProductId;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductsLinkedToMaster;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductActionsAfterDelete;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductCheckIfAllProductMastersHaveActiveProduct;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductCreateProductLabels;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductGetCreateLabelsData;

    /// <summary>
    /// Plain, like RecipeGetDeclarationTreeViewRows in the Recipe group.
    /// </summary>
    [ExecutesOnDomainType(typeof(Product))]
    public static NorrorelApiFunction ProductGetDeclarationTreeViewRows;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductGetProductLabels;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductSaveProductLabels;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductSearchWhereReferencedBeforeDelete;

    [ExecutesOnDomainType(typeof(Product))]
    [QueuedFunction]
    public static NorrorelApiFunction SetAllProductsToApproved;

    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SetCodesForProductsLinkedToMaster;

    /// <summary>
    /// Every ProductCommunication entry carries [NoWorkingCopy] except Reactivate, which carries
    /// [QueuedFunction].
    /// </summary>
    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CleanUpProductCommunications;

    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductCommunicationRowsByFilter;

    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductCommunicationsForProduct;

    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductCommunicationsForSending;

    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductsDataAfterMultiblendPostProcessing;

    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [NoWorkingCopy]
    public static NorrorelApiFunction PrepareProductCommunicationsForDispatch;

    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [QueuedFunction]
    public static NorrorelApiFunction Reactivate;

    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RemoveProductCommunications;

    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SendLabelsToBestmixConnect;

    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SendProducts;

    [ExecutesOnDomainType(typeof(ProductCommunication))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SetProductCommunicationsAsSent;

    /// <summary>
    /// ProductMaster getters, the sequence and compendium savers, and ProductMasterSetCode carry
    /// [NoWorkingCopy]. The extra-ingredient entries and the template setter are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(ProductMaster))]
    public static NorrorelApiFunction CopyTemplateDataInNewProductMaster;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetListProductMastersByRecipeIds;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRecipeIdsForProductMaster;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRecipeProductMasterLinks;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    public static NorrorelApiFunction ProductMasterAddExtraIngredientValues;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductMasterGetTemplate;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    public static NorrorelApiFunction ProductMasterRemoveExtraIngredientValues;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductMasterSaveUsedCompendiumRules;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductMasterSetCode;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    public static NorrorelApiFunction ProductMasterSetExtraIngredientAction;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    public static NorrorelApiFunction ProductMasterSetExtraIngredientValueNutrient;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    public static NorrorelApiFunction ProductMasterSetExtraIngredientValueToReplace;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    public static NorrorelApiFunction ProductMasterSetExtraIngredientValueType;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    public static NorrorelApiFunction ProductMasterSetTemplate;

    [ExecutesOnDomainType(typeof(ProductMaster))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SaveProductMastersSequenceByRecipeId;

    /// <summary>
    /// Only GetListProductionLinesForSite carries [NoWorkingCopy]. The adders use the singular
    /// "ProductionLine", while the site and storage-bin removers use the plural.
    /// </summary>
    [ExecutesOnDomainType(typeof(ProductionLine))]
    public static NorrorelApiFunction AddProductionRulesToProductionLine;

    [ExecutesOnDomainType(typeof(ProductionLine))]
    public static NorrorelApiFunction AddSitesToProductionLine;

    [ExecutesOnDomainType(typeof(ProductionLine))]
    public static NorrorelApiFunction AddStorageBinsToProductionLine;

    [ExecutesOnDomainType(typeof(ProductionLine))]
    public static NorrorelApiFunction CheckStorageBinOutloadingStandAlone;

    [ExecutesOnDomainType(typeof(ProductionLine))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetListProductionLinesForSite;

    [ExecutesOnDomainType(typeof(ProductionLine))]
    public static NorrorelApiFunction RemoveProductionRulesFromProductionLine;

    [ExecutesOnDomainType(typeof(ProductionLine))]
    public static NorrorelApiFunction RemoveSitesFromProductionLines;

    [ExecutesOnDomainType(typeof(ProductionLine))]
    public static NorrorelApiFunction RemoveStorageBinsFromProductionLines;

    /// <summary>
    /// ProductionOrder entries mostly carry [NoWorkingCopy]. Template copy, lot synchronising,
    /// included-order create and delete, lot and ingredient fetches, detail approval change and
    /// save are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(ProductionOrder))]
    public static NorrorelApiFunction CopyTemplateDataInNewProductionOrder;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CustomCacheListProductionOrdersByArg;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CustomCacheUnarchivedListProductionOrdersByArg;

    /// <summary>
    /// Bound to Product although it sits among the ProductionOrder custom-cache entries.
    /// </summary>
    [ExecutesOnDomainType(typeof(Product))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CustomCacheListProductsByArg;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction DeleteProductionOrder;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAuditRecordsForProductionOrder;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProcisionEquationRelatedData;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    public static NorrorelApiFunction Procision_SynchronizeLots;

    /// <summary>
    /// Changing approval from the detail is plain, and changing it from the overview carries
    /// [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(ProductionOrder))]
    public static NorrorelApiFunction ProductionOrderChangeApprovalEntityFromDetail;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductionOrderChangeApprovalFromOverview;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    public static NorrorelApiFunction ProductionOrderCreateIncludedProductionOrdersForProductionOrder;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    public static NorrorelApiFunction ProductionOrderDeleteIncludedProductionOrders;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductionOrderDeleteProductionOrdersWithSameProductionNumber;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    public static NorrorelApiFunction ProductionOrderFetchDataForAddedIngredients;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductionOrderGetLinkedToProductMaster;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    public static NorrorelApiFunction ProductionOrderGetLotsForMaterials;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    public static NorrorelApiFunction ProductionOrderGetLotsForPersistedComposition;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductionOrderGetMainProductionOrderIdsForIds;

    /// <summary>
    /// Opening carries [NoWorkingCopy], while ProductionOrderSaveEntity is plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductionOrderOpenEntity;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductionOrderPostExportDataUpdate;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    public static NorrorelApiFunction ProductionOrderSaveEntity;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductionOrderSetActiveProductAndSaveProductionOrder;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductionOrderSetArchive;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductionOrderSetProductUsingValidityDatesAndSaveProductionOrder;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ProductionOrderSetProductVersionAndSaveProductionOrder;

    /// <summary>
    /// Both audit-session entries carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction StartAuditSession;

    [ExecutesOnDomainType(typeof(ProductionOrder))]
    [NoWorkingCopy]
    public static NorrorelApiFunction StopAuditSession;

    /// <summary>
    /// All four ProductionOrderProject entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(ProductionOrderProject))]
    public static NorrorelApiFunction Procision_ChangeApproval;

    [ExecutesOnDomainType(typeof(ProductionOrderProject))]
    public static NorrorelApiFunction ProductionOrderProjectGetDataForOptimize;

    [ExecutesOnDomainType(typeof(ProductionOrderProject))]
    public static NorrorelApiFunction ProductionOrderProjectGetHasCombinationConstraints;

    [ExecutesOnDomainType(typeof(ProductionOrderProject))]
    public static NorrorelApiFunction ProductionOrderProjectSaveProductionOrders;

    /// <summary>
    /// A separate entry from FormulaTemplateSetCompositionView, which is bound to RationTemplate.
    /// </summary>
    [ExecutesOnDomainType(typeof(ProductionOrderTemplate))]
    public static NorrorelApiFunction SetCompositionView;

    /// <summary>
    /// All ProductionRule entries are plain add/remove pairs.
    /// </summary>
    [ExecutesOnDomainType(typeof(ProductionRule))]
    public static NorrorelApiFunction AddRuleDefinitions;

    [ExecutesOnDomainType(typeof(ProductionRule))]
    public static NorrorelApiFunction AddRuleSubDefinitions;

    [ExecutesOnDomainType(typeof(ProductionRule))]
    public static NorrorelApiFunction RemoveRuleDefinitions;

    [ExecutesOnDomainType(typeof(ProductionRule))]
    public static NorrorelApiFunction RemoveRuleSubDefinitions;

    /// <summary>
    /// The formula push query carries [NoWorkingCopy], and the ingredient push query below does
    /// not. The remaining getters all carry it.
    /// </summary>
    [ExecutesOnDomainType(typeof(PushPullFramework))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteFormulaPushFrameworkQuery;

    [ExecutesOnDomainType(typeof(PushPullFramework))]
    public static NorrorelApiFunction ExecuteIngredientPushFrameworkQuery;

    [ExecutesOnDomainType(typeof(PushPullFramework))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetFormulaPushPullCommands;

    [ExecutesOnDomainType(typeof(PushPullFramework))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetLatestFormulaPushPullCommands;

    [ExecutesOnDomainType(typeof(PushPullFramework))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetPushPullFrameworks;

    [ExecutesOnDomainType(typeof(PushPullFramework))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetFormulaPushPullFrameworksForRecipePush;

    /// <summary>
    /// Every QueryDefinition entry carries [NoWorkingCopy] except ExecuteUsedInRecipeQuery.
    /// </summary>
    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction AiGenerateQueryDefinition;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteFormulaQueryOnUsedIngredientId;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteIngredientQuery;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteLabelQuery;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecutePackagingMaterialQuery;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteProductCommunicationQuery;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteProductMasterQuery;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteProductQuery;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteRationQuery;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteRecipeQuery;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteSampleQuery;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ExecuteSpecifiedQuery;

    [ExecutesOnDomainType(typeof(QueryDefinition))]
    public static NorrorelApiFunction ExecuteUsedInRecipeQuery;

    /// <summary>
    /// Every Ration entry carries [NoWorkingCopy] except
    /// RationGetCustomerAlreadyUsedLivestockStages.
    /// </summary>
    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingRationChangeCompositionSave;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAllMaterialTypedIdsFromRations;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientDryMatterValues;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetMaterialTypeIdsByRationFromRationsComposition;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetMaterialTypedIdsFromRationsCompositions;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductMasterIdsForRationIds;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRationByFormulaCache;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetSubRecipeIdsForRations;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetSubRecipeIdsToLockForRations;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction OpenRation;

    /// <summary>
    /// Carries [NoWorkingCopy] despite "WithWorkingCopy" in its name.
    /// </summary>
    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RationCreateWithWorkingCopy;

    [ExecutesOnDomainType(typeof(Ration))]
    public static NorrorelApiFunction RationGetCustomerAlreadyUsedLivestockStages;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RationGetProductMasterCustomerPrices;

    [ExecutesOnDomainType(typeof(Ration))]
    [NoWorkingCopy]
    public static NorrorelApiFunction TableParametersCleanup;

    /// <summary>
    /// All three RationProject entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(RationProject))]
    public static NorrorelApiFunction ProjectSetConcentrateIngredientPricelist;

    [ExecutesOnDomainType(typeof(RationProject))]
    public static NorrorelApiFunction RationProjectGetPricelistOverlaysForIngredients;

    [ExecutesOnDomainType(typeof(RationProject))]
    public static NorrorelApiFunction RationProjectGetPricelistsForIngredients;

    [ExecutesOnDomainType(typeof(RationProjectTemplate))]
    public static NorrorelApiFunction RationProjectTemplateChangeCompositionType;

    /// <summary>
    /// Only GetRationTemplateRowModelById carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction AddParametersToFeedingSheetCollection;

    /// <summary>
    /// Named with the FormulaTemplate prefix but bound to RationTemplate, so they live in this
    /// group.
    /// </summary>
    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction FormulaTemplateSetAnalysisView;

    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction FormulaTemplateSetCompositionView;

    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction FormulaTemplateSetFormulateAsConcentrate;

    [ExecutesOnDomainType(typeof(RationTemplate))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRationTemplateRowModelById;

    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction RemoveParametersFromFeedingSheetCollection;

    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction SetFeedingSheetBalancedConstraintType;

    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction SetFeedingSheetBalancedRestriction;

    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction SetFeedingSheetMaxComplementMaterials;

    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction SetFeedingSheetRobotFeedingRestriction;

    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction SetOptimizationOn;

    [ExecutesOnDomainType(typeof(RationTemplate))]
    public static NorrorelApiFunction SetTemplateFeedingSheetCalculationProperty;

    /// <summary>
    /// Recipe entries mostly carry [NoWorkingCopy]. Five carry [QueuedFunction], and the
    /// workflow-log, update-row, packaging-set save and several product-master entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction AssignLabelSelections;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchDeactivateRecipeVersion;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingRecipeChangeCompositionSave;

    /// <summary>
    /// One of the five queued Recipe entries, with FormulaCopyDimensions, FormulaExecuteMultiPush,
    /// FormulaSaveAndExecutePushCommands and SyncReadData.
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    [QueuedFunction]
    public static NorrorelApiFunction BatchProcessingRecipeRefresh;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction BatchProcessingWorkflowApproval;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CopyPackagingSetsToRecipe;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CreateLinkedProductMastersForAdditionalRecipesIfNeeded;

    /// <summary>
    /// Plain, unlike most Recipe entries.
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction DeleteFormulaPushPullCommands;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FetchParameterValuesForTheFormulas;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FillAllRecipeFormulaMasterGuids;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaCheckMultilevel;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaCopyClusterToExisting;

    [ExecutesOnDomainType(typeof(Recipe))]
    [QueuedFunction]
    public static NorrorelApiFunction FormulaCopyDimensions;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaCopyWithIncludedToNew;

    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction FormulaExecuteMaterialEvaluation;

    [ExecutesOnDomainType(typeof(Recipe))]
    [QueuedFunction]
    public static NorrorelApiFunction FormulaExecuteMultiPush;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaGetDimensionData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaGetPricelistOverlays;

    /// <summary>
    /// FormulaGetReportData and FormulasGetReportData differ only by the "s", and both carry
    /// [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaGetReportData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaRecalculateAnalysisBatch;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaRecalculateConsolidatedCompositionBatch;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaRemoveFramework;

    [ExecutesOnDomainType(typeof(Recipe))]
    [QueuedFunction]
    public static NorrorelApiFunction FormulaSaveAndExecutePushCommands;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaSaveRecipeDimensions;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaSaveRecipes;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaValidateCopyClusterToExisting;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulasGetLibraryPictures;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulasGetReportData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GenerateRecipeLabelPreview;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAllMaterialTypedIdsFromRecipes;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAllSubRecipeIdsWithParentIds;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetCalveTixData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetCalveTixInputData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetDeclarationDataForSaveAsIngredientDeclaration;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetDimensionDataForFormulas;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetEquationRelatedData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetFrameworkFormulaIdsForConstraints;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetInMemoryIncludedSubRecipesDataToCopy;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIncludedSubRecipesDataToCopy;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetLastRecipeVersionIdByRecipeId;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetLatestVersionForRecipe;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetLatestVersionForRecipes;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetLayoutComponentDataForPreviewInRecipe;

    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction GetPackagingSetsForRecipeId;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductMasterIdsForRecipeIds;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetProductMasterRecipeLabelSettingsByRecipeIds;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRecipeAnalysis;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRecipeByFormulaCache;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRecipeComposition;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRecipeInitializedForClientByRecipeId;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRecipeTemplateStatusses;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRecipesComposition;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetSubRecipeIdsForRecipes;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetSubRecipeIdsForRecipesByParentsWithDimension;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetSubRecipeIdsToLockForRecipes;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetSustellInputData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetUpHPredictionData;

    /// <summary>
    /// The workflow-log entries MarkWorkflowLogsInactive, RecipeGetActiveWorkflowLogs and
    /// RecipeSaveWorkflowLogs are all plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction MarkWorkflowLogsInactive;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction OpenRecipe;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeActionsAfterDeleteAll;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeActionsBeforeDeleteSingle;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeCheckForCopyCustomerSpecificToNew;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeCheckMultipleProductMasterForCopy;

    /// <summary>
    /// The single product-master copy check is plain, and the multiple-master check above it
    /// carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeCheckProductMasterForCopy;

    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeCopyCustomerSpecificClusterToNewGeneral;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeCopyToExistingAfterPostProcessing;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeCopyToExistingWithSelectedSubRecipes;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeCopyToNewVersion;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeCopyWithIncludesToNewVersion;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeCreateLinkedProductMasterForSubRecipeIfNeeded;

    /// <summary>
    /// Plain, while the sub-recipe variant above it carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeCreateLinkedProductMasterIfNeeded;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeCreateRecipeLabels;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeDeclarationLoadProductMasterRows;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeDeclarationValidateCompendiumRules;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeDeleteRecipeLabels;

    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeGetActiveWorkflowLogs;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeGetAllRecipeDimensionIdsByRecipeIds;

    /// <summary>
    /// Plain, while ProductGetCreateLabelsData on Product carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeGetCreateLabelsData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeGetDeclarationData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeGetDeclarationDataForOptimize;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeGetDeclarationIngredientAndCategories;

    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeGetDeclarationTreeViewRows;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeGetOrderedRecipesToDelete;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeGetRecipeDimensionIdsByRecipeIdsForMultipleDimensions;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeGetRecipeDimensionIdsByRecipeIdsForSingleDimension;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeGetRecipeLabels;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeGetTopLevelSubRecipes;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeGetVersionIds;

    /// <summary>
    /// Plain. WorkflowResetRecipes is bound to Workflow.
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeGetWorkflowSteps;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeInitializeDeclarationData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeLoadDeclarationSetData;

    /// <summary>
    /// Plain. RecipeBaseCreateProducts is bound to RecipeBase and also plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipePostProcessingGenerateProducts;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeSaveAsNewRecipe;

    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeSaveDeclarationTabProductMasterSettings;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeSaveRecipeLabels;

    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeSaveWorkflowLogs;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeSendEmailNotifications;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeSetActiveVersion;

    /// <summary>
    /// Plain, while RecipeSetActiveVersion above it carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeSetStatusForVersions;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeUpdateCodes;

    /// <summary>
    /// These three RecipeUpdate... entries are plain, unlike RecipeUpdateCodes above them.
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeUpdateDetailRows;

    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeUpdateLabelDefinitionCompositionComponents;

    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction RecipeUpdateProductMasterDescriptionsIfNecessary;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeValidateMultiLevel;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeVerifyLinkedProductMaster;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RecipeVerifyRecipesHaveLinkedProductMaster;

    /// <summary>
    /// Saving and getting packaging sets are plain, and CopyPackagingSetsToRecipe carries
    /// [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Recipe))]
    public static NorrorelApiFunction SavePackagingSetsForRecipe;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SaveProductsAsIngredients;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SetReferenceForFormulas;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SwingCalculateReferences;

    [ExecutesOnDomainType(typeof(Recipe))]
    [QueuedFunction]
    public static NorrorelApiFunction SyncReadData;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction UpdateActiveProductProductMasterIdForAllVersions;

    [ExecutesOnDomainType(typeof(Recipe))]
    [NoWorkingCopy]
    public static NorrorelApiFunction UpdateActiveProductProductMasterIdForAllVersionsWithRecipeId;

    /// <summary>
    /// Only FormulaGetProductMastersAndVersions carries [NoWorkingCopy] here.
    /// </summary>
    [ExecutesOnDomainType(typeof(RecipeBase))]
    [NoWorkingCopy]
    public static NorrorelApiFunction FormulaGetProductMastersAndVersions;

    [ExecutesOnDomainType(typeof(RecipeBase))]
    public static NorrorelApiFunction FormulaGetProductProductionProperties;

    [ExecutesOnDomainType(typeof(RecipeBase))]
    public static NorrorelApiFunction RecipeBaseCreateProducts;

    /// <summary>
    /// No RecipeMultiblend entry carries [NoWorkingCopy]. Three carry [QueuedFunction]:
    /// post-processing execution and the two dimension saves.
    /// </summary>
    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction CopyTemplateDataInNewMultiblend;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeGetServingsByRecipeIds;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendAfterDimensionChange;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    [QueuedFunction]
    public static NorrorelApiFunction RecipeMultiblendExecutePostProcessing;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetAdditionalPostProcessingData;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetContractForOptimize;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetDataForEditRecipe;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetDataForLoadResults;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetEnzymeModelsForOptimize;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetExtraIngredientDataForExport;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetIngredientForOptimize;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetIngredientPricelistForOptimize;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetIngredientPricelistSiteOverlayForOptimize;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetIngredientSiteOverlayForOptimize;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetProductDataForOptimize;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetProductDataForOptimizeById;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetProductDataFromProductMasterIds;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetProductionPropertiesForOptimize;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetRecipeCompositionData;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetRecipeDataForOptimize;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetStocklist;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetSwingDataForOptimize;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendGetTemplateFormPropertySetting;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendInitializeConsumption;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendOpen;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendSaveAveragePrices;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    [QueuedFunction]
    public static NorrorelApiFunction RecipeMultiblendSaveDataForDimension;

    /// <summary>
    /// Together with the dimension save above, one of the two queued save entries of this group.
    /// </summary>
    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    [QueuedFunction]
    public static NorrorelApiFunction RecipeMultiblendSaveDataWithNoDimensionSet;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendSaveForecastValues;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendSaveIngredientPrices;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendSavePostProcessingToStagingTable;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendSaveRecipesToStagingTable;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendSetCustomer;

    /// <summary>
    /// A separate entry from SetMinimumForecast on RecipeProjectTemplate.
    /// </summary>
    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendSetMinimumForecast;

    [ExecutesOnDomainType(typeof(RecipeMultiblend))]
    public static NorrorelApiFunction RecipeMultiblendSyncUserSetOptimizationTypes;

    /// <summary>
    /// Both RecipePricelist entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(RecipePricelist))]
    public static NorrorelApiFunction RecalculateProductMasterPriceValues;

    [ExecutesOnDomainType(typeof(RecipePricelist))]
    public static NorrorelApiFunction SetProductMasterPriceValue;

    /// <summary>
    /// All three RecipeProductionProperty entries carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(RecipeProductionProperty))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetAllRecipesAvailableForSite;

    [ExecutesOnDomainType(typeof(RecipeProductionProperty))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SetRecipesAvailableForSites;

    [ExecutesOnDomainType(typeof(RecipeProductionProperty))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SetRecipesDefaultSiteAvailability;

    /// <summary>
    /// All RecipeProjectTemplate entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(RecipeProjectTemplate))]
    public static NorrorelApiFunction AddRecipeItemReportDefinitionsToReportDefinitionSelection;

    [ExecutesOnDomainType(typeof(RecipeProjectTemplate))]
    public static NorrorelApiFunction RemoveRecipeItemReportDefinitionsFromReportDefinitionSelection;

    [ExecutesOnDomainType(typeof(RecipeProjectTemplate))]
    public static NorrorelApiFunction SetApplySwingConstraintsSettingForRecipeProjectTemplate;

    [ExecutesOnDomainType(typeof(RecipeProjectTemplate))]
    public static NorrorelApiFunction SetBatchWeightSourceForRecipeProjectTemplate;

    [ExecutesOnDomainType(typeof(RecipeProjectTemplate))]
    public static NorrorelApiFunction SetListsSourceForRecipeProjectTemplate;

    [ExecutesOnDomainType(typeof(RecipeProjectTemplate))]
    public static NorrorelApiFunction SetMinimumForecast;

    /// <summary>
    /// The premix check and the row-model getter carry [NoWorkingCopy], and the composition-state,
    /// evaporation and source setters are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(RecipeTemplate))]
    [NoWorkingCopy]
    public static NorrorelApiFunction AnyPremixRecipesOrTemplates;

    [ExecutesOnDomainType(typeof(RecipeTemplate))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRecipeTemplateRowModelById;

    [ExecutesOnDomainType(typeof(RecipeTemplate))]
    public static NorrorelApiFunction SetCompositionState;

    [ExecutesOnDomainType(typeof(RecipeTemplate))]
    public static NorrorelApiFunction SetCompositionStateInc;

    [ExecutesOnDomainType(typeof(RecipeTemplate))]
    public static NorrorelApiFunction SetEvaporation;

    [ExecutesOnDomainType(typeof(RecipeTemplate))]
    public static NorrorelApiFunction SetEvaporationMethod;

    [ExecutesOnDomainType(typeof(RecipeTemplate))]
    public static NorrorelApiFunction SetEvaporationTill;

    [ExecutesOnDomainType(typeof(RecipeTemplate))]
    public static NorrorelApiFunction SetPricelistSourceForRecipeTemplate;

    [ExecutesOnDomainType(typeof(RecipeTemplate))]
    public static NorrorelApiFunction SetWhenUsedInMultiblendForRecipeTemplate;

    /// <summary>
    /// All five RefMap entries carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(RefMap))]
    [NoWorkingCopy]
    public static NorrorelApiFunction DeleteAllRefMaps;

    [ExecutesOnDomainType(typeof(RefMap))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetReadTableVerificiationInfo;

    [ExecutesOnDomainType(typeof(RefMap))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRefMapUpdateInfo;

    [ExecutesOnDomainType(typeof(RefMap))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ReadTableVerfication;

    [ExecutesOnDomainType(typeof(RefMap))]
    [NoWorkingCopy]
    public static NorrorelApiFunction UpdateRefMaps;

    [ExecutesOnDomainType(typeof(ReportDefinition))]
    [NoWorkingCopy]
    public static NorrorelApiFunction ReportDefinitionGetNutrientPropertyLabelNutrientIds;

    /// <summary>
    /// The sample analysis-base setter is plain. ParametricsSetAnalysisBase is a separate entry on
    /// Parametrics.
    /// </summary>
    [ExecutesOnDomainType(typeof(Sample))]
    public static NorrorelApiFunction SetAnalysisBase;

    [ExecutesOnDomainType(typeof(Sample))]
    [NoWorkingCopy]
    public static NorrorelApiFunction UpdateSampleStatus;

    /// <summary>
    /// All SecurityRole entries carry [NoWorkingCopy] except SetPermissionLevelForAllDomainTypes.
    /// </summary>
    [ExecutesOnDomainType(typeof(SecurityRole))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RefreshPermissions;

    [ExecutesOnDomainType(typeof(SecurityRole))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SavePermissionsInReadTable;

    [ExecutesOnDomainType(typeof(SecurityRole))]
    public static NorrorelApiFunction SetPermissionLevelForAllDomainTypes;

    [ExecutesOnDomainType(typeof(SecurityRole))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SetSystemNutrientSystemPermissions;

    /// <summary>
    /// Add and remove are plain, and SaveEntityOverviewSelections carries [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(Selection))]
    public static NorrorelApiFunction AddIdsToSelections;

    [ExecutesOnDomainType(typeof(Selection))]
    public static NorrorelApiFunction RemoveIdsFromSelections;

    [ExecutesOnDomainType(typeof(Selection))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SaveEntityOverviewSelections;

    [ExecutesOnDomainType(typeof(Serving))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetNonAssignedServings;

    /// <summary>
    /// All SideBySide entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(SideBySide))]
    public static NorrorelApiFunction SideBySideAddMaterials;

    [ExecutesOnDomainType(typeof(SideBySide))]
    public static NorrorelApiFunction SideBySideRemoveMaterials;

    [ExecutesOnDomainType(typeof(SideBySide))]
    public static NorrorelApiFunction SideBySideSetAnalysisValue;

    [ExecutesOnDomainType(typeof(SideBySide))]
    public static NorrorelApiFunction SideBySideSetAnalysisValueType;

    [ExecutesOnDomainType(typeof(SideBySide))]
    public static NorrorelApiFunction SideBySideSetCompositionValue;

    [ExecutesOnDomainType(typeof(SideBySide))]
    public static NorrorelApiFunction SideBySideSetCompositionValueType;

    /// <summary>
    /// The assign and unassign entries are plain, the check and getter carry [NoWorkingCopy], and
    /// the two last entries are queued.
    /// </summary>
    [ExecutesOnDomainType(typeof(Site))]
    public static NorrorelApiFunction AddAssignedIngredientsToSite;

    [ExecutesOnDomainType(typeof(Site))]
    [NoWorkingCopy]
    public static NorrorelApiFunction CanResetAllOverlaysForSites;

    [ExecutesOnDomainType(typeof(Site))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetIngredientsAssignedToSite;

    [ExecutesOnDomainType(typeof(Site))]
    public static NorrorelApiFunction RemoveAssignedIngredientsFromSite;

    [ExecutesOnDomainType(typeof(Site))]
    [QueuedFunction]
    public static NorrorelApiFunction ResetOverlaysForSites;

    /// <summary>
    /// "Queued" in this name matches its [QueuedFunction]. The allergen and folder hierarchy
    /// setters are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(Site))]
    [QueuedFunction]
    public static NorrorelApiFunction SetHierarchicalStructureForSiteQueued;

    [ExecutesOnDomainType(typeof(SpreadsheetDefinition))]
    public static NorrorelApiFunction SetSpreadsheetDefinitionDomainSubType;

    [ExecutesOnDomainType(typeof(Status))]
    [NoWorkingCopy]
    public static NorrorelApiFunction AddRecipeVersionSettingsForExistingStatuses;

    /// <summary>
    /// SetCustomerForStocklist follows the same plain shape as SetCustomerForForecastList and
    /// SetCustomerForIngredientPricelist.
    /// </summary>
    [ExecutesOnDomainType(typeof(Stocklist))]
    public static NorrorelApiFunction GetStocklistSiteValues;

    [ExecutesOnDomainType(typeof(Stocklist))]
    public static NorrorelApiFunction SetCustomerForStocklist;

    /// <summary>
    /// All StorageBin entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(StorageBin))]
    public static NorrorelApiFunction SetStorageBinFlatBaseQuantity;

    [ExecutesOnDomainType(typeof(StorageBin))]
    public static NorrorelApiFunction SetTypeForStorageBin;

    [ExecutesOnDomainType(typeof(StorageBin))]
    public static NorrorelApiFunction StorageBinSetStartOutlet;

    [ExecutesOnDomainType(typeof(StorageBin))]
    public static NorrorelApiFunction VisualizeStorageBin;

    [ExecutesOnDomainType(typeof(Supplier))]
    public static NorrorelApiFunction HasSupplierCopy;

    [ExecutesOnDomainType(typeof(Supplier))]
    [NoWorkingCopy]
    public static NorrorelApiFunction HasSupplierUpdate;

    /// <summary>
    /// All three SyncConfiguration entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(SyncConfiguration))]
    public static NorrorelApiFunction GetFilterRules;

    [ExecutesOnDomainType(typeof(SyncConfiguration))]
    public static NorrorelApiFunction GetRequiredColumns;

    [ExecutesOnDomainType(typeof(SyncConfiguration))]
    public static NorrorelApiFunction GetTablesContracts;

    [ExecutesOnDomainType(typeof(UnitSystem))]
    public static NorrorelApiFunction SetParameterForUnitSystemForeignKey;

    [ExecutesOnDomainType(typeof(UnitSystem))]
    public static NorrorelApiFunction SetUnitForNutrientInUnitSystem;

    /// <summary>
    /// User entries mostly carry [NoWorkingCopy]. Two are queued, and the approval-role,
    /// subscription-plan, entitlement, email, sync and update entries are plain.
    /// </summary>
    [ExecutesOnDomainType(typeof(User))]
    public static NorrorelApiFunction AddApprovalRolesToUser;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction DeleteUserSettings;

    [ExecutesOnDomainType(typeof(User))]
    [QueuedFunction]
    public static NorrorelApiFunction EnsurePeriodicJobsAreScheduled;

    /// <summary>
    /// Every lock-group entry on User carries [NoWorkingCopy], whether it reads, creates or
    /// removes.
    /// </summary>
    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetConflictingEntityLockGroups;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetDiagnostics;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetEntityLockGroup;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetEntityLockGroups;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetOrAddCalveTixUsers;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetRecipeComponentsDataFromData;

    /// <summary>
    /// The subscription-options getter carries [NoWorkingCopy], and GetSubscriptionPlans below it
    /// does not.
    /// </summary>
    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetSubscriptionOptions;

    [ExecutesOnDomainType(typeof(User))]
    public static NorrorelApiFunction GetSubscriptionPlans;

    [ExecutesOnDomainType(typeof(User))]
    public static NorrorelApiFunction GetUserEntitlements;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetUserIdWithEmail;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction GetUsers;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction LoadUserSettings;

    /// <summary>
    /// Both the switch to another user and SwitchBackToOriginalUser carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction LoginAsAnotherUser;

    [ExecutesOnDomainType(typeof(User))]
    public static NorrorelApiFunction RemoveApprovalRolesFromUser;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RemoveLockGroups;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RemoveLockGroupsForUser;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction RemoveLocksFromGroup;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SaveUserSettings;

    [ExecutesOnDomainType(typeof(User))]
    public static NorrorelApiFunction SetEmail;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction SwitchBackToOriginalUser;

    [ExecutesOnDomainType(typeof(User))]
    public static NorrorelApiFunction SyncCalveTixRoles;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction TryAddLocksToGroup;

    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction TryCreateLockGroup;

    [ExecutesOnDomainType(typeof(User))]
    public static NorrorelApiFunction UpdateUserData;

    /// <summary>
    /// Notification verification exists both as this [NoWorkingCopy] entry and as a queued twin
    /// below.
    /// </summary>
    [ExecutesOnDomainType(typeof(User))]
    [NoWorkingCopy]
    public static NorrorelApiFunction VerifyBackendNotifications;

    [ExecutesOnDomainType(typeof(User))]
    [QueuedFunction]
    public static NorrorelApiFunction VerifyQueuedBackendNotifications;

    /// <summary>
    /// Both UserSettingsProfile entries carry [NoWorkingCopy].
    /// </summary>
    [ExecutesOnDomainType(typeof(UserSettingsProfile))]
    [NoWorkingCopy]
    public static NorrorelApiFunction PullUserSettingsProfile;

    [ExecutesOnDomainType(typeof(UserSettingsProfile))]
    [NoWorkingCopy]
    public static NorrorelApiFunction PushUserSettingsProfile;

    [ExecutesOnDomainType(typeof(Workflow))]
    public static NorrorelApiFunction WorkflowResetRecipes;

    /// <summary>
    /// The interface-bound entries from here to the end carry no attribute beyond their binding.
    /// </summary>
    [ExecutesOnDomainType(typeof(IHasAllergenSelectionTableSelection))]
    public static NorrorelApiFunction AddAllergenSelectionTableToAllergenSelectionTableCollection;

    [ExecutesOnDomainType(typeof(IHasAllergenSelectionTableSelection))]
    public static NorrorelApiFunction RemoveAllergenSelectionTableFromAllergenSelectionTableCollection;

    [ExecutesOnDomainType(typeof(IHasAllergenSelectionTableSelection))]
    public static NorrorelApiFunction SetDefaultAllergenSelectionTable;

    [ExecutesOnDomainType(typeof(IHasAnalysis))]
    public static NorrorelApiFunction CalculateAnalysisDisplayValues;

    [ExecutesOnDomainType(typeof(IHasAnalysis))]
    public static NorrorelApiFunction SetAnalysisValues;

    /// <summary>
    /// Bound to the IHasBatchWeight interface. The other batch-weight setters are bound to
    /// IDomainObject, FormulaProject and Configuration.
    /// </summary>
    [ExecutesOnDomainType(typeof(IHasBatchWeight))]
    public static NorrorelApiFunction SetBatchWeight;

    [ExecutesOnDomainType(typeof(IHasClaimSelectionTableSelection))]
    public static NorrorelApiFunction AddClaimSelectionTableToClaimSelectionTableCollection;

    [ExecutesOnDomainType(typeof(IHasClaimSelectionTableSelection))]
    public static NorrorelApiFunction RemoveClaimSelectionTableFromClaimSelectionTableCollection;

    [ExecutesOnDomainType(typeof(IHasClaimSelectionTableSelection))]
    public static NorrorelApiFunction SetDefaultClaimSelectionTable;

    [ExecutesOnDomainType(typeof(IHasCustomer))]
    public static NorrorelApiFunction UpdateCustomerOwnMaterials;

    [ExecutesOnDomainType(typeof(IHasEnzymeInclusionRates))]
    public static NorrorelApiFunction EnzymeAddIngredientsToNutrientContent;

    [ExecutesOnDomainType(typeof(IHasEnzymeInclusionRates))]
    public static NorrorelApiFunction EnzymeAddNutrientsToNutrientContent;

    [ExecutesOnDomainType(typeof(IHasEnzymeInclusionRates))]
    public static NorrorelApiFunction EnzymeRemoveNutrientsFromNutrientContent;

    [ExecutesOnDomainType(typeof(IHasEnzymeInclusionRates))]
    public static NorrorelApiFunction SetEnzymePerIngredientInclusionRateNutritionalRaise;

    /// <summary>
    /// The general equation entry. The sample-processing variant sits in the IDomainObject group.
    /// </summary>
    [ExecutesOnDomainType(typeof(IHasEquation))]
    public static NorrorelApiFunction ExecuteEquation;

    /// <summary>
    /// The extra-information entries cover nutrient and parameter values with separate add and
    /// remove entries, and share a single property setter.
    /// </summary>
    [ExecutesOnDomainType(typeof(IHasExtraInformationValues))]
    public static NorrorelApiFunction AddValuesToExtraNutrientInformationValues;

    [ExecutesOnDomainType(typeof(IHasExtraInformationValues))]
    public static NorrorelApiFunction AddValuesToExtraParameterInformationValues;

    [ExecutesOnDomainType(typeof(IHasExtraInformationValues))]
    public static NorrorelApiFunction RemoveValuesFromExtraNutrientInformationValues;

    [ExecutesOnDomainType(typeof(IHasExtraInformationValues))]
    public static NorrorelApiFunction RemoveValuesFromExtraParameterInformationValues;

    [ExecutesOnDomainType(typeof(IHasExtraInformationValues))]
    public static NorrorelApiFunction SetExtraInformationValueProperty;

    [ExecutesOnDomainType(typeof(IHasExtraInformationValues))]
    public static NorrorelApiFunction UpdateExtraGeneralParameterInformation;

    [ExecutesOnDomainType(typeof(IHasExtraInformationValues))]
    public static NorrorelApiFunction UpdateExtraInformationSequence;

    [ExecutesOnDomainType(typeof(IHasMeasures))]
    public static NorrorelApiFunction CheckMeasuresRelationsForMaterial;

    [ExecutesOnDomainType(typeof(IHasNutrientSelectionTableSelection))]
    public static NorrorelApiFunction AddNutrientSelectionTableToNutrientSelectionTableCollection;

    [ExecutesOnDomainType(typeof(IHasNutrientSelectionTableSelection))]
    public static NorrorelApiFunction RemoveNutrientSelectionTableFromNutrientSelectionTableCollection;

    [ExecutesOnDomainType(typeof(IHasNutrientSelectionTableSelection))]
    public static NorrorelApiFunction SetDefaultNutrientSelectionTable;

    [ExecutesOnDomainType(typeof(IHasPackagingPropertySelection))]
    public static NorrorelApiFunction AddPackagingPropertyToSelection;

    [ExecutesOnDomainType(typeof(IHasPackagingPropertySelection))]
    public static NorrorelApiFunction RemovePackagingPropertyFromSelection;

    [ExecutesOnDomainType(typeof(IHasParameterSelectionValues))]
    public static NorrorelApiFunction AddParametersToParameterSelectionValueCollection;

    [ExecutesOnDomainType(typeof(IHasParameterSelectionValues))]
    public static NorrorelApiFunction RemoveParametersFromParameterSelection;

    /// <summary>
    /// Both parameter-value entries here are bound to IHasParameterValues, not to Parameter.
    /// </summary>
    [ExecutesOnDomainType(typeof(IHasParameterValues))]
    public static NorrorelApiFunction ArrangeParameterValuesByTemplate;

    [ExecutesOnDomainType(typeof(IHasParameterValues))]
    public static NorrorelApiFunction SetParameterValue;

    [ExecutesOnDomainType(typeof(IHasReportDefinitionSelections))]
    public static NorrorelApiFunction AddReportDefinitionsToReportDefinitionSelection;

    [ExecutesOnDomainType(typeof(IHasReportDefinitionSelections))]
    public static NorrorelApiFunction RemoveReportDefinitionsFromReportDefinitionSelection;

    [ExecutesOnDomainType(typeof(IHasStatuses))]
    public static NorrorelApiFunction RemoveStatusSelectionFromStatuses;

    [ExecutesOnDomainType(typeof(IHasUseBinAllocation))]
    public static NorrorelApiFunction ValidateMinimumBinAllocation;

    /// <summary>
    /// The last entry. It is bound to the IReportDefinitionLayout interface rather than to
    /// ReportDefinition.
    /// </summary>
    [ExecutesOnDomainType(typeof(IReportDefinitionLayout))]
    public static NorrorelApiFunction UpdateReferencesInReportDefinition;
}
