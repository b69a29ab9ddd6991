/*
 * Derives display values for extra material constraints from a consolidated composition keyed by
 * domain key. For external constraints, CalculateExternalConstraintValues sums factor-weighted row
 * amounts into six slots for the numerator (and, for ratio constraints, the denominator) and
 * stores their quotients on each constraint. For internal constraints,
 * CalculateInternalConstraintValues stores six factor-weighted sums on each Sum constraint and,
 * for each MainComb constraint, counts the terms whose main-formula percentage reaches a display
 * threshold. The six slots follow one order throughout: absolute, absolute DM, absolute Ref,
 * percentage, percentage DM, percentage Ref.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.Helpers.Multiblend
{
    /// <summary>
    /// Holds no fields, so its public methods can be called in any order and on any inputs
    /// independently.
    /// </summary>
    public class FormulaDataCalculateExtraConstraintValuesHelper
    {
        public void CalculateExternalConstraintValues(
            List<RecipeMultiblendConsolidatedMaterialCompositionRow> consolidatedComposition,
            IDictionary<int, ExternalConstraint> externalConstraintsById,
            ExternalMaterialConstraintCollection externalMaterialConstraints,
            bool formulateAsConcentrate)
        {
            // ToDictionary throws on duplicate keys, so every consolidated row must have a unique
            // DomainKey.
            var consolidatedCompositionByDomainKey = consolidatedComposition.ToDictionary(x => x.DomainKey);

            // Only material constraints whose Id has a configuration in externalConstraintsById
            // are processed; the rest keep whatever visual values they had. Each pair couples the
            // configuration, which holds the numerator and denominator terms, to the constraint
            // that receives the results.
            foreach (var (configurationConstraint, externalMaterialConstraint) in externalMaterialConstraints
                         .Where(externalMaterialConstraint => externalConstraintsById.ContainsKey(externalMaterialConstraint.Id))
                         .Select(externalMaterialConstraint => (externalConstraintsById.GetValueForKey(externalMaterialConstraint.Id),
                             externalMaterialConstraint)))
            {
                var numeratorVisualValues = CalculateValueConstraint(configurationConstraint.Constraints.NumeratorConstraints,
                    consolidatedCompositionByDomainKey, formulateAsConcentrate);
                // Only Ratio constraints divide by a computed denominator; other types divide by
                // 1.0 in every slot, so each result equals the numerator total, and a null
                // numerator slot still gives null.
                var denominatorVisualValues = externalConstraintsById[externalMaterialConstraint.Id].ExtraConstraintType == BestmixExternalMaterialConstraintType.Ratio
                    ? CalculateValueConstraint(configurationConstraint.Constraints.DenominatorConstraints, consolidatedCompositionByDomainKey, formulateAsConcentrate)
                    : new double?[] { 1.0, 1.0, 1.0, 1.0, 1.0, 1.0 };


                // Slot i of numerator and denominator feeds the property in the same position; for
                // example, numerator 12 and denominator 4 in slot 0 give VisualAmountAbsolute 3.
                externalMaterialConstraint.VisualAmountAbsolute = CalculateAmount(numeratorVisualValues[0], denominatorVisualValues[0]);
                externalMaterialConstraint.VisualAmountAbsoluteDM = CalculateAmount(numeratorVisualValues[1], denominatorVisualValues[1]);
                externalMaterialConstraint.VisualAmountAbsoluteRef = CalculateAmount(numeratorVisualValues[2], denominatorVisualValues[2]);
                externalMaterialConstraint.VisualAmountPercentage = CalculateAmount(numeratorVisualValues[3], denominatorVisualValues[3]);
                externalMaterialConstraint.VisualAmountPercentageDM = CalculateAmount(numeratorVisualValues[4], denominatorVisualValues[4]);
                externalMaterialConstraint.VisualAmountPercentageRef = CalculateAmount(numeratorVisualValues[5], denominatorVisualValues[5]);

                // Cannot calculate this constraint as formulation constraints are not calculated yet.
                externalMaterialConstraint.VisualAmountPercentageConcentrate = null;
            }
        }

        /// <summary>
        /// Returns null when either side is null, and 0.0 rather than infinity or NaN when the
        /// denominator is zero.
        /// </summary>
        private static double? CalculateAmount(double? numeratorValue, double? denominatorValue) =>
            numeratorValue.HasValue && denominatorValue.HasValue
                ? (denominatorValue != 0.0 ? numeratorValue / denominatorValue : 0.0)
                : null;

        /// <summary>
        /// Sums factor × amount over all terms, per slot. Each term's Id is looked up as an
        /// ingredient row, and when formulating as concentrate also as the concentrate ingredient
        /// row, so both contribute. Terms with no row add nothing. For example, factor 2 with row
        /// amounts 10 and 5 (concentrate) gives 30. A slot stays null when no matching row had a
        /// value for it.
        /// </summary>
        private double?[] CalculateValueConstraint(ExtraConstraintValueCollection externalConstraintValueCollection,
            Dictionary<string, RecipeMultiblendConsolidatedMaterialCompositionRow> consolidatedCompositionByDomainKey, bool formulateAsConcentrate)
        {
            var visualAmount = new double?[6];

            foreach (var externalConstraintValue in externalConstraintValueCollection)
            {
                // Main
                var consolidatedCompositionRow = consolidatedCompositionByDomainKey.GetValueForKey(
                    new ExtraConstraintValue(BestmixDomainType.Ingredient.Name, externalConstraintValue.Id, false)
                        .DomainKey);
                if (consolidatedCompositionRow is not null) CalculateTotalAmounts(consolidatedCompositionRow, externalConstraintValue, visualAmount);

                // Concentrate
                if (formulateAsConcentrate)
                {
                    consolidatedCompositionRow = consolidatedCompositionByDomainKey.GetValueForKey(
                        new ExtraConstraintValue(BestmixDomainType.Ingredient.Name, externalConstraintValue.Id, true)
                            .DomainKey);
                    if (consolidatedCompositionRow is not null) CalculateTotalAmounts(consolidatedCompositionRow, externalConstraintValue, visualAmount);
                }
            }

            return visualAmount;
        }

        /// <summary>
        /// Adds one row's six amounts, all weighted by the same factor, into the shared accumulator
        /// in slot order.
        /// </summary>
        private void CalculateTotalAmounts(RecipeMultiblendConsolidatedMaterialCompositionRow consolidatedCompositionRow, ExtraConstraintValue externalConstraintValue, double?[] visualAmount)
        {
            CalculateTotalAmount(consolidatedCompositionRow.VisualAmountAbsolute, externalConstraintValue.Factor, visualAmount, 0);
            CalculateTotalAmount(consolidatedCompositionRow.VisualAmountAbsoluteDM, externalConstraintValue.Factor, visualAmount, 1);
            CalculateTotalAmount(consolidatedCompositionRow.VisualAmountAbsoluteRef, externalConstraintValue.Factor, visualAmount, 2);
            CalculateTotalAmount(consolidatedCompositionRow.VisualAmountPercentage, externalConstraintValue.Factor, visualAmount, 3);
            CalculateTotalAmount(consolidatedCompositionRow.VisualAmountPercentageDM, externalConstraintValue.Factor, visualAmount, 4);
            CalculateTotalAmount(consolidatedCompositionRow.VisualAmountPercentageRef, externalConstraintValue.Factor, visualAmount, 5);
        }

        private void CalculateTotalAmount(double? amount, double factor, double?[] visualAmount, int index)
        {
            // A null row amount leaves the slot unchanged; the first present amount turns a null
            // slot into factor × amount. For example, null followed by factor 4 and amount 2.5
            // gives 10.
            if (amount.HasValue) visualAmount[index] = visualAmount[index].GetValueOrDefault() + factor * amount.Value;
        }

        /// <summary>
        /// Fills both internal constraint types; each pass selects its constraints by
        /// ExtraConstraintType, so constraints of any other type are left untouched.
        /// </summary>
        public void CalculateInternalConstraintValues(FormulaData mainFormula,
            Dictionary<string, RecipeMultiblendConsolidatedMaterialCompositionRow> consolidatedCompositionByDomainKey,
            InternalMaterialConstraintCollection internalMaterialConstraints, double applyCompositionDisplayFactor)
        {
            // sum
            CalculateInternalConstraintSumValues(consolidatedCompositionByDomainKey, internalMaterialConstraints);

            // combination
            CalculateInternalConstraintCombValues(mainFormula, consolidatedCompositionByDomainKey, internalMaterialConstraints, applyCompositionDisplayFactor);
        }

        /// <summary>
        /// Unlike the external path, terms are looked up by their own DomainKey instead of being
        /// rebuilt as ingredient keys, and the sums are stored without any division.
        /// </summary>
        private void CalculateInternalConstraintSumValues(Dictionary<string, RecipeMultiblendConsolidatedMaterialCompositionRow> consolidatedCompositionByDomainKey,
            InternalMaterialConstraintCollection internalMaterialConstraints)
        {
            foreach (var internalMaterialConstraint in internalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.Sum))
            {
                var visualAmount = new double?[6];

                foreach (var numeratorConstraints in internalMaterialConstraint.Constraints.NumeratorConstraints)
                {
                    // Skipping zero factors keeps a slot null when only zero-weighted terms have
                    // values, instead of turning it into 0.
                    if (numeratorConstraints.Factor == 0.0) continue;

                    var consolidatedCompositionRow = consolidatedCompositionByDomainKey.GetValueForKey(numeratorConstraints.DomainKey);

                    if (consolidatedCompositionRow is not null)
                    {
                        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountAbsolute, numeratorConstraints.Factor, visualAmount, 0);
                        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountAbsoluteDM, numeratorConstraints.Factor, visualAmount, 1);
                        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountAbsoluteRef, numeratorConstraints.Factor, visualAmount, 2);
                        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountPercentage, numeratorConstraints.Factor, visualAmount, 3);
                        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountPercentageDM, numeratorConstraints.Factor, visualAmount, 4);
                        CalculateTotalAmount(consolidatedCompositionRow.VisualAmountPercentageRef, numeratorConstraints.Factor, visualAmount, 5);
                    }
                }

                internalMaterialConstraint.VisualAmountAbsolute = visualAmount[0];
                internalMaterialConstraint.VisualAmountAbsoluteDM = visualAmount[1];
                internalMaterialConstraint.VisualAmountAbsoluteRef = visualAmount[2];
                internalMaterialConstraint.VisualAmountPercentage = visualAmount[3];
                internalMaterialConstraint.VisualAmountPercentageDM = visualAmount[4];
                internalMaterialConstraint.VisualAmountPercentageRef = visualAmount[5];

                // No concentrate
                internalMaterialConstraint.VisualAmountPercentageConcentrate = null;
            }
        }

        /// <summary>
        /// For each MainComb constraint, counts the terms with a nonzero factor that appear in the
        /// main formula at or above a display threshold, and overwrites NumberUsed with that count.
        /// </summary>
        private static void CalculateInternalConstraintCombValues(FormulaData mainFormula,
            Dictionary<string, RecipeMultiblendConsolidatedMaterialCompositionRow> consolidatedCompositionByDomainKey,
            InternalMaterialConstraintCollection internalMaterialConstraints, double applyCompositionDisplayFactor)
        {
            // The threshold scales linearly with the display factor; for example, a factor of 1000
            // gives 0.01.
            var applyDisplayInclusionFactor = 1e-05 * applyCompositionDisplayFactor;

            foreach (
                var internalMaterialConstraint in internalMaterialConstraints.Where(x =>
                    x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb))
            {
                // Numerator
                var numberUsed = 0;

                foreach (var numeratorConstraint in internalMaterialConstraint.Constraints.NumeratorConstraints)
                {
                    if (numeratorConstraint.Factor == 0.0) continue;

                    // The term is looked up in the main formula's composition only when the type
                    // name is exactly "MainComb"; otherwise composition stays null.
                    var composition =
                        internalMaterialConstraint.ExtraConstraintTypeName == "MainComb"
                            ? mainFormula.Composition.GetByDomainKey(numeratorConstraint.DomainKey)
                            : null;

                    // A missing composition entry or a null percentage makes the lifted comparison
                    // false, so the term is not counted. The 1e-08 margin lets a percentage equal
                    // to the threshold still count, for example 0.01 against 0.01.
                    if (composition?.VisualAmountPercentage - applyDisplayInclusionFactor > -1e-08)
                    {
                        numberUsed++;
                    }
                }

                internalMaterialConstraint.NumberUsed = numberUsed;
            }
        }
    }
}
