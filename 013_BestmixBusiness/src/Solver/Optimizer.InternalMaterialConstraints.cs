/*
 * Turns an entity's internal material constraints of one subtype into solver restrictions, as
 * sums, pairwise ratios or material-count combinations. Each method walks the entity's constraints
 * whose DomainSubTypeName equals the given type's Name and gives every one an Order counted from
 * 1. It then works out a relaxation type per constraint and hands the built data to
 * CreateMaterialsRestriction or CreateCombConstraint. The methods read the shared fields
 * _referenceExternalConstraintId, _externalConstraintsById and _isRootOptimization. Only the
 * combination method can fail: it sets subModel.Error and returns false, which stops any later
 * constraints from being processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    /// <summary>
    /// Builds one sum restriction per constraint that has a restriction defined, using the
    /// numerator constraints' material ids as the summed set.
    /// </summary>
    private void CreateInternalMaterialSumConstraints(SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity, int? mappedDimensionId, Func<IEnumerable<SolverColumn>, ICanOptimize, HashSet<NorrorelTypedId>, List<SolverColumn>> filterSolverColumns, BestmixInternalMaterialConstraintType internalConstraintType, string prefix, bool relative, SubOptimal subOptimal, RelaxType relaxType, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
    {
        // The relaxType parameter is overwritten inside the loop, so the caller's value is kept
        // here and restored for each constraint.
        RelaxType originalRelaxType = relaxType;
        int order = 0;
        foreach (InternalMaterialConstraint constraint in entity.InternalMaterialConstraints.Where(x => x.DomainSubTypeName == internalConstraintType.Name))
        {
            // Order is set before the restriction check, so constraints that produce no
            // restriction still take a number.
            constraint.Order = ++order;
            if (constraint.HasRestrictionDefined)
            {
                HashSet<NorrorelTypedId> numeratorMaterialTypedIds = new HashSet<NorrorelTypedId>(constraint.Constraints.NumeratorConstraints.Select(x => x.MaterialTypedId));
                // The name combines prefix, entity id, subtype, constraint type and constraint id,
                // which keeps it distinct for each constraint of the entity.
                string name = $"{prefix}RC{entity.Id}Internal{internalConstraintType.Name}{constraint.ConstraintTypeName}{constraint.Id}";

                List<SolverColumn> columns = solverColumns;
                // Amount-concentrate constraints only see concentrate columns, and the same
                // narrowed list is passed as both column arguments below.
                if (constraint.IsAmountConcentrate)
                {
                    columns = columns.Where(x => x.IsConcentrate).ToList();
                }

                HashSet<NorrorelTypedId> externalMaterialTypedIds = null;
                // External material ids are gathered only for external-sum constraints when a
                // reference external constraint is set; otherwise null is passed. The dictionary
                // indexer throws if that id has no entry.
                if (constraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountExternalSum.Name && _referenceExternalConstraintId.HasValue)
                {
                    ExternalConstraint externalConstraint = _externalConstraintsById[_referenceExternalConstraintId.Value];
                    externalMaterialTypedIds = new HashSet<NorrorelTypedId>(columns.Join(externalConstraint.Constraints.NumeratorConstraints, x => x.MaterialTypedIdGroup.Id, y => y.Id, (x, y) => x.MaterialTypedIdGroup));
                }

                relaxType = originalRelaxType;
                // Relaxation survives only when sub-optimal mode includes RelaxationBased and the
                // constraint reports non-empty detail info.
                if (relaxType != default && (!subOptimal.Contains(SubOptimal.RelaxationBased) || constraint.GetConstraintDetailInfo() == ""))
                {
                    relaxType = default;
                }

                // Absolute constraints get no evaporation resolver (null); all others are
                // corrected by the inverse evaporation factor of lower levels.
                Func<SolverColumn, ICanOptimize, string, string, object, double> evaporationResolver = constraint.ConstraintType.IsAbsoluteConstraint() ? null : ResolveInvEvaporationFactorLowerLevels;

                CreateMaterialsRestriction<InternalMaterialWithConstraint, InternalMaterialConstraint>(subModel, columns, columns, mainEntity, entity, mappedDimensionId, filterSolverColumns, relative, relaxType, dontRelaxByFormulaTypedId, true, constraint, null, null, name, false, numeratorMaterialTypedIds, ResolveInternalMaterialConstraintFactorWithInvEvaporationFactorLowerLevels, ResolveInternalMaterialConstraintWithNutrientFactor, externalMaterialTypedIds, evaporationResolver, null, false);
            }
        }
    }

    /// <summary>
    /// For each used constraint with at least two positive-factor materials, pins the ratio between
    /// the first material that has columns and each later material that has columns.
    /// </summary>
    private void CreateInternalMaterialRatioConstraints(SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity, int? mappedDimensionId, Func<IEnumerable<SolverColumn>, ICanOptimize, HashSet<NorrorelTypedId>, List<SolverColumn>> filterSolverColumns, BestmixInternalMaterialConstraintType internalConstraintType, string prefix, bool relative, SubOptimal subOptimal, RelaxType relaxType, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
    {
        bool hasAbsoluteCompositionOrEvaporation = entity.HasAbsoluteComposition || entity.HasEvaporationTill;
        RelaxType originalRelaxType = relaxType;
        int order = 0;
        foreach (InternalMaterialConstraint constraint in entity.InternalMaterialConstraints.Where(x => x.DomainSubTypeName == internalConstraintType.Name))
        {
            constraint.Order = ++order;
            if (!constraint.Use)
            {
                continue;
            }

            // Materials with a zero or negative factor cannot take part in a ratio, and fewer than
            // two remaining leaves no pair.
            List<ExtraConstraintValue> numeratorConstraints = constraint.Constraints.NumeratorConstraints.Where(x => x.Factor > 0).ToList();
            if (numeratorConstraints.Count < 2)
            {
                continue;
            }

            List<SolverColumn> firstColumns = null;
            int firstIndex = -1;
            // Finds the first material with matching columns, stopping at the second-to-last index
            // so a later partner can still exist. With 3 materials, indices 0 and then 1 are
            // tried, never 2.
            do
            {
                firstIndex++;
                firstColumns = filterSolverColumns(solverColumns.Where(x => x.IsConcentrate == numeratorConstraints[firstIndex].IsConcentrate), entity, new HashSet<NorrorelTypedId>() { numeratorConstraints[firstIndex].MaterialTypedId });
            }
            while (!firstColumns.Any() && firstIndex < numeratorConstraints.Count - 2);

            // The loop can end on an index that still has no columns, so this check is needed
            // before pairing.
            if (!firstColumns.Any())
            {
                continue;
            }

            // The clone takes edits to limits and to Minimum/Maximum, so the source constraint is
            // left unchanged. One clone serves every pair, and its bounds are rewritten on each
            // pass.
            InternalMaterialConstraint ratioConstraint = NorrorelCloner.Clone(constraint);
            ratioConstraint.LowerLimit = ratioConstraint.UpperLimit = null;

            for (int secondIndex = firstIndex + 1; secondIndex < numeratorConstraints.Count; secondIndex++)
            {
                List<SolverColumn> secondColumns = filterSolverColumns(solverColumns.Where(x => x.IsConcentrate == numeratorConstraints[secondIndex].IsConcentrate), entity, new HashSet<NorrorelTypedId>() { numeratorConstraints[secondIndex].MaterialTypedId });
                if (!secondColumns.Any())
                {
                    continue;
                }

                // The _secondIndex suffix keeps names distinct for each pair built from the same
                // constraint.
                string name = $"{prefix}RC{entity.Id}Internal{internalConstraintType.Name}{constraint.ConstraintTypeName}{constraint.Id}_{secondIndex}";
                // Minimum and maximum both equal the factor ratio. For example, factors 3 and 1.5
                // give 2.
                ratioConstraint.Minimum = ratioConstraint.Maximum = numeratorConstraints[firstIndex].Factor / numeratorConstraints[secondIndex].Factor;

                relaxType = originalRelaxType;
                if (relaxType != default && (!subOptimal.Contains(SubOptimal.RelaxationBased) || constraint.GetConstraintDetailInfo() == ""))
                {
                    relaxType = default;
                }

                // The consolidated flag is passed for both sides of the ratio.
                bool isConsolidated = BestmixInternalMaterialConstraintType.IsConsolidated(constraint.ExtraConstraintType);
                CreateMaterialsRestriction<InternalMaterialWithConstraint, InternalMaterialConstraint>(subModel, solverColumns, mainEntity, entity, mappedDimensionId, relative, relaxType, dontRelaxByFormulaTypedId, hasAbsoluteCompositionOrEvaporation, ratioConstraint, null, null, name, false, firstColumns, ResolveInvEvaporationFactorLowerLevels, ResolveNutrientValueFactor, secondColumns, ResolveInvEvaporationFactorLowerLevels, ResolveNutrientValueFactor, isConsolidated, isConsolidated);
            }
        }
    }

    /// <summary>
    /// Builds count-of-materials combination constraints. It returns false on the first constraint
    /// that mixes concentrate and non-concentrate materials, and true otherwise.
    /// </summary>
    private bool CreateInternalMaterialCombConstraints(SolverModel model, SolverSubModel subModel, int? mappedDimensionId, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity, Func<IEnumerable<SolverColumn>, ICanOptimize, HashSet<NorrorelTypedId>, List<SolverColumn>> filterSolverColumns, BestmixInternalMaterialConstraintType internalConstraintType, string prefix, SubOptimal subOptimal, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
    {
        int order = 0;
        foreach (InternalMaterialConstraint constraint in entity.InternalMaterialConstraints.Where(x => x.DomainSubTypeName == internalConstraintType.Name))
        {
            constraint.Order = ++order;
            if (!constraint.HasConstraintDefined)
            {
                continue;
            }

            // Only materials with a factor above 0.1 count as members of the combination.
            List<(int Id, string MaterialTypeName, bool IsConcentrate)> materials = constraint.Constraints.NumeratorConstraints
                .Where(x => x.Factor > 0.1)
                .Select(x => (x.Id, x.MaterialTypeName, x.IsConcentrate))
                .ToList();

            // The early return leaves later constraints without an Order and without a combination
            // constraint.
            if (materials.Any(x => !x.IsConcentrate) && materials.Any(x => x.IsConcentrate))
            {
                subModel.Error = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMainCombConcentrateNonConcentrate);
                return false;
            }

            // Root optimization reads the root limits instead of the normal ones.
            double? minimum = _isRootOptimization ? constraint.RootMinimum : constraint.Minimum;
            // Adding 0.1 before truncating absorbs small float errors. For example, 2.95 becomes
            // 3, 2.0 stays 2 and 2.85 becomes 2.
            int? minimumCount = minimum.HasValue ? (int)(minimum.Value + 0.1) : null;

            double? maximum = _isRootOptimization ? constraint.RootMaximum : constraint.Maximum;
            int? maximumCount = maximum.HasValue ? (int)(maximum.Value + 0.1) : null;

            // Comb constraints use a fixed relaxation set rather than a caller-supplied one, under
            // the same RelaxationBased and detail-info condition.
            RelaxType relaxType = RelaxType.MaterialMinimum | RelaxType.MaterialMaximum | RelaxType.Sum;
            if (!subOptimal.Contains(SubOptimal.RelaxationBased) || constraint.GetConstraintDetailInfo() == "")
            {
                relaxType = default;
            }

            // The detail-info method is passed as a delegate. The bool after the name is true for
            // every subtype except MainComb.
            CreateCombConstraint(model, subModel, mappedDimensionId, solverColumns, solverColumns, FilterSolverColumnsOnGroupOnMain, mainEntity, entity, materials, true, minimumCount, maximumCount, prefix, "Main", $"RC{entity.Id}Comb{constraint.Id}", internalConstraintType != BestmixInternalMaterialConstraintType.MainComb, relaxType, dontRelaxByFormulaTypedId, constraint.GetConstraintDetailInfo, constraint.DomainKey);
        }

        return true;
    }
}
