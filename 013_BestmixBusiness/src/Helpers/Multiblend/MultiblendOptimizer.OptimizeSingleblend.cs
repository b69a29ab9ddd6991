/*
 * Runs a single-blend optimization of a recipe multiblend one dimension at a time, solving each
 * optimizable formula on its own and handling each solved formula in a callback.
 * OptimizeSingleblend first builds the converters, helpers and availability maps that every
 * dimension shares. For each dimension it validates the formulas and, only while no global or
 * formula error has been recorded, builds constraints and calls OptimizeFormulasSingleblend. The
 * callback shares allFeasible and, for batch projects, concurrent material totals with the outer
 * method; these are written into market, consumption and consolidated constraints once all
 * formulas of the dimension are done. The run ends by setting the global message token, the
 * project status and the dirty state.
 */
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Jaldatia.EquationKeywordParser;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        #region OptimizeSingleblend

        /// <summary>
        /// Returns a result that collects the global message token, the formula errors and warnings
        /// and, for batch projects only, the optimized formula data. solverKind reaches GetSolver
        /// for each formula; the parallel flag, blend method and scale factors are passed on
        /// unchanged to OptimizeFormulasSingleblend.
        /// </summary>
        public async Task<RecipeMultiblendOptimizationResult> OptimizeSingleblend(SolverKind solverKind, bool optimizeInParallel, BlendOptimizationMethod blendOptimizationMethod, int blendOptimizationScaleFactor, int fixedCompositionScaleFactor)
        {
            // Created outside the try so the framework-exception handler can still set
            // GlobalResult on it and return whatever was gathered before the failure.
            var result = new RecipeMultiblendOptimizationResult();
            try
            {
                // The timer spans the whole run, and the IntermediateResult calls below label its
                // stages with the method name.
                using (var sw = new StopWatchTimer($"{nameof(MultiblendOptimizer)}.{nameof(OptimizeSingleblend)} END", NorrorelTrackCategory.MultiblendOptimization))
                {
                    sw.IntermediateResult($"{nameof(MultiblendOptimizer)}.{nameof(OptimizeSingleblend)} START");

                    // Ensure nothing on this multiblend optimizer data is left over garbage on multiple base calls
                    CleanUp();

                    // Sync data (mainly relevant in UI contexts)
                    await _sharedState.SyncDataForOptimization();

                    // This converter is only handed to the Optimizer below; prices use the
                    // separate price converter.
                    var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);

                    // BP-2499
                    var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
                    // The base-unit value of one unit-system price unit; it is the factor that
                    // turns a visual price into the stored SingleblendPrice in the price callback.
                    // Example: a factor of 0.001 and a visual price of 250 give a stored price of
                    // 0.25.
                    var priceFactor = priceConverter.ConvertValueFromUnitSystemToBase(1, null, 0, true).Value;

                    // Costs helper
                    var costsHelper = new CostsHelper(_businessServices, priceConverter);
                    // FormulaData and weights calculations helpers
                    var visualValuesHelper = new FormulaDataVisualValuesHelper(_businessServices);
                    // Created once and reused by SolutionSubModel for every formula in every
                    // dimension.
                    var formulaDataCalculateCompositionAmountsHelper = new FormulaDataCalculateCompositionAmountsHelper(_businessServices, visualValuesHelper);
                    // Composition and nutrient converters are read once here and passed into
                    // SolutionSubModel for each solved formula.
                    var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();

                    var unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();

                    // A single optimizer instance serves all dimensions and formulas; it takes the
                    // external constraints and nutrients from the shared state and the recipe's
                    // choice of local lower and upper limits.
                    var optimizer = new Optimizer(_businessServices, unitConverter, priceConverter,
                        _sharedState.ExternalConstraintsById, _sharedState.NutrientsById, _optimizationType, useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);

                    // The dimensions listed here decide how many times the loop below runs.
                    var dimensionIds = new List<int>();

                    // All Dimensions if _recipeMultiblend is multidimensional
                    // else only currently selected Dimension
                    if (_recipeMultiblend.IsMultiDimension)
                    {
                        dimensionIds.AddRange(_recipeMultiblend.DimensionSelections.Select(x => x.EntityId));
                        // When the dimensions' use flags differ, the global message is set but the
                        // loop still runs. The check inside the loop then skips optimization in
                        // every dimension, and the final block is skipped as well, so this token
                        // is what the caller receives.
                        if (!RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(_businessServices, dimensionIds))
                        {
                            result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags);
                        }
                    }
                    else
                    {
                        // A single-dimension multiblend optimizes only the dimension that is
                        // currently selected in the shared state.
                        dimensionIds.Add(_sharedState.CurrentDimensionId);
                    }

                    var dimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);
                    // The integer-optimization feature flag feeds formula validation and, together
                    // with the batch flag, decides whether repeated recipes are tracked.
                    var hasFeatureIntegerOptimization = _businessServices.Context.Permissions.HasFeature(BestmixFeature.IntegerOptimization);

                    ClearPreviousGlobalData();
                    // Global data is cleared first, and only then is the set of materials blocked
                    // across dimensions determined; this set is handed to the per-dimension
                    // DetermineNotToUseMaterials call.
                    var notAvailableMaterialsMultiDimension = DetermineNotToUseMaterialsMultiDimension();

                    // Starts true and is only ever assigned false, inside the solution callback.
                    // It is shared by all dimensions, so a single infeasible formula in any
                    // dimension makes the whole run count as infeasible.
                    var allFeasible = true;

                    // Each call returns four maps: one per dimension and one for the global
                    // dimension, each in a version with overrules and one without. The market and
                    // consumption sets are bundled into availabilityMainLevelData, which
                    // DetermineMaterialAvailabilities fills for each dimension.
                    var (availabilityMarketByMaterialTypedIdBySiteIdByDimensionId, availabilityMarketGlobalDimensionByMaterialTypedIdBySiteId, availabilityWithoutOverrulesMarketByMaterialTypedIdBySiteIdByDimensionId, availabilityWithoutOverrulesMarketGlobalDimensionByMaterialTypedIdBySiteId) = InitMaterialAvailabilities(MultiblendAvailabilities.Market);
                    var (availabilityConsumptionByMaterialTypedIdBySiteIdByDimensionId, availabilityConsumptionGlobalDimensionByMaterialTypedIdBySiteId, availabilityWithoutOverrulesConsumptionByMaterialTypedIdBySiteIdByDimensionId, availabilityWithoutOverrulesConsumptionGlobalDimensionByMaterialTypedIdBySiteId) = InitMaterialAvailabilities(MultiblendAvailabilities.Consumption);
                    var availabilityMainLevelData = new AvailabilityData()
                    {
                        AvailabilityMarketByMaterialTypedIdBySiteIdByDimensionId = availabilityMarketByMaterialTypedIdBySiteIdByDimensionId,
                        AvailabilityMarketGlobalDimensionByMaterialTypedIdBySiteId = availabilityMarketGlobalDimensionByMaterialTypedIdBySiteId,
                        AvailabilityConsumptionByMaterialTypedIdBySiteIdByDimensionId = availabilityConsumptionByMaterialTypedIdBySiteIdByDimensionId,
                        AvailabilityConsumptionGlobalDimensionByMaterialTypedIdBySiteId = availabilityConsumptionGlobalDimensionByMaterialTypedIdBySiteId,
                        AvailabilityWithoutOverrulesMarketByMaterialTypedIdBySiteIdByDimensionId = availabilityWithoutOverrulesMarketByMaterialTypedIdBySiteIdByDimensionId,
                        AvailabilityWithoutOverrulesMarketGlobalDimensionByMaterialTypedIdBySiteId = availabilityWithoutOverrulesMarketGlobalDimensionByMaterialTypedIdBySiteId,
                        AvailabilityWithoutOverrulesConsumptionByMaterialTypedIdBySiteIdByDimensionId = availabilityWithoutOverrulesConsumptionByMaterialTypedIdBySiteIdByDimensionId,
                        AvailabilityWithoutOverrulesConsumptionGlobalDimensionByMaterialTypedIdBySiteId = availabilityWithoutOverrulesConsumptionGlobalDimensionByMaterialTypedIdBySiteId,
                    };

                    // For includes only the per-dimension consumption map is kept; the other three
                    // results are discarded.
                    var (availabilityIncludesConsumptionByMaterialTypedIdBySiteIdByDimensionId, _, _, _) = InitMaterialAvailabilities(MultiblendAvailabilities.ConsumptionIncludes);
                    var availabilityIncludeLevelData = new AvailabilityData()
                    {
                        AvailabilityConsumptionByMaterialTypedIdBySiteIdByDimensionId = availabilityIncludesConsumptionByMaterialTypedIdBySiteIdByDimensionId,
                    };

                    foreach (var currentDimensionId in dimensionIds)
                    {
                        // The mapped id drives formula selection, constraints, prices and solution
                        // handling, while the raw id is used to load dimension data and formulas;
                        // availability determination receives both.
                        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);

                        // Get dimension data for recipe
                        var dimensionData = await GetDimensionData(currentDimensionId);

                        // Ensure nothing on this multiblend dimension optimizer data is left over garbage on multiple base calls
                        ClearPreviousDimensionData(mappedDimensionId, dimensionData, false, false);

                        // Project formulas are taken for the mapped dimension and then narrowed to
                        // formulas of the raw dimension.
                        var projectFormulas = GetProjectFormulas(mappedDimensionId, dimensionData);
                        var formulas = GetFormulas(projectFormulas, currentDimensionId);

                        PrepareFormulasForOptimization(formulas, dimensionData);
                        // Validation adds its errors to result, which carries them from one
                        // dimension to the next.
                        ValidateFormulas(_hasFeatureMultiblendGold, hasFeatureIntegerOptimization, dimensionData, mappedDimensionId, formulas, result);

                        // Because result accumulates across dimensions, an error recorded in one
                        // dimension (from validation or optimization) skips optimization in every
                        // later dimension. The status and cleanup calls after this block still run
                        // for each dimension.
                        if (result.GlobalResult == null && !result.FormulaErrors.Any())
                        {
                            optimizeInParallel = optimizeInParallel;

                            sw.IntermediateResult($"{nameof(MultiblendOptimizer)}.{nameof(OptimizeSingleblend)} Initialize");

                            // Initialize RecipeMultiblendMaterialPricesHelper
                            var recipeMultiblendMaterialPricesHelper =
                                RecipeMultiblendMaterialPricesHelper.CreateInstance(_businessServices, mappedDimensionId, dimensionData, _recipeMultiblend, costsHelper);

                            // Of the five constraint lists only the material market and material
                            // consumption lists are used further in this method.
                            var (materialMarketConstraints, materialConsumptionConstraints, globalComponentAvailabilityMarketConstraints, globalComponentAvailabilityConsumptionConstraints, globalContractConstraints) = GetConstraints(mappedDimensionId, true);

                            var optimizeFormulas = GetOptimizableFormulas(formulas);
                            // Only the optimizable subset is initialized, using both the global
                            // and the dimension-level formula data.
                            await InitializeFormulasForOptimization(_recipeMultiblend, optimizeFormulas, dimensionData.Formulas, _sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData);

                            sw.IntermediateResult($"{nameof(MultiblendOptimizer)}.{nameof(OptimizeSingleblend)} Determine materials and analysis");
                            DetermineMaterialsAndAnalysis(true, optimizeFormulas, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas, _sharedState.INutrientsById);
                            sw.IntermediateResult($"{nameof(MultiblendOptimizer)}.{nameof(OptimizeSingleblend)} Determine materials and analysis done");

                            // Combines the materials blocked across dimensions with this
                            // dimension's constraints and price caches to decide which materials
                            // the solver may not use here.
                            var notAvailableMaterials = DetermineNotToUseMaterials(costsHelper, recipeMultiblendMaterialPricesHelper,
                                materialConsumptionConstraints, materialMarketConstraints, optimizeFormulas,
                                dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId,
                                dimensionData.IngredientPricelistId, mappedDimensionId, notAvailableMaterialsMultiDimension);

                            var isBatchProject = _recipeMultiblend.IsBatchProject;

                            sw.IntermediateResult($"{nameof(MultiblendOptimizer)}.{nameof(OptimizeSingleblend)} GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences START");

                            HashSet<NorrorelTypedId> optimizableRecipesThatOccurMultipleTimes = null;
                            // For including batch optimization or blend optimization
                            ConcurrentDictionary<NorrorelTypedId, double> optimizableRecipesThatOccurMultipleTimesTotalAmount = null;

                            // Repeated-recipe tracking only exists with the gold feature, or in a
                            // batch project with integer optimization. Otherwise both variables
                            // stay null, and isBlendOptimization below is false.
                            if (_hasFeatureMultiblendGold || (isBatchProject && hasFeatureIntegerOptimization))
                            {
                                var optimizeFormulaIds = optimizeFormulas.Select(x => x.FormulaProjectFormula.EntityId).ToHashSet();
                                optimizableRecipesThatOccurMultipleTimes = RecipeMultiblendDataHelper.GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences(dimensionData.DimensionFormulaRelatedData, optimizeFormulaIds);
                                // Concurrent, because SolutionSubModel may add to these totals
                                // from formulas solved in parallel.
                                optimizableRecipesThatOccurMultipleTimesTotalAmount = new ConcurrentDictionary<NorrorelTypedId, double>();
                            }
                            
                            sw.IntermediateResult($"{nameof(MultiblendOptimizer)}.{nameof(OptimizeSingleblend)} GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences END");

                            sw.IntermediateResult($"{nameof(MultiblendOptimizer)}.{nameof(OptimizeSingleblend)} Optimizing formulas one by one singleblend{(optimizeInParallel ? "" : " not")} in parallel");

                            // These totals are keyed by material and site and are only created for
                            // batch projects. The callback touches them only under the same batch
                            // check, so they are never read while null.
                            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> globalComposition = null;
                            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> globalConsolidatedComposition = null;
                            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> globalObjectiveLowerValues = null;
                            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> globalObjectiveUpperValues = null;

                            if (isBatchProject)
                            {
                                globalComposition = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();
                                globalConsolidatedComposition = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();
                                globalObjectiveLowerValues = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();
                                globalObjectiveUpperValues = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();
                            }

                            // Blend optimization applies only when at least one optimizable recipe
                            // occurs more than once; an empty or null set means plain single-blend
                            // handling.
                            var isBlendOptimization = optimizableRecipesThatOccurMultipleTimes?.Any() == true;

                            // The first lambda creates a solver for each formula. The last lambda
                            // runs once per solved formula with its model, solution, main formula
                            // and a further argument that it only passes on to SolutionSubModel.
                            // The call returns the formula errors and warnings it collected.
                            var (formulaErrors, formulaWarnings) = OptimizeFormulasSingleblend(formula => GetSolver(formula, solverKind, dimensionData),
                                optimizer, mappedDimensionId, dimensionData.IngredientPricelistId, notAvailableMaterials, optimizeInParallel,
                                optimizeFormulas, dimensionData.DimensionFormulaRelatedData, _recipeMultiblend.UseLocalIntegerRestrictions, true, null, blendOptimizationMethod, blendOptimizationScaleFactor, fixedCompositionScaleFactor,
                                PricesCacheByCustomerSiteAndPriceListId(_recipeMultiblend,dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId), optimizableRecipesThatOccurMultipleTimes,
                                (model, solverSolution, mainFormula, f) =>
                                {
                                    // Only an Optimal status counts as feasible; any other status
                                    // marks the whole run as not feasible.
                                    bool feasible = solverSolution.Status == SolverStatus.Optimal;
                                    if (!feasible)
                                    {
                                        allFeasible = false;
                                    }

                                    // BP-2401
                                    bool getConstraintsAndOptimalSupplierCosts = feasible && (_recipeMultiblend.IsBatchProject || isBlendOptimization == false);

                                    // Updates the prices for the solution
                                    // The solver sets in single blend visual prices are set (visual singleblend price), set actual singleblend price
                                    PricesSubModel(model,  
                                        getConstraintsAndOptimalSupplierCosts,
                                        solverSolution, mappedDimensionId, null, dimensionData.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId,
                                        dimensionData.IngredientPricelistId, 1.0d, costsHelper, recipeMultiblendMaterialPricesHelper, mainFormula,
                                        (multiblendFormula, price) =>
                                        {
                                            // The visual price is stored as delivered, and the
                                            // stored price is converted by priceFactor; with a
                                            // factor of 0.5, a visual price of 120 is stored as
                                            // 60.
                                            multiblendFormula.FormulaData.VisualSingleblendPrice = price;
                                            multiblendFormula.FormulaData.SingleblendPrice = price * priceFactor;

                                            // For batch projects, also set the multiblend price
                                            if (isBatchProject)
                                            {
                                                // In batch projects the multiblend price fields
                                                // mirror the single-blend ones, so both views show
                                                // the same values.
                                                multiblendFormula.FormulaData.VisualMultiblendPrice =
                                                    multiblendFormula.FormulaData.VisualSingleblendPrice;
                                                multiblendFormula.FormulaData.MultiblendPrice =
                                                    multiblendFormula.FormulaData.SingleblendPrice;
                                            }

                                            // The optimization status name is written here, inside
                                            // the price callback, so a formula gets its Optimal or
                                            // Infeasible name whenever PricesSubModel reports a
                                            // price for it.
                                            multiblendFormula.FormulaProjectFormula.OptimizationStatusName = !feasible
                                                ? BestmixFormulaOptimizationStatus.Infeasible.Name
                                                : BestmixFormulaOptimizationStatus.Optimal.Name;
                                        }
                                        );

                                    // The constraints and optimal supplier costs flag passed here
                                    // and to PricesSubModel is true only for a feasible solution
                                    // in a batch project or when no blend optimization applies.
                                    // Sensitivity and objective ranges both follow the recipe's
                                    // CalculateSensitivity setting, and repeated-recipe amounts
                                    // are added to the shared totals.
                                    SolutionSubModel(optimizer, model, true, mappedDimensionId, mainFormula, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas, getConstraintsAndOptimalSupplierCosts,
                                        solverSolution, formulaDataCalculateCompositionAmountsHelper, unitConverterComposition, unitConverterNutrient,
                                        _sharedState.ExternalConstraintsById, optimizableRecipesThatOccurMultipleTimes, optimizableRecipesThatOccurMultipleTimesTotalAmount, calculateAmounts: true, subOptimal: false, calculateSensitivity: _recipeMultiblend.CalculateSensitivity, calculateObjectiveRanges: _recipeMultiblend.CalculateSensitivity,
                                        f);

                                    if (isBatchProject)
                                    {
                                        // Composition is added for every solved formula in a batch
                                        // project, whether it is feasible or not; the status goes
                                        // along with the forecast.
                                        UpdateGlobalComposition(mainFormula, mainFormula.Forecast, solverSolution.Status, globalComposition, globalConsolidatedComposition);

                                        // Sensitivity (objective lower and upper values) is only updated while all formulas are feasible
                                        if (allFeasible)
                                        {
                                            // Once any formula is infeasible, later formulas add
                                            // no sensitivity. Values added earlier are never used,
                                            // because the constraints only receive prices when
                                            // allFeasible is still true at the end.
                                            UpdateGlobalSensitivity(mainFormula, globalObjectiveLowerValues, globalObjectiveUpperValues);
                                        }
                                    }
                                });

                            if (isBatchProject)
                            {
                                // The dictionary is copied with ToList before grouping because new
                                // keys are added to it in the same step. Each material gets a
                                // total under site -1; for example, 10 at site 1 and 15 at site 2
                                // give 25. TryAdd leaves a key that already exists unchanged.
                                var globalCompositionGroupedByMaterial = globalComposition.ToList()
                                    .GroupBy(x => x.Key.MaterialTypedId);

                                globalCompositionGroupedByMaterial.ForEach(x =>
                                {
                                    globalComposition.TryAdd(new MultiblendOptimizerGlobalUsedMaterial(x.Key, -1), x.Sum(y => y.Value));
                                });

                                // Only ingredients are consolidated, remove all other materials
                                globalConsolidatedComposition.Keys.Where(x => x.MaterialTypedId.IsIngredient() == false).ToList().ForEach(x =>
                                {
                                    // Non-ingredients are removed before grouping, so the site -1
                                    // consolidated totals cover ingredients only.
                                    globalConsolidatedComposition.TryRemove(x, out _);
                                });

                                var globalConsolidatedCompositionGroupedByMaterial = globalConsolidatedComposition.ToList()
                                    .GroupBy(x => x.Key.MaterialTypedId);

                                globalConsolidatedCompositionGroupedByMaterial.ForEach(x =>
                                {
                                    // Same site -1 totals as for the composition, built here from
                                    // the consolidated ingredient amounts.
                                    globalConsolidatedComposition.TryAdd(new MultiblendOptimizerGlobalUsedMaterial(x.Key, -1), x.Sum(y => y.Value));
                                });

                                // Update Materials Market (if material is not in list already, add it)
                                materialMarketConstraints.RemoveAll(x => globalComposition.ContainsKey(new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId)) == false);
                                // Constraints without a composition entry were removed just
                                // before, and missing ones are added next, so every key looked up
                                // in the following line exists, including the site -1 totals. When
                                // any formula was infeasible, the consumption is set to 0 instead
                                // of the totals.
                                var materialMarketList = materialMarketConstraints.Select(x => new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId)).ToHashSet();
                                materialMarketConstraints.AddRange(globalComposition.Keys.Except(materialMarketList).Select(x => CreateMarketConstraint(x.MaterialTypedId, x.SiteId, mappedDimensionId)));
                                materialMarketConstraints.ForEach(x => x.Consumption = allFeasible ? globalComposition[new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId)] : 0);

                                // Reload into local variable
                                materialConsumptionConstraints = _recipeMultiblend.MaterialConstraints;

                                // Update Materials Consumption (if material is not in list already, add it)
                                materialConsumptionConstraints.RemoveAll(x => globalComposition.ContainsKey(new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId)) == false);
                                // The recipe's consumption constraints go through the same steps
                                // as the market list: remove, add, then set consumption from the
                                // totals or 0.
                                var materialConsumptionList = materialConsumptionConstraints.Select(x => new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId)).ToHashSet();
                                materialConsumptionConstraints.AddRange(globalComposition.Keys.Except(materialConsumptionList).Select(x => CreateConsumptionConstraint(x.MaterialTypedId, x.SiteId, mappedDimensionId)));
                                materialConsumptionConstraints.ForEach(x => x.Consumption = allFeasible ? globalComposition[new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId)] : 0);

                                // The recipe's consolidated constraints are edited through map;
                                // their keys are matched against the consolidated, ingredient-only
                                // totals.
                                var map = _recipeMultiblend.ConsolidatedMaterialConstraints;

                                // Update consolidated Materials Consumption (if material is not in list already, add it)
                                map.RemoveAll(x => globalConsolidatedComposition.ContainsKey(new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId,x.SiteId)) == false);
                                var materialConsolidatedConsumptionList = map.Select(x => new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId)).ToHashSet();
                                map.AddRange(globalConsolidatedComposition.Keys.Except(materialConsolidatedConsumptionList).Select(x => CreateConsolidatedConstraint(x.MaterialTypedId, x.SiteId, mappedDimensionId)));
                                // Every remaining key exists in the consolidated totals, so this
                                // lookup succeeds; the consumption is 0 when any formula was
                                // infeasible.
                                map.ForEach(x => x.Consumption = allFeasible ? globalConsolidatedComposition[new MultiblendOptimizerGlobalUsedMaterial(x.MaterialTypedId, x.SiteId)] : 0);

                                materialMarketConstraints.ForEach(x =>
                                {
                                    // Prices are cleared on every market constraint, so ranges
                                    // from an earlier run do not remain when this run is
                                    // infeasible.
                                    x.LowerPrice = x.UpperPrice = null;
                                });

                                if (allFeasible)
                                {
                                    globalObjectiveLowerValues.ForEach(x =>
                                    {
                                        // The lookup goes through the domain key of a freshly
                                        // created market constraint for the same material, site
                                        // and dimension. It returns null when no such constraint
                                        // is in the list, and the value is then dropped.
                                        var constraint = materialMarketConstraints.GetByDomainKey(CreateMarketConstraint(x.Key.MaterialTypedId, x.Key.SiteId, mappedDimensionId).DomainKey);
                                        if (constraint != null)
                                        {
                                            constraint.LowerPrice = x.Value;
                                        }
                                    });

                                    globalObjectiveUpperValues.ForEach(x =>
                                    {
                                        var constraint = materialMarketConstraints.GetByDomainKey(CreateMarketConstraint(x.Key.MaterialTypedId, x.Key.SiteId, mappedDimensionId).DomainKey);
                                        if (constraint != null)
                                        {
                                            constraint.UpperPrice = x.Value;
                                        }
                                    });
                                }

                                // Calculate sensitivity visual values after optimization
                                await CalculateLocalSensitivityVisualValues(dimensionData, optimizeFormulas);

                                // Optimized formula data is added to the result only for batch
                                // projects.
                                result.OptimizedFormulas.AddRange(optimizeFormulas.Select(x => x.FormulaData));
                            }

                            // Determine material availabilities
                            DetermineMaterialAvailabilities(currentDimensionId, mappedDimensionId, notAvailableMaterials, null, null, availabilityMainLevelData);
                            // Include availabilities are determined from all of the dimension's
                            // formulas, not only the optimizable ones.
                            DetermineIncludedMaterialAvailabilities(currentDimensionId, mappedDimensionId, notAvailableMaterials, availabilityIncludeLevelData, dimensionData.Formulas);

                            // Adding any error here causes every later dimension to skip
                            // optimization, and the final status block to be skipped too.
                            result.FormulaErrors.AddRange(formulaErrors);
                            result.FormulaWarnings.AddRange(formulaWarnings);

                            sw.IntermediateResult($"{nameof(MultiblendOptimizer)}.{nameof(OptimizeSingleblend)} Optimizing formulas one by one singleblend done");
                        }

                        // Runs for every dimension, including dimensions whose optimization was
                        // skipped because of errors.
                        SetFormulasOptimizationStatus(mappedDimensionId, dimensionData);
                        CleanupFormulaData(formulas);
                    }

                    // Runs only without a global message or formula errors, so earlier error
                    // tokens are kept.
                    if (result.GlobalResult == null && !result.FormulaErrors.Any())
                    {
                        // The infeasible message is chosen only for a batch project with at least
                        // one infeasible formula; every other case gets
                        // ErrMsg_OptimizeSingleblend.
                        result.GlobalResult = allFeasible || !_recipeMultiblend.IsBatchProject
                            ? new TokenWithParameters(BestmixToken.ErrMsg_OptimizeSingleblend)
                            : new TokenWithParameters(BestmixToken.ErrMsg_OptimizeSingleblendInfeasible2);

                        if (_recipeMultiblend.IsBatchProject)
                        {
                            // Batch Optimization Status
                            _sharedState.ProjectOptimizationStatus = allFeasible
                                ? BestmixFormulaOptimizationStatus.Optimal
                                : BestmixFormulaOptimizationStatus.Infeasible;
                        }

                        // Dirty check -> if not solved, then set dirty
                        if (_recipeMultiblend.IsBatchProject && allFeasible)
                        {
                            // Solved is recorded only for a batch project in which every formula
                            // was feasible; every other case is recorded as NoStatus.
                            _sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.Solved);
                        }
                        else
                        {
                            _sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.NoStatus);
                        }
                    }
                }

            }
            catch (NorrorelException ex) when (ex.Code == NorrorelExceptionCode.GurobiOptimization) // Stop on Gurobi stuff, ex. Gurobi evaluation errors
            {
                // Gurobi optimization errors are rethrown so the caller stops. All other
                // NorrorelExceptions become the global message, and a partial result is returned.
                throw;
            }
            catch (NorrorelException ex)
            {
                // The exception message becomes the global token and replaces any token set
                // before; errors, warnings and formulas already collected stay in the result.
                result.GlobalResult = new TokenWithParameters(ex.Message);
            }

            // Reached on success and after a framework exception without the solver error code;
            // exceptions with that code are rethrown before getting here.
            return result;
        }

        #endregion
    }
}
