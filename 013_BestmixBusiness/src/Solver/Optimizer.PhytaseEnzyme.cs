/*
 * Builds the solver pieces for phytase enzymes in a formula optimization. Each phytase column's
 * inclusion is modelled as exactly one chosen step from the enzyme model's inclusion-rate table,
 * using binary step variables and, in relative mode, big-M products with the total of all columns.
 * The outer CreatePhytaseEnzymeVariablesAndConstraints first scans the main entity and its
 * includes for active non-phytase enzyme models with a positive minimum, to decide whether NSP
 * protease diminishing factors apply. It then passes each column to the per-column overload.
 * Smaller helpers detect phytase through nested includes, test blocked or fixed recipes, and map
 * ingredient analyses by material.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Optimization.Solvers;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    /// <summary>
    /// Walks the in-use material constraints that appear in the entity's composition (matched by
    /// DomainKey), recursing into includes through mainEntity, and returns true at the first
    /// constraint whose enzyme type is phytase.
    /// </summary>
    private bool HasPhytaseEnzyme(ICanOptimize mainEntity, ICanOptimize entity, HashSet<int> hash = null)
    {
        var result = false;

        foreach (var mc in entity.Composition.Join(entity.MaterialConstraints.Where(x => x.Use), x => x.DomainKey, y => y.DomainKey, (x, y) => y))
        {
            if (mc.IsInclude)
            {
                // The set records include ingredient ids already entered, so a cycle of includes
                // cannot recurse forever; when called without a set, each include at the top level
                // starts a fresh one.
                var h = hash ?? [];
                if (h.Add(mc.IngredientId))
                {
                    var ce = mainEntity.GetSelfOrInclude(mc.MaterialTypedId);

                    // The recursive result overwrites result, but the loop stops as soon as it is
                    // true, so a later false cannot hide an earlier hit.
                    result = HasPhytaseEnzyme(mainEntity, ce, h);
                }
            }
            else
            {
                if (EnzymeType.IsPhytase(mc.EnzymeType))
                {
                    result = true;
                }
            }

            if (result)
            {
                break; ;
            }
        }

        return result;
    }

    private bool IsBlocked(ICanOptimize entity)
    {
        // A blocked recipe counts as blocked only for users without the permission to ignore
        // blocked recipes.
        return entity.BlockedRecipe && !_businessServices.Context.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
    }

    private bool IsFixed(BestmixFormulaOptimizationOn optimizationOn, bool isConcentrate, ICanOptimize mainEntity, ICanOptimize entity, bool isBlocked)
    {
        return SolverHelper.IsFixed(optimizationOn, isConcentrate, mainEntity, entity, isBlocked);
    }

    private bool IsFixed(ICanOptimize mainEntity, NorrorelTypedId formulaTypedId)
    {
        return SolverHelper.IsFixed(mainEntity, formulaTypedId);
    }

    private void CreatePhytaseEnzymeVariablesAndConstraints(SolverModel model, SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, bool relative)
    {
        var entities = new List<ICanOptimize>
        {
            mainEntity
        }.Concat(mainEntity.Includes);
        // Keeps only in-use constraints with a real (non-zero id) enzyme model that is not itself
        // a phytase model and whose actual minimum exceeds the tolerance, so only enzymes that are
        // sure to be dosed count.
        var materialConstraints = entities.SelectMany(x => x.MaterialConstraints).Where(x =>
        {
            if (x.Use && x.EnzymeModel is not null && x.EnzymeModel.Id != 0 && x.EnzymeModel.DomainSubTypeName != BestmixEnzymeModelType.PhytaseEnzymeModel.Name)
            {
                return _hasMaterialMinMaxLowerUpperLimit.ActualMinimum(x) > _tol;
            }

            return false;
        }).ToList();
        // These two flags decide, per phytase column, which diminishing-effectiveness factors
        // scale the phytase nutritional raises.
        var hasNSPProteaseIngredient = materialConstraints.Any(x => x.EnzymeModel.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseIngredientEnzymeModel.Name);
        var hasNSPProteaseCompound = materialConstraints.Any(x => x.EnzymeModel.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseCompoundEnzymeModel.Name);
        foreach (var solverColumn in solverColumns)
        {
            CreatePhytaseEnzymeVariablesAndConstraints(model, subModel, mainEntity, solverColumn, solverColumns, relative, hasNSPProteaseIngredient, hasNSPProteaseCompound);
        }
    }

    private void CreatePhytaseEnzymeVariablesAndConstraints(SolverModel model, SolverSubModel subModel, ICanOptimize mainEntity, SolverColumn solverColumn, List<SolverColumn> solverColumns, bool relative, bool hasNSPProteaseIngredient, bool hasNSPProteaseCompound)
    {
        var materialConstraint = solverColumn.MaterialConstraint;
        // Slack columns and non-phytase constraints get no step model.
        if (!solverColumn.IsSlack && materialConstraint.IsPhytase && materialConstraint.EnzymeModel is not null)
        {
            var entity = mainEntity.GetSelfOrInclude(solverColumn.EntityTypedId);
            var isMain = mainEntity.IsMain(entity);
            // An included entity's column is bounded by the main entity's constraint on that
            // include, not by the include's own constraint.
            IHasMaterialConstraint constraint = isMain
                                ? materialConstraint
                                : solverColumn.MainMaterialConstraint;
            // IsZero returns false for null, so a missing maximum still builds the model; only an
            // explicit zero maximum skips it.
            if (!IsZero(constraint?.Maximum))
            {
                // These settings force the relative form, where steps scale with the total of all
                // columns instead of being fixed amounts.
                relative |= mainEntity.HasAbsoluteComposition || mainEntity.HasEvaporationTill || model.OptimizeMinPricePerRefNutr;
                var v = solverColumn.SolverVariable;
                var n = v.Name;

                var enzymeInclusionRates = materialConstraint.EnzymeModel.EnzymeInclusionRates.Where(x => x.Amount.HasValue).OrderBy(x => x.Amount).ToList();
                if (constraint?.Maximum.HasValue == true)
                {
                    // Cuts the rate table after the first rate reaching the maximum. Example:
                    // rates 100, 200, 300, 500 with maximum 250 keep 100, 200, 300. If no rate
                    // reaches the maximum, all rates stay.
                    var max = enzymeInclusionRates.FirstOrDefault(x => x.Amount >= constraint.Maximum);
                    if (max is not null)
                    {
                        enzymeInclusionRates = enzymeInclusionRates.TakeWhile(x => x.Amount <= max.Amount).ToList();
                    }
                }

                if (hasNSPProteaseIngredient || hasNSPProteaseCompound)
                {
                    var diminishingEffectiveness = materialConstraint.EnzymeModel.DiminishingEffectiveness;
                    if (diminishingEffectiveness is not null && diminishingEffectiveness.Any())
                    {
                        // The rates are cloned before their raise values are multiplied, so the
                        // enzyme model's own rate objects stay unchanged.
                        enzymeInclusionRates = NorrorelCloner.Clone(enzymeInclusionRates);
                        // Each raise whose nutrient has a diminishing entry is multiplied by the
                        // ingredient factor, the composition factor, or both in turn when both
                        // flags and values are present.
                        enzymeInclusionRates.SelectMany(x => x.NutritionalRaises).Join(diminishingEffectiveness, x => x.NutrientId, y => y.NutrientId, (nutritionalRaise, enzymeDiminishingEffectivenessValue) => (nutritionalRaise: nutritionalRaise, enzymeDiminishingEffectivenessValue: enzymeDiminishingEffectivenessValue)).ForEach(x =>
                        {
                            if (hasNSPProteaseIngredient && x.enzymeDiminishingEffectivenessValue.NspProteaseOnIngredient is not null)
                            {
                                x.nutritionalRaise.Value = x.nutritionalRaise.Value * x.enzymeDiminishingEffectivenessValue.NspProteaseOnIngredient;
                            }

                            if (hasNSPProteaseCompound && x.enzymeDiminishingEffectivenessValue.NspProteaseOnComposition is not null)
                            {
                                x.nutritionalRaise.Value = x.nutritionalRaise.Value * x.enzymeDiminishingEffectivenessValue.NspProteaseOnComposition;
                            }
                        });
                    }
                }

                solverColumn.PhytaseColumns = enzymeInclusionRates.Select(x => new PhytaseColumn(x)).ToList();
                // A is the mean rate times the evaporation factor, and it scales every step
                // variable. Example: rates 100, 200, 300 with factor 1 give A = 200.
                var averageInclusion = solverColumn.PhytaseColumns.Sum(x => x.EnzymeInclusionRate.Amount) * mainEntity.OptimizationEvaporationFactor / solverColumn.PhytaseColumns.Count;
                solverColumn.AverageInclusion = averageInclusion;
                var A = averageInclusion;
                // Phytate limits are copied to the column unless the main entity is a premix whose
                // enzyme model ignores phytate in premixes.
                if (!(mainEntity.Premix && materialConstraint.EnzymeModel.IgnorePhytateInPremix))
                {
                    solverColumn.PhytateNutrientId = materialConstraint.EnzymeModel.PhytateNutrientId;
                    solverColumn.PhytateMaximumUse = materialConstraint.EnzymeModel.PhytateMaximumUse;
                }

                // Starts the sum -v/A; the sumsteps constraint sets it to zero, so the column
                // variable equals A times the sum of the step variables.
                var sumsteps = -1.0 / A * v;
                SolverTerm sumbin = null;
                SolverTerm total = null;
                if (relative)
                {
                    // Total sums every column's variable, divided by the evaporation factor when
                    // that factor is not 1, and serves as the scale for each step in relative
                    // mode.
                    solverColumns.ForEach(x => SolverTerm.Add(ref total, x.SolverVariable));
                    if (mainEntity.OptimizationEvaporationFactor != 1.0)
                    {
                        total = 1.0 / mainEntity.OptimizationEvaporationFactor * total;
                    }
                }

                var minimum = constraint?.Minimum ?? 0.0;
                // Starts at zero so the first step gets no lower bound.
                var lastAmount = new EnzymeInclusionRate { Amount = 0.0 };
                foreach (var column in solverColumn.PhytaseColumns)
                {
                    var enzymeInclusionRate = column.EnzymeInclusionRate;
                    // Rates below the minimum get no variables, but lastAmount still advances
                    // below, so the first kept step's lower bound is the skipped rate. Example:
                    // minimum 150 with rates 100, 200 gives step 200 the range 100 to 200.
                    if (enzymeInclusionRate.Amount >= minimum)
                    {
                        column.StepSolverVariable = AddVariable(subModel, $"{n}_{enzymeInclusionRate.StepId}");
                        SolverTerm.Add(ref sumsteps, column.StepSolverVariable);

                        column.StepBinSolverVariable = AddVariable(subModel, $"{n}_bin_{enzymeInclusionRate.StepId}", 0.0, 1.0, null, true);
                        SolverTerm.Add(ref sumbin, column.StepBinSolverVariable);

                        if (!relative)
                        {
                            // In absolute mode the binary itself is the multiplier, so a chosen
                            // step bounds the amount directly.
                            column.StepBinTotalSolverVariable = column.StepBinSolverVariable;
                        }
                        else
                        {
                            // The three big-M constraints make bintotal equal to total when the
                            // binary is 1 and at most zero when it is 0, a linear form of binary
                            // times total.
                            column.StepBinTotalSolverVariable = AddVariable(subModel, $"{n}_bintotal_{enzymeInclusionRate.StepId}");
                            AddConstraint(subModel, $"{n}_{enzymeInclusionRate.StepId}_bintotal1",
                                column.StepBinTotalSolverVariable - _bigM * column.StepBinSolverVariable <= 0.0, false, true);
                            AddConstraint(subModel, $"{n}_{enzymeInclusionRate.StepId}_bintotal2",
                                column.StepBinTotalSolverVariable - total <= 0.0, false, true);
                            AddConstraint(subModel, $"{n}_{enzymeInclusionRate.StepId}_bintotal3",
                                column.StepBinTotalSolverVariable - total - _bigM * column.StepBinSolverVariable >= -_bigM, false, true);
                        }

                        if (lastAmount.Amount != 0)
                        {
                            // Lower bound of the chosen step: with rates 100, 200, A = 200 and
                            // step 200 chosen in absolute mode, the step variable is at least 0.5,
                            // so v is at least 100.
                            AddConstraint(subModel, $"{n}_{enzymeInclusionRate.StepId}_min",
                                column.StepSolverVariable - lastAmount.Amount.Value * mainEntity.OptimizationEvaporationFactor / A * column.StepBinTotalSolverVariable >= 0.0, true, true);
                        }

                        // Upper bound of the step; an unchosen step has bintotal at most zero,
                        // which holds its step variable at or below zero.
                        AddConstraint(subModel, $"{n}_{enzymeInclusionRate.StepId}_max",
                            column.StepSolverVariable - enzymeInclusionRate.Amount.Value * mainEntity.OptimizationEvaporationFactor / A * column.StepBinTotalSolverVariable <= 0.0, true, true);
                    }
                    lastAmount = enzymeInclusionRate;
                }

                AddConstraint(subModel, $"{n}_sumsteps", 0.0 <= sumsteps <= 0.0, false, true);
                // Exactly one binary is 1, so the column's inclusion falls in exactly one rate
                // interval.
                AddConstraint(subModel, $"{n}_sumbin", 1.0 <= sumbin <= 1.0, false, true);
            }
        }
    }

    /// <summary>
    /// Null is treated as not zero; any value within 1e-10 of zero counts as zero.
    /// </summary>
    private bool IsZero(double? value)
        => value is not null && Math.Abs(value.Value) < 1e-10;

    private static Dictionary<NorrorelTypedId, IngredientAnalysisValues> GetMaterialAnalyses(ICanOptimize entity, List<IngredientAnalysisValues> analyses, IEnumerable<MaterialConstraint> materialConstraints)
    {
        // Keeps analyses that match the entity and whose material appears among the constraints,
        // keyed by material id. The join yields one row per matching constraint, so a material id
        // produced twice makes ToDictionary throw.
        return analyses
            .Where(x => x.Match(entity))
            .Join(materialConstraints, x => x.MaterialTypedId, y => y.MaterialTypedId, (x, y) => x)
            .ToDictionary(x => x.MaterialTypedId)!;
    }
}
