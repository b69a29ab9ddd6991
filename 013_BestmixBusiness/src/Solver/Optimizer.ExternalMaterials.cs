/*
 * Turns an entity's external material constraints into solver restrictions, split by the subtype
 * of the shared definition: Sum, Ratio and Comb. Each builder re-filters the entity's
 * ExternalMaterialConstraints to those with a restriction and looks up the definition in
 * _externalConstraintsById by the constraint's Id. It then hands columns, bounds, relax type and a
 * constraint name to CreateMaterialsRestriction or CreateCombConstraint. Relaxation is possible
 * only under the DealerSelection sub-optimal mode, and each subtype maps to its own sub-model
 * level. FilterSolverColumnsOnGroupOnMain picks out the columns of one material of an entity,
 * either by the column's own entity id or by its entity tree.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Solver;
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
{
    /// <summary>
    /// Returns the columns that belong to the given material under the given entity. The material
    /// tuple carries the material id, its domain type name and whether it is the concentrate.
    /// </summary>
    private List<SolverColumn> FilterSolverColumnsOnGroupOnMain(IEnumerable<SolverColumn> solverColumns, ICanOptimize entity, (int materialId, string materialTypeName, bool isConcentrate) material)
    {
        var entityTypedId = entity.GetTypedId();

        // Ingredients, lots and entities without includes have no level below the entity, so
        // columns are matched by their own EntityTypedId and the group filter does the rest.
        if (material.materialTypeName is nameof(BestmixDomainType.Ingredient) or nameof(BestmixDomainType.Lot) || !entity.Includes.Any())
        {
            // When formulating as concentrate, columns of the first concentrate include are also
            // accepted. Otherwise this is null.
            var entityTypedIdConcentrate = entity.FormulateAsConcentrate ? entity.Includes.FirstOrDefault(x => x.IsConcentrate)?.GetTypedId() : null;
            return FilterSolverColumnsOnGroup(solverColumns.Where(x => x.EntityTypedId == entityTypedId || x.EntityTypedId == entityTypedIdConcentrate), entity, material);
        }
        else
        {
            // Included materials are matched structurally: only columns with the same concentrate
            // flag as the material are kept, and the level directly below the entity in each
            // column's tree must be the material itself.
            return solverColumns.Where(x => x.IsConcentrate == material.isConcentrate)
                .Where(x =>
                {
                    // Walks the tree to the entity's node and takes the node after it. For a tree
                    // [root, entity, M, ingredient] this yields M's typed id. If the entity is
                    // absent or last, the result is null.
                    var materialTypedId = x.EntityIdTree
                        .SkipWhile(y => y.Item2 != entityTypedId)
                        .Skip(1)
                        .FirstOrDefault()
                        ?.Item2;

                    // A null typed id drops the column. Otherwise both the numeric id and the
                    // domain type name must match, because ids are only unique per type.
                    return materialTypedId != null && materialTypedId.Id == material.materialId && materialTypedId.DomainTypeName == material.materialTypeName;
                })
                .ToList();
        }
    }

    /// <summary>
    /// Builds one restriction per Sum-type external constraint of the entity. Swing bounds replace
    /// the defined bounds where a matching swing override exists. Swing overrides with no matching
    /// entity constraint become extra, non-relaxable restrictions.
    /// </summary>
    private void CreateExternalMaterialSumConstraints(SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity,
        bool applySwingConstraints, SwingDeviations swingDeviations, int? mappedDimensionId, string prefix, bool relative,
        SubOptimal subOptimal, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
    {
        // Sum restrictions may be relaxed only at sub-model level 0, and only when dealer
        // selection is part of the sub-optimal mode.
        var relaxType = subOptimal.Contains(SubOptimal.DealerSelection) ? RelaxType.SubModel0 : RelaxType.NoRelax;
        var externalConstraints = entity.ExternalMaterialConstraints.Where(_hasMinMaxLowerUpperLimit.HasRestriction).ToList();

        // Swing overrides apply only to the main entity and only when swing is enabled. The
        // dictionary is keyed by external constraint id.
        var swingExternalMaterialConstraintByExternalConstraintId = entity == mainEntity && applySwingConstraints ? entity.SwingConstraints?.ExternalMaterialConstraints
            ?.ToDictionary(x => x.ExternalConstraintId) : null;

        // True only when amounts are absolute: not a relative run, a percentual entity, and no
        // evaporation. Absolute constraints take swing bounds only in this case.
        var isAmountAbsolute = !relative && entity.IsPercentual && !entity.HasEvaporationTill;

        foreach (var constraint in externalConstraints)
        {
            // Non-Sum subtypes are skipped here and handled by the Ratio and Comb builders below.
            var externalConstraint = _externalConstraintsById[constraint.Id];

            if (externalConstraint.DomainSubTypeName == nameof(BestmixExternalMaterialConstraintType.Sum))
            {
                var filterredSolverColumns = solverColumns;

                // A concentrate-amount constraint restricts only concentrate columns. The full
                // column list is still passed along as the basis.
                if (constraint.IsAmountConcentrate)
                {
                    filterredSolverColumns = filterredSolverColumns.Where(x => x.IsConcentrate).ToList();
                }

                double? swingMinimum = null;
                double? swingMaximum = null;

                // Swing bounds apply only to AmountMain constraints, or to Absolute constraints
                // when amounts are absolute.
                if (swingExternalMaterialConstraintByExternalConstraintId != null &&
                    (constraint.ConstraintTypeName == nameof(BestmixFormulaExtraMaterialConstraintType.AmountMain) ||
                     (constraint.ConstraintTypeName == nameof(BestmixFormulaExtraMaterialConstraintType.Absolute) && isAmountAbsolute)))
                {
                    var swingExternalMaterialConstraint = swingExternalMaterialConstraintByExternalConstraintId.GetValueForKey(constraint.Id);

                    if (swingExternalMaterialConstraint != null)
                    {
                        swingMinimum = swingExternalMaterialConstraint.Minimum;
                        swingMaximum = swingExternalMaterialConstraint.Maximum;
                        // Consumed overrides are removed so the loop after this one only sees
                        // swing constraints that the entity does not define itself.
                        swingExternalMaterialConstraintByExternalConstraintId.Remove(swingExternalMaterialConstraint.ExternalConstraintId);
                    }
                }

                // Processing external constraints as defined
                CreateSumConstraint(externalConstraint, constraint, filterredSolverColumns, swingMinimum, swingMaximum);
            }
        }

        if (swingExternalMaterialConstraintByExternalConstraintId != null)
        {
            // Iterates over a copy because entries are removed from the dictionary inside the
            // loop.
            foreach (var item in swingExternalMaterialConstraintByExternalConstraintId.ToList())
            {
                var externalConstraint = _externalConstraintsById[item.Key];

                if (externalConstraint.DomainSubTypeName == nameof(BestmixExternalMaterialConstraintType.Sum))
                {
                    // A stand-alone swing override gets a synthetic entity constraint carrying
                    // only the id and a type that follows isAmountAbsolute. It is applied to all
                    // columns.
                    var externalMaterialConstraint = new ExternalMaterialConstraint()
                    {
                        Id = item.Key,
                        ConstraintTypeName = isAmountAbsolute ? nameof(BestmixFormulaExtraMaterialConstraintType.Absolute) : nameof(BestmixFormulaExtraMaterialConstraintType.AmountMain)
                    };

                    CreateSumConstraint(externalConstraint, externalMaterialConstraint, solverColumns, item.Value.Minimum, item.Value.Maximum, isSwingConstraint: true);
                    swingExternalMaterialConstraintByExternalConstraintId.Remove(item.Key);
                }
            }
        }

        // Shares the arguments captured from the enclosing method. The name is built from entity
        // id, constraint type and id, e.g. entity 7, AmountMain, constraint 12 gives
        // RC7ExternalSumAmountMain12. Only numerator materials are passed, so a sum has no
        // denominator.
        void CreateSumConstraint(ExternalConstraint externalConstraint, ExternalMaterialConstraint externalMaterialConstraint, List<SolverColumn> filterredSolverColumns, double? swingMinimum, double? swingMaximum, bool isSwingConstraint = false)
        {
            // A swing bound takes the place of the constraint's own bound; a swing-only constraint
            // has no bounds of its own and is never relaxed.
            this.CreateMaterialsRestriction<ExternalMaterialWithConstraint, ExternalMaterialConstraint>(subModel, solverColumns, filterredSolverColumns, mainEntity, entity, mappedDimensionId, FilterSolverColumnsOnGroup,
                relative,
                isSwingConstraint ? RelaxType.NoRelax : relaxType,
                dontRelaxByFormulaTypedId,
                true,
                externalMaterialConstraint,
                swingMinimum,
                swingMaximum,
                $"RC{entity.Id}ExternalSum{externalMaterialConstraint.ConstraintTypeName}{externalMaterialConstraint.Id}",
                isSwingConstraint,
                new HashSet<NorrorelTypedId>(externalConstraint.Constraints.NumeratorConstraints.Select(x => x.MaterialTypedId)),
                ResolveExternalMaterialConstraintFactorNumeratorWithInvEvaporationFactorLowerLevels,
                ResolveExternalMaterialConstraintWithNutrientFactorNumerator);
        }
    }

    /// <summary>
    /// Builds one restriction per Ratio-type external constraint, with both numerator and
    /// denominator material sets and their factor resolvers. Unlike Sum, no swing overrides are
    /// applied and the constraint name carries the caller's prefix.
    /// </summary>
    private void CreateExternalMaterialRatioConstraints(SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity,
                                                               int? mappedDimensionId, string prefix, bool relative, SubOptimal subOptimal, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
    {
        var relaxTypeSubModel01 = subOptimal.Contains(SubOptimal.DealerSelection) ? RelaxType.SubModel1 : RelaxType.NoRelax;
        var externalConstraints = entity.ExternalMaterialConstraints.Where(_hasMinMaxLowerUpperLimit.HasRestriction).ToList();

        foreach (var constraint in externalConstraints)
        {
            var externalConstraint = _externalConstraintsById[constraint.Id];

            if (externalConstraint.DomainSubTypeName == nameof(BestmixExternalMaterialConstraintType.Ratio))
            {
                var numeratorMaterialTypedIds = new HashSet<NorrorelTypedId>(externalConstraint.Constraints.NumeratorConstraints.Select(x => x.MaterialTypedId));
                var denominatorMaterialTypedIds = new HashSet<NorrorelTypedId>(externalConstraint.Constraints.DenominatorConstraints.Select(x => x.MaterialTypedId));

                var prefixConstraintName = $"{prefix}RC{entity.Id}ExternalRatio{constraint.ConstraintTypeName}{constraint.Id}";

                var relaxType = relaxTypeSubModel01;
                // Relaxation at sub-model level 1 is kept only under dealer selection and only
                // when the constraint has non-empty detail info. In every other case the ratio is
                // enforced strictly.
                if (relaxType != RelaxType.NoRelax && (!subOptimal.Contains(SubOptimal.DealerSelection) || constraint.GetConstraintDetailInfo() == ""))
                {
                    relaxType = RelaxType.NoRelax;
                }

                // The same full column list is passed as both the basis and the filtered columns.
                // The trailing true marks this call as the ratio form with a denominator.
                CreateMaterialsRestriction<ExternalMaterialWithConstraint, ExternalMaterialConstraint>(subModel, solverColumns, solverColumns, mainEntity, entity, mappedDimensionId, FilterSolverColumnsOnGroup, relative,
                    relaxType, dontRelaxByFormulaTypedId, true, constraint, default, default, prefixConstraintName, false,
                    numeratorMaterialTypedIds, ResolveExternalMaterialConstraintFactorNumeratorWithInvEvaporationFactorLowerLevels, ResolveExternalMaterialConstraintWithNutrientFactorNumerator,
                    denominatorMaterialTypedIds, ResolveExternalMaterialConstraintFactorDenominatorWithInvEvaporationFactorLowerLevels, ResolveExternalMaterialConstraintWithNutrientFactorDenominator, true);

            }
        }
    }

    /// <summary>
    /// Builds one comb restriction per Comb-type external constraint, using concentrate-independent
    /// column grouping.
    /// </summary>
    private bool CreateExternalMaterialCombConstraints(SolverModel model, SolverSubModel subModel, int? mappedDimensionId, List<SolverColumn> solverColumns,
        ICanOptimize mainEntity, ICanOptimize entity, string prefix, SubOptimal subOptimal, Dictionary<NorrorelTypedId, HashSet<(RelaxType, string)>> dontRelaxByFormulaTypedId)
    {
        var externalConstraints = entity.ExternalMaterialConstraints.Where(_hasMinMaxLowerUpperLimit.HasRestriction).ToList();
        var relaxTypeSubModel2 = subOptimal.Contains(SubOptimal.DealerSelection) ? RelaxType.SubModel2 : RelaxType.NoRelax;

        foreach (var constraint in externalConstraints)
        {
            var externalConstraint = _externalConstraintsById[constraint.Id];

            if (externalConstraint.DomainSubTypeName == nameof(BestmixExternalMaterialConstraintType.Comb))
            {
                // Only numerator materials with a factor above 0.1 take part. Each is reduced to
                // an (id, type name, concentrate) tuple instead of a typed id.
                var numeratorMaterialTypedIds = externalConstraint.Constraints.NumeratorConstraints
                    .Where(x => x.Factor > 0.1)
                    .Select(x => (x.Id, x.MaterialTypeName, x.IsConcentrate))
                    .ToList();
                // Bounds are whole numbers. Adding 0.1 before the truncating cast absorbs floating
                // error, so 2.95 becomes 3 and 1.999 becomes 2, while 2.5 becomes 2. A null bound
                // stays null. Root optimizations use the root bounds.
                var lowerLimit = (int?)((_isRootOptimization ? constraint.RootMinimum : constraint.Minimum) + 0.1);
                var upperLimit = (int?)((_isRootOptimization ? constraint.RootMaximum : constraint.Maximum) + 0.1);

                var relaxType = relaxTypeSubModel2;
                if (relaxType != RelaxType.NoRelax)
                {
                    // Mirrors the Ratio rule: relaxation at sub-model level 2 requires dealer
                    // selection and non-empty detail info.
                    if (!subOptimal.Contains(SubOptimal.DealerSelection) || constraint.GetConstraintDetailInfo() == "")
                    {
                        relaxType = RelaxType.NoRelax;
                    }
                }

                // The detail info is passed as a delegate, so it is only evaluated if the callee
                // asks for it.
                CreateCombConstraint(model, subModel, mappedDimensionId, solverColumns, solverColumns, FilterSolverColumnsOnGroupConcentrateIndependent,
                    mainEntity, entity, numeratorMaterialTypedIds, false,
                    lowerLimit, upperLimit, prefix, "", $"RC{entity.Id}ExternalComb{constraint.Id}", true,
                    relaxType, dontRelaxByFormulaTypedId, () => constraint.GetConstraintDetailInfo(), constraint.DomainKey);
            }
        }

        // No path in this method reports failure; the result is true whenever it returns.
        return true;
    }
}
