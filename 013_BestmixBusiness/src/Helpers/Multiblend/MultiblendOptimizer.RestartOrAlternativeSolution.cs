/*
 * Reruns the multiblend optimization on the shared solver model, either as a restart or through a
 * caller-supplied solve action, and collects the outcome into a result object. Unless the run is
 * forced, it first checks that a restart is allowed. It then syncs shared data and, when recipes
 * are updated, rebuilds each dimension's fixed amounts before solving once. Afterwards it walks
 * every dimension again to read the solution back through GetSolution. Shared state carries the
 * model, the solution, the sensitivity flag and the project status between these steps.
 */
using System.Collections.Concurrent;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Ingredients;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Solver;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// The action receives the shared solver model and the running timer and must return the
        /// solution, which is then stored in shared state; singleblendObjectiveValue is only copied
        /// into the result.
        /// </summary>
        private async Task<RecipeMultiblendOptimizationResult> RestartOrAlternativeSolution(
            UnitConverterPrice priceConverter,
            CostsHelper costsHelper,
            RecipeMultiblendDimensionHelper dimensionHelper,
            Optimizer optimizer,
            bool calculateSensitivity,
            bool calculateLocalSensitivity,
            bool updateRecipes,
            bool forceRestart,
            Func<SolverModel, StopWatchTimer, SolverSolution> action,
            double? singleblendObjectiveValue = null
        )
        {
            // Local sensitivity requires global sensitivity: calculateSensitivity false with
            // calculateLocalSensitivity true leaves both false.
            calculateLocalSensitivity &= calculateSensitivity;
            var result = new RecipeMultiblendOptimizationResult
            {
                SingleblendObjectiveValue = singleblendObjectiveValue,
            };
            // A refused restart returns at once with ErrMsg_NoRestart and an Infeasible project
            // status, skipping the sync, the solve and the sensitivity step at the end.
            if (!forceRestart && !CanRestart(false))
            {
                result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_NoRestart);
                _sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Infeasible;
                return result;
            }

            // The same timer spans the sync, the solve and the read-back, and it is handed to both
            // the action and GetSolution.
            using (var sw = new StopWatchTimer(
                "MultiblendOptimizer.RestartOrAlternativeSolution END",
                NorrorelTrackCategory.Optimize
            ))
            {
                sw.IntermediateResult(
                    "MultiblendOptimizer.RestartOrAlternativeSolution START"
                );
                // Sync happens before any dimension data or the solver model is read.
                await _sharedState.SyncDataForOptimization();

                var dimensionIds = new List<int>();
                // A multi-dimension project processes every selected dimension; otherwise only the
                // current dimension is used.
                if (_recipeMultiblend.IsMultiDimension)
                {
                    dimensionIds.AddRange(_recipeMultiblend.DimensionSelections.Select(x => x.EntityId));
                }
                else
                {
                    dimensionIds.Add(_sharedState.CurrentDimensionId);
                }

                // Global data is cleared once here, while each dimension's own data is cleared
                // inside the update loop.
                ClearPreviousGlobalData();

                // priceFactor is the base-unit value of one unit in the active price unit system,
                // and it scales prices for fixed formulas and in GetSolution.
                var priceFactor = priceConverter.ConvertValueFromUnitSystemToBase(1).Value;

                // When consolidated amounts are not changed and prices are not changed, keep existing FixedAmounts
                // Manual formulas also have fixed amounts, but their FixedAmounts should not change

                if (updateRecipes)
                {
                    foreach (var currentDimensionId in dimensionIds)
                    {
                        // Dimension data and formulas are looked up by the unmapped id, whereas
                        // clearing, project formulas and constraints use the id mapped by the
                        // dimension helper.
                        var data = await GetDimensionData(currentDimensionId);
                        var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
                        ClearPreviousDimensionData(mappedDimensionId, data, true, false);
                        var projectFormulas = GetProjectFormulas(mappedDimensionId, data);
                        var formulas = GetFormulas(projectFormulas, currentDimensionId);
                        PrepareFormulasForOptimization(formulas, data);

                        // Both fixed-amount dictionaries are emptied before HandleFixedFormulas
                        // refills them, so amounts from old prices never mix with new ones; if
                        // there is no fixed or manual formula, they stay empty.
                        if (data.RecipeMultiblendDimensionOptimizationData.ChangedMarketPrices)
                        {
                            data.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials.Clear();
                            data.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials.Clear();
                            // Price has been changed, then update fixed formula's FixedAmounts
                            // Manual formulas have same calculation as fixed formulas
                            var fixedFormulas = GetFixedOrManualFormulas(formulas);
                            if (fixedFormulas.Any())
                            {
                                HandleFixedFormulas(
                                    priceFactor,
                                    true,
                                    fixedFormulas,
                                    data.Formulas,
                                    data.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId,
                                    data.IngredientPricelistId,
                                    data.RecipeMultiblendDimensionOptimizationData.FixedAmountsMaterials,
                                    data.RecipeMultiblendDimensionOptimizationData.FixedConsolidatedAmountsMaterials,
                                    costsHelper
                                );
                            }
                        }

                        // Site global fixed amounts are recalculated for every dimension in an
                        // updating run, whether or not prices changed.
                        CalculateSiteGlobalFixedAmounts(data, true);
                    }
                }

                var model = _sharedState.SolverModel;
                // The solution is kept in shared state because the sensitivity loading and the
                // later global steps read it from there.
                _sharedState.SolverSolution = action(model, sw);
                // An infeasible solution sets an error token and nulls the objective and the
                // price, and it skips sensitivity loading. GetSolutionPrice and the per-dimension
                // read-back still run afterwards.
                if (_sharedState.SolverSolution.Status == SolverStatus.Infeasible)
                {
                    result.GlobalResult = new TokenWithParameters(BestmixToken.ErrMsg_Multiblend_OptimizeInfeasible);
                    result.MultiblendObjectiveValue = result.MultiblendPrice = null;
                }
                else
                {
                    LoadSensitivity(calculateSensitivity);
                }

                GetSolutionPrice(_sharedState.SolverSolution, 0, [], result);
                // This second pass fetches each dimension's data again and narrows the formulas to
                // the optimizable ones and then to their multiblend subset. It also filters the
                // consolidated and external constraints to the mapped dimension.
                foreach (var currentDimensionId in dimensionIds)
                {
                    var dimensionData = await GetDimensionData(currentDimensionId);
                    var mappedDimensionId = dimensionHelper.GetMappedDimensionId(currentDimensionId);
                    var projectFormulas = GetProjectFormulas(mappedDimensionId, dimensionData);
                    var formulas = GetFormulas(projectFormulas, currentDimensionId);
                    var optimizableFormulas = GetOptimizableFormulas(formulas);
                    var multiblendFormulas = GetMultiblendFormulas(optimizableFormulas);
                    var consolidatedMaterialConstraints = FilterDimension<FormulaProjectConsolidatedMaterialConstraintCollection, FormulaProjectConsolidatedMaterialConstraint>(
                        _recipeMultiblend.ConsolidatedMaterialConstraints,
                        mappedDimensionId
                    );

                    var externalConstraints = FilterDimension<FormulaProjectExternalMaterialConstraintCollection, FormulaProjectExternalMaterialConstraint>(
                        _recipeMultiblend.ExternalMaterialConstraints,
                        mappedDimensionId
                    );

                    // A material prices helper is built per dimension from that dimension's data
                    // and the shared costs helper.
                    var materialPricesHelper = RecipeMultiblendMaterialPricesHelper.CreateInstance(
                        _businessServices,
                        mappedDimensionId,
                        dimensionData,
                        _recipeMultiblend,
                        costsHelper
                    );

                    // GetSolution writes into the shared result, so its GlobalResult and
                    // FormulaErrors can be checked right after it returns.
                    await GetSolution(
                        sw,
                        model,
                        optimizer,
                        _sharedState.SolverSolution,
                        consolidatedMaterialConstraints,
                        externalConstraints,
                        [],
                        _sharedState.GlobalConstraintsAsConstraint,
                        priceFactor,
                        costsHelper,
                        materialPricesHelper,
                        true,
                        optimizableFormulas,
                        multiblendFormulas,
                        _sharedState.GlobalConsumptionMaterialDatas,
                        mappedDimensionId,
                        dimensionData,
                        false,
                        calculateSensitivity,
                        calculateLocalSensitivity,
                        updateRecipes,
                        result
                    );

                    if (updateRecipes)
                    {
                        // The price-change flag is reset after distribution, so the next run keeps
                        // the fixed amounts rebuilt here. A run that does not update recipes
                        // rebuilt none, so it leaves the flag for the next updating run.
                        dimensionData.RecipeMultiblendDimensionOptimizationData.ChangedMarketPrices = false;

                        // Formula optimization statuses are set only when there is no global
                        // token, or only the suboptimal one, and no formula errors.
                        if (result != null && (result.GlobalResult == null || result.GlobalResult.Token == BestmixToken.ErrMsg_OptimizeSubOptimal.Name))
                        {
                            if (!result.FormulaErrors.Any())
                            {
                                SetFormulasOptimizationStatus(mappedDimensionId, dimensionData);
                            }
                        }

                        // Formula data is cleaned up only in runs that update recipes.
                        CleanupFormulaData(formulas);
                    }
                }

                // The global multi-dimension solution and the external consumption are computed
                // once, after all dimensions have been read back.
                GetMultiDimensionGlobalSolution(
                    optimizer,
                    model,
                    _sharedState.SolverSolution,
                    calculateSensitivity
                );
                RecipeMultiblendCalculateMaterialConsumptionsHelper.CalculateExternalConsumption(
                    _recipeMultiblend,
                    _sharedState.ExternalConstraintsById
                );
            }

            // A forced restart leaves the stored SensitivityCalculated flag as it was.
            if (!forceRestart)
            {
                _sharedState.SensitivityCalculated = CalculateSensitivity();
            }
            // Only a run with no global token ends Optimal and clears the SensitivityCalcNeeded
            // dirty flag. Any token, including the suboptimal one accepted above, sets the status
            // to Infeasible.
            if (result.GlobalResult == null)
            {
                _sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Optimal;
                _sharedState.ChangeManagement.SolverStatus.ClearDirty(MultiblendSolverStatus.SensitivityCalcNeeded);
            }
            else
            {
                _sharedState.ProjectOptimizationStatus = BestmixFormulaOptimizationStatus.Infeasible;
            }

            return result;
        }
    }
}
