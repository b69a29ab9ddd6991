/*
 * Builds the declaration constraints for one entity in a solver sub-model, working through each of
 * its declaration constraint sets in turn. For every set it first copies participation factors
 * from each root declaration key onto the solver columns whose key extends that root. It then adds
 * rehydrated min/max rows, non-water min/max rows and priority rows. Errors are reported by
 * setting subModel.Error instead of throwing, and processing stops at the first one. The
 * participation dictionaries of the constraints are changed in place, so later steps see the
 * expanded keys.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Optimization.Solvers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Solver
{
    public sealed partial class Optimizer
    {
        #region 09_DeclarationConstraints

        /// <summary>
        /// The sub-model and the constraints' participation dictionaries are shared state here. The
        /// three Create calls run in a fixed order per set, and each is followed by an error check
        /// so no further rows are added once one fails.
        /// </summary>
        private void CreateDeclarationConstraints(
            SolverModel model,
            SolverSubModel subModel,
            int? mappedDimensionId,
            ICanOptimize mainEntity,
            List<SolverColumn> solverColumns,
            double toleranceOnTotal,
            string prefix,
            SubOptimal subOptimal,
            Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId
        )
        {
            // Without constraint sets nothing is added and subModel.Error is left untouched.
            if (mainEntity.DeclarationConstraintSets == null)
            {
                return;
            }

            // Counts only sets that reach constraint creation, because empty sets are skipped
            // before the increment.
            var numDeclarationConstraintSets = 0;
            foreach (var declarationConstraintSet in mainEntity.DeclarationConstraintSets)
            {
                var declarationConstraints = declarationConstraintSet.DeclarationConstraints;
                if (declarationConstraints == null || !declarationConstraints.Any())
                {
                    continue;
                }

                foreach (var declarationConstraint in declarationConstraints)
                {
                    // The ToList snapshot is needed because the loop writes new keys into the same
                    // dictionary, and changing a Dictionary while enumerating it would throw.
                    // Example: entry "A" with value 0.8 and columns "A|1" and "A|2" gives both
                    // column keys the value 0.8, overwriting any value they already had.
                    foreach (var entry in declarationConstraint.MaterialsParticipationNonRehydrated.ToList())
                    {
                        // The trailing '|' limits matches to true children of the root, so key "A"
                        // matches "A|1" but not "AB|1".
                        var valuesToAssignToOtherMaterialsWithSameDeclarationRoot = entry.Key + '|';
                        foreach (var materialInSolver in solverColumns.Where(x => x.DeclarationKey.StartsWith(valuesToAssignToOtherMaterialsWithSameDeclarationRoot)))
                        {
                            declarationConstraint.MaterialsParticipationNonRehydrated[materialInSolver.DeclarationKey] =  entry.Value;
                        }
                    }

                    // Same root-to-child expansion for the rehydrated participation factors.
                    foreach (var entry in declarationConstraint.MaterialsParticipationRehydrated.ToList())
                    {
                        var valuesToAssignToOtherMaterialsWithSameDeclarationRoot = entry.Key + '|';
                        foreach (var materialInSolver in solverColumns.Where(x => x.DeclarationKey.StartsWith(valuesToAssignToOtherMaterialsWithSameDeclarationRoot)))
                        {
                            declarationConstraint.MaterialsParticipationRehydrated[materialInSolver.DeclarationKey] = entry.Value;
                        }
                    }

                    // Same expansion again for the hydrate correction factors, which the water row
                    // in the rehydrated method subtracts.
                    foreach (var entry in declarationConstraint.MaterialsParticipationHydrateCorrection.ToList())
                    {
                        var valuesToAssignToOtherMaterialsWithSameDeclarationRoot = entry.Key + '|';
                        foreach (var materialInSolver in solverColumns.Where(x => x.DeclarationKey.StartsWith(valuesToAssignToOtherMaterialsWithSameDeclarationRoot)))
                        {
                            declarationConstraint.MaterialsParticipationHydrateCorrection[materialInSolver.DeclarationKey] = entry.Value;
                        }
                    }
                }

                var prefixNum = "";
                // The first non-empty set gets no postfix, the second "_2", the third "_3", which
                // keeps constraint names unique across sets.
                if (++numDeclarationConstraintSets > 1)
                {
                    prefixNum = $"_{numDeclarationConstraintSets}";
                }
                // The QUID rule is matched by its name string, and this flag switches on the water
                // row and the evaporation check in both min/max methods.
                var rehydratedWeightOverTotalRehydratedWeight = declarationConstraintSet.QuidRule == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name;
                CreateDeclarationRehydratedMinMaxConstraints(subModel, mainEntity, mappedDimensionId, solverColumns, prefix, prefixNum, declarationConstraints, subOptimal, dontRelaxByFormulaTypedId, rehydratedWeightOverTotalRehydratedWeight);
                if (subModel.Error != null)
                {
                    return;
                }

                CreateDeclarationNonRehydratedMinMaxConstraints(subModel, mainEntity, mappedDimensionId, solverColumns, prefix, prefixNum, declarationConstraints, subOptimal, dontRelaxByFormulaTypedId, rehydratedWeightOverTotalRehydratedWeight);
                if (subModel.Error != null)
                {
                    return;
                }

                // Priority rows also receive the total tolerance and the set's extra
                // ingredient-detail constraints, unlike the min/max rows.
                CreateDeclarationPriorityConstraints(model, subModel, mainEntity, mappedDimensionId, solverColumns, toleranceOnTotal, prefix, prefixNum, declarationConstraints, declarationConstraintSet.LabelingListOfIngredientDetailExtraConstraints, subOptimal, dontRelaxByFormulaTypedId);
                if (subModel.Error != null)
                {
                    return;
                }
            }
        }

        private void CreateDeclarationRehydratedMinMaxConstraints(
            SolverSubModel subModel,
            ICanOptimize mainEntity,
            int? mappedDimensionId,
            List<SolverColumn> solverColumns,
            string prefix,
            string postfix,
            List<DeclarationConstraint> declarationConstraints,
            SubOptimal subOptimal,
            Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId,
            bool rehydratedWeightOverTotalRehydratedWeight
            )
        {
            // Only non-water constraints with at least one bound get a row; water constraints
            // serve only in the water balance below.
            var minMaxRehydrated = declarationConstraints.Where(x => !x.Water && (x.Minimum != null || x.Maximum != null)).ToList();
            if (minMaxRehydrated.Any())
            {
                // Despite its name, this list holds every participating constraint, water ones
                // included, and is used for the hydrate correction term.
                var participatesInAmountRehydratedWithoutWater = declarationConstraints.Where(x => x.ParticipatesInAmountRehydrated).ToList();
                var participatesInAmountRehydratedWithWater = declarationConstraints.Where(x => x.ParticipatesInAmountRehydrated && x.Water).ToList();

                // Adds one row requiring water to cover the hydrate correction. Example: line
                // factor 1, water participation 0.5 and correction 0.3 give coefficient 0.5 − 0.3
                // = 0.2 for that column.
                if (rehydratedWeightOverTotalRehydratedWeight)
                {
                    SolverTerm sum = null;
                    foreach (var solverColumn in solverColumns)
                    {
                        var line = ResolveInvEvaporationFactor(solverColumn, mainEntity);
                        var factor = participatesInAmountRehydratedWithWater.Sum(x => x.MaterialsParticipationRehydrated.GetValueForKey(solverColumn.DeclarationKey));
                        // Zero factors are skipped so columns without participation add no term to
                        // the row.
                        if (factor != 0)
                        {
                            SolverTerm.Add(ref sum, factor * line * solverColumn.SolverVariable);
                        }

                        factor = participatesInAmountRehydratedWithoutWater.Sum(x => x.MaterialsParticipationHydrateCorrection.GetValueForKey(solverColumn.DeclarationKey));
                        if (factor != 0)
                        {
                            SolverTerm.Add(ref sum, -factor * line * solverColumn.SolverVariable);
                        }
                    }

                    // The row is added once per set, before the per-constraint rows, and uses the
                    // set postfix for uniqueness.
                    subModel.SolverMatrix.AddConstraint($"{prefix}RC{mainEntity.Id}WaterAboveRehydrated{postfix}", sum >= 0);
                }

                // With sensitivity optimization these rows may be relaxed both ways, while the
                // non-water rows below use RelaxUp.
                var optimizeSensitivity = subOptimal.Contains(SubOptimal.OptimizeSensitivity) ? RelaxType.Relax : RelaxType.None;

                foreach (var declarationConstraint in minMaxRehydrated)
                {
                    if (rehydratedWeightOverTotalRehydratedWeight)
                    {
                        // Under this QUID rule, any non-product include that is not fixed and has
                        // an evaporation-till setting makes the whole optimization fail with an
                        // error.
                        if (mainEntity.Includes.Any(x => !x.IsProduct && !IsFixed(mainEntity, x.GetTypedId()) && x.HasEvaporationTill))
                        {
                            subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeDeclarationConstraintsAndIncludeEvaporationTill);
                            return;
                        }
                    }

                    var recalculateToHundred = declarationConstraint.RecalculateToHundred;
                    var indexByMaterial = solverColumns.AsEnumerable();
                    var recalculateToHundredKey = declarationConstraint.RecalculateToHundredKey;
                    // A recalculate-to-hundred key is rejected outright, so past this point the
                    // key is always null.
                    if (recalculateToHundredKey != null)
                    {
                        subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeRecalculateToHundredNotSupported);
                        return;
                    }

                    // The Join runs lazily over the expanded keys, giving the non-slack columns
                    // whose declaration key has a rehydrated participation entry.
                    var computationalColumns = solverColumns.Where(x => !x.IsSlack).Join(declarationConstraint.MaterialsParticipationRehydrated.Keys, x => x.DeclarationKey, x => x, (x, _) => x);
                    // Because the key is known to be null, the denominator depends only on
                    // RecalculateToHundred: false selects the absolute rehydrated denominator and
                    // true selects the relative without-water one.
                    AddConstraintToModel<WithConstraint>(subModel, mainEntity, mappedDimensionId,
                        $"{prefix}RC{mainEntity.Id}Declaration{declarationConstraint.DomainKey}{postfix}",
                        false, declarationConstraint.Minimum, declarationConstraint.Maximum, 1.0, 1.0, true, optimizeSensitivity, dontRelaxByFormulaTypedId, declarationConstraint.GetConstraintDetailInfo, mainEntity, declarationConstraint.DomainKey, null, computationalColumns, ResolveDeclarationRehydratedFactor, null,
                        indexByMaterial, !recalculateToHundred && recalculateToHundredKey == null ? ResolveDenominatorDeclarationRehydratedFactorAbsolute : ResolveDenominatorDeclarationRehydratedFactorWithoutWaterRelative,
                        false, null, null, null, false, false, declarationConstraints
                    );
                }
            }
        }

        /// <summary>
        /// Adds rows bounding each constraint's non-water share, using NonWaterMinimum and
        /// NonWaterMaximum instead of the rehydrated bounds.
        /// </summary>
        private void CreateDeclarationNonRehydratedMinMaxConstraints(
            SolverSubModel subModel,
            ICanOptimize mainEntity,
            int? mappedDimensionId,
            List<SolverColumn> solverColumns,
            string prefix,
            string postfix,
            List<DeclarationConstraint> declarationConstraints,
            SubOptimal subOptimal,
            Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId,
            bool rehydratedWeightOverTotalRehydratedWeight
            )
        {
            var optimizeSensitivity = subOptimal.Contains(SubOptimal.OptimizeSensitivity) ? RelaxType.RelaxUp : RelaxType.None;

            // Only non-water constraints with a non-water bound take part here, and they get no
            // separate water balance row.
            foreach (var declarationConstraint in declarationConstraints.Where(x => !x.Water && (x.NonWaterMinimum != null || x.NonWaterMaximum != null)))
            {
                // Checked before the QUID rule check, so an unsupported key is reported first.
                if (declarationConstraint.RecalculateToHundredKey != null)
                {
                    subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeRecalculateToHundredNotSupported);
                    return;
                }

                if (rehydratedWeightOverTotalRehydratedWeight)
                {
                    if (mainEntity.Includes.Any(x => !x.IsProduct && !IsFixed(mainEntity, x.GetTypedId()) && x.HasEvaporationTill))
                    {
                        subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeDeclarationConstraintsAndIncludeEvaporationTill);
                        return;
                    }
                }

                // Columns are selected by the rehydrated participation keys even though the factor
                // resolver passed below is the non-rehydrated one.
                var computationalColumns = solverColumns.Where(x => !x.IsSlack).Join(declarationConstraint.MaterialsParticipationRehydrated.Keys, x => x.DeclarationKey, x => x, (x, _) => x);
                // The "NonWater" suffix keeps this row's name apart from the rehydrated row for
                // the same domain key, and the denominator is always the relative without-water
                // one over all columns.
                AddConstraintToModel<WithConstraint>(subModel, mainEntity, mappedDimensionId,
                    $"{prefix}RC{mainEntity.Id}Declaration{declarationConstraint.DomainKey}{postfix}NonWater",
                    false, declarationConstraint.NonWaterMinimum, declarationConstraint.NonWaterMaximum, 1.0, 1.0, true, optimizeSensitivity, dontRelaxByFormulaTypedId, declarationConstraint.GetConstraintDetailInfo, mainEntity, declarationConstraint.DomainKey, null, computationalColumns, ResolveDeclarationNonRehydratedFactor, null,
                    solverColumns, ResolveDenominatorDeclarationNonRehydratedFactorWithoutWaterRelative,
                    false, null, null, null, false, false, declarationConstraints
                );
            }
        }
        #endregion
    }
}
