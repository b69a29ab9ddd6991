/*
 * Checks a formula's constraints before optimization and returns the first problem found as a
 * translatable error token, or null when none is found. Validate runs CheckConstraints over seven
 * constraint groups in a fixed order: material, consolidated, external, internal, nutrient, basis
 * nutrient and concentrate nutrient. It stops at the first group holding a constraint whose
 * effective minimum exceeds its effective maximum. All groups share one HasMinMaxLowerUpperLimit
 * built for the optimization type, which supplies those effective bounds. Percentual formulas then
 * get one more check, that the amount minima and maxima of the material constraints can still add
 * up to 100%.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Helpers.Formulas
{
    public class FormulaConstraintsValidator
    {
        /// <summary>
        /// Slack for floating-point noise in the bound comparison: a minimum of 0.5000005 against a
        /// maximum of 0.5 passes, while 0.50001 against 0.5 fails.
        /// </summary>
        private const double _tol = 1e-6;
        private readonly IBestmixSharedBusinessServices _businessServices;

        public bool HasFromValue { get; private set; }

        public FormulaConstraintsValidator(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
        }

        public async Task<TokenWithParameters?> Validate(Formula mainFormula, OptimizationType optimizationType)
        {
            // One instance serves every group below, so all checks read their bounds the same way
            // for this optimization type.
            var hasMinMaxLowerUpperLimit = new HasMinMaxLowerUpperLimit(_businessServices, optimizationType);

            // Material constraints of concentrate sub-formulas are validated together with the
            // main formula's own; only constraints that are in use and available to the optimizer
            // are taken.
            var concentrateConstraints = mainFormula
                .IncludedSubFormulas.Where(x => x.IsConcentrate)
                .SelectMany((RecipeBase concentrate) => concentrate.MaterialConstraints)
                .Where((MaterialConstraint constraint) =>
                    constraint.Use && constraint.AvailableForOptimizer
                );

            // Materialized because the same list feeds both the range check and, for percentual
            // formulas, the sum check below.
            var materialConstraintsToCheck = mainFormula
                .MaterialConstraints.Where(
                    (MaterialConstraint constraint) =>
                        constraint.Use && constraint.AvailableForOptimizer
                )
                .Concat(concentrateConstraints)
                .ToList();

            var materialError = await CheckConstraints(
                BestmixToken.ErrMsg_OptimizeMaterialValidationError,
                materialConstraintsToCheck,
                hasMinMaxLowerUpperLimit
            );
            if (materialError != null)
                return materialError;

            var consolidatedError = await CheckConstraints(
                BestmixToken.ErrMsg_OptimizeConsolidatedMaterialValidationError,
                mainFormula.ConsolidatedMaterialConstraints,
                hasMinMaxLowerUpperLimit
            );
            if (consolidatedError != null)
                return consolidatedError;

            var externalError = await CheckConstraints(
                BestmixToken.ErrMsg_OptimizeExternalMaterialConstraintValidationError,
                mainFormula.ExternalMaterialConstraints,
                hasMinMaxLowerUpperLimit
            );
            if (externalError != null)
                return externalError;

            var internalError = await CheckConstraints(
                BestmixToken.ErrMsg_OptimizeInternalMaterialConstraintValidationError,
                mainFormula.InternalMaterialConstraints,
                hasMinMaxLowerUpperLimit
            );
            if (internalError != null)
                return internalError;

            var nutrientError = await CheckConstraints(
                BestmixToken.ErrMsg_OptimizeNutrientValidationError,
                mainFormula.NutrientConstraints,
                hasMinMaxLowerUpperLimit
            );
            if (nutrientError != null)
                return nutrientError;


            var basisNutrientError = await CheckConstraints(
                BestmixToken.ErrMsg_OptimizeNutrientBasisValidationError,
                mainFormula.BasisNutrientConstraints,
                hasMinMaxLowerUpperLimit
            );
            if (basisNutrientError != null)
                return basisNutrientError;

            var concentrateNutrientError = await CheckConstraints(
                BestmixToken.ErrMsg_OptimizeNutrientConcentrateValidationError,
                mainFormula.ConcentrateNutrientConstraints,
                hasMinMaxLowerUpperLimit
            );
            if (concentrateNutrientError != null)
                return concentrateNutrientError;

            // The sum check runs only after every range check has passed, so a percentual formula
            // with an inverted range reports that error instead.
            if (mainFormula.IsPercentual)
            {
                var conflicting = CheckConflictingMaterialConstraints(
                    materialConstraintsToCheck,
                    hasMinMaxLowerUpperLimit
                );
                if (conflicting != null)
                    return conflicting;
            }

            return null;
        }

        /// <summary>
        /// Walks the constraints in order and returns a parameterless error with the given token
        /// for the first used constraint whose effective minimum is above its effective maximum
        /// plus the tolerance; returns null otherwise, including for an empty sequence.
        /// </summary>
        private async Task<TokenWithParameters?> CheckConstraints(
            NorrorelTranslateToken translateToken,
            IEnumerable<IHasUseMinMaxLowerUpperLimit> constraints,
            HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit
        )
        {
            foreach (var constraint in constraints)
            {
                // The Use test repeats here because only the material list is prefiltered; the
                // other groups arrive unfiltered.
                if (!constraint.Use)
                    continue;

                var minimum = hasMinMaxLowerUpperLimit.ActualMinimum(constraint);
                var maximum = hasMinMaxLowerUpperLimit.ActualMaximum(constraint);

                if (minimum > maximum + _tol)
                {
                    // Before returning, the failing constraint's Id is passed to the list-object
                    // cache under its domain object type; constraints without a domain type skip
                    // this step.
                    if (constraint.DomainType != null)
                    {
                        await _businessServices.ListObjectCache.CacheListObjects(
                            constraint.DomainType.DomainObjectType,
                            new List<int> { constraint.Id }
                        );
                    }
                    return new TokenWithParameters(translateToken);
                }
            }

            return null;
        }

        /// <summary>
        /// Treats constraint values as fractions where 1 means 100%; only Amount and AmountRecipe
        /// constraints contribute bounds to the sums.
        /// </summary>
        private static TokenWithParameters? CheckConflictingMaterialConstraints(
            IEnumerable<MaterialConstraint> constraints,
            HasMinMaxLowerUpperLimit hasMinMaxLowerUpperLimit
        )
        {
            double sumMinimum = 0;
            double sumMaximum = 0;
            foreach (var constraint in constraints)
            {
                var isRelevantForPercentualSum =
                    constraint.ConstraintTypeName
                        == BestmixFormulaMaterialConstraintType.Amount.Name
                    || constraint.ConstraintTypeName
                        == BestmixFormulaMaterialConstraintType.AmountRecipe.Name;

                double? minimum = isRelevantForPercentualSum
                    ? hasMinMaxLowerUpperLimit.ActualMinimum(constraint)
                    : null;
                double? maximum = isRelevantForPercentualSum
                    ? hasMinMaxLowerUpperLimit.ActualMaximum(constraint)
                    : null;

                if (minimum.HasValue)
                {
                    sumMinimum += minimum.Value;
                }

                // A constraint that contributes no maximum adds positive infinity, so one such
                // constraint anywhere in the list keeps sumMaximum infinite and the maxima check
                // below then cannot fail.
                sumMaximum += maximum ?? double.PositiveInfinity;
            }

            // Minima of 0.6 and 0.5 sum to 1.1, above 1 plus the tolerance, so the error is
            // returned with the sum times 100, about 110, as its parameter.
            if (sumMinimum > 1.000001)
            {
                return new TokenWithParameters(
                    BestmixToken.ErrMsg_OptimizeMaterialsSumMinimaGreaterThan100Error
                ).WithParameter((sumMinimum * 100).ToString());
            }

            // Maxima of 0.4 and 0.5 sum to 0.9, short of 1 minus the tolerance, so the error
            // carries about 90 as its parameter.
            if (sumMaximum < 0.999999)
            {
                return new TokenWithParameters(
                    BestmixToken.ErrMsg_OptimizeMaterialsSumMaximaLessThan100Error
                ).WithParameter((sumMaximum * 100).ToString());
            }

            return null;
        }
    }
}
