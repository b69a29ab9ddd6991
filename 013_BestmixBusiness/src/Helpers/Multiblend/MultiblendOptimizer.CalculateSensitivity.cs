/*
 * Recomputes a multiblend optimization's sensitivity results and the consolidated material
 * consumption derived from a solver solution, working through the optimizer's shared state.
 * CalculateSensitivity runs only if sensitivity is not yet calculated, a solver model exists and
 * Restart is not dirty. It then syncs data and, for each dimension, re-prepares formulas and
 * re-optimizes single-blend formulas. Next it reads the global solution and the sub-model
 * solutions from the stored SolverSolution, and finally fetches the multi-dimension global
 * solution. CalculateConsolidatedConsumption rebuilds per-site and global (site -1) consolidated
 * constraints from that solution and prunes the ones no longer wanted. The status helpers mark
 * Restart or Rebuild dirty, which controls whether sensitivity can run.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers;
using Bestmix.Optimization.Solvers;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.Enums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Optimization;
using Bestmix.Domain.Dtos;
using Jaldatia.EquationKeywordParser;
using Microsoft.CodeAnalysis.Operations;
using System.Net.Mime;
using System.Web;
using System.Data.SqlTypes;
using Bestmix.Business.Calculation;
using Bestmix.Domain;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Recomputes consolidated consumption in a fixed order. It runs site consumption, records
        /// which existing constraints to keep, zeroes all consumptions, then adds main-level and
        /// sub-level usage. Unkept site constraints are removed, and for multi-site recipes the
        /// global ones are rebuilt. Example: ingredient X at site 3 used by two sub-level formulas
        /// with variable values 0.2 and 0.5 and ForecastWithEvaporation 1000 and 400 gives 0.2*1000
        /// + 0.5*400 = 400.
        /// </summary>
        private void CalculateConsolidatedConsumption(
            int? mappedDimensionId,
            FormulaProjectMaterialMarketConstraintCollection materialMarketConstraints,
            FormulaProjectMaterialConstraintCollection materialConsumptionConstraints,
            FormulaProjectConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints,
            List<MultiblendFormulaIngredientData> formulaIngredientDatasIncludes,
            SolverSolution solverSolution,
            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedAmountsMaterials,
            ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double> fixedConsolidatedAmountsMaterials,
            List<MultiblendOptimizerGlobalConsumptionMaterialData> globalConsolidatedMaterialConsumptionMaterialDatas,
            Func<NorrorelTypedId, int, int?, FormulaProjectConsolidatedMaterialConstraint> createConsolidatedConstraint)
        {
            // The main-level consumption of each material at each site counts toward its consolidated consumption.
            void CalculateMaterialConsumptionUsingMarketConstraints<T>(IEnumerable<T> materialConstraints) where T : IHasMaterialTypedId, IHasSite, IHasConsumption
                => materialConstraints?.Where(x => x.SiteId != -1 && x.Consumption.HasValue).ToList()
                    .ForEach(x => SetConsolidatedConsumption(createConsolidatedConstraint, solverSolution, fixedAmountsMaterials, fixedConsolidatedAmountsMaterials, mappedDimensionId, consolidatedMaterialConstraints, x.MaterialTypedId, x.SiteId, x.Consumption.Value, x.Consumption.Value, true));

            // Runs before the keep list is built from the same material data and collection, and
            // before the consumptions are reset below.
            CalculateSiteConsumption(
                mappedDimensionId,
                false,
                solverSolution,
                globalConsolidatedMaterialConsumptionMaterialDatas,
                consolidatedMaterialConstraints,
                createConsolidatedConstraint);


            var consolidatedMaterialConstraintsToKeep = new List<FormulaProjectConsolidatedMaterialConstraint>();
            // A constraint is kept only if one with the same material, site and mapped dimension
            // already exists in the collection; createConsolidatedConstraint is called here to
            // obtain the domain key for that lookup.
            foreach (var materialDatas in globalConsolidatedMaterialConsumptionMaterialDatas)
            {
                var constraint = createConsolidatedConstraint(materialDatas.MaterialTypedId, materialDatas.SiteId, mappedDimensionId);
                var materialConstraints = consolidatedMaterialConstraints.GetByDomainKey(constraint.DomainKey);
                if (materialConstraints != null)
                {
                    consolidatedMaterialConstraintsToKeep.Add(materialConstraints);
                }
            }
            // Every consumption, including global site -1 ones, is zeroed before the main-level
            // and sub-level amounts are set again, so figures from an earlier pass do not carry
            // over.
            consolidatedMaterialConstraints
                .ForEach(x => { x.Consumption = 0; });
            // Consumption constraints take precedence; market constraints are used only when the
            // consumption collection is null, not when it is merely empty.
            if (materialConsumptionConstraints != null)
            {
                CalculateMaterialConsumptionUsingMarketConstraints(materialConsumptionConstraints);
            }
            else
            {
                CalculateMaterialConsumptionUsingMarketConstraints(materialMarketConstraints);
            }
            // Sub-level ingredients are grouped by ingredient and site, and their summed usage is
            // passed with the final flag false, while main-level usage above passes true.
            formulaIngredientDatasIncludes
                .Where(x => x.MainLevelIngredient == false)
                .GroupBy(x => new MultiblendOptimizerGlobalUsedMaterial(x.IngredientTypedId, x.SiteId, null))
                .ForEach(x =>
                {
                    var consumption = x.Sum(y => solverSolution.VariableValue(y.SolverVariable) * y.ForecastWithEvaporation);
                    SetConsolidatedConsumption(createConsolidatedConstraint, solverSolution, fixedAmountsMaterials, fixedConsolidatedAmountsMaterials, mappedDimensionId, consolidatedMaterialConstraints, x.Key.MaterialTypedId, x.Key.SiteId, consumption, consumption, false);
                });

            var ingredients = consolidatedMaterialConstraints
                .Where(x => x.SiteId != -1)
                .Select(x => x.MaterialTypedId).ToHashSet();
            fixedConsolidatedAmountsMaterials
                .Where(x => x.Key.MaterialTypedId.IsIngredient() && x.Key.SiteId != -1)
                .ForEach(x => { ingredients.Add(x.Key.MaterialTypedId); });

            // For a single-site recipe, only kept constraints at the recipe's own site survive.
            // For example, with SiteId 5 a kept constraint at site 7 is dropped and then removed
            // below.
            if (_recipeMultiblend.IsMultiSite == false)
            {
                int? siteId = _recipeMultiblend.SiteId;
                consolidatedMaterialConstraintsToKeep.RemoveAll(x => x.SiteId != siteId);
            }
            // Removes every site-specific constraint that was not kept; global site -1 constraints
            // are left for the step after this.
            consolidatedMaterialConstraints.RemoveRange(consolidatedMaterialConstraints.Where(x => x.SiteId != -1).ToList().Except(consolidatedMaterialConstraintsToKeep));
            // The list is reused to collect the global constraints that CalculateGlobalConsumption
            // reports through its callback.
            consolidatedMaterialConstraintsToKeep = new List<FormulaProjectConsolidatedMaterialConstraint>();

            // When the recipe is not multi-site this block is skipped and the list stays empty, so
            // the final RemoveRange deletes every site -1 constraint.
            if (_recipeMultiblend.IsMultiSite == true)
            {
                CalculateGlobalConsumption(
                    mappedDimensionId,
                    -1,
                    consolidatedMaterialConstraints,
                    solverSolution.Status,
                    createConsolidatedConstraint,
                    test =>
                    {
                        consolidatedMaterialConstraintsToKeep.Add(test);
                    });
            }
            // Removes any global constraint the callback did not report as one to keep.
            consolidatedMaterialConstraints.RemoveRange(consolidatedMaterialConstraints.Where(x => x.SiteId == -1).ToList().Except(consolidatedMaterialConstraintsToKeep));
        }

        /// <summary>
        /// Picks out the formula data whose model has the Recipe domain type and passes only those,
        /// with the dimension's formulas and related data, to the visual sensitivity helper.
        /// </summary>
        private async Task CalculateLocalSensitivityVisualValues(RecipeMultiblendDimensionData dimensionData, List<MultiblendFormula> multiblendFormulas)
        {
            var recipeFormulaData = multiblendFormulas
                .Where(x => x.FormulaData.Model.TypedId.DomainTypeName == BestmixDomainType.Recipe.Name)
                .Select(x => x.FormulaData)
                .ToList();
            var helper = new FormulaDataCalculateVisualSensitivityHelper(_businessServices);
            await helper.CalculateVisualSensitivity(recipeFormulaData, dimensionData.Formulas, dimensionData.DimensionFormulaRelatedData);
        }

        /// <summary>
        /// Returns a result that only the single-blend re-optimization fills. It comes back empty
        /// when sensitivity is already calculated, when there is no solver model, or when Restart
        /// is dirty.
        /// </summary>
        public async Task<RecipeMultiblendOptimizationResult> CalculateSensitivity(
            SolverKind solverKindSingleblend,
            bool inParallel,
            BlendOptimizationMethod blendOptimizationMethod,
            int blendOptimizationScaleFactor,
            int fixedCompositionScaleFactor)
        {
            var output = new RecipeMultiblendOptimizationResult();
            if (_sharedState.SensitivityCalculated == false)
            {
                if (_sharedState.SolverModel == null)
                {
                    // Without a solver model, Rebuild is marked dirty and CleanUp runs; the result
                    // is empty and SensitivityCalculated stays false, so a later call tries again.
                    EnsureSolverStatusRebuild();
                }
                else
                {
                    // Sensitivity is computed only while the last optimization is still valid. If
                    // Restart is dirty, the method returns an empty result and leaves
                    // SensitivityCalculated false.
                    if (_sharedState.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Restart) == false)
                    {
                        // The timer is disposed when this block ends; each IntermediateResult call
                        // below marks the start or end of a phase.
                        using var stopWatch = new Norrorel.Framework.Helpers.StopWatchTimer("MultiblendOptimizer.CalculateSensitivity END");
                        stopWatch.IntermediateResult("MultiblendOptimizer.CalculateSensitivity START");

                        // Shared data is synced before any constraints, formulas or dimension data
                        // are read for this pass.
                        await _sharedState.SyncDataForOptimization();

                        var dimensionIds = new List<int>();
                        // Multi-dimension recipes process every selected dimension entity id;
                        // otherwise only the shared current dimension is processed.
                        if (_recipeMultiblend.IsMultiDimension == true)
                        {
                            dimensionIds.AddRange(_recipeMultiblend.DimensionSelections.Select(x => x.EntityId));
                        }
                        else
                        {
                            dimensionIds.Add(_sharedState.CurrentDimensionId);
                        }

                        // The converters and the Optimizer are built once and shared by every
                        // dimension in the loop, as are the solver model and dimension helper.
                        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
                        var converter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
                        var optimizer = new Optimizer(
                            _businessServices,
                            converter,
                            priceConverter,
                            _sharedState.ExternalConstraintsById,
                            _sharedState.NutrientsById,
                            _optimizationType,
                            useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);
                        var model = _sharedState.SolverModel;
                        var dimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);

                        // Materials not to use are determined once for all dimensions and passed
                        // to every single-blend re-optimization.
                        var notAvailableMaterialsMultiDimension = DetermineNotToUseMaterialsMultiDimension();

                        foreach (int currentDimensionId in dimensionIds)
                        {
                            var dimensionData = await GetDimensionData(currentDimensionId);
                            // Constraints are filtered by the mapped dimension id, while formulas
                            // are fetched with the raw dimension id.
                            var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
                            var (materialMarketConstraints, materialConsumptionConstraints, materialStockConstraints, materialContractStockConstraints, contractMaterialConstraints) = GetConstraints(mappedDimensionId, true);
                            var consolidatedMaterialConstraints = FilterDimension<FormulaProjectConsolidatedMaterialConstraintCollection, FormulaProjectConsolidatedMaterialConstraint>(_recipeMultiblend.ConsolidatedMaterialConstraints, mappedDimensionId);
                            var externalMaterialConstraints = FilterDimension<FormulaProjectExternalMaterialConstraintCollection, FormulaProjectExternalMaterialConstraint>(_recipeMultiblend.ExternalMaterialConstraints, mappedDimensionId);

                            var projectFormulas = GetProjectFormulas(mappedDimensionId, dimensionData);
                            var formulas = GetFormulas(projectFormulas, currentDimensionId);
                            var optimizeFormulas = GetOptimizableFormulas(formulas);

                            // Fresh objective bound dictionaries are created per dimension; the
                            // same instances go to OptimizeSingleblendFormulas, which can fill
                            // them, and then to GlobalSolution, which receives them.
                            dimensionData.RecipeMultiblendDimensionOptimizationData.FixedObjectiveLowerValues = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();
                            dimensionData.RecipeMultiblendDimensionOptimizationData.FixedObjectiveUpperValues = new ConcurrentDictionary<MultiblendOptimizerGlobalUsedMaterial, double>();
                            // Formulas must be prepared before single-blend formulas are selected
                            // and re-optimized.
                            PrepareFormulasForOptimization(optimizeFormulas, dimensionData);

                            var recalculateSiteFormulas = GetSingleblendFormulas(optimizeFormulas);
                            // The single-blend step is skipped when no optimizable formula
                            // qualifies, leaving the output empty for this dimension.
                            if (recalculateSiteFormulas.Any() == true)
                            {
                                await OptimizeSingleblendFormulas(
                                    mappedDimensionId,
                                    notAvailableMaterialsMultiDimension,
                                    dimensionData,
                                    formula => GetSolver(formula, solverKindSingleblend, dimensionData),
                                    inParallel,
                                    true,
                                    blendOptimizationMethod,
                                    blendOptimizationScaleFactor,
                                    fixedCompositionScaleFactor,
                                    recalculateSiteFormulas,
                                    null, null, null,
                                    dimensionData.RecipeMultiblendDimensionOptimizationData.FixedObjectiveLowerValues,
                                    dimensionData.RecipeMultiblendDimensionOptimizationData.FixedObjectiveUpperValues,
                                    output,
                                    true);
                            }
                            stopWatch.IntermediateResult("MultiblendOptimizer.CalculateSensitivity retrieving global solution");
                            // Reads the global solution from the stored SolverSolution rather than
                            // solving again, using this dimension's constraints and fixed amounts.
                            GlobalSolution(
                                optimizer,
                                model,
                                mappedDimensionId,
                                materialConsumptionConstraints,
                                materialMarketConstraints,
                                materialStockConstraints,
                                materialContractStockConstraints,
                                contractMaterialConstraints,
                                consolidatedMaterialConstraints,
                                externalMaterialConstraints,
                                _sharedState.GlobalConsumptionMaterialDatas,
                                dimensionData.RecipeMultiblendDimensionOptimizationData.FormulaIngredientDatasIncludes,
                                _sharedState.GlobalConstraintsAsConstraint,
                                _sharedState.SolverSolution,
                                false,
                                true,
                                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials,
                                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials,
                                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedObjectiveLowerValues,
                                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedObjectiveUpperValues);
                            stopWatch.IntermediateResult("MultiblendOptimizer.CalculateSensitivity retrieving global solution done");

                            stopWatch.IntermediateResult("MultiblendOptimizer.CalculateSensitivity retrieving solution sub models");
                            var multiblendFormulas = GetMultiblendFormulas(optimizeFormulas);
                            var messages = new ConcurrentQueue<FormulaMessageRow>();
                            // Sub-model solutions are read from the same stored SolverSolution for
                            // the multiblend formulas only, and may run in parallel when
                            // inParallel is set.
                            await SolutionSubModels(
                                optimizer,
                                model,
                                mappedDimensionId,
                                multiblendFormulas,
                                dimensionData.DimensionFormulaRelatedData,
                                dimensionData.Formulas,
                                _sharedState.SolverSolution,
                                inParallel,
                                _sharedState.ExternalConstraintsById,
                                dimensionData.RecipeMultiblendDimensionOptimizationData.OptimizableRecipesThatOccurMultipleTimes,
                                false,
                                false,
                                true,
                                dimensionData.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials,
                                messages);
                            stopWatch.IntermediateResult("MultiblendOptimizer.CalculateSensitivity retrieving solution sub models done");

                            // Formula data is cleaned up at the end of each dimension, before the
                            // next one is loaded.
                            CleanupFormulaData(formulas);
                        }
                        // Runs once after every dimension has been processed; setting
                        // SensitivityCalculated afterwards makes later calls return an empty
                        // result at once.
                        GetMultiDimensionGlobalSolution(optimizer, model, _sharedState.SolverSolution, true);
                        _sharedState.SensitivityCalculated = true;
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Marking Restart dirty makes CalculateSensitivity skip its work until the status is
        /// cleared.
        /// </summary>
        private void EnsureSolverStatusRestart()
        {
            _sharedState.ChangeManagement.SolverStatus.MakeDirty(MultiblendSolverStatus.Restart);
        }

        /// <summary>
        /// Marks Rebuild dirty and then runs CleanUp; CalculateSensitivity takes this path itself
        /// when the solver model is missing.
        /// </summary>
        public void EnsureSolverStatusRebuild()
        {
            _sharedState.ChangeManagement.SolverStatus.MakeDirty(MultiblendSolverStatus.Rebuild);
            CleanUp();
        }

        /// <summary>
        /// Marks Rebuild dirty and runs CleanUp through EnsureSolverStatusRebuild.
        /// </summary>
        public void SetGlobalMaterialUse(NorrorelTypedId materialTypedId, int siteId, bool use)
        {
            EnsureSolverStatusRebuild();
        }
    }
}
