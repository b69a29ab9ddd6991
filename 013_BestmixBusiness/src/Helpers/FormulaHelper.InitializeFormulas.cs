/*
 * Prepares loaded formulas for display and editing by running a fixed sequence of repair,
 * visualization and calculation steps on the same list of Formula objects, mutating them in place.
 * When the entity is not yet fully initialized, a pre-initialisation phase first normalizes old
 * data, converts concentrates to sub recipes, strips or flags materials the current user may not
 * read, recomputes absolute amounts and fills missing constraints. Every call then visualizes
 * batch weight and density, applies templates and production properties, and calculates analysis,
 * prices, cost constraints, deviations and display sums. The permission step caches material list
 * objects per domain type and keeps a per-id read-permission map that drives removal, filler
 * replacement, floater clearing and overlay cleanup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.Helpers
{
    public sealed partial class FormulaHelper
    {
        /// <summary>
        /// Returns true only when removal of unreadable materials was requested and at least one
        /// composition line was actually cleared. The flags select which optional steps run, and
        /// several steps depend on earlier ones having updated amounts, analysis or prices.
        /// </summary>
        public async Task<bool> InitializeFormulas(List<Formula> mainFormulas, FormulaCache formulaCache,
            bool entityFullyInitialized,
            bool calculateAnalysisOnEndProduct,
            string updateConstraintsOptionName,
            bool formulaSetSnapshot,
            bool removeFormulaMaterialsWithoutPermission,
            bool formulaOpenedFromProject,
            bool avoidPriceCalculation,
            bool recalculateProductAnalysis,
            bool refreshFormulaRelatedData)
        {
            // The timer measures the whole run, and its intermediate results mark the cost of the
            // heavier visualization and calculation steps.
            using (var timer = new Norrorel.Framework.Helpers.StopWatchTimer(nameof(InitializeFormulas), NorrorelTrackCategory.Performance))
            {
                SharedFormulaHelper sharedFormulaHelper =
                    new SharedFormulaHelper(_businessServices.ApplicationSettings);

                // Stays false when entityFullyInitialized is true, because the permission step
                // only runs inside the pre-initialisation block, so the method then returns false.
                var materialsWithoutPermissionRemoved = false;

                //////////////////////////////////////////////////////
                //  PRE-INITIALISATION

                if (entityFullyInitialized == false)
                {
                    //Correct evaporation factor if 0 (in old formulas this field was not set)
                    foreach (Formula mainFormula in mainFormulas)
                    {
                        // A factor of 0 would collapse evaporation-based amounts, so 0 is treated
                        // as a neutral factor of 1.0.
                        if (mainFormula.EvaporationFactor == 0)
                        {
                            mainFormula.EvaporationFactor = 1.0;
                        }

                        // Only formulas that implement IHasPremixOption receive the caller's
                        // analysis-on-end-product and constraint-update options; others are left
                        // unchanged.
                        var hasPremixOption = mainFormula as IHasPremixOption;
                        if (hasPremixOption != null)
                        {
                            hasPremixOption.CalculateAnalysisOnEndProduct = calculateAnalysisOnEndProduct;
                            hasPremixOption.UpdateConstraintsOptionName = updateConstraintsOptionName;
                        }
                    }

                    // Only included sub products with CloneFromId 0 are passed, so cloned sub
                    // products keep their current product reference.
                    var formulaWithIncludedProductMultiplesHelper = new FormulaUpdateIncludedSubRecipesHelper(_businessServices);
                    formulaWithIncludedProductMultiplesHelper.ReplaceProductMastersWithActiveProducts(mainFormulas,
                        mainFormulas.SelectMany(x => x.IncludedSubProducts).Where(x => x.CloneFromId == 0));

                    // This runs before the concentrate conversions below, which work on the
                    // pre-initialized formulas.
                    PreInitializeFormulas(mainFormulas, formulaOpenedFromProject: formulaOpenedFromProject);

                    // Concentrates are converted to sub recipes first, so the amount conversion
                    // and concentrate replacement that follow see sub recipes.
                    await ConvertConcentrate2SubRecipe(mainFormulas);

                    SharedFormulaHelper.ConvertAmountRecipe2Amount(mainFormulas);

                    SharedFormulaHelper.ReplaceConcentrateWithSubRecipe(mainFormulas);

                    //Update materials etc: after ingredientssets AND subrecipes are loaded 
                    foreach (Formula mainFormula in mainFormulas)
                    {
                        // Material data is refreshed only after ingredient sets and sub recipes
                        // exist, so lines added by the conversions above are included.
                        UpdateMaterialsInComposition(mainFormula, mainFormula);
                    }

                    // Runs after materials are updated so permission checks see the final
                    // composition; the result feeds the method's return value.
                    materialsWithoutPermissionRemoved = RemoveFormulaMaterialsWithoutPermission(mainFormulas, removeFormulaMaterialsWithoutPermission);

                    // Reference nutrient and external constraints are cleaned before unused
                    // materials are removed and before missing constraints are filled further
                    // down.
                    sharedFormulaHelper.CleanupReferenceNutrientConstraints(mainFormulas, true);

                    sharedFormulaHelper.CleanupReferenceExternalConstraints(mainFormulas, true);

                    // must be after ReplaceConcentrateWithSubRecipe
                    SharedFormulaHelper.CleanupUnusedMaterials(mainFormulas, true);

                    // Absolute amounts are recomputed after the composition has been cleaned,
                    // since removed or zeroed lines change the totals.
                    await new FormulaCalculateCompositionAmountsHelper(_businessServices, this).CalculateAmountsAbsolute(mainFormulas);

                    // must be after CalculateAmountsAbsolute
                    foreach (Formula mainFormula in mainFormulas)
                    {
                        // Each main formula is passed as both the formula and its own root, with
                        // the cache reused across calls.
                        await SetEvaporationFactor(mainFormula, mainFormula, formulaCache, true, true);
                    }

                    // Missing external and general constraints are added only after amounts and
                    // evaporation are settled, then materials are validated last.
                    await FillMissingExternalConstraints(mainFormulas);
                    SharedFormulaHelper.FillMissingGeneralConstraints(mainFormulas);
                    await CheckValidMaterials(mainFormulas);
                }

                //////////////////////////////////////////////////////
                //  INITIALISATION
                var batchWeightHelper = new BatchWeightHelper(_businessServices);
                // Main formulas and all their included sub formulas are merged as IHasBatchWeight
                // and deduplicated, so a sub formula shared by several main formulas gets its
                // batch weight visualized only once.
                await batchWeightHelper.VisualizeBatchWeight(mainFormulas.Union(mainFormulas.SelectMany(x => x.IncludedSubFormulas, (x, y) => y).Cast<IHasBatchWeight>()).Distinct().ToList());

                var densityHelper = new DensityHelper(_businessServices);
                // Density is visualized for the main formulas only, not for their sub formulas.
                await densityHelper.VisualizeDensity(mainFormulas.ToList());

                // Refresh formula related data for master formula templates
                if (refreshFormulaRelatedData)
                {
                    foreach (var mainFormula in mainFormulas)
                    {
                        // Runs per formula and only when the caller asks, so the template data
                        // used in the loop below is current for master formula templates.
                        await RefreshFormulaRelatedData(mainFormula);
                    }
                }

                // Dosing place flags are set on existing material constraints before production
                // properties and scrap materials are applied.
                DosingPlaceHelper.SetDosingPlaceFlagForExistingMaterialConstraints(mainFormulas);

                await ApplyProductionProperties(mainFormulas);

                FormulaScrapHelper.FillMissingScrapMaterials(mainFormulas);
                // Scrap materials are filled first so that the list object cache can then be
                // loaded for any scrap materials just added.
                await HydrateListObjectCacheForScrapMaterials(mainFormulas);

                // A single Product in the list switches the whole batch to product handling: no
                // analysis display values in VisualizeAllData, no reference display values, and
                // visual values instead of a full analysis unless recalculation is forced.
                var initializeProducts = mainFormulas.Any(x => x is Product);

                foreach (var mainFormula in mainFormulas)
                {
                    // Requirements, evaluation and financial equations come from the related
                    // template, while the optimization equation comes from the plain template,
                    // which may be absent and then leaves the id null.
                    var formulaRelatedTemplate = mainFormula.FormulaRelatedData.FormulaRelatedTemplate;
                    var formulaTemplate = mainFormula.FormulaRelatedData.Template;

                    mainFormula.RequirementsEquationId = formulaRelatedTemplate.RequirementsEquationId;
                    mainFormula.EvaluationEquationId = formulaRelatedTemplate.EvaluationEquationId;
                    mainFormula.FinancialEquationId = formulaRelatedTemplate.FinancialEquationId;
                    mainFormula.OptimizationEquationId = formulaTemplate?.OptimizationEquationId;

                    // When the formula is not listed among its own sub formulas, each sub formula
                    // without a batch weight inherits the main override or, failing that, the main
                    // batch weight; for example, override null and batch weight 1000 gives each
                    // such sub formula an override of 1000.
                    if (!mainFormula.IncludedSubFormulas.Any(x => x.GetTypedId() == mainFormula.GetTypedId()))
                    {
                        mainFormula.IncludedSubFormulas.Where(x => !x.BatchWeight.HasValue)
                            .ForEach(x => x.BatchWeightOverride = mainFormula.BatchWeightOverride ?? mainFormula.BatchWeight);
                    }

                    // The rounded weight field is looked up in the template's composition grid
                    // settings; if it is absent, ShowRoundedWeight becomes false.
                    var countsAsSupplement =
                        formulaRelatedTemplate.CompositionGridSettings.GetByDomainKey(FormulaCompositionGridFieldKey.RoundedWeight.Name);
                    mainFormula.ShowRoundedWeight = countsAsSupplement?.IsVisible ?? false;

                    // Products keep their own library values; all other formulas receive the
                    // template library values.
                    if (mainFormula is Product == false)
                    {
                        //Setting template values 
                        LibraryValueHelper.CopyTemplateLibraryValuesIntoExistingEntity(mainFormula,
                            formulaRelatedTemplate.Cast<IHasLibraryValues>());
                    }
                }

                // Sequences are assigned across main formulas and their included sub formulas
                // together.
                SetMaterialConstraintsSequence(mainFormulas.Concat(mainFormulas.SelectMany(x => x.IncludedSubFormulas, (x, y) => y)));

                // Parameter values are reordered to match their templates before all data is
                // visualized.
                ArrangeParameterValuesByTemplateHelper
                    .ArrangeParameterValuesByTemplate(mainFormulas.Cast<IHasParameterSelectionValuesFromTemplate>().ToList());


                timer.IntermediateResult("Before VisualizeAllData");
                // Analysis display values are calculated here only when the list contains no
                // Product.
                await new FormulaVisualizeDataHelper(_businessServices).VisualizeAllData(mainFormulas, null, null,
                    calculateAnalysisDisplayValues: initializeProducts == false);
                timer.IntermediateResult("After VisualizeAllData");

                foreach (var mainFormula in mainFormulas)
                {
                    var formulaCalculateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(_businessServices,
                        mainFormula, mainFormula);

                    // Rounded weights are computed after visualization; ApplyProductionParameters
                    // is only read for RecipeBase formulas and is null for other types.
                    await formulaCalculateProductionPropertiesHelper.CalculateRoundedWeights(((mainFormula as RecipeBase)?.ApplyProductionParameters));
                }

                // Products keep their stored analysis and only need visual values, unless the
                // caller asks for a recalculation; all other cases run the analysis in Needed
                // mode.
                if (initializeProducts && !recalculateProductAnalysis)
                {
                    timer.IntermediateResult("Before CalculateVisualValues");
                    await CalculateVisualValues(mainFormulas);
                    timer.IntermediateResult("After CalculateVisualValues");
                }
                else
                {
                    timer.IntermediateResult("Before CalculateAnalysis");
                    await CalculateAnalysis(mainFormulas, formulaCache, CalculateAnalysisMode.Needed);
                    timer.IntermediateResult("After CalculateAnalysis");
                }

                var helper = new FormulaCalculatePricesHelper(_businessServices);
                foreach (var mainFormula in mainFormulas)
                {
                    // The ingredient price list is pushed down to sub formulas before prices are
                    // calculated, so sub formula prices use the main formula's list.
                    helper.SetIngredientPricelistForSubformulas(mainFormula);
                }
                await helper.CalculatePrices(mainFormulas, true, true, true, true, true, avoidPriceCalculation);

                // One price/weight converter is built once and reused for every formula's nutrient
                // and material cost constraints.
                var unitConverterPriceWeight = await UnitConverterFactory.BuildUnitConverter(_businessServices);

                var calculateVisualNutrientCostConstraintsHelper =
                    new FormulaCalculateVisualNutrientCostConstraintsHelper(_businessServices);

                var calculateVisualMaterialCostConstraintsHelper =
                    new FormulaCalculateVisualMaterialCostConstraintsHelper(_businessServices);

                foreach (var mainFormula in mainFormulas)
                {
                    // The currency is ensured from the working dataset before each cost constraint
                    // calculation, which uses that currency through the converter.
                    calculateVisualNutrientCostConstraintsHelper.EnsureCurrencyFromWorkingDataset(mainFormula, unitConverterPriceWeight);
                    await calculateVisualNutrientCostConstraintsHelper.CalculateVisualNutrientCostConstraints(mainFormula, unitConverterPriceWeight);

                    calculateVisualMaterialCostConstraintsHelper.EnsureCurrencyFromWorkingDataset(mainFormula, unitConverterPriceWeight);
                    await calculateVisualMaterialCostConstraintsHelper.CalculateVisualMaterialCostConstraints(mainFormula, unitConverterPriceWeight);

                    var visualizeGoalDeviations = new FormulaCalculateVisualNutrientDeviationsHelper(_businessServices);
                    await visualizeGoalDeviations.CalculateVisualNutrientDeviations(mainFormula);

                    // A fresh calculator is built per formula in its analysis unit basis, after
                    // prices and analysis are final.
                    var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(mainFormula, _businessServices, mainFormula.PerBaseForAnalysisUnit);
                    analysisCalculator.CalculateAnalysisDisplayValuesWithoutCalculatedNutrientsOnEndProduct();
                    if (!initializeProducts)
                    {
                        // Reference and previous solution display values are produced only for
                        // non-product lists; concentrate formulas also get them for the basis
                        // analysis against the concentrate analysis.
                        analysisCalculator.CalculateReferenceDisplayValues();

                        if (mainFormula.FormulateAsConcentrate)
                        {
                            analysisCalculator.CalculateReferenceDisplayValues(mainFormula.BasisAnalysis, mainFormula.ConcentrateAnalysis);
                        }

                        analysisCalculator.CalculatePreviousSolutionDisplayValues();

                        if (mainFormula.FormulateAsConcentrate)
                        {
                            analysisCalculator.CalculatePreviousSolutionDisplayValues(mainFormula.BasisAnalysis, mainFormula.ConcentrateAnalysis);
                        }
                    }

                    // End product sums include the analysis display values only when no Product is
                    // in the list.
                    analysisCalculator.CalculateSumsOnEndProduct(initializeProducts == false);
                }

                // Sub-optimal state is reset after all calculations have run for every formula.
                ResetSubOptimal(mainFormulas);

                // A second converter for weight, volume or other units is built once for the
                // measure value conversion below.
                var unitConverter = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(_businessServices);

                foreach (Formula mainFormula in mainFormulas)
                {
                    if (formulaSetSnapshot)
                    {
                        // A snapshot is taken only on request, after all calculated values are in
                        // place.
                        await _businessServices.ExecuteSharedFunction(SharedFunction.FormulaSetSnapshot, mainFormula,
                            new FormulaSetSnapshotArg(true, false));
                    }

                    // Allergens, claims and measure value weights are handled only for Recipe
                    // instances.
                    var recipe = mainFormula as Recipe;
                    if (recipe != null)
                    {
                        await _businessServices.ExecuteSharedFunction(SharedFunction.FormulaCalculateAllergensAndClaims, recipe);

                        foreach (var mv in recipe.MeasureValues)
                        {
                            // Each measure value weight is converted from the base unit into the
                            // unit system for display.
                            mv.VisualWeight = unitConverter.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(mv.Weight, mv);
                        }
                    }
                }

                return removeFormulaMaterialsWithoutPermission == true && materialsWithoutPermissionRemoved;
            }
        }

        /// <summary>
        /// Builds a per-domain-type map of material id to read permission for every non-product
        /// formula and its first concentrate sub formula, then either clears unreadable materials
        /// or only marks formulas that hold them. Returns true if any composition line was cleared.
        /// </summary>
        private bool RemoveFormulaMaterialsWithoutPermission(List<Formula> mainFormulas,
            bool removeFormulaMaterialsWithoutPermission)
        {
            // Keyed by domain type name, then by material id; a value of false means the user
            // lacks read permission.
            var materialPermissions = new Dictionary<string, Dictionary<int, bool>>();

            var possibleMaterials = new HashSet<NorrorelTypedId>();

            var materialsRemoved = false;

            //check materials with permission
            foreach (Formula formula in mainFormulas)
            {
                // Products are skipped here and again during removal, so their materials are never
                // checked or cleared.
                if (formula is Product) continue;

                CollectPossibleMaterials(formula);

                // Only the first sub formula flagged as concentrate is checked, matching the
                // removal pass below.
                if (formula.FormulateAsConcentrate)
                {
                    //first active concentrate
                    RecipeBase concentrate = formula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                    if (concentrate != null)
                    {
                        CollectPossibleMaterials(concentrate);
                    }
                }
            }

            // Group by DomainTypeName (BestmixDomainType)
            foreach (var grouping in possibleMaterials.GroupBy(m => m.DomainTypeName))
            {
                var domainTypeName = grouping.Key;
                // Materials are grouped so that each domain type is cached and fetched in one call
                // for all of its ids.
                var type = NorrorelDomainType.GetByName(domainTypeName).ListObjectType; // Get the type for this domain type
                var ids = grouping.ToList().Select(m => m.Id).ToList();

                // Collect the materials from the cache
                _businessServices.ListObjectCache.CacheListObjects(type, ids);

                // Get the materials from the cache
                var materials = _businessServices.ListObjectCache.Get(type, ids);

                // Create a dictionary for material permissions based on DomainTypeName
                if (!materialPermissions.ContainsKey(domainTypeName))
                {
                    materialPermissions[domainTypeName] = new Dictionary<int, bool>();
                }

                // Check the permissions for each material and add to the dictionary
                materials.ForEach(material => materialPermissions[domainTypeName][material.Id] =
                    _businessServices.Context.Permissions.HasDataPermission(material, Norrorel.Framework.Enums.EntityPermission.Read));
            }

            // Ingredient ids known to be unreadable; the set is empty when no ingredients were
            // collected or all are readable.
            var ingredientsWithoutPermission = new HashSet<int>(materialPermissions.GetValueForKey(BestmixDomainType.Ingredient.Name)?.Where(v => !v.Value).Select(v => v.Key) ?? []);

            if (removeFormulaMaterialsWithoutPermission)
            {
                foreach (Formula formula in mainFormulas)
                {
                    if (formula is Product) continue;

                    // Unreadable lines are cleared before the filler replacement, so cleared lines
                    // (Id 0) can no longer be chosen as a replacement.
                    RemovePermissions(formula);
                    ReplaceFillerMaterialWithFixedMaterial(formula);

                    //check _active_ concentrate fomula
                    if (formula.FormulateAsConcentrate)
                    {
                        //first active concentrate
                        RecipeBase concentrate = formula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                        if (concentrate != null)
                        {
                            RemovePermissions(concentrate);
                            ReplaceFillerMaterialWithFixedMaterial(concentrate);
                        }
                    }

                    //Remove no accessible materials from doing positions
                    if (formula is Recipe recipeRemoveMaterials && ingredientsWithoutPermission.Any())
                    {
                        // Dosing places are trimmed only for Recipe formulas, and only when at
                        // least one ingredient is unreadable.
                        DosingPlaceHelper.RemoveDosingPlaces(recipeRemoveMaterials, ingredientsWithoutPermission);
                    }

                    // Runs after removal and replacement so that the cleared lines and the
                    // replacement line that was taken out are tidied.
                    SharedFormulaHelper.CleanupUnusedMaterials(formula, false);

                    // A floater is kept only if its type has an entry and its id is marked
                    // readable; otherwise both floater fields are cleared.
                    if (formula.FloaterId != null && formula.FloaterTypeName != null)
                    {
                        // get the floater materials permissions based on type name or else return false
                        var FloaterPermission = materialPermissions.GetValueForKey(formula.FloaterTypeName)?.GetValueForKey(formula.FloaterId.Value) ?? false;
                        if (!FloaterPermission)
                        {
                            formula.FloaterId = null;
                            formula.FloaterTypeName = null;
                        }
                    }

                    if (!formula.IngredientOverlays.IsNullOrEmpty())
                    {
                        // An overlay is removed only when its ingredient is known and marked
                        // false; if no ingredient entry exists, the lifted comparison with null is
                        // not equal to false and the overlay stays.
                        var overlayIngrients = formula.IngredientOverlays.Where(v => materialPermissions.GetValueForKey(BestmixDomainType.Ingredient.Name)?.GetValueForKey(v.IngredientId) == false).ToList();
                        formula.IngredientOverlays.RemoveRange(overlayIngrients);
                    }

                    void RemovePermissions(Formula bunch)
                    {
                        foreach (var cmp in bunch.Composition)
                        {
                            // Non-material, fixed and already empty lines are never cleared.
                            if (cmp.IsMaterial == false || cmp.IsFixed || cmp.Id == 0) continue;

                            Dictionary<int, bool> materials = materialPermissions.GetValueForKey(cmp.MaterialTypeName); // Get the materials for this domain type

                            // A line is cleared when its material type has no permission entry at
                            // all or its id maps to false; clearing zeroes both amounts and resets
                            // the id and type names.
                            if (materials == null || materials.GetValueForKey(cmp.Id) == false)
                            {
                                cmp.AmountAbsolute = 0;
                                cmp.PreviousSolutionAmountAbsolute = 0;
                                cmp.Id = 0;
                                cmp.PremixTypeName = null;
                                cmp.MaterialTypeName = null;

                                materialsRemoved = true;
                            }
                        }
                    }

                    // Replace the filler material by a fixed material if possible.
                    void ReplaceFillerMaterialWithFixedMaterial(Formula bunch)
                    {
                        // Get any fixed materials that originally were a filler material.
                        var fixedMaterialsFormerlyFillerMaterial = bunch.Composition.Where(m => !m.IsFillerMaterial && m.IsFixed && m.HasFixedValueFromFillerMaterialOptions());
                        // The sequence is lazy, but it is enumerated in the loop below before the
                        // replacement line is removed, so the set of lines it yields is
                        // unaffected.
                        if (!fixedMaterialsFormerlyFillerMaterial.Any()) return;

                        // Get any allowed material.
                        var allowedComposition = bunch.Composition.Where(m => m.Id > 0 && !m.IsFixed).ToList();
                        // Without any non-fixed line that still has a material, the formerly
                        // filler lines are left as they are.
                        if (!allowedComposition.Any()) return;

                        // Order the allowed materials on weight ascending and select first in line.
                        var replacementComposition = allowedComposition.OrderBy(m => m.AmountAbsolute).First();

                        // Replace material values for all formerly filler materials by the selected material.
                        foreach (var item in fixedMaterialsFormerlyFillerMaterial)
                        {
                            // Every formerly filler line receives the same material, amounts and
                            // type names from the one chosen line.
                            item.AmountAbsolute = replacementComposition.AmountAbsolute;
                            item.Id = replacementComposition.Id;
                            item.PreviousSolutionAmountAbsolute = replacementComposition.PreviousSolutionAmountAbsolute;
                            item.PremixTypeName = replacementComposition.PremixTypeName;
                            item.MaterialTypeName = replacementComposition.MaterialTypeName;
                        }

                        // Remove the allowed material.
                        bunch.Composition.Remove(replacementComposition);
                    }
                }
            }
            else
            {
                // Without removal, every formula in the list, Products included, is only marked
                // and keeps its composition.
                mainFormulas.ForEach(PrefixMaterialNames);
            }

            // The materials without permission stay in the formula; the formula is marked as holding
            // such materials, which the declaration screen shows as blocked materials.
            void PrefixMaterialNames(Formula bunch)
            {
                // The flag is true when any material line with an id has no permission entry for
                // its type or is marked false.
                bunch.HasMaterialsWithoutPermission = bunch.Composition.Any(cmp => cmp.IsMaterial && cmp.Id > 0 &&
                    (materialPermissions.GetValueForKey(cmp.MaterialTypeName) is not { } materials || materials.GetValueForKey(cmp.Id) == false));
            }

            // Keep this code block in here so we always collect all material ids based on domain type type for caching.
            // Do not utilize IDomainObject.GetMaterialIds() extension method.
            void CollectPossibleMaterials(Formula bunch)
            {
                // Only non-empty lines with a positive id are collected; the set removes duplicate
                // type/id pairs across formulas.
                foreach (var cmp in bunch.Composition.WithoutEmpty())
                {
                    if (cmp.Id > 0)
                    {
                        // The type name is resolved through the domain type, so the key uses the
                        // domain type's own name.
                        var materialType = NorrorelDomainType.GetByName(cmp.MaterialTypeName);

                        possibleMaterials.Add(new NorrorelTypedId
                        {
                            DomainTypeName = materialType.Name,
                            Id = cmp.Id
                        });
                    }
                }
            }

            // Stays false when removal was not requested, since only the clearing routine sets it.
            return materialsRemoved;
        }
    }
}
