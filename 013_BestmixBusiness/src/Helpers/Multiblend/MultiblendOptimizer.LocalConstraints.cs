/*
 * Applies a user's edit to a local material, consolidated material or nutrient constraint to the
 * solver model already held in the shared state, so the next solve can be a restart rather than a
 * full rebuild. Each setter first syncs data, then walks the affected dimensions and looks up the
 * matching constraint and the restart data recorded for it. It then rewrites either a variable
 * bound or the matching solver constraint. Whenever that in-place edit is not possible, it falls
 * back to `EnsureSolverStatusRebuild` and stops. `Restart` and `SelectAlternativeSolution` then
 * build an `Optimizer` and produce a result from the modified model or from a stored alternative
 * solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class MultiblendOptimizer
    {
        /// <summary>
        /// Always requests a rebuild, whatever formula and material are passed; the solver model is
        /// not edited here.
        /// </summary>
        public void SetLocalMaterialUse(NorrorelTypedId materialParentFormulaTypedId, NorrorelTypedId materialTypedId)
        {
            EnsureSolverStatusRebuild(); // Restart is position independent, we cannot infer reliability
        }

        /// <summary>
        /// Pushes a changed local min/max for one material under one parent formula into the
        /// solver, in every dimension concerned. It marks the solver for restart on success and for
        /// rebuild as soon as any step cannot be done in place.
        /// </summary>
        public async Task SetLocalMaterialConstraint(NorrorelTypedId materialParentFormulaTypedId, NorrorelTypedId materialTypedId, bool executeSingleBlendOptimization)
        {
            // When a restart is not possible, the else branch requests a rebuild and no data is
            // synced or read.
            if (CanRestart(executeSingleBlendOptimization))
            {
                // Dimension data and restart data are read after this sync, so the new constraint
                // values must already be present in them.
                await _sharedState.SyncDataForOptimization();

                // Multi-dimension blends update every selected dimension. Otherwise only the
                // current dimension is touched.
                List<int> dimensionIds = new List<int>();

                if (_recipeMultiblend.IsMultiDimension)
                {
                    dimensionIds.AddRange(
                        _recipeMultiblend.DimensionSelections.Select(x => x.EntityId)
                       );
                }
                else
                {
                    dimensionIds.Add(_sharedState.CurrentDimensionId);
                }

                foreach (int dimensionId in dimensionIds)
                {
                    // A rebuild requested inside this loop returns at once, so later dimensions
                    // are skipped. Solver edits already made for earlier dimensions are left in
                    // place.
                    RecipeMultiblendDimensionData dimensionData = await GetDimensionData(dimensionId);

                    FormulaData parentFormulaData = dimensionData.Formulas.GetValueForKey(materialParentFormulaTypedId);

                    // A parent formula not present in this dimension causes no solver change and
                    // no status change for the dimension.
                    if (parentFormulaData != null)
                    {
                        List<NorrorelTypedId> mainFormulaTypedIds;
                        // For an included (non-main) formula, every main recipe that includes it
                        // is affected, so the constraint is updated once per main formula. The ids
                        // are turned into Recipe typed ids to match the tree and restart-data
                        // keys.
                        if (!parentFormulaData.IsMainFormula)
                        {
                            // This is the main formula id that holds the Properties with the Roow with the Material
                            mainFormulaTypedIds =
                                    dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId.GetValueForKey(materialParentFormulaTypedId.Id)
                                                                                                    .Select(mainRecipeId => NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId))
                                                                                                    .ToList();
                        }
                        else
                        {
                            // A main formula is its own main formula, so only one pass is made.
                            mainFormulaTypedIds = new List<NorrorelTypedId>()
                            {
                                materialParentFormulaTypedId
                            };
                        }

                        foreach (NorrorelTypedId mainFormulaTypedId in mainFormulaTypedIds)
                        {
                            // The material tree of this main formula is used to count how often
                            // the parent formula occurs below the root.
                            MaterialTree materialTreeByMainFormulaTypedId = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormulaTypedId);
                            // More than one node for the parent formula means the same material
                            // would need its bounds changed along several paths. A single restart
                            // edit cannot cover that.
                            if (materialTreeByMainFormulaTypedId.TreeNodesWithoutRoot.Count(treeNode => materialTreeByMainFormulaTypedId.GetTypedIdForNodeId(treeNode.NodeId, false) == materialParentFormulaTypedId) > 1)
                            {
                                // A formula is added as a material to the same mainFormula, with different optimizable parents
                                // This is a multiple occurence of a Material, apart from the occurence through it's main parentFormula
                                // To fix a range on MaterialUsage on this formula, RESTART will have to update constraints on 2 places (through 2 different parents)
                                // This is very unlikely, so accept a rebuild instead
                                EnsureSolverStatusRebuild();
                                return;
                            }

                            // The constraint carries the new user limits. A null result skips this
                            // main formula without changing the solver status.
                            IHasMaterialConstraint materialConstraint = GetMaterialConstraint(mainFormulaTypedId, materialParentFormulaTypedId, materialTypedId, dimensionData);

                            if (materialConstraint != null)
                            {
                                RestartLocalMaterialKey restartLocalMaterialKey = new RestartLocalMaterialKey(mainFormulaTypedId, materialParentFormulaTypedId, materialTypedId);
                                // The restart data was keyed by (main formula, parent formula,
                                // material) when the model was built. A missing entry means no
                                // solver element exists to edit.
                                RestartLocalMaterialData restartLocalMaterialData = dimensionData.RecipeMultiblendDimensionOptimizationData.RestartLocalMaterialDatas.GetValueForKey(restartLocalMaterialKey);

                                if (restartLocalMaterialData != null) // missing solver variables cause an exception inside the Solver
                                {
                                    // Limits are scaled by the stored factor into solver units. A
                                    // null limit stays null through the multiplication, leaving
                                    // that side unbounded.
                                    double? minimum = _hasMinMaxLowerUpperLimitLocal.ActualMinimum(materialConstraint) * restartLocalMaterialData.Factor;
                                    double? maximum = _hasMinMaxLowerUpperLimitLocal.ActualMaximum(materialConstraint) * restartLocalMaterialData.Factor;

                                    // Swing data, if recorded for the same key, is combined with
                                    // the scaled limits through the same
                                    // ActualMinimum/ActualMaximum helpers before being applied.
                                    RestartLocalSwingData restartLocalMaterialSwingData = dimensionData.RecipeMultiblendDimensionOptimizationData.RestartLocalMaterialSwingDatas.GetValueForKey(restartLocalMaterialKey);
                                    if (restartLocalMaterialSwingData != null)
                                    {
                                        minimum = _hasMinMaxLowerUpperLimitLocal.ActualMinimum(minimum, restartLocalMaterialSwingData.Minimum);
                                        maximum = _hasMinMaxLowerUpperLimitLocal.ActualMaximum(maximum, restartLocalMaterialSwingData.Maximum);
                                    }

                                    // A direct solver variable lets the bounds be set on the
                                    // variable itself. Otherwise the limits live in a constraint
                                    // row and must be rewritten by `SetConstraintRestrictions`.
                                    if (restartLocalMaterialData.SolverVariable != null)
                                    {
                                        _sharedState.SolverModel.Solver.SetVariableBound(restartLocalMaterialData.SolverVariable, minimum, maximum);
                                    }
                                    else if (!SetConstraintRestrictions(restartLocalMaterialData.ConstraintResponse, minimum, maximum))
                                    {
                                        // `SetConstraintRestrictions` returns false when the row
                                        // cannot be adjusted in place, for example when the bound
                                        // shape changed. The only fallback is a full rebuild.
                                        EnsureSolverStatusRebuild();
                                        return;
                                    }

                                    // Reached after either kind of in-place edit, so the next
                                    // solve reuses the modified model.
                                    EnsureSolverStatusRestart();
                                }
                                else
                                {
                                    // Without restart data there is nothing to modify, so the
                                    // model must be rebuilt.
                                    EnsureSolverStatusRebuild();
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                EnsureSolverStatusRebuild();
            }
        }
        /// <summary>
        /// Finds the constraint that holds the current limits for a material under a parent
        /// formula, in the context of one main formula. A main-level constraint stored on the main
        /// formula takes precedence. Otherwise the parent formula's own material constraint is
        /// used. Returns null when the parent formula is not in the dimension or neither lookup
        /// matches.
        /// </summary>
        private static IHasMaterialConstraint GetMaterialConstraint(NorrorelTypedId mainFormulaTypedId,
                                                                   NorrorelTypedId materialParentFormulaTypedId,
                                                                   NorrorelTypedId materialTypedId,
                                                                   RecipeMultiblendDimensionData dimensionData)
        {
            IHasMaterialConstraint materialConstraint = null;

            FormulaData parentFormulaData = dimensionData.Formulas.GetValueForKey(materialParentFormulaTypedId);

            if (parentFormulaData != null)
            {
                // Use MainMaterialConstraint whenever it is available
                // MainMaterialConstraint only exists if material/materialInMaterial was changed from min max without swing
                IHasMaterialConstraint hasMainMaterialConstraint = null;

                // Main-level overrides only exist for materials reached through an included
                // formula. When parent and main are the same formula, only the parent's own
                // constraints are searched.
                if (materialParentFormulaTypedId != mainFormulaTypedId)
                {
                    FormulaData mainFormulaData = dimensionData.Formulas.GetValueForKey(mainFormulaTypedId);
                    if (mainFormulaData != null)
                    {
                        // A throwaway MainMaterialConstraint is built only to produce the domain
                        // key for the lookup. Its fields are the material type/id, false, and the
                        // parent formula type/id.
                        hasMainMaterialConstraint =  mainFormulaData.MainMaterialConstraints.GetByDomainKey(new MainMaterialConstraint(materialTypedId.DomainTypeName,
                                                                                                                                      materialTypedId.Id,
                                                                                                                                      false,
                                                                                                                                      materialParentFormulaTypedId.DomainTypeName,
                                                                                                                                      materialParentFormulaTypedId.Id).DomainKey);
                    }
                }

                // Falls back to the parent formula's MaterialConstraints whenever no main-level
                // override was found or searched.
                materialConstraint = hasMainMaterialConstraint ?? parentFormulaData.MaterialConstraints.GetByDomainKey(new MaterialConstraint(materialTypedId).DomainKey);
            }

            return materialConstraint;
        }

        /// <summary>
        /// Always requests a rebuild, whatever main formula and material are passed; the solver
        /// model is not edited here.
        /// </summary>
        public void SetLocalConsolidatedMaterialUse(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialTypedId)
        {
            EnsureSolverStatusRebuild(); // Restart is position independent, we cannot infer reliability
        }

        /// <summary>
        /// Same flow as `SetLocalMaterialConstraint`, but for a material constraint consolidated on
        /// a main formula. There is no tree-duplicate check, swing adjustment or direct variable
        /// bound. The limits always go through `SetConstraintRestrictions`.
        /// </summary>
        public async Task SetLocalConsolidatedMaterialConstraint(NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialTypedId, bool executeSingleBlendOptimization)
        {
            if (CanRestart(executeSingleBlendOptimization))
            {
                await _sharedState.SyncDataForOptimization();

                List<int> dimensionIds = new List<int>();

                if (_recipeMultiblend.IsMultiDimension)
                {
                    dimensionIds.AddRange(
                        _recipeMultiblend.DimensionSelections.Select(x => x.EntityId)
                       );
                }
                else
                {
                    dimensionIds.Add(_sharedState.CurrentDimensionId);
                }

                foreach (int dimensionId in dimensionIds)
                {
                    RecipeMultiblendDimensionData dimensionData = await GetDimensionData(dimensionId);

                    // A null constraint for this dimension leaves the solver and its status
                    // untouched for that dimension.
                    ConsolidatedMaterialConstraint consolidatedMaterialConstraint = GetConsolidatedMaterialConstraint(mainFormulaTypedId, materialTypedId, dimensionData);

                    if (consolidatedMaterialConstraint != null)
                    {
                        RestartLocalConsolidatedMaterialKey restartLocalConsolidatedMaterialKey = new RestartLocalConsolidatedMaterialKey(mainFormulaTypedId, materialTypedId);
                        RestartLocalConsolidatedMaterialData restartLocalConsolidatedMaterialData = dimensionData.RecipeMultiblendDimensionOptimizationData.RestartLocalConsolidatedMaterialDatas.GetValueForKey(restartLocalConsolidatedMaterialKey);

                        if (restartLocalConsolidatedMaterialData != null) // missing solver variables cause an exception inside the Solver
                        {
                            // The stored factor converts the constraint's actual limits into
                            // solver units. A null limit remains null.
                            double? minimum = _hasMinMaxLowerUpperLimitLocal.ActualMinimum(consolidatedMaterialConstraint) * restartLocalConsolidatedMaterialData.Factor;
                            double? maximum = _hasMinMaxLowerUpperLimitLocal.ActualMaximum(consolidatedMaterialConstraint) * restartLocalConsolidatedMaterialData.Factor;

                            // When the constraint row cannot be adjusted, the remaining dimensions
                            // are skipped and a rebuild is requested.
                            if (!SetConstraintRestrictions(restartLocalConsolidatedMaterialData.ConstraintResponse, minimum, maximum))
                            {
                                EnsureSolverStatusRebuild();
                                return;
                            }

                            // Edits made in this dimension are kept for a restart. Later
                            // dimensions may still turn this into a rebuild.
                            EnsureSolverStatusRestart();
                        }
                        else
                        {
                            EnsureSolverStatusRebuild();
                            return;
                        }
                    }
                }
            }
            else
            {
                EnsureSolverStatusRebuild();
            }
        }

        /// <summary>
        /// Looks up the consolidated material constraint on the main formula by domain key. Returns
        /// null when the main formula is absent from the dimension or has no such constraint.
        /// </summary>
        private ConsolidatedMaterialConstraint GetConsolidatedMaterialConstraint(NorrorelTypedId mainFormulaTypedId,
                                                                               NorrorelTypedId materialTypedId,
                                                                               RecipeMultiblendDimensionData dimensionData)
        {
            ConsolidatedMaterialConstraint consolidatedMaterialConstraint = null;

            FormulaData mainFormulaData = dimensionData.Formulas.GetValueForKey(mainFormulaTypedId);
            if (mainFormulaData != null)
            {
                // A new ConsolidatedMaterialConstraint is created only to compute the lookup key
                // from the material's type name and id.
                consolidatedMaterialConstraint = mainFormulaData.ConsolidatedMaterialConstraints.GetByDomainKey(new ConsolidatedMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id).DomainKey);
            }

            return consolidatedMaterialConstraint;
        }

        /// <summary>
        /// Always requests a rebuild, whatever formula, nutrient and constraint type are passed;
        /// the solver model is not edited here.
        /// </summary>
        public void SetLocalNutrientUse(NorrorelTypedId formulaTypedId, int nutrientId, string constraintTypeName)
        {
            EnsureSolverStatusRebuild(); // Restart is position independent, we cannot infer reliability
        }

        /// <summary>
        /// Applies changed limits of one nutrient constraint, identified by formula, nutrient id
        /// and constraint type name, to each affected dimension. Swing data narrows the limits the
        /// same way as for materials.
        /// </summary>
        public async Task SetLocalNutrientConstraint(NorrorelTypedId formulaTypedId, int nutrientId, string constraintTypeName, bool executeSingleBlendOptimization)
        {
            if (CanRestart(executeSingleBlendOptimization))
            {
                await _sharedState.SyncDataForOptimization();

                List<int> dimensionIds = new List<int>();

                if (_recipeMultiblend.IsMultiDimension)
                {
                    dimensionIds.AddRange(
                        _recipeMultiblend.DimensionSelections.Select(x => x.EntityId)
                       );
                }
                else
                {
                    dimensionIds.Add(_sharedState.CurrentDimensionId);
                }

                foreach (int dimensionId in dimensionIds)
                {
                    RecipeMultiblendDimensionData dimensionData = await GetDimensionData(dimensionId);

                    // Without a matching nutrient constraint in this dimension, nothing is changed
                    // for that dimension.
                    NutrientConstraint nutrientConstraint = GetNutrientConstraint(formulaTypedId, nutrientId, constraintTypeName, dimensionData);

                    if (nutrientConstraint != null)
                    {
                        RestartLocalNutrientKey restartLocalNutrientKey = new RestartLocalNutrientKey(formulaTypedId, nutrientId, constraintTypeName);
                        RestartLocalNutrientData localNutrientData = dimensionData.RecipeMultiblendDimensionOptimizationData.RestartLocalNutrientDatas.GetValueForKey(restartLocalNutrientKey);

                        if (localNutrientData != null) // missing solver variables cause an exception inside the Solver
                        {
                            // Scaled by the stored factor into solver units. A null actual limit
                            // stays null.
                            double? minimum = _hasMinMaxLowerUpperLimitLocal.ActualMinimum(nutrientConstraint) * localNutrientData.Factor;
                            double? maximum = _hasMinMaxLowerUpperLimitLocal.ActualMaximum(nutrientConstraint) * localNutrientData.Factor;

                            RestartLocalSwingData restartLocalNutrientSwingData = dimensionData.RecipeMultiblendDimensionOptimizationData.RestartLocalNutrientSwingDatas.GetValueForKey(restartLocalNutrientKey);
                            if (restartLocalNutrientSwingData != null)
                            {
                                minimum = _hasMinMaxLowerUpperLimitLocal.ActualMinimum(minimum, restartLocalNutrientSwingData.Minimum);
                                maximum = _hasMinMaxLowerUpperLimitLocal.ActualMaximum(maximum, restartLocalNutrientSwingData.Maximum);
                            }

                            // No separate restart call follows here, because
                            // `SetConstraintRestrictions` requests the restart itself when it
                            // succeeds.
                            if (!SetConstraintRestrictions(localNutrientData.ConstraintResponse, minimum, maximum))
                            {
                                EnsureSolverStatusRebuild();
                                return;
                            }
                        }
                        else
                        {
                            EnsureSolverStatusRebuild();
                            return;
                        }
                    }
                }
            }
            else
            {
                EnsureSolverStatusRebuild();
            }
        }

        /// <summary>
        /// Looks up the nutrient constraint on the formula by a key built from nutrient id and
        /// constraint type name. Returns null when the formula or constraint is missing.
        /// </summary>
        private NutrientConstraint GetNutrientConstraint(NorrorelTypedId formulaTypedId, int nutrientId, string constraintTypeName, RecipeMultiblendDimensionData dimensionData)
        {
            NutrientConstraint nutrientConstraint = null;

            FormulaData parentFormulaData = dimensionData.Formulas.GetValueForKey(formulaTypedId);

            if (parentFormulaData != null)
            {
                nutrientConstraint = parentFormulaData.NutrientConstraints.GetByDomainKey(new NutrientConstraint
                {
                    NutrientId = nutrientId,
                    ConstraintTypeName = constraintTypeName
                }.DomainKey);
            }

            return nutrientConstraint;
        }
        /// <summary>
        /// Rewrites the solver constraint(s) recorded in a ConstraintResponse to new limits and
        /// returns false when that cannot be done in place. Plain constraints just get a new range.
        /// Constraints with denominator columns hold the limit inside their coefficients. Those are
        /// shifted only when the bound shape is unchanged, and the response then records the new
        /// Minimum/Maximum for later edits.
        /// </summary>
        private bool SetConstraintRestrictions(ConstraintResponse constraintResponse, double? minimum, double? maximum)
        {
            // Moves a limit stored in the coefficients of the denominator columns of one
            // constraint from oldRestriction to newRestriction. It returns false only when no
            // constraint exists.
            bool ChangeConstraint(SolverConstraint solverConstraint, double oldRestriction, double newRestriction)
            {
                if (solverConstraint == null)
                    return false;

                // The current coefficients are read once before the loop, and each update is
                // computed from this snapshot.
                var solverVariablesCoefficient = _sharedState.SolverModel.Solver.GetConstraintRow(solverConstraint);
                foreach (SolverColumn solverColumn in constraintResponse.ColumnsDenominator)
                {
                    var factorDenominator = constraintResponse.ResolveFactorDenominator(solverColumn,
                                                                                        constraintResponse.Entity,
                                                                                        constraintResponse.DomainKeyConstraint,
                                                                                        constraintResponse.DomainKeyDenominator,
                                                                                        constraintResponse.CustomData);
                    // Columns with a zero factor carry no part of the limit and are left
                    // unchanged.
                    if (factorDenominator != 0)
                    {
                        var rightHandSide = solverVariablesCoefficient.GetValueForKey(solverColumn.SolverVariable);
                        // Example: a coefficient of -20 with factor 10, when the limit goes from 2
                        // to 5, becomes -20 + (-5 + 2) * 10 = -50.
                        rightHandSide += (-newRestriction + oldRestriction) * factorDenominator;
                        _sharedState.SolverModel.Solver.SetConstraintValue(solverConstraint, solverColumn.SolverVariable, rightHandSide);
                    }
                }

                return true;
            }

            // The first recorded constraint holds the minimum, or the single bound when there is
            // only one.
            SolverConstraint solverConstraintToChange = constraintResponse.Constraints.FirstOrDefault();
            if (solverConstraintToChange != null)
            {
                // Without denominator columns the limits are plain row bounds, so the range can be
                // replaced directly, including null sides.
                if (constraintResponse.ColumnsDenominator == null)
                {
                    _sharedState.SolverModel.Solver.SetConstraintRange(solverConstraintToChange, minimum, maximum);
                }
                else
                {
                    // In-place coefficient edits only work if the constraint structure stays the
                    // same. The same sides must be bounded as before, and an equality must stay an
                    // equality (min == max), and vice versa. Two nulls count as equal here.
                    if ((minimum.HasValue == constraintResponse.Minimum.HasValue) &&
                        (maximum.HasValue == constraintResponse.Maximum.HasValue) &&
                        ((minimum == maximum) == (constraintResponse.Minimum == constraintResponse.Maximum)))
                    {
                        // The shape check ensures the stored Minimum has a value whenever a
                        // non-null new minimum differs from it.
                        if (minimum != constraintResponse.Minimum)
                        {
                            if (!ChangeConstraint(solverConstraintToChange, constraintResponse.Minimum!.Value, minimum.Value))
                                return false;
                            constraintResponse.Minimum = minimum;
                        }

                        if (maximum != constraintResponse.Maximum)
                        {
                            // A distinct minimum and maximum were built as two constraints, and
                            // the second one holds the maximum. With only a maximum, or an
                            // equality, the first constraint is used.
                            if (minimum.HasValue && maximum.HasValue && minimum != maximum)
                                solverConstraintToChange = constraintResponse.Constraints.Skip(1).FirstOrDefault();
                            // The stored Maximum is updated only after the coefficients were
                            // changed, so a failed edit leaves the response describing the current
                            // row.
                            if (!ChangeConstraint(solverConstraintToChange, constraintResponse.Maximum!.Value, maximum.Value))
                                return false;
                            constraintResponse.Maximum = maximum;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // Reached on both the range path and the coefficient path.
                EnsureSolverStatusRestart();
            }
            else
            {
                // A response with no constraints gives nothing to edit, so the caller must
                // rebuild.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always requests a rebuild, whatever arguments are passed; the solver model is not edited
        /// here.
        /// </summary>
        public void SetLocalExternalMaterialConstraint(NorrorelTypedId materialParentFormulaTypedId, int constraintId, bool executeSingleBlendOptimization)
        {
            EnsureSolverStatusRebuild(); // Restart is position independent, we cannot infer reliability
        }

        /// <summary>
        /// Re-solves the existing, possibly modified, solver model and builds the multiblend result
        /// from it. The optional solver options are passed to `Solve`.
        /// </summary>
        public async Task<RecipeMultiblendOptimizationResult> Restart(string? optimizationSolverOptions = null)
        {
            UnitConverterPrice priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
            UnitConverter.UnitConverter converter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
            CostsHelper costsHelper = new CostsHelper(_businessServices, priceConverter);

            // A fresh Optimizer is built from the shared external constraints and nutrients, so it
            // sees the data synced by the constraint setters.
            Optimizer optimizer = new Optimizer(_businessServices,
                                                converter,
                                                priceConverter,
                                                _sharedState.ExternalConstraintsById,
                                                _sharedState.NutrientsById,
                                                _optimizationType,
                                                useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);

            RecipeMultiblendDimensionHelper restartMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);

            // The delegate performs the actual solve on the model handed in by
            // `RestartOrAlternativeSolution`.
            return await RestartOrAlternativeSolution(priceConverter,
                                                      costsHelper,
                                                      restartMultiblendDimensionHelper,
                                                      optimizer,
                                                      CalculateSensitivity(),
                                                      CalculateSensitivity(),
                                                      true,
                                                      false,
                                                      (model, sw) => { return Solve(model, optimizationSolverOptions, true, sw); });
        }

        /// <summary>
        /// Builds a result from a stored alternative solution instead of solving again. The
        /// delegate only loads the requested solution number into the shared solution.
        /// </summary>
        public async Task<RecipeMultiblendOptimizationResult> SelectAlternativeSolution(int solutionNumber, double? singleblendObjectiveValue)
        {
            UnitConverterPrice priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_businessServices);
            UnitConverter.UnitConverter converter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
            CostsHelper costsHelper = new CostsHelper(_businessServices, priceConverter);

            Optimizer optimizer = new Optimizer(_businessServices,
                                                converter,
                                                priceConverter,
                                                _sharedState.ExternalConstraintsById,
                                                _sharedState.NutrientsById,
                                                _optimizationType,
                                                useLocalLowerUpperLimits: _recipeMultiblend.UseLocalLowerUpperLimits);

            RecipeMultiblendDimensionHelper restartMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(_recipeMultiblend);

            return await RestartOrAlternativeSolution(priceConverter,
                costsHelper,
                restartMultiblendDimensionHelper,
                optimizer,
                CalculateSensitivity(),
                CalculateSensitivity(),
                true,
                false,
                (solver, sw) =>
                {
                    // A non-zero return from LoadSolution means the requested solution number
                    // could not be loaded, and the whole call fails with an exception.
                    if (_sharedState.SolverSolution.LoadSolution(solutionNumber) != 0)
                        throw new Exception("Requesting an invalid alternative solution");
                    return _sharedState.SolverSolution;
                },
                singleblendObjectiveValue);
        }
    }
}
