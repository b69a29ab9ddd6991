/*
 * Turns a production minimum into solver bounds and constraints, so that the production columns of
 * an entity either stay at zero or reach the scaled minimum. The minimum and capacity are first
 * scaled, either by the entity's total weight or by its evaporation factor. When the sub-model is
 * not in FixedAmountBinaries mode and the minimum is positive, the minimum is imposed directly, as
 * a raised variable bound or a lower-bound constraint, optionally tied to slack variables. In
 * every other case a binary variable with a paired big-M constraint models the
 * either-zero-or-at-least-minimum choice.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Optimization.Solvers;
using BestmixSolverVariable = Bestmix.Optimization.Solvers.SolverVariable;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    /// <summary>
    /// Every branch that builds anything reads from productionSolverColumns, so an empty list
    /// reduces to trivial or zero sums. Nothing is added when the scaled production minimum is
    /// zero.
    /// </summary>
    public void ApplyProductionMinimum(SolverModel model, SolverSubModel subModel, ICanOptimize mainEntity, ICanOptimize entity,
        int? mappedDimensionId, List<SolverColumn> solverColumns, List<SolverColumn> productionSolverColumns, double? minimum,
        BestmixFormulaMaterialConstraintType constraintType, SolverColumn.eConstraintAsBound constraintAsBound, double productionMinimum,
        double? capacity, string name, string prefix, bool relative, Dictionary<MaterialConstraint, SlackMaterialConstraint> slackMaterialConstraintsDic,
        string domainKeyConstraint = null, Func<string> getConstraintDetailInfo = null, Dictionary<NorrorelTypedId, HashSet<(RelaxType Type, string Detail)>> dontRelaxByFormulaTypedId = null)
    {
        // Keeps the unscaled value for the percentual-with-absolute-composition case. In that case
        // the later relative-share terms subtract this fraction times the non-slack column totals.
        var originalProductionMinimum = productionMinimum;

        // Example: a minimum of 0.2 on a percentual entity with TotalWeight 1000 becomes 200,
        // while the original stays 0.2.
        if (!relative && entity.IsPercentual && entity.HasAbsoluteComposition)
        {
            productionMinimum *= entity.TotalWeight!.Value;
        }
        else
        {
            productionMinimum *= entity.OptimizationEvaporationFactor;
            // Outside the total-weight case the evaporation-scaled value is also treated as the
            // original. A minimum of 100 with factor 1.1 makes both values 110.
            originalProductionMinimum = productionMinimum;
        }

        if (capacity != null && capacity > 0)
        {
            capacity = !relative && entity.IsPercentual && entity.HasAbsoluteComposition
                ? capacity * entity.TotalWeight!.Value
                : capacity * entity.OptimizationEvaporationFactor;
        }
        else
        {
            // A null or non-positive capacity means no cap; later code skips the Math.Min steps.
            capacity = null;
        }

        if (productionMinimum != 0)
        {
            // In FixedAmountBinaries mode even a positive minimum falls through to the binary
            // formulation, so the binary is relaxed with FABProdMinBin instead.
            if (!subModel.SubOptimal.Contains(SubOptimal.FixedAmountBinaries))
            {
                if (minimum > 0)
                {
                    ConstraintResponse withConstraint = null;

                    // LSE
                    List<BestmixSolverVariable> lseVariables = slackMaterialConstraintsDic == null ? null : productionSolverColumns
                        .Select(x => slackMaterialConstraintsDic.GetValueForKey(x.MaterialConstraint)?.SlackSolverVariables)
                        .Where(x => x != null)
                        .SelectMany(x => x).ToList();

                    // Slack variables of the production columns' material constraints turn this
                    // into an LSE-relaxable constraint.
                    RelaxType lseRelaxType = lseVariables != null && lseVariables.Any() ? RelaxType.LSE : RelaxType.None;

                    // Normal
                    if (!relative && lseRelaxType == RelaxType.None && !entity.HasEvaporationTill)
                    {
                        // An upper limit is known only for a single column with a set Maximum;
                        // otherwise the limit is treated as unbounded.
                        var sumOfMaximaOfVariablesOfProductionColumns = productionSolverColumns.Count == 1
                            ? productionSolverColumns[0].SolverVariable.Maximum ?? double.MaxValue
                            : double.MaxValue;

                        if (capacity != null)
                        {
                            sumOfMaximaOfVariablesOfProductionColumns = Math.Min(sumOfMaximaOfVariablesOfProductionColumns, capacity.Value);
                        }

                        // A single column whose reachable maximum covers the minimum needs no row,
                        // only a lower bound.
                        if (productionSolverColumns.Count == 1 && productionMinimum <= sumOfMaximaOfVariablesOfProductionColumns)
                        {
                            // The bound is only ever raised, so a tighter existing minimum is
                            // kept.
                            if (productionMinimum > productionSolverColumns[0].SolverVariable.Minimum)
                            {
                                subModel.SolverMatrix.SetVariableBound(productionSolverColumns[0].SolverVariable, productionMinimum, productionSolverColumns[0].SolverVariable.Maximum);
                            }
                        }
                        else
                        {
                            withConstraint = AddConstraintToModel<WithConstraint>(subModel, mainEntity, mappedDimensionId, $"{prefix}RC{entity.Id}{name}_Prod",
                                false, productionMinimum, null, 1, 1, true, lseRelaxType, null, null, entity, null, null, productionSolverColumns,
                                ResolveOneFactor, null);
                        }
                    }
                    else
                    {
                        // Relative, LSE or evaporation-till cases use the original minimum. They
                        // weigh the production columns by inverse lower-level evaporation factors
                        // against the non-slack columns weighed by inverse evaporation factors.
                        withConstraint = AddConstraintToModel<WithConstraint>(subModel, mainEntity, mappedDimensionId, $"{prefix}RC{entity.Id}{name}_Prod",
                            false, originalProductionMinimum, null, 1, 1, true, lseRelaxType,
                            null, null, entity, null, null, productionSolverColumns, ResolveInvEvaporationFactorLowerLevels,
                            null, solverColumns.Where(x => !x.IsSlack), ResolveInvEvaporationFactor, false, null);
                    }

                    // Caps the total relaxation of the new constraint by the sum of the LSE slack
                    // variables, so the constraint can only give way as far as the slacks do.
                    if (lseRelaxType != RelaxType.None && withConstraint != null && withConstraint.Relax.Any())
                    {
                        SolverTerm relaxTerm = null;
                        withConstraint.Relax.ForEach(x => SolverTerm.Add(ref relaxTerm, x.Variable));
                        lseVariables.ForEach(x => SolverTerm.Add(ref relaxTerm, -x));
                        AddConstraint(subModel, $"{prefix}RC{entity.Id}{name}_ProdMin_RELAX", relaxTerm <= 0D);
                    }
                    // The binary formulation below is reached only when the direct minimum above
                    // was not applied.
                    return;
                }
            }

            // Sum von Maxima der Variablen dieser Columns
            var tempSum = productionSolverColumns.Sum(x => x.SolverVariable.Maximum ?? productionMinimum);
            
            // Example: column maxima 40 and 30 give 70; with a capacity of 50 the reachable total
            // is 50.
            if (capacity != null)
            {
                tempSum = Math.Min(tempSum, capacity.Value);
            }

            // If the minimum can never be reached, production is disabled outright. Upper bound 0
            // is set in both the model solver and the sub-model matrix instead of adding a binary.
            if (!subModel.SubOptimal.Contains(SubOptimal.FixedAmountBinaries) && productionMinimum > tempSum)
            {
                productionSolverColumns.ForEach(solverColumn =>
                {
                    model.Solver.SetVariableBound(solverColumn.SolverVariable, minimum, 0);
                    subModel.SolverMatrix.SetVariableBound(solverColumn.SolverVariable, minimum, 0);
                });
                return;
            }

            // bigM bounds production when the binary is 1 and is reused by the tolerance narrowing
            // below.
            var bigM = DetermineBigM(model, mainEntity, entity, productionSolverColumns);

            var bin = AddVariable(subModel, $"{prefix}RC{entity.Id}{name}_ProdMin_bin", 0, 1);
            SolverTerm term;

            double variableTerm;
            // A percentual absolute case compares weighted production directly with
            // productionMinimum times bin.
            if (!relative && !model.OptimizeMinPricePerRefNutr && !entity.HasEvaporationTill && entity.IsPercentual)
            {
                variableTerm = 0;
                term = -productionMinimum * bin;
                productionSolverColumns.ForEach(solverColumn =>
                {
                    SolverTerm.Add(ref term, ResolveInvEvaporationFactorLowerLevels(solverColumn, ActualEntity(entity, mainEntity, solverColumn)) * solverColumn.SolverVariable);
                });
            }
            else
            {
                productionMinimum = originalProductionMinimum;
                // The coefficient is at least -1 in magnitude terms, so a tiny bigM times minimum
                // still leaves the binary with a usable coefficient.
                variableTerm = -Math.Max(bigM * productionMinimum, 1);
                term = variableTerm * bin;
                productionSolverColumns.ForEach(solverColumn =>
                {
                    SolverTerm.Add(ref term, ResolveInvEvaporationFactorLowerLevels(solverColumn, ActualEntity(entity, mainEntity, solverColumn)) * solverColumn.SolverVariable);
                });
                // Subtracting minimum times every non-slack column expresses the minimum as a
                // share of the total rather than an absolute amount.
                solverColumns.Where(x => !x.IsSlack).ForEach(solverColumn =>
                {
                    SolverTerm.Add(ref term, - ResolveInvEvaporationFactor(solverColumn, ActualEntity(entity, mainEntity, solverColumn)) * productionMinimum * solverColumn.SolverVariable);
                });
            }

            // In FixedAmountBinaries mode the binary constraint may be relaxed; otherwise it is
            // strict.
            RelaxType relaxType = subModel.SubOptimal.Contains(SubOptimal.FixedAmountBinaries) ? RelaxType.FABProdMinBin : RelaxType.None;
            
            // Binary Constraint
            AddConstraintToModel<WithConstraint>(subModel, mainEntity, entity, mappedDimensionId, prefix + bin.Name + "ProdMin", variableTerm,
                null, productionMinimum, null, relaxType, dontRelaxByFormulaTypedId, getConstraintDetailInfo, domainKeyConstraint, term, null);

            // Production minus bigM times bin must be at most zero, so bin 0 forces all production
            // columns to zero.
            term = -bigM * bin;
            productionSolverColumns.ForEach(solverColumn =>
            {
                SolverTerm.Add(ref term, solverColumn.SolverVariable);
            });

            // Big-M-Constraint
            AddConstraint(subModel, prefix + bin.Name + "ProdMax", term <= 0D);

            // Narrowing is done only after both constraints on bin exist.
            NarrowToleranceOnBinaryVariable(subModel, bin, bigM);

            // The binary is collected only if the model holds a list, since the null-conditional
            // skips a missing one.
            if (subModel.KeepProductionMinimaBinaries)
                model.ProductionMinimaBinaries?.Add(bin);
        }
    }

    /// <summary>
    /// Ties the binary to an auxiliary variable scaled by the big-M value, so the binary cannot
    /// drift from 0 or 1 by more than the solver's tolerance divided by bigM.
    /// </summary>
    private void NarrowToleranceOnBinaryVariable(SolverSubModel subModel, SolverVariable bin, double bigM)
    {
        // Small big-M values are left alone because the extra variable would add little.
        if (bigM > 5)
        {
            bigM = Math.Ceiling(bigM); // Big-M
            // Example: bigM 12.3 is rounded up to 13, so the auxiliary variable ranges over 0 to
            // 13 and the equality forces it to 13 times bin.
            var intVar = AddVariable(subModel, bin.Name + "_int", 0, bigM);
            AddConstraint(subModel, bin.Name + "_int",
                0D <= bigM * bin - intVar <= 0D);
        }
    }
}
