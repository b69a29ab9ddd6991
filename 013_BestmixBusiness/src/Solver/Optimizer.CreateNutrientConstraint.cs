/*
 * Translates nutrient, concentrate-ratio and phytate restrictions of an optimizable entity into
 * constraints on a solver sub-model. Each method ends in calls to AddConstraintToModel, passing
 * bounds, a scalar factor, and one or two groups of key, columns and resolver that act as
 * numerator and optional denominator. CreateNutrientConstraint picks one of five call shapes from
 * the nutrient's kind (ratio, inverse) and its constraint type name. It can also reject the
 * constraint by setting subModel.Error and returning failure. All three methods read shared
 * optimizer state such as _nutrientsById and name each constraint from prefix, "RC", the entity id
 * and type-specific parts.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json.Linq;
using NutrientExpressionHelper = Bestmix.Business.Helpers.NutrientExpressionHelper;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer {
    /// <summary>
    /// Returns (false, null) only after writing a dry-matter mismatch or inverse-with-evaporation
    /// error into subModel.Error, and (true, result) otherwise. The caller must check Success
    /// before trusting the sub-model. T is passed straight through to AddConstraintToModel and must
    /// be a WithConstraint with a parameterless constructor.
    /// </summary>
    private (bool Success, ConstraintResponse constraintResponse) CreateNutrientConstraint<T>(SolverSubModel subModel,
        List<SolverColumn> solverColumns,
        ICanOptimize mainEntity,
        ICanOptimize entity,
        int? mappedDimensionId,
        NutrientConstraint nutrientConstraint,
        double? minimum,
        double? maximum,
        string prefix,
        string name,
        bool relative,
        SubOptimal subOptimal,
        Func<string, RelaxType> relaxTypeFunc,
        Dictionary<NorrorelTypedId, HashSet<(RelaxType RelaxType, string DomainKeyNutrient)>>? dontRelaxByFormulaTypedId,
        IHasRestrictionSensitivity restrictionSensitivity) where T : WithConstraint, new() {
        var result = (ConstraintResponse) null!;
        // The id keys every nutrient lookup below and, together with the type name, goes into each
        // constraint name, so the same nutrient under different types gets distinct names.
        var nutrientId = nutrientConstraint.NutrientId;
        // The branches compare this string against the Name of BestmixFormulaNutrientValueType
        // members, so a type name that matches none of them and is not on a ratio or inverse
        // nutrient builds nothing.
        var nutrientConstraintTypeName = nutrientConstraint.ConstraintTypeName;
        // Only the third branch reads this flag: an absolute composition forces product and
        // concentrate limits into the denominator form of the fourth branch.
        var hasAbsoluteComposition = entity.HasAbsoluteComposition;
        // Relaxation is only looked up when sub-optimal solving is enabled.
        var relaxType = subOptimal == SubOptimal.None ? RelaxType.None : relaxTypeFunc (nutrientConstraintTypeName);
        // Every branch reads this nutrient, so the lookup runs before the kind checks.
        var nutrient = _nutrientsById[nutrientId];

        // Branch order matters. Ratio and inverse nutrients are handled first whatever their type
        // name; the type-based branches apply only to other nutrients. For example, an OnProduct
        // limit on an entity without absolute composition or evaporation goes to the third branch
        // when not relative, but to the fourth when relative is set.
        if (nutrient.IsRatio) {
            // The ratio definition is parsed lazily from the nutrient expression the first time it
            // is needed.
            if (nutrient.Ratio == null)
                _nutrientExpressionHelper.ParseFixedExpression (nutrient);

            // With evaporation, the ratio's two nutrients must share the same dry-matter
            // recalculation setting, otherwise evaporation would change one side but not the
            // other.
            if (entity.HasEvaporationTill) {
                // If the parsed ratio lacks either nutrient id, the dry-matter consistency check
                // is skipped and the constraint is still built below.
                if (nutrient.Ratio?.NumeratorNutrientId != null) {
                    if (nutrient.Ratio.DenominatorNutrientId != null) {
                        var numeratorNutrient = _nutrientsById[nutrient.Ratio.NumeratorNutrientId.Value];
                        var denominatorNutrient = _nutrientsById[nutrient.Ratio.DenominatorNutrientId.Value];

                        // A mismatch aborts the whole constraint. Nothing is added to the model
                        // for it.
                        if (numeratorNutrient.RecalculateDryMatter != denominatorNutrient.RecalculateDryMatter) {
                            subModel.Error = new(BestmixToken.ErrMsg_OptimizeRecalculateDryMatterError);
                            return (false, null!);
                        }
                    }
                }
            }

            // Unlike the type-based branches, the ratio's multiplication factor takes the place of
            // the constant 1. It falls back to 0 when no ratio was parsed, and numerator and
            // denominator both resolve nutrient values from the same columns. The domain key is
            // passed only for relative constraints.
            result = AddConstraintToModel<T>(subModel,
                mainEntity,
                mappedDimensionId,
                $"{prefix}RC{entity.Id}{name}NutrRatio{nutrientConstraintTypeName}{nutrientId}",
                false,
                minimum,
                maximum,
                nutrient.Ratio?.MultiplicationFactor ?? 0,
                1,
                true,
                relaxType,
                dontRelaxByFormulaTypedId,
                nutrientConstraint.GetConstraintDetailInfo,
                entity,
                relative ? nutrientConstraint.DomainKey : null,
                nutrient.Ratio?.NumeratorNutrientId.ToString()!,
                solverColumns,
                ResolveNutrientValueFactor,
                nutrient.Ratio?.DenominatorNutrientId.ToString()!,
                solverColumns,
                ResolveNutrientValueFactor,
                false,
                restrictionSensitivity,
                null,
                null);
        } else if (nutrient.IsInverse) {
            // Inverse nutrients cannot be combined with evaporation, so the sub-model is marked
            // with an error and no constraint is built.
            if (entity.HasEvaporationTill) {
                subModel.Error = new(BestmixToken.ErrMsg_OptimizeInverseNutrientAndEvaporationTill);
                return (false, null!);
            }

            // The numerator is a constant one per column and the denominator uses the inverse
            // nutrient value, weighted by the entity's evaporation factor.
            result = AddConstraintToModel<T>(subModel,
                mainEntity,
                mappedDimensionId,
                $"{prefix}RC{entity.Id}{name}NutrInv{nutrientConstraintTypeName}{nutrientId}",
                false,
                minimum,
                maximum,
                entity.EvaporationFactor,
                1,
                true,
                relaxType,
                dontRelaxByFormulaTypedId,
                nutrientConstraint.GetConstraintDetailInfo,
                entity,
                relative ? nutrientConstraint.DomainKey : null,
                null,
                solverColumns,
                ResolveOneFactor,
                nutrientId.ToString()!,
                solverColumns,
                ResolveInverseNutrientValueFactor,
                false,
                restrictionSensitivity,
                null,
                null);
        } else if (nutrientConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name || !hasAbsoluteComposition && (!entity.HasEvaporationTill || nutrient.RecalculateDryMatter) && !relative && (nutrientConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name || nutrientConstraintTypeName == BestmixFormulaNutrientValueType.InConcentrate.Name)) {
            // Plain absolute limits, and product or concentrate limits on a non-absolute
            // composition where evaporation does not shift the value, need no denominator and are
            // summed directly over the columns.
            result = AddConstraintToModel<T>(subModel,
                mainEntity,
                mappedDimensionId,
                $"{prefix}RC{entity.Id}{name}Nutr{nutrientConstraintTypeName}{nutrientId}",
                false,
                minimum,
                maximum,
                1,
                1,
                true,
                relaxType,
                dontRelaxByFormulaTypedId,
                nutrientConstraint.GetConstraintDetailInfo,
                entity,
                nutrientConstraint.DomainKey,
                nutrientId.ToString()!,
                solverColumns,
                ResolveNutrientValueFactor,
                restrictionSensitivity);
        } else if (nutrientConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name || nutrientConstraintTypeName == BestmixFormulaNutrientValueType.InConcentrate.Name || nutrientConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name && !AnalysisCalculator.RecalculateDryMatter(nutrient, _nutrientDryMatterId.GetValueOrDefault(), _nutrientMoistureId.GetValueOrDefault())) {
            // Product and concentrate limits that reach here, and dry-matter limits for nutrients
            // not recalculated to dry matter, are divided by the inverse evaporation term; the
            // last flag tells the model whether the value is recalculated to dry matter.
            result = AddConstraintToModel<T>(subModel,
                mainEntity,
                mappedDimensionId,
                $"{prefix}RC{entity.Id}{name}Nutr{nutrientConstraintTypeName}{nutrientId}",
                false,
                minimum,
                maximum,
                1,
                1,
                true,
                relaxType,
                dontRelaxByFormulaTypedId,
                nutrientConstraint.GetConstraintDetailInfo,
                entity,
                nutrientConstraint.DomainKey,
                nutrientId.ToString()!,
                solverColumns,
                ResolveNutrientValueFactor,
                null,
                solverColumns,
                ResolveInvEvaporationFactor,
                AnalysisCalculator.RecalculateDryMatter(nutrient, _nutrientDryMatterId.GetValueOrDefault(), _nutrientMoistureId.GetValueOrDefault()),
                restrictionSensitivity);
        } else if (nutrientConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name || nutrientConstraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name) {
            {
                // Only OnRef limits and OnDM limits on nutrients recalculated to dry matter get
                // here, because the previous branch already takes OnDM for nutrients not
                // recalculated.
                int? referenceNutrientId = null;
                // Stays 1 for OnDM. For OnRef it becomes the entity's reference value, so an
                // entity with reference value 100 passes a factor of 100 instead of 1.
                var referenceNutrientValue = 1d;

                if (nutrientConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name) {
                    // If the optimizer has no dry-matter nutrient id, this stays null and the OnDM
                    // limit is silently left out.
                    referenceNutrientId = _nutrientDryMatterId;
                } else {
                    // The validity check guards the null-forgiving Value access on the next lines.
                    // Without a valid reference, an OnRef limit builds no constraint but still
                    // reports success.
                    if (entity.HasValidReferenceNutrientAndValue) {
                        referenceNutrientId = entity.ReferenceNutrientId;
                        referenceNutrientValue = entity.ReferenceNutrientValue!.Value;
                    }
                }

                if (referenceNutrientId != null) {
                    var numeratorNutrient = nutrient;
                    // For OnDM this is the dry-matter nutrient itself, so the check below compares
                    // the constrained nutrient with dry matter.
                    var denominatorNutrient = _nutrientsById[referenceNutrientId.Value];

                    // Numerator and denominator must both be recalculated to dry matter or both
                    // not, otherwise the ratio would compare values on different bases.
                    if (numeratorNutrient.RecalculateDryMatter != denominatorNutrient.RecalculateDryMatter) {
                        subModel.Error = new(BestmixToken.ErrMsg_OptimizeRecalculateDryMatterError);
                        return (false, null!);
                    }

                    // The constrained nutrient is the numerator and the reference or dry-matter
                    // nutrient the denominator, both resolved as plain nutrient values. Here the
                    // domain key is always passed, whereas the ratio and inverse branches pass it
                    // only when relative.
                    result = AddConstraintToModel<T>(subModel,
                        mainEntity,
                        mappedDimensionId,
                        $"{prefix}RC{entity.Id}{name}Nutr{nutrientConstraintTypeName}{nutrientId}",
                        false,
                        minimum,
                        maximum,
                        referenceNutrientValue,
                        1,
                        true,
                        relaxType,
                        dontRelaxByFormulaTypedId,
                        nutrientConstraint.GetConstraintDetailInfo,
                        entity,
                        nutrientConstraint.DomainKey,
                        nutrientId.ToString()!,
                        solverColumns,
                        ResolveNutrientValueFactor,
                        referenceNutrientId.ToString()!,
                        solverColumns,
                        ResolveNutrientValueFactor,
                        false,
                        restrictionSensitivity,
                        null,
                        null);
                }
            }
        }

        // On success the result can still be null when no branch matched the constraint type or no
        // reference nutrient was available.
        return (true, result);
    }

    /// <summary>
    /// Adds one weighted ratio constraint per concentrate-ratio restriction that has a minimum or
    /// maximum set; entries without any limit are skipped and a null collection adds nothing.
    /// </summary>
    private void CreateConcentrateRatioConstraints(SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity, int? mappedDimensionId, string prefix, bool relative, SubOptimal subOptimal, Dictionary<NorrorelTypedId, HashSet<(RelaxType RelaxType, string DomainKeyNutrient)>>? dontRelaxByFormulaTypedId) {
        if (entity.ConcentrateRatioConstraints != null) {
            // Bounds come from the _hasMinMaxLowerUpperLimit helper rather than from the
            // constraint's fields directly, so filtering and bound values follow the same rules.
            foreach (var constraint in entity.ConcentrateRatioConstraints.Where (_hasMinMaxLowerUpperLimit.HasRestriction)) {
                var minimum = _hasMinMaxLowerUpperLimit.ActualMinimum (constraint);
                var maximum = _hasMinMaxLowerUpperLimit.ActualMaximum (constraint);

                // Relaxation needs both sub-optimal solving enabled and the constraint's own
                // SubOptimal flag; otherwise it is RelaxType.None. MultiplicationFactor is assumed
                // non-null. Unlike CreateNutrientConstraint, the constraint itself goes in the
                // sensitivity position, along with its numerator and denominator basis values.
                // Both nutrient ids are in the name, so two ratios sharing a numerator still get
                // distinct names.
                AddConstraintToModel<ConcentrateRatioWithConstraint>(subModel,
                    mainEntity,
                    mappedDimensionId,
                    $"{prefix}RC{entity.Id}ConcRatio{constraint.ConstraintTypeName}{constraint.NumeratorNutrientId}_{constraint.DenominatorNutrientId}",
                    false,
                    minimum,
                    maximum,
                    constraint.MultiplicationFactor!.Value,
                    1,
                    true,
                    subOptimal == SubOptimal.None ? RelaxType.None : constraint.SubOptimal ? RelaxType.SubOptimalAnalysis : RelaxType.None,
                    dontRelaxByFormulaTypedId,
                    constraint.GetConstraintDetailInfo,
                    entity,
                    constraint.DomainKey,
                    constraint.NumeratorNutrientId.ToString(),
                    solverColumns,
                    ResolveNutrientValueFactor,
                    constraint.DenominatorNutrientId.ToString(),
                    solverColumns,
                    ResolveNutrientValueFactor,
                    false,
                    constraint,
                    constraint.NumeratorBasisValue,
                    constraint.DenominatorBasisValue);
            }
        }
    }

    /// <summary>
    /// Adds one phytate constraint per raw material column that names a phytate nutrient, with a
    /// lower bound of zero and no upper bound, so the weighted phytate term can never go negative.
    /// </summary>
    private void CreatePhytateNutrientConstraints(SolverSubModel subModel, List<SolverColumn> solverColumns, ICanOptimize mainEntity, ICanOptimize entity, int? mappedDimensionId, string prefix) {
        entity.GetTypedId();

        // Columns without a phytate nutrient are skipped. The material id in the name keeps the
        // constraints of different columns apart even when they share the same phytate nutrient.
        foreach (var solverColumn in solverColumns.Where (x => x.PhytateNutrientId != null)) {
            // The column's phytate maximum use is the factor, or 1 when unset. Relaxation is fixed
            // to None with no dont-relax map and no detail info, so these constraints are never
            // relaxed in sub-optimal runs.
            AddConstraintToModel<WithConstraint>(subModel,
                mainEntity,
                mappedDimensionId,
                $"{prefix}RC{entity.Id}_{solverColumn.MaterialTypedId.Id}_Phytate{solverColumn.PhytateNutrientId}",
                false,
                0,
                null,
                solverColumn.PhytateMaximumUse ?? 1,
                1,
                true,
                RelaxType.None,
                null,
                null,
                entity,
                null,
                solverColumn.PhytateNutrientId.ToString(),
                solverColumns,
                ResolvePhytateValueFactor,
                null,
                false,
                false);
        }
    }
}
