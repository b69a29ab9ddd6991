/*
 * Declares the program's table of shared-function slots: one public static field per operation
 * name, each typed as the base NorrorelSharedFunction and read by writing its exact field name,
 * such as SharedFunction.FormulaOptimize. The class only declares storage. Nothing here creates,
 * assigns or runs a function, so whatever fills a slot must do so before any code reads it. Four
 * entries carry an ExecutesOnDomainType attribute naming a domain interface; the attribute is
 * metadata that reflection can read, and this class never inspects it. Blank lines split the
 * entries into name groups such as Formula, ProductionOrder, ProductionOrderProject and
 * RecipeMultiblend, and that grouping has no effect on compiled code.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.SharedFunctions;
/// <summary>
/// Registry of named operations. Each entry is a public static field typed as the base
/// NorrorelSharedFunction, and none has an initializer here. Each field therefore holds null until
/// something assigns it. The fields are neither readonly nor const, so any code can replace an
/// entry.
/// </summary>
public class SharedFunction : NorrorelSharedFunction
{
    /// <summary>
    /// Static means one slot per name for the whole class, not one per SharedFunction instance.
    /// Every reader of SharedFunction.AddPerSelectedAnimalTypeValuesForAllergenSet gets the same
    /// reference. While the slot is still unassigned, calling a member through it throws
    /// NullReferenceException.
    /// </summary>
    public static NorrorelSharedFunction AddPerSelectedAnimalTypeValuesForAllergenSet;
    /// <summary>
    /// Add and Remove entries are independent slots. Assigning
    /// AddPerSelectedAnimalTypeValuesForAllergenSet leaves this field unchanged, so code that
    /// relies on both has to fill both.
    /// </summary>
    public static NorrorelSharedFunction RemovePerSelectedAnimalTypeValuesForAllergenSet;
    /// <summary>
    /// These are fields, not properties, so a read or write runs no code in this class. Nothing
    /// here can notice or react when a slot such as this one is replaced.
    /// </summary>
    public static NorrorelSharedFunction CopyAllergensToSelectedAnimalTypes;
    public static NorrorelSharedFunction BatchProcessingBuildRefreshProductRows;
    /// <summary>
    /// The ClaimSet trio mirrors the AllergenSet trio above by name only. The six fields share no
    /// storage, so filling the allergen entries leaves these three as they were.
    /// </summary>
    public static NorrorelSharedFunction AddPerSelectedAnimalTypeValuesForClaimSet;
    public static NorrorelSharedFunction RemovePerSelectedAnimalTypeValuesForClaimSet;
    /// <summary>
    /// Reading this field copies the current reference. A caller that stores or passes that value
    /// keeps the old object even if the slot is reassigned afterwards.
    /// </summary>
    public static NorrorelSharedFunction CopyClaimsToSelectedAnimalTypes;
    /// <summary>
    /// SetForeignKey is a separate field from SetConfigurationSettingsBlobForeignKey,
    /// SetServingsBlobForeignKey and SetForeignKeyForPerSelectedAnimalTypeValue further down. The
    /// shared words in their names link nothing in code.
    /// </summary>
    public static NorrorelSharedFunction SetForeignKey;

    /// <summary>
    /// Blank lines and declaration order only group entries for readers. No field has an
    /// initializer, so the textual order of static initialization cannot affect any value here.
    /// </summary>
    public static NorrorelSharedFunction RationMaterialEvaluationCalculateWizardRows;
    /// <summary>
    /// The declared type is the base NorrorelSharedFunction, so this slot can hold a SharedFunction
    /// or any other subtype of that base. Members a caller uses through the field are limited to
    /// those the base type exposes, unless it casts.
    /// </summary>
    public static NorrorelSharedFunction MaterialEvaluationCalculateVisualPricesForAddedIngredients;
    public static NorrorelSharedFunction AddMaterialEvaluationIngredients;
    /// <summary>
    /// AddIdsToMaterialEvaluationIngredientsObjectCollection and the RemoveIds entry below are two
    /// fields. Replacing one at run time does not replace the other.
    /// </summary>
    public static NorrorelSharedFunction AddIdsToMaterialEvaluationIngredientsObjectCollection;
    public static NorrorelSharedFunction RemoveIdsFromMaterialEvaluationIngredientsObjectCollection;
    /// <summary>
    /// SetMaterialEvaluationIngredientConstraint and SetConstraintType on the next line are
    /// distinct slots, and so is the unprefixed SetConstraintValue further down. A caller must name
    /// the exact one it reads.
    /// </summary>
    public static NorrorelSharedFunction SetMaterialEvaluationIngredientConstraint;
    public static NorrorelSharedFunction SetConstraintType;
    /// <summary>
    /// RecalculateVisualPriceForIngredient has its own slot, unrelated in code to
    /// MaterialEvaluationCalculateVisualPricesForAddedIngredients above or
    /// RecipeMultiblendGetMaterialVisualPrice far below.
    /// </summary>
    public static NorrorelSharedFunction RecalculateVisualPriceForIngredient;
    public static NorrorelSharedFunction SetConfigurationComposedType;
    /// <summary>
    /// AddIdsToMainObjectCollection and AddIdsToObjectCollection2 are unrelated slots despite their
    /// similar names. The trailing 2 is part of the identifier, and callers must write it.
    /// </summary>
    public static NorrorelSharedFunction AddIdsToMainObjectCollection;
    public static NorrorelSharedFunction AddIdsToObjectCollection2;
    public static NorrorelSharedFunction ApplySettingsNutrientSelectionTable;
    /// <summary>
    /// SetConfigurationSettingsBlobForeignKeys and SetConfigurationSettingsBlobForeignKey on the
    /// next line differ only by the final s, yet they are two fields. A caller that adds or drops
    /// the s compiles against the other slot without any error.
    /// </summary>
    public static NorrorelSharedFunction SetConfigurationSettingsBlobForeignKeys;
    public static NorrorelSharedFunction SetConfigurationSettingsBlobForeignKey;
    /// <summary>
    /// SelectProductsBasedOnSelectedRecipes sits between two ApplySettings entries. Position has no
    /// meaning to the compiler, so moving it changes nothing for callers.
    /// </summary>
    public static NorrorelSharedFunction SelectProductsBasedOnSelectedRecipes;
    /// <summary>
    /// ApplySettingsAllergenSelectionTable and ApplySettingsNutrientSelectionTable above are
    /// parallel names with separate storage.
    /// </summary>
    public static NorrorelSharedFunction ApplySettingsAllergenSelectionTable;

    /// <summary>
    /// Public fields of a non-sealed class can also be named through a derived class, for example a
    /// type deriving from SharedFunction. That still reaches this same single storage location,
    /// because static fields are not copied per derived type.
    /// </summary>
    public static NorrorelSharedFunction ContractInitializeAnalysis;
    /// <summary>
    /// UpdateContractInMultiblendSharedState sits outside the RecipeMultiblend-prefixed block
    /// further down. Only the exact identifier decides which slot a caller reads.
    /// </summary>
    public static NorrorelSharedFunction UpdateContractInMultiblendSharedState;
    /// <summary>
    /// SetCustomerLivestockCriteriaPriority and SetLivestockParameterPriority below are distinct
    /// fields with no link between them in this class.
    /// </summary>
    public static NorrorelSharedFunction SetCustomerLivestockCriteriaPriority;
    public static NorrorelSharedFunction RemoveAnimalsWithoutLivestockStage;

    /// <summary>
    /// CustomerSetMaterialRoundingFactor is separate from the two loading-sheet rounding-factor
    /// entries further down. Each needs its own assignment before use.
    /// </summary>
    public static NorrorelSharedFunction CustomerSetMaterialRoundingFactor;
    public static NorrorelSharedFunction CustomerRecalculateProductionPropertiesVisualRoundingFactors;
    public static NorrorelSharedFunction SetLivestockParameterPriority;
    /// <summary>
    /// ExportMultiblend, ExportProductionOrders and ExportProductionOrdersForProject are three
    /// independent slots. Whether one is assigned says nothing about the other two.
    /// </summary>
    public static NorrorelSharedFunction ExportMultiblend;
    public static NorrorelSharedFunction ExportProductionOrders;
    public static NorrorelSharedFunction ExportProductionOrdersForProject;
    /// <summary>
    /// SetForecastVisualValues and ReplaceForecastValues on the next line are separate from the
    /// RecipeMultiblend forecast entries and from VisualizeMinimumForecast.
    /// </summary>
    public static NorrorelSharedFunction SetForecastVisualValues;
    public static NorrorelSharedFunction ReplaceForecastValues;

    /// <summary>
    /// From here to UpdateIncludedSubRecipes most entries share the Formula prefix. The prefix is
    /// just part of each identifier and forms no grouping at run time.
    /// </summary>
    public static NorrorelSharedFunction FormulaInitialize;
    /// <summary>
    /// HasShowPriceFeature has the same declared type as every other entry. Any result a caller
    /// obtains through it comes from whatever object is stored in the slot, not from this class.
    /// </summary>
    public static NorrorelSharedFunction HasShowPriceFeature;
    /// <summary>
    /// FormulaSetMaterialValue, FormulaSetMaterialRestrictionType and FormulaSetMaterialLimitType
    /// are three separate slots. Having FormulaSetNutrientLimitType among them does not tie it to
    /// the material entries.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetMaterialValue;
    public static NorrorelSharedFunction FormulaSetMaterialRestrictionType;
    public static NorrorelSharedFunction FormulaSetMaterialLimitType;
    public static NorrorelSharedFunction FormulaSetMaterialScrapValue;
    public static NorrorelSharedFunction FormulaSetNutrientLimitType;
    /// <summary>
    /// FormulaSetMaterialPrice is distinct from FormulaSetIngredientPricelist,
    /// FormulaUpdatePriceData and the multiblend price setters. Similar wording in the names shares
    /// no state.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetMaterialPrice;
    /// <summary>
    /// FormulaExecuteEquation is one of several equation entries, alongside
    /// RecipeProductExecuteEquation, ProductionOrderExecuteEquation,
    /// ProductionOrderProjectExecuteEquation and ExecuteIngredientEquation. Each is its own field.
    /// </summary>
    public static NorrorelSharedFunction FormulaExecuteEquation;
    /// <summary>
    /// FormulaOptimize, FormulaOptimizeParametrics and FormulaOptimizeParametricsValidation are
    /// three slots. Reaching one does not pass through another unless the object stored there does
    /// so itself.
    /// </summary>
    public static NorrorelSharedFunction FormulaOptimize;
    public static NorrorelSharedFunction FormulaOptimizeParametrics;
    public static NorrorelSharedFunction FormulaOptimizeParametricsValidation;
    /// <summary>
    /// FormulaSetProductionCost, FormulaSetMargin and FormulaSetAddedCost are independent.
    /// FormulaSetAddedCostConcentrate further down is a fourth, unrelated slot.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetProductionCost;
    public static NorrorelSharedFunction FormulaSetMargin;
    public static NorrorelSharedFunction FormulaSetAddedCost;
    /// <summary>
    /// FormulaSetReferenceNutrient and FormulaSetReferenceNutrientValue are distinct from the
    /// unprefixed SetReferenceNutrient and SetReferenceNutrientValue declared later. That makes
    /// four fields with four separate references.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetReferenceNutrient;
    public static NorrorelSharedFunction FormulaSetReferenceNutrientValue;
    public static NorrorelSharedFunction FormulaSetAutocorrectHighestAmount;
    /// <summary>
    /// FormulaSetCompositionState and FormulaSetCompositionStateInc are separate from the
    /// unprefixed SetCompositionState and SetCompositionStateInc near the end. Assigning the
    /// Formula pair fills neither of the others.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetCompositionState;
    public static NorrorelSharedFunction FormulaSetCompositionStateInc;
    /// <summary>
    /// FormulaSetInclusionRate and FormulaSetFeedingRate on the next line differ by one word and
    /// share nothing but their declared type.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetInclusionRate;
    public static NorrorelSharedFunction FormulaSetFeedingRate;
    /// <summary>
    /// The evaporation trio, Method, plain and Till, are three slots. A caller setting up one of
    /// them has to set up the others separately if it needs them.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetEvaporationMethod;
    public static NorrorelSharedFunction FormulaSetEvaporation;
    public static NorrorelSharedFunction FormulaSetEvaporationTill;
    /// <summary>
    /// FormulaSetDensity is distinct from the unprefixed SetDensity and VisualizeDensity further
    /// down.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetDensity;
    public static NorrorelSharedFunction FormulaCalculate;
    public static NorrorelSharedFunction FormulaRemoveMaterials;
    /// <summary>
    /// FormulaConsolidatedComposition and FormulaHistoricalConsolidatedComposition are separate
    /// slots. The consolidated setters on the next two lines are again independent of both.
    /// </summary>
    public static NorrorelSharedFunction FormulaConsolidatedComposition;
    public static NorrorelSharedFunction FormulaHistoricalConsolidatedComposition;
    public static NorrorelSharedFunction FormulaSetConsolidatedMaterialRestrictionType;
    public static NorrorelSharedFunction FormulaSetConsolidatedMaterialValue;
    /// <summary>
    /// The internal-constraint block runs from FormulaGetInternalConstraints to
    /// FormulaSetInternalConstraintType. Its add and remove entries,
    /// FormulaInternalMaterialConstraintAddNew and FormulaInternalMaterialConstraintRemove, are
    /// separate fields that do not refer to each other.
    /// </summary>
    public static NorrorelSharedFunction FormulaGetInternalConstraints;
    public static NorrorelSharedFunction FormulaInternalMaterialConstraintAddNew;
    public static NorrorelSharedFunction FormulaSetInternalMaterialConstraintFactor;
    public static NorrorelSharedFunction FormulaSetInternalMaterialConstraintComb;
    public static NorrorelSharedFunction FormulaInternalMaterialConstraintRemove;
    public static NorrorelSharedFunction FormulaCalculateInternalConstraintValues;
    public static NorrorelSharedFunction FormulaSetInternalConstraintValue;
    public static NorrorelSharedFunction FormulaSetInternalConstraintType;
    /// <summary>
    /// The external-constraint entries mirror the internal ones by name only. No field here refers
    /// to another, so each mirrored pair needs two separate assignments.
    /// </summary>
    public static NorrorelSharedFunction FormulaCalculateExternalConstraintValues;
    public static NorrorelSharedFunction FormulaSetExternalConstraintType;
    public static NorrorelSharedFunction FormulaSetExternalConstraintValue;
    /// <summary>
    /// UpdateIncludedSubRecipes has no Formula prefix, unlike FormulaUpdateIncludedFormulas and
    /// FormulaSaveIncludedSubRecipes further down. All three are separate slots.
    /// </summary>
    public static NorrorelSharedFunction UpdateIncludedSubRecipes;

    /// <summary>
    /// FormulaUpdatePriceData and FormulaCalculateUpdateAndCalculatePrices are independent. The
    /// word Update in both names links nothing in code.
    /// </summary>
    public static NorrorelSharedFunction FormulaUpdatePriceData;
    public static NorrorelSharedFunction FormulaCalculateUpdateAndCalculatePrices;

    /// <summary>
    /// FormulaSetNutrientValue is separate from FormulaFoodSetNutrientValue,
    /// ProductionOrderSetNutrientValue and FormulaSetConcentrateRatioNutrientValue. Callers must
    /// pick the exact identifier.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetNutrientValue;

    /// <summary>
    /// RationCalculateBasisAnalysis carries a Ration prefix inside a Formula-named group. Group
    /// placement gives it no connection to its neighbours.
    /// </summary>
    public static NorrorelSharedFunction RationCalculateBasisAnalysis;
    public static NorrorelSharedFunction FormulaSetConcentrateRatioNutrientValue;
    /// <summary>
    /// FormulaAcceptMissingIngredientPrices, FormulaResetPricesToRevert and
    /// FormulaRevertIngredientPrices are three slots with no ordering enforced by this class. Any
    /// required call order lives in the code that uses them.
    /// </summary>
    public static NorrorelSharedFunction FormulaAcceptMissingIngredientPrices;
    public static NorrorelSharedFunction FormulaResetPricesToRevert;
    public static NorrorelSharedFunction FormulaRevertIngredientPrices;
    /// <summary>
    /// FormulaSetCompositionSequence and FormulaSetCompositionRemarkValue are independent of
    /// FormulaSetAnalysisRemarkValue further down.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetCompositionSequence;
    public static NorrorelSharedFunction FormulaSetCompositionRemarkValue;
    public static NorrorelSharedFunction FormulaEnzymeEvaluation;

    /// <summary>
    /// FormulaSetMaterialUserAvailable and FormulaSetMaterialsUserAvailable differ by one s but are
    /// two fields. A caller naming the wrong one still compiles.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetMaterialUserAvailable;
    public static NorrorelSharedFunction FormulaSetMaterialsUserAvailable;

    /// <summary>
    /// FormulaRestoreRoundedWeight and FormulaSetFloater share a group and nothing else.
    /// </summary>
    public static NorrorelSharedFunction FormulaRestoreRoundedWeight;
    public static NorrorelSharedFunction FormulaSetFloater;

    /// <summary>
    /// FormulaCalculateLoadingSheetCompositionWeights is a different slot from
    /// FormulaCalculateLoadingSheetComposition further down. The trailing Weights is part of the
    /// identifier.
    /// </summary>
    public static NorrorelSharedFunction FormulaCalculateLoadingSheetCompositionWeights;

    /// <summary>
    /// The reference entries, Set, SyncConsolidatedComposition, Restore and Reset, are four
    /// separate slots. This class stores no link between them and enforces no sequence.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetReference;
    public static NorrorelSharedFunction FormulaSyncConsolidatedCompositionReference;
    public static NorrorelSharedFunction FormulaRestoreReference;
    public static NorrorelSharedFunction FormulaResetReference;
    /// <summary>
    /// FormulaSaveIngredientPrices is separate from FormulaProjectSaveIngredientPrices and
    /// RecipeMultiblendSaveIngredientPrices.
    /// </summary>
    public static NorrorelSharedFunction FormulaSaveIngredientPrices;

    /// <summary>
    /// The three control entries, Nutrient, Allergen and Claim, are independent.
    /// FormulaCalculateAllergensAndClaims further down is yet another slot.
    /// </summary>
    public static NorrorelSharedFunction FormulaCalculateNutrientControl;
    public static NorrorelSharedFunction FormulaCalculateAllergenControl;
    public static NorrorelSharedFunction FormulaCalculateClaimControl;

    /// <summary>
    /// Pricelist entries appear under three prefixes, Formula, Recipe and Ration. They are three
    /// distinct fields and share no storage.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetIngredientPricelist;
    public static NorrorelSharedFunction RecipeSetMaterialPriceList;
    public static NorrorelSharedFunction RationSetConcentrateIngredientPricelist;

    public static NorrorelSharedFunction FormulaSetAddedCostConcentrate;

    public static NorrorelSharedFunction FormulaComposePriceComparisonRows;

    /// <summary>
    /// FormulaSetIngredientPricelistOverride is separate from FormulaSetIngredientPricelist above.
    /// Filling one does not fill the other.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetIngredientPricelistOverride;

    /// <summary>
    /// RationUpdateConcentrateRecipe is distinct from RationSetConcentrateRecipe further down.
    /// </summary>
    public static NorrorelSharedFunction RationUpdateConcentrateRecipe;

    /// <summary>
    /// The feeding-sheet entries run from here to RationSetGeneralConstraintValue. They mix
    /// Formula, Ration and unprefixed names, and each line is its own slot.
    /// </summary>
    public static NorrorelSharedFunction FormulaCreateFeedingSheetComposition;
    public static NorrorelSharedFunction FormulaSetBalance;
    public static NorrorelSharedFunction FormulaSetRobotFeeding;
    public static NorrorelSharedFunction FormulaSetFeedingSheetMaterialConstraint;
    public static NorrorelSharedFunction FormulaSetFeedingSheetConstraintType;
    /// <summary>
    /// The three SetFeedingSheet entries lack the Formula prefix used by the two constraint entries
    /// above them. Only the exact identifier selects a slot.
    /// </summary>
    public static NorrorelSharedFunction SetFeedingSheetBalancedRestriction;
    public static NorrorelSharedFunction SetFeedingSheetRobotFeedingRestriction;
    public static NorrorelSharedFunction SetFeedingSheetBalancedConstraintType;
    public static NorrorelSharedFunction RationCalculateFeedingSheet;
    public static NorrorelSharedFunction RationSetFeedingSheetResult;
    /// <summary>
    /// RationIndividualAnimalFeeding and RationIndividualAnimalCalculateAnalysis are separate
    /// fields, as are the two general-constraint entries after them.
    /// </summary>
    public static NorrorelSharedFunction RationIndividualAnimalFeeding;
    public static NorrorelSharedFunction RationIndividualAnimalCalculateAnalysis;
    public static NorrorelSharedFunction RationCalculateGeneralConstraintValues;
    public static NorrorelSharedFunction RationSetGeneralConstraintValue;

    public static NorrorelSharedFunction FormulaUpdateIngredient;
    /// <summary>
    /// FormulaSetBatchWeight is one of several batch-weight slots, with SetBatchWeight,
    /// SetNetBatchWeight, SetBatchWeightOverride, FormulaSetLoadingSheetBatchWeight and
    /// RecipeMultiblendSetBatchWeight. None of them refers to another.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetBatchWeight;
    /// <summary>
    /// FormulaSetTotalWeight and FormulaSetTotalWeightDM are two fields. The DM suffix is part of
    /// the name and is used here exactly as it stands.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetTotalWeight;
    public static NorrorelSharedFunction FormulaSetTotalWeightDM;
    /// <summary>
    /// FormulaReplaceMaterial, FormulaAddMaterialsToComposition and FormulaMoveMaterials are
    /// independent. FormulaRemoveMaterials sits in an earlier group but is just as separate.
    /// </summary>
    public static NorrorelSharedFunction FormulaReplaceMaterial;
    public static NorrorelSharedFunction FormulaAddMaterialsToComposition;
    public static NorrorelSharedFunction FormulaMoveMaterials;
    public static NorrorelSharedFunction RationSetConcentrateRecipe;

    /// <summary>
    /// The loading-sheet block runs from here to FormulaSetLoadingSheetDryMatterStep. Its two
    /// rounding-factor entries, Customer and Formula, are distinct from each other and from
    /// CustomerSetMaterialRoundingFactor.
    /// </summary>
    public static NorrorelSharedFunction FormulaCalculateLoadingSheetComposition;
    public static NorrorelSharedFunction FormulaSetLoadingSheetBatchWeight;
    /// <summary>
    /// FormulaSetLoadingSheetBatchWeightRangeProperty is separate from
    /// FormulaSetLoadingSheetBatchWeight on the line above.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetLoadingSheetBatchWeightRangeProperty;
    public static NorrorelSharedFunction FormulaSetLoadingSheetCompositionBy;
    public static NorrorelSharedFunction FormulaSetLoadingSheetCompositionCustomerRoundingFactor;
    public static NorrorelSharedFunction FormulaSetLoadingSheetCompositionFormulaRoundingFactor;
    public static NorrorelSharedFunction FormulaSetLoadingSheetCompositionPrint;
    public static NorrorelSharedFunction FormulaSetLoadingSheetCompositionWeight;
    /// <summary>
    /// FormulaSetLoadingSheetDryMatterRange and FormulaSetLoadingSheetDryMatterStep are two slots
    /// filled independently.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetLoadingSheetDryMatterRange;
    public static NorrorelSharedFunction FormulaSetLoadingSheetDryMatterStep;

    /// <summary>
    /// ProductGenerateProducts and RecipeProductExecuteFunction share a group.
    /// RecipeProductExecuteFunction is distinct from RecipeProductExecuteEquation further down.
    /// </summary>
    public static NorrorelSharedFunction ProductGenerateProducts;
    public static NorrorelSharedFunction RecipeProductExecuteFunction;
    /// <summary>
    /// ProductRoundProducts and RecipeRoundProducts differ only in prefix and are separate fields.
    /// </summary>
    public static NorrorelSharedFunction ProductRoundProducts;
    public static NorrorelSharedFunction RecipeRoundProducts;
    /// <summary>
    /// FormulaReplaceOrMergeMaterialsWithSubRecipe and FormulaSaveIncludedSubRecipes are
    /// independent of UpdateIncludedSubRecipes in the Formula group.
    /// </summary>
    public static NorrorelSharedFunction FormulaReplaceOrMergeMaterialsWithSubRecipe;
    public static NorrorelSharedFunction FormulaSaveIncludedSubRecipes;

    /// <summary>
    /// FormulaCalculateAmounts and FormulaApplyFormulaDimension are separate slots. Nearby entries
    /// such as CopyTemplateDataInNewFormula and FormulaSetTemplate do not refer to them.
    /// </summary>
    public static NorrorelSharedFunction FormulaCalculateAmounts;
    public static NorrorelSharedFunction FormulaApplyFormulaDimension;
    public static NorrorelSharedFunction CopyTemplateDataInNewFormula;
    /// <summary>
    /// ArrangeParameterValuesByTemplate and FormulaSetParameterValues are distinct from
    /// SetParameterValue and RecipeMultiblendSetParameterValue elsewhere.
    /// </summary>
    public static NorrorelSharedFunction ArrangeParameterValuesByTemplate;
    public static NorrorelSharedFunction FormulaSetParameterValues;
    public static NorrorelSharedFunction InitializeFormulaFromIntermediateScreen;
    public static NorrorelSharedFunction FormulaSetCustomer;
    public static NorrorelSharedFunction FormulaSetTemplate;
    /// <summary>
    /// FormulaEditIncludedSubFormula and FormulaUpdateIncludedFormulas on the next line are
    /// separate slots with no ordering between them declared here.
    /// </summary>
    public static NorrorelSharedFunction FormulaEditIncludedSubFormula;
     public static NorrorelSharedFunction FormulaUpdateIncludedFormulas;
    public static NorrorelSharedFunction FormulaUpdateRelatedData;
    /// <summary>
    /// FormulaUpdateMainFromSubRecipe and FormulaRefreshResultsIncludedSubRecipe are independent
    /// fields.
    /// </summary>
    public static NorrorelSharedFunction FormulaUpdateMainFromSubRecipe;
    public static NorrorelSharedFunction FormulaRefreshResultsIncludedSubRecipe;
    /// <summary>
    /// FormulaSetSnapshot and FormulaComposeSnapshotComparisonRows are separate from
    /// ResetSnapshots, ProductionOrderClearSnapshots and the RecipeMultiblend snapshot entries.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetSnapshot;
    public static NorrorelSharedFunction FormulaComposeSnapshotComparisonRows;
    /// <summary>
    /// FormulaCheckIngredientPricesPermissions is distinct from
    /// FormulaProjectCheckIngredientPricesPermissions and
    /// RecipeMultiblendCheckIngredientPricePermissions. The last of these uses Price, not Prices.
    /// </summary>
    public static NorrorelSharedFunction FormulaCheckIngredientPricesPermissions;
    public static NorrorelSharedFunction FormulaHasFixedWithFreeRecipe;
    public static NorrorelSharedFunction RecipeProductExecuteEquation;
    public static NorrorelSharedFunction FormulaCheckForCustomerSpecific;
    /// <summary>
    /// FormulaRestorePreviousSolutionToOriginal is separate from
    /// RecipeMultiblendKeepPreviousSolution and RecipeMultiblendRemovePreviousSolution.
    /// </summary>
    public static NorrorelSharedFunction FormulaRestorePreviousSolutionToOriginal;
    public static NorrorelSharedFunction FormulaCalculateAnalysisAndPrices;
    /// <summary>
    /// The three Clear entries, LibraryValues, InputResultParameters and Settings, are independent
    /// slots.
    /// </summary>
    public static NorrorelSharedFunction FormulaClearLibraryValues;
    public static NorrorelSharedFunction FormulaClearInputResultParameters;
    public static NorrorelSharedFunction FormulaClearSettings;

    /// <summary>
    /// FormulaCheckProductMasters and FormulaSetActiveProductProductMaster are distinct from
    /// ProductionOrderSetProductMaster and LotSetProductMaster.
    /// </summary>
    public static NorrorelSharedFunction FormulaCheckProductMasters;
    public static NorrorelSharedFunction FormulaSetActiveProductProductMaster;
    public static NorrorelSharedFunction FormulaChangeAllClonesToBase;
    /// <summary>
    /// RecipeConvertToRation and SetValuesWhenCopyToRation on the next line are two slots. This
    /// class does not require either one before the other.
    /// </summary>
    public static NorrorelSharedFunction RecipeConvertToRation;
    public static NorrorelSharedFunction SetValuesWhenCopyToRation;

    /// <summary>
    /// FormulaTrackChanges and the two option setters after it are separate fields.
    /// </summary>
    public static NorrorelSharedFunction FormulaTrackChanges;
    public static NorrorelSharedFunction FormulaSetCalculateAnalysisOption;
    public static NorrorelSharedFunction FormulaSetUpdateConstraintsOption;

    /// <summary>
    /// The five Recipe entries in this group are independent. Callers must write each identifier
    /// exactly as declared here.
    /// </summary>
    public static NorrorelSharedFunction RecipeInitializeListOfIngrendients;
    public static NorrorelSharedFunction RecipeGetOrCreateLabelingSettingComponent;
    public static NorrorelSharedFunction RecipeUpdateListIngredientsSettings;
    public static NorrorelSharedFunction RecipeUpdateLabelDefinitionCompositionComponents;
    public static NorrorelSharedFunction RecipeUpdateDetailRows;

    /// <summary>
    /// Fourteen comparison entries run to CompareFormulaDimensionGetRowsForExternalConstraintTabs,
    /// one slot per prefix and tab combination. Filling the Formula variant of a tab does not fill
    /// its RecipeDimension or RecipeFramework counterpart.
    /// </summary>
    public static NorrorelSharedFunction CompareFormulaGetRowsForPriceTab;
    public static NorrorelSharedFunction CompareFormulaGetRowsForCompositionTab;
    public static NorrorelSharedFunction CompareFormulaGetRowsForConsolidatedCompositionTab;
    public static NorrorelSharedFunction CompareFormulaGetRowsForAnalysisTab;
    public static NorrorelSharedFunction CompareFormulaGetRowsForInputParameterTab;
    public static NorrorelSharedFunction CompareFormulaGetRowsForResultParameterTab;
    /// <summary>
    /// The CompareRecipeDimension entries cover composition, consolidated composition, analysis and
    /// price. They have no input-parameter or result-parameter entries, unlike CompareFormula.
    /// </summary>
    public static NorrorelSharedFunction CompareRecipeDimensionGetRowsForCompositionTab;
    public static NorrorelSharedFunction CompareRecipeDimensionGetRowsForConsolidatedCompositionTab;
    public static NorrorelSharedFunction CompareRecipeDimensionGetRowsForAnalysisTab;
    public static NorrorelSharedFunction CompareRecipeDimensionGetRowsForPriceTab;
    /// <summary>
    /// CompareRecipeFramework has only composition and analysis entries. A caller looking for
    /// another tab under this prefix will find no such field.
    /// </summary>
    public static NorrorelSharedFunction CompareRecipeFrameworkGetRowsForCompositionTab;
    public static NorrorelSharedFunction CompareRecipeFrameworkGetRowsForAnalysisTab;
    public static NorrorelSharedFunction CompareFormulaGetRowsForExternalConstraintTabs;
    public static NorrorelSharedFunction CompareFormulaDimensionGetRowsForExternalConstraintTabs;
    /// <summary>
    /// AssignDosingPlacesToFormula and RecipeSetPricelistSource begin a mixed group whose members
    /// have no link to one another in code.
    /// </summary>
    public static NorrorelSharedFunction AssignDosingPlacesToFormula;
    public static NorrorelSharedFunction RecipeSetPricelistSource;
    public static NorrorelSharedFunction ProductAddExtraIngredientsToComposition;
    public static NorrorelSharedFunction FormulaSetMaterialPrintOption;
    /// <summary>
    /// FormulaSaveAndExecutePullCommands is a single slot whose name joins two verbs. Whatever
    /// object is stored there decides what it does.
    /// </summary>
    public static NorrorelSharedFunction FormulaSaveAndExecutePullCommands;
    /// <summary>
    /// ProductAdjustToBatch, ProductUpdatePrices and CalculateProductsVisualAmountPercentage are
    /// independent fields.
    /// </summary>
    public static NorrorelSharedFunction ProductAdjustToBatch;
    public static NorrorelSharedFunction ProductUpdatePrices;
    public static NorrorelSharedFunction CalculateProductsVisualAmountPercentage;
    /// <summary>
    /// FormulaCalculateAllergensAndClaims is separate from FormulaCalculateAllergenControl and
    /// FormulaCalculateClaimControl, and from CalculateAllergenDisplayValues and
    /// CalculateAllergenBaseValues below.
    /// </summary>
    public static NorrorelSharedFunction FormulaCalculateAllergensAndClaims;
    public static NorrorelSharedFunction FormulaCalculateConsolidatedRecipeDeclaration;
    public static NorrorelSharedFunction RecipeSetQuantityUnit;
    /// <summary>
    /// DeclarationFormulaCleanRecipeDeclaration uses a Declaration prefix that no other entry in
    /// this block shares. It is also distinct from
    /// RecipeRemoveOrphanedDeclarationSetIdsFromRecipeDeclaration further down.
    /// </summary>
    public static NorrorelSharedFunction DeclarationFormulaCleanRecipeDeclaration;
    public static NorrorelSharedFunction CalculateAllergenDisplayValues;
    public static NorrorelSharedFunction CalculateAllergenBaseValues;
    /// <summary>
    /// RemoveServingsFromRecipe is separate from AddServings and SetServingsBlobForeignKey near the
    /// end.
    /// </summary>
    public static NorrorelSharedFunction RemoveServingsFromRecipe;
    /// <summary>
    /// RecipeSetAllowManualAnalysis and FormulaSetManualAnalysisValue are independent slots, so
    /// filling one does not fill the other.
    /// </summary>
    public static NorrorelSharedFunction RecipeSetAllowManualAnalysis;
    public static NorrorelSharedFunction FormulaSetManualAnalysisValue;
    public static NorrorelSharedFunction FormulaSetAnalysisRemarkValue;

    /// <summary>
    /// FormulaGetDilutorData and RecipeSetMeasure share a group only.
    /// </summary>
    public static NorrorelSharedFunction FormulaGetDilutorData;
    public static NorrorelSharedFunction RecipeSetMeasure;

    /// <summary>
    /// The two cost-constraint entries and FormulaSetNutrientDeviationValue are three separate
    /// fields.
    /// </summary>
    public static NorrorelSharedFunction FormulaSetNutrientCostConstraintValue;
    public static NorrorelSharedFunction FormulaSetMaterialCostConstraintValue;
    public static NorrorelSharedFunction FormulaSetNutrientDeviationValue;

    /// <summary>
    /// RecipeSetWhenUsedInMultiblend lies outside the RecipeMultiblend block and is not connected
    /// to it in code.
    /// </summary>
    public static NorrorelSharedFunction RecipeSetWhenUsedInMultiblend;
    public static NorrorelSharedFunction FormulaFoodSetNutrientValue;

    public static NorrorelSharedFunction RecipeRemoveOrphanedDeclarationSetIdsFromRecipeDeclaration;
    /// <summary>
    /// FormulaClone has its own slot, independent of every snapshot and copy entry.
    /// </summary>
    public static NorrorelSharedFunction FormulaClone;

    /// <summary>
    /// This group holds unprefixed setters such as SetBatchWeight, SetLocation and SetAnimalGroup.
    /// Each one is distinct from any prefixed entry with a similar name.
    /// </summary>
    public static NorrorelSharedFunction SetAnalysisValues;
    public static NorrorelSharedFunction SetBatchWeight;
    public static NorrorelSharedFunction VisualizeBatchWeight;
    /// <summary>
    /// SetBatchWeightOverride, SetBatchWeight, VisualizeBatchWeight and SetDefaultBatchWeight are
    /// four separate slots.
    /// </summary>
    public static NorrorelSharedFunction SetBatchWeightOverride;
    /// <summary>
    /// LoadCustomerParameterValues has no link here to FormulaSetCustomer or to the parameter-value
    /// setters.
    /// </summary>
    public static NorrorelSharedFunction LoadCustomerParameterValues;
    public static NorrorelSharedFunction SetLocation;
    public static NorrorelSharedFunction SetAnimalGroup;
    public static NorrorelSharedFunction SetDefaultBatchWeight;
    /// <summary>
    /// SetFeedingSheetCalculationProperty and SetFeedingSheetParameter are separate from the
    /// feeding-sheet entries in the Formula group.
    /// </summary>
    public static NorrorelSharedFunction SetFeedingSheetCalculationProperty;
    public static NorrorelSharedFunction SetFeedingSheetParameter;
    
    /// <summary>
    /// ReplaceIngredientFixedCostValues and ReplaceIngredientOverlayPriceValues are independent.
    /// ReplaceIngredientStockValues near the end is a third slot.
    /// </summary>
    public static NorrorelSharedFunction ReplaceIngredientFixedCostValues;
    public static NorrorelSharedFunction ReplaceIngredientOverlayPriceValues;
    
    /// <summary>
    /// SetDensity and VisualizeDensity form a pair by name only, and both are distinct from
    /// FormulaSetDensity.
    /// </summary>
    public static NorrorelSharedFunction SetDensity;
    public static NorrorelSharedFunction VisualizeDensity;

    /// <summary>
    /// The attribute attaches to this one field and records typeof(IHasMinimumForecast) as
    /// metadata. It neither fills the slot nor checks anything by itself. It matters only to code
    /// that reads the field's attributes through reflection.
    /// </summary>
    [ExecutesOnDomainType(typeof(IHasMinimumForecast))]
    public static NorrorelSharedFunction VisualizeMinimumForecast;
    /// <summary>
    /// SetNetBatchWeight carries no attribute, unlike the field just above it. An attribute applies
    /// only to the declaration directly beneath it.
    /// </summary>
    public static NorrorelSharedFunction SetNetBatchWeight;
    /// <summary>
    /// SetConstraintValue and SetParameterValue on the next line are unprefixed slots, distinct
    /// from the many prefixed constraint and parameter setters.
    /// </summary>
    public static NorrorelSharedFunction SetConstraintValue;
    public static NorrorelSharedFunction SetParameterValue;
    /// <summary>
    /// SetReferenceNutrient and SetReferenceNutrientValue are separate from the Formula-prefixed
    /// pair of the same base names.
    /// </summary>
    public static NorrorelSharedFunction SetReferenceNutrient;
    public static NorrorelSharedFunction SetReferenceNutrientValue;
    /// <summary>
    /// SetOptimizationOn and ResetSnapshots are unrelated fields that share a group.
    /// </summary>
    public static NorrorelSharedFunction SetOptimizationOn;
    public static NorrorelSharedFunction ResetSnapshots;

    /// <summary>
    /// Each of the three bin-allocation entries repeats the attribute because an attribute covers
    /// only the field directly below it. A new entry added here without the attribute would carry
    /// no such metadata.
    /// </summary>
    [ExecutesOnDomainType(typeof(IHasUseBinAllocation))]
    public static NorrorelSharedFunction VisualizeMinimumBinAllocation;
    /// <summary>
    /// SetMinimumBinAllocation names the same interface, IHasUseBinAllocation, as the entries
    /// around it. Only the field declaration decides which Type object reflection will find on it.
    /// </summary>
    [ExecutesOnDomainType(typeof(IHasUseBinAllocation))]
    public static NorrorelSharedFunction SetMinimumBinAllocation;
    /// <summary>
    /// With VisualizeMinimumForecast, these three are the only four entries in the class that carry
    /// ExecutesOnDomainType. They are separate from RecipeMultiblendAddBinAllocation and
    /// RecipeMultiblendRemoveBinAllocation.
    /// </summary>
    [ExecutesOnDomainType(typeof(IHasUseBinAllocation))]
    public static NorrorelSharedFunction SetDefaultMinimumBinAllocation;

    /// <summary>
    /// ClassifyIngredient, ExecuteIngredientEquation and SaveAsIngredientProcessDeclaration are
    /// independent slots.
    /// </summary>
    public static NorrorelSharedFunction ClassifyIngredient;
    public static NorrorelSharedFunction ExecuteIngredientEquation;
    public static NorrorelSharedFunction SaveAsIngredientProcessDeclaration;
    /// <summary>
    /// SetAllergenSetForCombinationAllergens and SetClaimSetForCombinationClaims mirror each other
    /// by name only.
    /// </summary>
    public static NorrorelSharedFunction SetAllergenSetForCombinationAllergens;
    public static NorrorelSharedFunction SetClaimSetForCombinationClaims;

    /// <summary>
    /// ListProductionOrderCalculateVisualQuantities is a different field from
    /// ProductionOrderCalculateVisualQuantities further down. The List prefix is part of the
    /// identifier.
    /// </summary>
    public static NorrorelSharedFunction ListProductionOrderCalculateVisualQuantities;
    /// <summary>
    /// LotSetProductMaster and LotSetProductVersion are separate from
    /// ProductionOrderSetProductMaster and ProductionOrderSetProductVersion.
    /// </summary>
    public static NorrorelSharedFunction LotSetProductMaster;
    public static NorrorelSharedFunction LotSetProductVersion;
    /// <summary>
    /// VisualizeLotQuantities and LotSetUnlimitedQuantity share a group and no state.
    /// </summary>
    public static NorrorelSharedFunction VisualizeLotQuantities;
    public static NorrorelSharedFunction LotSetUnlimitedQuantity;


    /// <summary>
    /// ClearMaterialPriceValues and RecalculateMaterialPriceValues are two slots. This class
    /// enforces no order between them.
    /// </summary>
    public static NorrorelSharedFunction ClearMaterialPriceValues;
    public static NorrorelSharedFunction RecalculateMaterialPriceValues;
    /// <summary>
    /// The nutrient-loss Add and Remove entries, like the nutrient-reference pair below, are
    /// independent fields.
    /// </summary>
    public static NorrorelSharedFunction AddNutrientLossValues;
    public static NorrorelSharedFunction RemoveNutrientLossValues;

    public static NorrorelSharedFunction AddNutrientReferenceValues;
    public static NorrorelSharedFunction RemoveNutrientReferenceValues;
    /// <summary>
    /// SetBaseValueOfNutrientReferenceValues and SetBaseValueForPerSelectedAnimalTypeValue differ
    /// in wording and are separate slots.
    /// </summary>
    public static NorrorelSharedFunction SetBaseValueOfNutrientReferenceValues;
    /// <summary>
    /// AddPerSelectedAnimalTypeValues and RemovePerSelectedAnimalTypeValues are distinct from the
    /// AllergenSet and ClaimSet variants declared first in the class.
    /// </summary>
    public static NorrorelSharedFunction AddPerSelectedAnimalTypeValues;
    public static NorrorelSharedFunction RemovePerSelectedAnimalTypeValues;
    public static NorrorelSharedFunction CopyNutrientsToSelectedAnimalTypes;
    /// <summary>
    /// SetForeignKeyForPerSelectedAnimalTypeValue is separate from the plain SetForeignKey entry.
    /// </summary>
    public static NorrorelSharedFunction SetForeignKeyForPerSelectedAnimalTypeValue;
    public static NorrorelSharedFunction SetBaseValueForPerSelectedAnimalTypeValue;
    /// <summary>
    /// CopyPerSelectedAnimalTypeValues is a slot apart from CopyNutrientsToSelectedAnimalTypes,
    /// CopyAllergensToSelectedAnimalTypes and CopyClaimsToSelectedAnimalTypes.
    /// </summary>
    public static NorrorelSharedFunction CopyPerSelectedAnimalTypeValues;

    /// <summary>
    /// The packaging Add and Remove entries use different prepositions, To and From, so each must
    /// be named exactly as written.
    /// </summary>
    public static NorrorelSharedFunction AddPackagingMaterialValuesToPackagingGroup;
    public static NorrorelSharedFunction RemovePackagingMaterialValuesFromPackagingGroup;

    /// <summary>
    /// SetParameterValueFromVisualValue and GetParameterValueFromVisualValue are separate slots
    /// despite mirrored names. SetParameterVisualValue and SetParameterSelectionValue are two more.
    /// </summary>
    public static NorrorelSharedFunction SetParameterValueFromVisualValue;
    public static NorrorelSharedFunction GetParameterValueFromVisualValue;
    public static NorrorelSharedFunction SetParameterVisualValue;
    public static NorrorelSharedFunction SetParameterSelectionValue;

    /// <summary>
    /// The ProductionOrder entries that follow are distinct from the ProductionOrderProject entries
    /// further down, even where the rest of the name matches.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderVerifyProduct;
    public static NorrorelSharedFunction ProductionOrderSetActiveProduct;
    public static NorrorelSharedFunction ProductionOrderSetProductVersion;
    public static NorrorelSharedFunction ProductionOrderApplyConstraintsFromProduct;
    public static NorrorelSharedFunction ProductionOrderApplyParameterValuesFromProduct;
    /// <summary>
    /// ProductionOrderSetProductUsingValidityDates and
    /// ProductionOrderSetActiveProductToProductionOrder are separate from
    /// ProductionOrderSetActiveProduct two lines above.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderSetProductUsingValidityDates;
    public static NorrorelSharedFunction ProductionOrderSetActiveProductToProductionOrder;
    /// <summary>
    /// The Procision_ entries include an underscore in the identifier.
    /// Procision_GetRulesAndSettingsForProductionLine is distinct from
    /// ProductionOrderProjectGetRulesAndSettingsForProductionLine.
    /// </summary>
    public static NorrorelSharedFunction Procision_GetRulesAndSettingsForProductionLine;
    public static NorrorelSharedFunction Procision_HydrateSharedStateWithStableDependencies;
    public static NorrorelSharedFunction Procision_ReinitializeLots;

    /// <summary>
    /// ProductionOrderInitializeOnClient starts a long block whose entries have no links between
    /// them in code. Any call order among them is set by the callers.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderInitializeOnClient;
    public static NorrorelSharedFunction ProductionOrderBuildMaterialTree;
    public static NorrorelSharedFunction ProductionOrderBuildCompositionState;
    public static NorrorelSharedFunction ProductionOrderCalculateVisualQuantities;
    public static NorrorelSharedFunction ProductionOrderAddRejectedMaterials;
    /// <summary>
    /// ProductionOrderCalculatePrices, ProductionOrderUpdatePrices and
    /// ProductionOrderUpdateLotRowsWithMissingPrices are three independent slots.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderCalculatePrices;
    public static NorrorelSharedFunction ProductionOrderUpdatePrices;
    public static NorrorelSharedFunction ProductionOrderUpdateLotRowsWithMissingPrices;
    /// <summary>
    /// The internal and external constraint getters come in Sum and Ratio forms, and the external
    /// set also has a Comb form. Each form is its own field.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderGetInternalConstraints;
    public static NorrorelSharedFunction ProductionOrderGetConsolidatedInternalConstraintsSum;
    public static NorrorelSharedFunction ProductionOrderGetConsolidatedInternalConstraintsRatio;
    public static NorrorelSharedFunction ProductionOrderSynchronizeExternalConstraints;
    public static NorrorelSharedFunction ProductionOrderGetConsolidatedExternalConstraintsSum;
    public static NorrorelSharedFunction ProductionOrderGetConsolidatedExternalConstraintsRatio;
    public static NorrorelSharedFunction ProductionOrderGetConsolidatedExternalConstraintsComb;
    public static NorrorelSharedFunction ProductionOrderSetInternalMaterialConstraintCombination;
    /// <summary>
    /// ProductionOrderSetNutrientValue is separate from
    /// ProductionOrderProjectSetNutrientConstraintValue.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderSetNutrientValue;
    public static NorrorelSharedFunction ProductionOrderSetPricelist;
    public static NorrorelSharedFunction ProductionOrderSetProductionLine;
    /// <summary>
    /// ProductionOrderSetIngoingQuantity and ProductionOrderSetNetQuantity are two fields.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderSetIngoingQuantity;
    public static NorrorelSharedFunction ProductionOrderSetNetQuantity;
    public static NorrorelSharedFunction ProductionOrderSetProductMaster;
    public static NorrorelSharedFunction ProductionOrderSetWithRejectedMaterials;
    public static NorrorelSharedFunction ProductionOrderCalculateNutrientControl;
    /// <summary>
    /// ProductionOrderAddIngredients and ProductionOrderSyncDataForAddedIngredients are separate.
    /// Filling the first does not fill the second, and ProductionOrderRemoveIngredients is a third
    /// slot.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderAddIngredients;
    public static NorrorelSharedFunction ProductionOrderSyncDataForAddedIngredients;
    /// <summary>
    /// The three Build...Rows entries, for analysis, composition and consolidated composition, are
    /// independent.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderBuildAnalysisRows;
    public static NorrorelSharedFunction ProductionOrderBuildCompositionRows;
    public static NorrorelSharedFunction ProductionOrderBuildConsolidatedCompositionRows;
    public static NorrorelSharedFunction ProductionOrderBuildLotRowsForParentProductionOrder;
    public static NorrorelSharedFunction ProductionOrderMoveLotsInComposition;
    public static NorrorelSharedFunction ProductionOrderOptimize;
    public static NorrorelSharedFunction ProductionOrderRemoveIngredients;
    public static NorrorelSharedFunction ProductionOrderSetIgnoreCompletePackaging;
    public static NorrorelSharedFunction ProductionOrderSetIgnoreLotAnalysis;
    public static NorrorelSharedFunction ProductionOrderSyncVisualMinMaxBatchQuantityValues;
    public static NorrorelSharedFunction ProductionOrderSetMaterialValue;
    public static NorrorelSharedFunction ProductionOrderSetConsolidatedMaterialValue;
    /// <summary>
    /// ProductionOrderSaveEntity is separate from ProductionOrderProjectHandleSaveProductionOrders.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderSaveEntity;
    public static NorrorelSharedFunction ProductionOrderSyncSharedStateAfterLinkedProductChanged;
    public static NorrorelSharedFunction ProductionOrderBuildDeclarationListIngredientsRows;
    public static NorrorelSharedFunction ProductionOrderBuildDeclarationListIngredientsSettingsLabelDefinitionTreeViewRows;
    public static NorrorelSharedFunction ProductionOrderExecuteEquation;
    public static NorrorelSharedFunction ProductionOrderSetReasonForChange;
    public static NorrorelSharedFunction ProductionOrderSyncLotsAfterApproval;
    public static NorrorelSharedFunction ProductionOrderInitializeLinkedProductForInclude;
    /// <summary>
    /// ProductionOrderTakeSnapshot, the four snapshot-comparison builders and
    /// ProductionOrderClearSnapshots are six separate slots.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderTakeSnapshot;
    public static NorrorelSharedFunction ProductionOrderBuildSnapshotComparisonCompositionRows;
    public static NorrorelSharedFunction ProductionOrderBuildSnapshotComparisonConsolidatedCompositionRows;
    public static NorrorelSharedFunction ProductionOrderBuildSnapshotComparisonParameterValueRows;
    public static NorrorelSharedFunction ProductionOrderBuildSnapshotComparisonAnalysisRows;
    public static NorrorelSharedFunction ProductionOrderClearSnapshots;
    /// <summary>
    /// The first four ProductionOrderProject entries sit in the ProductionOrder group. Their
    /// prefix, not their position, is what identifies them.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderProjectEnsureDataForOptimize;
    public static NorrorelSharedFunction ProductionOrderProjectSyncSharedState;
    public static NorrorelSharedFunction ProductionOrderProjectEnsureInitializedProductionOrder;
    public static NorrorelSharedFunction ProductionOrderProjectGetProductLinkedToProductionOrder;

    /// <summary>
    /// ProductionOrderProjectSetPricelist and ProductionOrderProjectSetProductionLine are distinct
    /// from ProductionOrderSetPricelist and ProductionOrderSetProductionLine.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderProjectSetPricelist;
    public static NorrorelSharedFunction ProductionOrderProjectSetProductionLine;
    public static NorrorelSharedFunction ProductionOrderProjectSetAnimalType;
    /// <summary>
    /// ProductionOrderProjectAddProductionOrders and ProductionOrderProjectRemoveProductionOrders
    /// are independent slots.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderProjectAddProductionOrders;
    public static NorrorelSharedFunction ProductionOrderProjectRemoveProductionOrders;
    public static NorrorelSharedFunction ProductionOrderProjectHandleSaveProductionOrders;
    public static NorrorelSharedFunction ProductionOrderProjectHandleApproval;
    /// <summary>
    /// ProductionOrderProjectAddRejectedMaterials is separate from
    /// ProductionOrderAddRejectedMaterials.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderProjectAddRejectedMaterials;
    public static NorrorelSharedFunction ProductionOrderProjectGetRulesAndSettingsForProductionLine;
    /// <summary>
    /// ProductionOrderProjectOptimize and ProductionOrderProjectSetOptimizationStatus are two
    /// fields, separate from ProductionOrderOptimize.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderProjectOptimize;
    public static NorrorelSharedFunction ProductionOrderProjectSetOptimizationStatus;
    public static NorrorelSharedFunction ProductionOrderProjectExecuteEquation;
    public static NorrorelSharedFunction ProductionOrderProjectBuildUnavailableMaterialsMessageRows;
    public static NorrorelSharedFunction ProductionOrderProjectBuildUnsupportedConstraintsMessageRows;
    public static NorrorelSharedFunction ProductionOrderProjectSyncGlobalConstraints;

    /// <summary>
    /// ProductionOrderProjectBuildProductionOrderOverviewRows and
    /// ProductionOrderProjectUpdateProductionOrderOverviewRows are separate, so filling the Build
    /// entry leaves the Update entry as it was.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderProjectCalculateReportRows;
    public static NorrorelSharedFunction ProductionOrderProjectBuildProductionOrderOverviewRows;
    public static NorrorelSharedFunction ProductionOrderProjectUpdateProductionOrderOverviewRows;
    public static NorrorelSharedFunction ProductionOrderProjectUpdateApplyCombinationConstraint;
    public static NorrorelSharedFunction ProductionOrderProjectSetUseForProductionOrder;
    public static NorrorelSharedFunction ProductionOrderProjectGetRelatedDataForProductionOrder;
    public static NorrorelSharedFunction ProductionOrderProjectVerifyProductionOrderInitializationPhase;
    public static NorrorelSharedFunction ProductionOrderProjectBuildProductionOrderCompositionState;

    /// <summary>
    /// ProductionOrderProjectEnsureAnalysisForProductionOrder and
    /// ProductionOrderProjectCalculateAnalysisForProductionOrder differ by one verb and are
    /// separate fields.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderProjectEnsureAnalysisForProductionOrder;
    public static NorrorelSharedFunction ProductionOrderProjectCalculateAnalysisForProductionOrder;
    public static NorrorelSharedFunction ProductionOrderProjectBuildProductionOrderAnalysisRows;
    public static NorrorelSharedFunction ProductionOrderProjectSetNutrientConstraintValue;
    public static NorrorelSharedFunction ProductionOrderProjectCalculatePricesForProductionOrder;
    public static NorrorelSharedFunction ProductionOrderProjectBuildConsolidatedMaterialOverviewRows;
    public static NorrorelSharedFunction ProductionOrderProjectBuildConsolidatedMaterialDetailRows;
    /// <summary>
    /// ProductionOrderProjectSetConsolidatedMaterialValue and
    /// ProductionOrderProjectSetGlobalConsolidatedMaterialValue are two slots. The word Global is
    /// part of the identifier.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderProjectSetConsolidatedMaterialValue;
    public static NorrorelSharedFunction ProductionOrderProjectSetGlobalConsolidatedMaterialValue;
    public static NorrorelSharedFunction ProductionOrderProjectBuildMaterialConsumptionMaterialRows;
    public static NorrorelSharedFunction ProductionOrderProjectBuildMaterialConsumptionLotRows;
    public static NorrorelSharedFunction ProductionOrderProjectSetGlobalMaterialConstraint;
    public static NorrorelSharedFunction ProductionOrderProjectCalculateAnalysisValues;
    /// <summary>
    /// ProductionOrderProjectRefreshNutrients and the two nutrient row builders after it are
    /// independent.
    /// </summary>
    public static NorrorelSharedFunction ProductionOrderProjectRefreshNutrients;
    public static NorrorelSharedFunction ProductionOrderProjectBuildNutrientOverviewRows;
    public static NorrorelSharedFunction ProductionOrderProjectBuildNutrientDetailRows;

    /// <summary>
    /// ProductMasterSetExtraIngredientValue stands alone in its group and is separate from
    /// ProductAddExtraIngredientsToComposition.
    /// </summary>
    public static NorrorelSharedFunction ProductMasterSetExtraIngredientValue;

    /// <summary>
    /// FormulaProject and RationProject entries share a group, and each is its own slot.
    /// </summary>
    public static NorrorelSharedFunction FormulaProjectCheckIngredientPricesPermissions;
    public static NorrorelSharedFunction FormulaProjectSaveIngredientPrices;
    public static NorrorelSharedFunction FormulaProjectSetIngredientPrice;
    public static NorrorelSharedFunction RationProjectRemoveIngredientPrice;

    /// <summary>
    /// The RecipeMultiblend block runs almost to the end of the class. Its entries are independent
    /// fields grouped by blank lines for readers only.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendAddRecipes;
    public static NorrorelSharedFunction RecipeMultiblendApplyRecipeSwingConstraints;
    public static NorrorelSharedFunction RecipeMultiblendExecuteValidationForAddRecipe;
    public static NorrorelSharedFunction RecipeMultiblendRemoveRecipes;
    public static NorrorelSharedFunction RecipeMultiblendUpdateAnalysisData;
    public static NorrorelSharedFunction RecipeMultiblendUpdatePriceData;
    public static NorrorelSharedFunction RecipeMultiblendUpdateIngredientPricelistForDimension;
    public static NorrorelSharedFunction RecipeMultiblendRefreshMaterials;
    public static NorrorelSharedFunction RecipeMultiblendFillMissingNutrients;
    public static NorrorelSharedFunction RecipeMultiblendVisualizeMinimumData;
    public static NorrorelSharedFunction RecipeMultiblendRefreshNutrients;
    public static NorrorelSharedFunction RecipeMultiblendCalculateAnalysisValues;
    /// <summary>
    /// RecipeMultiblendSetBatchWeight and the default-batch-weight entry below are separate from
    /// every other batch-weight slot.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendSetBatchWeight;
    /// <summary>
    /// This name is written MultiBlend with a capital B, unlike its neighbours. Identifiers are
    /// case-sensitive, so callers must write it exactly that way here and Multiblend for the
    /// others.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiBlendSetDefaultBatchWeight;

    /// <summary>
    /// RecipeMultiblendInitialize is separate from the RecipeMultiblendInitialize... entries
    /// further down, such as RecipeMultiblendInitializeSharedState.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendInitialize;
    public static NorrorelSharedFunction RecipeMultiblendBuildFormulaOverviewRows;
    public static NorrorelSharedFunction RecipeMultiblendUpdateFormulaOverviewRows;
    /// <summary>
    /// The formula detail and consolidated composition row builders are distinct from the snapshot
    /// builders of similar names near the end.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendBuildFormulaDetailCompositionRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildFormulaConsolidatedMaterialCompositionRows;
    public static NorrorelSharedFunction RecipeMultiblendSetConsolidatedCompositionConstraintType;
    public static NorrorelSharedFunction RecipeMultiblendSetConsolidatedCompositionConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialConsumptionOverviewRows;
    /// <summary>
    /// External sum and ratio entries come as overview and detail-per-recipe pairs, which makes
    /// four fields.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendBuildExternalSumOverviewRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildExternalRatioOverviewRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildExternalSumDetailPerRecipeRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildExternalRatioDetailPerRecipeRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialPositionMonitorRows;
    public static NorrorelSharedFunction RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRows;
    /// <summary>
    /// The market, stock and contract-stock builders each come as overview, detail-per-site and
    /// detail-transfer entries. Every one is its own slot.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialMarketOverviewRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialMarketDetailPerSiteRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialMarketDetailTransferRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialStockOverviewRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialStockDetailPerSiteRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialStockDetailTransferRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialContractStockOverviewRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialContractStockDetailPerSiteRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialContractStockDetailTransferRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialContractRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildContractDetailPerSiteRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildConsolidatedMaterialOverviewRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildConsolidatedMaterialDetailPerRecipeRows;
    /// <summary>
    /// The five Update...Prices entries, for consumption, position monitor, market, stock and
    /// contract stock, are independent of one another.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendUpdateMaterialConsumptionPrices;
    public static NorrorelSharedFunction RecipeMultiblendUpdateMaterialPositionMonitorPrices;
    public static NorrorelSharedFunction RecipeMultiblendUpdateMaterialMarketPrices;
    public static NorrorelSharedFunction RecipeMultiblendUpdateMaterialStockPrices;
    public static NorrorelSharedFunction RecipeMultiblendUpdateMaterialContractStockPrices;
    /// <summary>
    /// The consumption detail builders, per recipe, per site and transfer, are separate from
    /// RecipeMultiblendBuildMaterialConsumptionOverviewRows.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialConsumptionDetailTransferRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialBinAllocationRows;
    /// <summary>
    /// RecipeMultiblendGetMaterialAlternatvieSolutionItems and
    /// RecipeMultiblendBuildMaterialAlternativeSolutionsRows are two fields with differently
    /// spelled names. Each must be written exactly as declared.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendGetMaterialAlternatvieSolutionItems;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialAlternativeSolutionsRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildMaterialOverviewRows;
    /// <summary>
    /// The material availability overlay has a Set entry and a Reset entry, kept as two slots.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendSetMaterialAvailabilityOverlay;
    public static NorrorelSharedFunction RecipeMultiblendResetMaterialAvailabilityOverlay;
    
    /// <summary>
    /// The four Initialize entries here are separate from RecipeMultiblendInitialize and
    /// RecipeMultiblendInitializeRecipeModelsConsumption.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendInitializeDimensionLists;
    public static NorrorelSharedFunction RecipeMultiblendInitializeStocklist;
    public static NorrorelSharedFunction RecipeMultiblendInitializeRecipeModels;
    public static NorrorelSharedFunction RecipeMultiblendInitializeSharedState;
    /// <summary>
    /// The Reset entries for consumption, compare analysis, prices and materials for dimensions are
    /// independent slots.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendResetProductConsumption;
    public static NorrorelSharedFunction RecipeMultiblendResetProductCompareAnalysis;
    public static NorrorelSharedFunction RecipeMultiblendResetProductPrices;
    public static NorrorelSharedFunction RecipeMultiblendResetMaterialsForDimensions;
    public static NorrorelSharedFunction RecipeMultiblendSetRecipeCompositionState;
    public static NorrorelSharedFunction RecipeMultiblendSetRecipeOptimizationType;
    /// <summary>
    /// RecipeMultiblendValidateCanSetRecipeCompositionState is separate from
    /// RecipeMultiblendSetRecipeCompositionState two lines above. Holding one does not provide the
    /// other.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendValidateCanSetRecipeCompositionState;
    public static NorrorelSharedFunction RecipeMultiblendSetMaterialConstraintType;
    /// <summary>
    /// Each constraint setter has a FromConsolidatedDetailPerRecipe twin. The twin is a separate
    /// field and is not filled by assigning the plain one.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendSetMaterialConstraintTypeFromConsolidatedDetailPerRecipe;
    public static NorrorelSharedFunction RecipeMultiblendSetMaterialConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetMaterialConstraintValueFromConsolidatedDetailPerRecipe;
    public static NorrorelSharedFunction RecipeMultiblendSetMaterialSwingActiveValue;
    public static NorrorelSharedFunction RecipeMultiblendSetExternalMaterialSwingActiveValue;
    /// <summary>
    /// The two GetUpdatedMaterialRowsForAllOccurrences entries differ in their final word, Parent
    /// or Material, and are distinct slots.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfParent;
    public static NorrorelSharedFunction RecipeMultiblendGetUpdatedMaterialRowsForAllOccurrencesOfMaterial;
    public static NorrorelSharedFunction RecipeMultiblendGetSourceForProductionMinimumOrStepValue;
    public static NorrorelSharedFunction RecipeMultiblendGetLocalMaterialConstraintBounds;
    /// <summary>
    /// The global constraint-value setters are separate from the RecipeMultiblendOptimizeChange...
    /// entries further down, even where the rest of the name matches.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialMarketConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialStockConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialStockTransferConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialContractStockConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialContractStockTransferConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialContractConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialConsumptionConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalExternalSumConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetExternalMaterialConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetExternalMaterialConstraintType;
    public static NorrorelSharedFunction RecipeMultiblendLoadConstraints;
    /// <summary>
    /// The global price setters cover market, stock and contract stock. There is no contract price
    /// setter in this group.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialMarketPriceValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialStockPriceValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialContractStockPriceValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalInternalMaterialConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalInternalMaterialConstraintSummary;
    public static NorrorelSharedFunction RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetCompositionValue;
    /// <summary>
    /// The nutrient overview and detail row builders are distinct from the ProductionOrderProject
    /// nutrient builders of similar names.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendBuildNutrientOverviewRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildNutrientDetailRows;
    public static NorrorelSharedFunction RecipeMultiblendSetNutrientConstraintValue;
    public static NorrorelSharedFunction RecipeMultiblendSetNutrientSwingActiveValue;
    public static NorrorelSharedFunction RecipeMultiblendBuildFormulaDetailAnalysisRows;
    public static NorrorelSharedFunction RecipeMultiblendClearSensitivity;
    public static NorrorelSharedFunction RecipeMultiblendLoadStoredResults;
    /// <summary>
    /// RecipeMultiblendOptimize, RecipeMultiblendGetAlternativeSolutions,
    /// RecipeMultiblendSelectAlternativeSolution and RecipeMultiblendCalculateSensitivity are
    /// separate slots with no ordering kept by this class.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendOptimize;
    public static NorrorelSharedFunction RecipeMultiblendGetAlternativeSolutions;
    public static NorrorelSharedFunction RecipeMultiblendSelectAlternativeSolution;
    public static NorrorelSharedFunction RecipeMultiblendCalculateSensitivity;

    /// <summary>
    /// Each OptimizeChange entry is separate from the Set entry of similar name above, for example
    /// RecipeMultiblendSetGlobalMaterialMarketConstraintValue. Assigning one fills nothing in the
    /// other.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionTransferConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialMarketConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialStockConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialContractStockConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialContractStockTransferConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialContractConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialConsolidatedConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalExternalSumConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialMarketPrice;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialStockPrice;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialContractStockPrice;
    /// <summary>
    /// The four local OptimizeChange entries, for material, consolidated material, nutrient and
    /// external material, are independent slots.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeLocalMaterialConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeLocalConsolidatedMaterialConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeLocalNutrientConstraint;
    public static NorrorelSharedFunction RecipeMultiblendOptimizeChangeLocalExternalMaterialConstraint;

    /// <summary>
    /// RecipeMultiblendFormulaOptimizationTypeChanged, RecipeMultiblendAfterSolutionChanged and
    /// RecipeMultiblendAfterProjectFormulasAdded are three separate fields.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendFormulaOptimizationTypeChanged;
    public static NorrorelSharedFunction RecipeMultiblendAfterSolutionChanged;
    public static NorrorelSharedFunction RecipeMultiblendAfterProjectFormulasAdded;

    /// <summary>
    /// RecipeMultiblendExecuteValidationForSave and RecipeMultiblendSaveRecipes are two slots. This
    /// class does not require the first before the second.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendExecuteValidationForSave;
    public static NorrorelSharedFunction RecipeMultiblendSaveRecipes;

    /// <summary>
    /// The forecast entries are separate from RecipeMultiblendGetRecipeForecastValues near the end
    /// of the block.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendGetRecipeForecast;
    public static NorrorelSharedFunction RecipeMultiblendSetRecipeForecasts;
    public static NorrorelSharedFunction RecipeMultiblendSaveForecastList;

    /// <summary>
    /// The edit-recipe entries include separate apply entries for the main recipe and for an
    /// included recipe.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendGetDataForEditRecipe;
    public static NorrorelSharedFunction RecipeMultiblendValidationForEditRecipe;
    public static NorrorelSharedFunction RecipeMultiblendInitializeRecipeModelsConsumption;
    public static NorrorelSharedFunction RecipeMultiblendApplyDataFromEditMainRecipe;
    public static NorrorelSharedFunction RecipeMultiblendApplyDataFromEditIncludedRecipe;

    /// <summary>
    /// The post-processing entries run from validation to trigger. Each is its own slot, and this
    /// class keeps no order between them.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendExecuteValidationForPostProcessing;
    public static NorrorelSharedFunction RecipeMultiblendPostProcessingGetRecipeIds;
    public static NorrorelSharedFunction RecipeMultiblendCheckPostProcessingValidity;
    public static NorrorelSharedFunction RecipeMultiblendPostProcessingCalculateBatches;
    public static NorrorelSharedFunction RecipeMultiblendSavePostProcessingData;
    public static NorrorelSharedFunction RecipeMultiblendTriggerPostProcessing;

    /// <summary>
    /// RecipeMultiblendBuildInfoOnTopTypedValues is distinct from
    /// RecipeMultiblendBuildSnapshotComparisonInfoOnTopRows.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendBuildInfoOnTopTypedValues;

    public static NorrorelSharedFunction RecipeMultiblendCheckIngredientPricePermissions;
    public static NorrorelSharedFunction RecipeMultiblendSaveIngredientPrices;
    /// <summary>
    /// RecipeMultiblendSaveIngredientAveragePrices is separate from
    /// RecipeMultiblendSaveIngredientPrices on the line above.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendSaveIngredientAveragePrices;

    /// <summary>
    /// The Take, Reset and Remove snapshot entries are three slots, distinct from ResetSnapshots
    /// and ProductionOrderClearSnapshots.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendTakeSnapshot;
    public static NorrorelSharedFunction RecipeMultiblendResetSnapshots;
    public static NorrorelSharedFunction RecipeMultiblendRemoveSnapshots;
    public static NorrorelSharedFunction RecipeMultiblendBuildSnapshotComparisonConsumptionRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildSnapshotComparisonConsolidatedConsumptionRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildSnapshotComparisonMarketRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildSnapshotComparisonStockRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildSnapshotComparisonRecipeRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildSnapshotComparisonInfoOnTopRows;
    /// <summary>
    /// The formula snapshot builders for composition and consolidated composition are joined by
    /// RecipeMultiblendBuildFormulaSnapshotAnalysisRows in a later group. All three are separate
    /// fields.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendBuildFormulaSnapshotCompositionRows;
    public static NorrorelSharedFunction RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRows;

    /// <summary>
    /// The Add, Remove and Switch dimension entries are independent, and so is
    /// RecipeMultiblendUnlockRecipeDimensionsOnDimensionChanged.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendAddDimensions;
    public static NorrorelSharedFunction RecipeMultiblendRemoveDimensions;
    public static NorrorelSharedFunction RecipeMultiblendSwitchDimension;
    public static NorrorelSharedFunction RecipeMultiblendUnlockRecipeDimensionsOnDimensionChanged;
    public static NorrorelSharedFunction RecipeMultiblendConfigureSharedState;
    /// <summary>
    /// RecipeMultiblendOptimizationParametrics and its wizard validation entry are separate from
    /// FormulaOptimizeParametrics and FormulaOptimizeParametricsValidation.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendOptimizationParametrics;
    public static NorrorelSharedFunction RecipeMultiblendOptimizationParametricsWizardValidation;
    public static NorrorelSharedFunction RecipeMultiblendBuildFormulaSnapshotAnalysisRows;

    public static NorrorelSharedFunction RecipeMultiblendGetAllNutrientValueTypes;
    public static NorrorelSharedFunction RecipeMultiblendGetMaterialVisualPrice;
    /// <summary>
    /// RecipeMultiblendRestoreSnapshot is distinct from the snapshot take, reset and remove entries
    /// above.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendRestoreSnapshot;
    public static NorrorelSharedFunction RecipeMultiblendGetOverviewParameterRows;
    public static NorrorelSharedFunction RecipeMultiblendSetParameterValue;
    /// <summary>
    /// RecipeMultiblendValidateSwingConstraints and RecipeMultiblendValidateFormulas are two
    /// fields, separate from RecipeMultiblendApplyRecipeSwingConstraints.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendValidateSwingConstraints;
    public static NorrorelSharedFunction RecipeMultiblendValidateFormulas;
    /// <summary>
    /// The bin-allocation Add and Remove entries carry no ExecutesOnDomainType attribute, unlike
    /// the unprefixed bin-allocation entries.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendAddBinAllocation;
    public static NorrorelSharedFunction RecipeMultiblendRemoveBinAllocation;

    /// <summary>
    /// RecipeMultiblendKeepPreviousSolution and RecipeMultiblendRemovePreviousSolution are separate
    /// slots.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendKeepPreviousSolution;
    public static NorrorelSharedFunction RecipeMultiblendRemovePreviousSolution;

    /// <summary>
    /// RecipeMultiblendAddContracts and RecipeMultiblendRemoveContracts are independent fields.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendAddContracts;
    public static NorrorelSharedFunction RecipeMultiblendRemoveContracts;

    /// <summary>
    /// The BatchProcessing entries in this group mix Set and Calculate names. Each pairing of a
    /// calculate and a set entry is two fields, and this class does not link them.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendBatchProcessingSetCompositionValueChangeComposition;
    public static NorrorelSharedFunction RecipeMultiblendCalculateReplaceCompositionRows;
    public static NorrorelSharedFunction RecipeMultiblendBatchProcessingCalculateCompositionPerRecipeRows;
    public static NorrorelSharedFunction RecipeMultiblendBatchProcessingSetConstraintTypeChangeComposition;
    public static NorrorelSharedFunction RecipeMultiblendExecuteFormulaDataEquation;
    /// <summary>
    /// RecipeMultiblendSetProductionFactor and RecipeMultiblendVisualizeProductionFactor are two
    /// slots.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendSetProductionFactor;
    public static NorrorelSharedFunction RecipeMultiblendVisualizeProductionFactor;
    public static NorrorelSharedFunction RecipeMultiblendBatchProcessingCalculateRemoveCompositionRows;
    public static NorrorelSharedFunction RecipeMultiblendBatchProcessingCalculateNutrientConstraintRows;
    public static NorrorelSharedFunction RecipeMultiblendBatchProcessingSetNutrientConstraintRows;
    public static NorrorelSharedFunction RecipeMultiblendBatchProcessingCalculateConsolidatedCompositionPerRecipeRows;
    public static NorrorelSharedFunction RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeComposition;
    public static NorrorelSharedFunction RecipeMultiblendBuildConsolidatedMaterialConsumptionOverviewRows;
    /// <summary>
    /// RecipeMultiblendGetRecipeForecastValues is separate from RecipeMultiblendGetRecipeForecast
    /// earlier in the block.
    /// </summary>
    public static NorrorelSharedFunction RecipeMultiblendGetRecipeForecastValues;

    /// <summary>
    /// CalculateNutrientConditionsRows and CalculateBackNutrientConditionsRows are distinct fields.
    /// The word Back is part of the identifier.
    /// </summary>
    public static NorrorelSharedFunction CalculateNutrientConditionsRows;
    public static NorrorelSharedFunction CalculateBackNutrientConditionsRows;

    /// <summary>
    /// GetReportData and ClearReportData are two slots, and this class keeps no order between them.
    /// </summary>
    public static NorrorelSharedFunction GetReportData;
    public static NorrorelSharedFunction ClearReportData;

    /// <summary>
    /// SetServingsBlobForeignKey, AddServings and the two composition-state entries here are
    /// unprefixed and separate from their Formula-prefixed counterparts.
    /// </summary>
    public static NorrorelSharedFunction SetServingsBlobForeignKey;
    public static NorrorelSharedFunction AddServings;
    public static NorrorelSharedFunction SetCompositionState;
    public static NorrorelSharedFunction SetCompositionStateInc;

    /// <summary>
    /// The Stocklist entries run from building site rows to updating site values after the first
    /// save. Each is its own slot.
    /// </summary>
    public static NorrorelSharedFunction StocklistBuildStockvalueSiteRows;
     public static NorrorelSharedFunction StocklistSetStocklistSiteValue;
    public static NorrorelSharedFunction StocklistSaveStocklistSiteValues;
    public static NorrorelSharedFunction StocklistUpdateStocklistSiteValuesAfterFirstSave;
    /// <summary>
    /// ReplaceIngredientStockValues is separate from the other ReplaceIngredient entries and from
    /// the Stocklist entries above it.
    /// </summary>
    public static NorrorelSharedFunction ReplaceIngredientStockValues;
    
    /// <summary>
    /// CreateSyncConfigurationSelectionRows and CreateSyncConfigurationExclusions are two slots
    /// that share the CreateSyncConfiguration prefix only.
    /// </summary>
    public static NorrorelSharedFunction CreateSyncConfigurationSelectionRows;
    public static NorrorelSharedFunction CreateSyncConfigurationExclusions;
    /// <summary>
    /// GetSyncConfigurationFilterRules is the last entry. Adding another slot means declaring one
    /// more public static field of the same type, which also starts unassigned.
    /// </summary>
    public static NorrorelSharedFunction GetSyncConfigurationFilterRules;
}
