/*
 * Holds one row of a recipe comparison: a constraint type, four visual constraint limits, an
 * absolute and a percentage amount, and the difference of each against a source row.
 * SetConsolidatedCompositionValueWithConstraint fills an instance from a
 * ConsolidatedCompositionRow in three steps: constraint, then amounts, then differences. The last
 * step reads the values the first two wrote. CompareDifferenceHelper returns each difference as a
 * pair of a plain and a percentage value. Every setter returns early on an equal value and
 * otherwise calls NotifyOfPropertyChange, so rerunning a step with unchanged data raises no
 * notifications.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    /// <summary>
    /// An instance is the target side of a comparison. Its own values are compared against those of
    /// an optional source instance of the same type, and the results are stored in the Difference
    /// and DifferencePerc properties.
    /// </summary>
    public class CompareRecipeDimensionConsolidatedCompositionValue : OverwritableObject
    {
        /// <summary>
        /// The key is assigned through the property, not the field. A non-null key therefore
        /// already notifies TranslatedConstraintType and TranslatedEnumKey during construction.
        /// Every other value stays null until filled.
        /// </summary>
        public CompareRecipeDimensionConsolidatedCompositionValue(string translatedEnumKey)
        {
            TranslatedEnumKey = translatedEnumKey;
        }

        #region Main

        /// <summary>
        /// The order matters: SetDifferences reads VisualAmountAbsoluteMain, the limits and
        /// ConstraintTypeName from this instance, so they must be set first. A null row clears all
        /// of them before comparing. A null source sends null as every source value. For example, a
        /// source amount of 10 and a row amount of 12 reach CalculateDifferences as (10, 12).
        /// Returns this so the call can be chained.
        /// </summary>
        public CompareRecipeDimensionConsolidatedCompositionValue SetConsolidatedCompositionValueWithConstraint(ConsolidatedCompositionRow consolidatedCompositionRow, CompareRecipeDimensionConsolidatedCompositionValue sourceCompositionValue = null)
        {
            // With a null row the null-conditional passes a null constraint, which takes the
            // clearing branch of SetMaterialConstraint.
            SetMaterialConstraint(consolidatedCompositionRow?.ConsolidatedMaterialConstraint);
            SetCompositionValue(consolidatedCompositionRow);
            // Runs last so the comparison sees the values written by the two calls above, not the
            // ones left from an earlier row.
            SetDifferences(sourceCompositionValue);
            return this;
        }

        #region Translated Constraint Type

        /// <summary>
        /// Backing field for TranslatedEnumKey. It is one of the two inputs of the
        /// TranslatedConstraintType lookup.
        /// </summary>
        private string translatedEnumKey;
        public string TranslatedEnumKey
        {
            get => translatedEnumKey;
            set
            {
                // Ordinal comparison, so two nulls count as equal and raise nothing, while keys
                // that differ only in case still count as a change.
                if (string.Equals(translatedEnumKey, value, StringComparison.Ordinal))
                {
                    return;
                }
                translatedEnumKey = value;
                // TranslatedConstraintType has no setter of its own, so a key change must notify
                // it here or a bound display would keep the old translation.
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        /// <summary>
        /// Derived from TranslatedEnumKey and ConstraintTypeName, so it is left out of JSON and
        /// looked up again on every read. It yields null when the lookup returns nothing.
        /// </summary>
        [JsonIgnore]
        public string TranslatedConstraintType => Helpers.FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintTypeName)?.DisplayValue;

        #endregion

        #region Constraint Type

        private void SetMaterialConstraint(ConsolidatedMaterialConstraint materialConstraint)
        {
            // A null constraint clears the type name and the four visual limits, so reusing an
            // instance for a row without a constraint does not show or compare earlier limits.
            if (materialConstraint == null)
            {
                ConstraintTypeName = null;
                VisualMinimum = null;
                VisualMaximum = null;
                VisualLowerLimit = null;
                VisualUpperLimit = null;
                return;
            }

            // A constraint without a type name is treated as AmountRecipe. This keeps
            // ConstraintTypeName non-null whenever a constraint exists, both for the translation
            // and for the limit comparisons.
            ConstraintTypeName = materialConstraint.ConstraintTypeName ?? NorrorelEnums.BestmixFormulaMaterialConstraintType.AmountRecipe.Name;

            // The four limits are copied as they are, nulls included, with no check that the
            // minimum lies below the maximum.
            VisualMinimum = materialConstraint.VisualMinimum;
            VisualMaximum = materialConstraint.VisualMaximum;
            VisualLowerLimit = materialConstraint.VisualLowerLimit;
            VisualUpperLimit = materialConstraint.VisualUpperLimit;
        }
        /// <summary>
        /// Backing field for the constraint type name. Besides the translation, this name is passed
        /// as the target type to all four limit comparisons in SetDifferences.
        /// </summary>
        private string constraintTypeName;
        public string ConstraintTypeName
        {
            get => constraintTypeName;
            set
            {
                if (string.Equals(constraintTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                constraintTypeName = value;
                // Notifies the derived translation before the property itself, matching the order
                // in TranslatedEnumKey.
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        private double? visualMinimum = null;
        public double? VisualMinimum
        {
            get => visualMinimum;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so clearing an already cleared limit raises no notification.
                if (Nullable.Equals(visualMinimum, value))
                {
                    return;
                }

                visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        private double? visualMaximum = null;
        public double? VisualMaximum
        {
            get => visualMaximum;
            set
            {
                if (Nullable.Equals(visualMaximum, value))
                {
                    return;
                }

                visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        private double? visualLowerLimit = null;
        public double? VisualLowerLimit
        {
            get => visualLowerLimit;
            set
            {
                if (Nullable.Equals(visualLowerLimit, value))
                {
                    return;
                }

                visualLowerLimit = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
            }
        }

        private double? visualUpperLimit = null;
        public double? VisualUpperLimit
        {
            get => visualUpperLimit;
            set
            {
                if (Nullable.Equals(visualUpperLimit, value))
                {
                    return;
                }

                visualUpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }

        #endregion

        #region Composition Value

        /// <summary>
        /// Backing fields for the row's amounts. Both start null, the second by the default of
        /// double? rather than an initializer.
        /// </summary>
        private double? visualAmountAbsoluteMain = null;
        private double? visualAmountPercentageMain;

        private void SetCompositionValue(ConsolidatedCompositionRow consolidatedCompositionRow)
        {
            // A null row clears both amounts, so the amount differences are then computed against
            // a null target.
            if (consolidatedCompositionRow == null)
            {
                VisualAmountAbsoluteMain = null;
                VisualAmountPercentageMain = null;
                return;
            }

            // Copies the row's absolute and percentage amounts as the target values for the amount
            // comparisons.
            VisualAmountAbsoluteMain = consolidatedCompositionRow.VisualAmountAbsolute;
            VisualAmountPercentageMain = consolidatedCompositionRow.VisualAmountPercentage;
        }

        public double? VisualAmountAbsoluteMain
        {
            get => visualAmountAbsoluteMain;
            set
            {
                if (Nullable.Equals(visualAmountAbsoluteMain, value))
                {
                    return;
                }

                visualAmountAbsoluteMain = value;

                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMain));
            }
        }

        public double? VisualAmountPercentageMain
        {
            get => visualAmountPercentageMain;
            set
            {
                if (Nullable.Equals(visualAmountPercentageMain, value))
                {
                    return;
                }

                visualAmountPercentageMain = value;

                NotifyOfPropertyChange(nameof(VisualAmountPercentageMain));
            }
        }

        #endregion
        #endregion

        #region Comparison
        /// <summary>
        /// Public so the differences can be recomputed against another source without reloading
        /// this row. It uses whatever values the instance holds at the time of the call.
        /// </summary>
        public void SetDifferences(CompareRecipeDimensionConsolidatedCompositionValue sourceCompositionValue)
        {
            // A null source turns each source argument into null through the null-conditional, so
            // the helper decides the result for a missing baseline.
            SetDifferencesAmountAbsolute(
                sourceCompositionValue?.VisualAmountAbsoluteMain,
                VisualAmountAbsoluteMain
                );

            SetDifferencesAmountPercentage(
                sourceCompositionValue?.VisualAmountPercentageMain,
                VisualAmountPercentageMain
                );

            // Unlike the amounts, each limit comparison also passes the source and target
            // constraint type names, so the helper can take a change of type into account.
            SetDifferencesMinimum(
                sourceCompositionValue?.VisualMinimum, 
                sourceCompositionValue?.ConstraintTypeName,
                VisualMinimum,
                ConstraintTypeName
                );

            SetDifferencesMaximum(
                sourceCompositionValue?.VisualMaximum,
                sourceCompositionValue?.ConstraintTypeName,
                VisualMaximum,
                ConstraintTypeName
                );

            SetDifferencesLowerLimit(
                sourceCompositionValue?.VisualLowerLimit,
                sourceCompositionValue?.ConstraintTypeName,
                VisualLowerLimit,
                ConstraintTypeName
                );

            SetDifferencesUpperLimit(
                sourceCompositionValue?.VisualUpperLimit,
                sourceCompositionValue?.ConstraintTypeName,
                VisualUpperLimit,
                ConstraintTypeName
                );
        }

        #region Amount
        /// <summary>
        /// The helper returns a tuple. Deconstruction assigns it to both properties in one
        /// statement, each through its own setter and change check.
        /// </summary>
        private void SetDifferencesAmountAbsolute(double? valueSource, double? valueTarget)
        {
            (VisualAmountAbsoluteMainDifference, VisualAmountAbsoluteMainDifferencePerc) = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
        }

        /// <summary>
        /// Result of comparing the absolute amounts. It is written only by
        /// SetDifferencesAmountAbsolute.
        /// </summary>
        private double? visualAmountAbsoluteMainDifference = null;

        public double? VisualAmountAbsoluteMainDifference
        {
            get => visualAmountAbsoluteMainDifference;
            set
            {
                if (Nullable.Equals(visualAmountAbsoluteMainDifference, value))
                {
                    return;
                }

                visualAmountAbsoluteMainDifference = value;

                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDifference));
            }
        }


        /// <summary>
        /// Percentage form of the absolute amount difference, produced by the same helper call.
        /// </summary>
        private double? visualAmountAbsoluteMainDifferencePerc = null;

        public double? VisualAmountAbsoluteMainDifferencePerc
        {
            get => visualAmountAbsoluteMainDifferencePerc;
            set
            {
                if (Nullable.Equals(visualAmountAbsoluteMainDifferencePerc, value))
                {
                    return;
                }

                visualAmountAbsoluteMainDifferencePerc = value;

                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDifferencePerc));
            }
        }


        /// <summary>
        /// Difference between the source and target percentage amounts, set by
        /// SetDifferencesAmountPercentage.
        /// </summary>
        private double? visualAmountPercentageMainDifference = null;

        public double? VisualAmountPercentageMainDifference
        {
            get => visualAmountPercentageMainDifference;
            set
            {
                if (Nullable.Equals(visualAmountPercentageMainDifference, value))
                {
                    return;
                }

                visualAmountPercentageMainDifference = value;

                NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDifference));
            }
        }

        private double? visualAmountPercentageMainDifferencePerc = null;

        public double? VisualAmountPercentageMainDifferencePerc
        {
            get => visualAmountPercentageMainDifferencePerc;
            set
            {
                if (Nullable.Equals(visualAmountPercentageMainDifferencePerc, value))
                {
                    return;
                }

                visualAmountPercentageMainDifferencePerc = value;

                NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDifferencePerc));
            }
        }

        /// <summary>
        /// Same pattern as SetDifferencesAmountAbsolute, applied to the percentage amounts.
        /// </summary>
        private void SetDifferencesAmountPercentage(double? valueSource, double? valueTarget)
        {
            (VisualAmountPercentageMainDifference, VisualAmountPercentageMainDifferencePerc) = CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
        }

        #endregion

        #region Constraint
        /// <summary>
        /// Sends the minimum values and both type names to CalculateConstraintDifferences and
        /// stores the returned pair in the two minimum difference properties.
        /// </summary>
        private void SetDifferencesMinimum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (VisualMinimumDifference, VisualMinimumDifferencePerc) = CompareDifferenceHelper.CalculateConstraintDifferences(
                valueSource,
                typeSource,
                valueTarget,
                typeTarget);
        }

        /// <summary>
        /// Minimum limit difference, written only by SetDifferencesMinimum.
        /// </summary>
        private double? visualMinimumDifference = null;

        public double? VisualMinimumDifference
        {
            get => visualMinimumDifference;
            set
            {
                if (Nullable.Equals(visualMinimumDifference, value))
                {
                    return;
                }

                visualMinimumDifference = value;

                NotifyOfPropertyChange(nameof(VisualMinimumDifference));
            }
        }


        /// <summary>
        /// Percentage form of the minimum difference, from the same tuple.
        /// </summary>
        private double? visualMinimumDifferencePerc = null;

        public double? VisualMinimumDifferencePerc
        {
            get => visualMinimumDifferencePerc;
            set
            {
                if (Nullable.Equals(visualMinimumDifferencePerc, value))
                {
                    return;
                }

                visualMinimumDifferencePerc = value;

                NotifyOfPropertyChange(nameof(VisualMinimumDifferencePerc));
            }
        }

        /// <summary>
        /// Same as SetDifferencesMinimum, applied to the maximum limits.
        /// </summary>
        private void SetDifferencesMaximum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (VisualMaximumDifference, VisualMaximumDifferencePerc) = CompareDifferenceHelper.CalculateConstraintDifferences(
                valueSource,
                typeSource,
                valueTarget,
                typeTarget);
        }

        /// <summary>
        /// Maximum limit difference, written only by SetDifferencesMaximum.
        /// </summary>
        private double? visualMaximumDifference = null;

        public double? VisualMaximumDifference
        {
            get => visualMaximumDifference;
            set
            {
                if (Nullable.Equals(visualMaximumDifference, value))
                {
                    return;
                }

                visualMaximumDifference = value;

                NotifyOfPropertyChange(nameof(VisualMaximumDifference));
            }
        }


        /// <summary>
        /// Percentage form of the maximum difference, from the same tuple.
        /// </summary>
        private double? visualMaximumDifferencePerc = null;

        public double? VisualMaximumDifferencePerc
        {
            get => visualMaximumDifferencePerc;
            set
            {
                if (Nullable.Equals(visualMaximumDifferencePerc, value))
                {
                    return;
                }

                visualMaximumDifferencePerc = value;

                NotifyOfPropertyChange(nameof(VisualMaximumDifferencePerc));
            }
        }


        /// <summary>
        /// Same as SetDifferencesMinimum, applied to the lower limits.
        /// </summary>
        private void SetDifferencesLowerLimit(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (VisualLowerLimitDifference, VisualLowerLimitDifferencePerc) = CompareDifferenceHelper.CalculateConstraintDifferences(
                valueSource,
                typeSource,
                valueTarget,
                typeTarget);
        }

        /// <summary>
        /// Lower limit difference, written only by SetDifferencesLowerLimit.
        /// </summary>
        private double? visualLowerLimitDifference = null;

        public double? VisualLowerLimitDifference
        {
            get => visualLowerLimitDifference;
            set
            {
                if (Nullable.Equals(visualLowerLimitDifference, value))
                {
                    return;
                }

                visualLowerLimitDifference = value;

                NotifyOfPropertyChange(nameof(VisualLowerLimitDifference));
            }
        }

        /// <summary>
        /// Percentage form of the lower limit difference, from the same tuple.
        /// </summary>
        private double? visualLowerLimitDifferencePerc = null;

        public double? VisualLowerLimitDifferencePerc
        {
            get => visualLowerLimitDifferencePerc;
            set
            {
                if (Nullable.Equals(visualLowerLimitDifferencePerc, value))
                {
                    return;
                }

                visualLowerLimitDifferencePerc = value;

                NotifyOfPropertyChange(nameof(VisualLowerLimitDifferencePerc));
            }
        }

        /// <summary>
        /// Same as SetDifferencesMinimum, applied to the upper limits. This is the last comparison
        /// SetDifferences runs.
        /// </summary>
        private void SetDifferencesUpperLimit(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (VisualUpperLimitDifference, VisualUpperLimitDifferencePerc) = CompareDifferenceHelper.CalculateConstraintDifferences(
                valueSource,
                typeSource,
                valueTarget,
                typeTarget);
        }

        /// <summary>
        /// Upper limit difference, written only by SetDifferencesUpperLimit.
        /// </summary>
        private double? visualUpperLimitDifference = null;

        public double? VisualUpperLimitDifference
        {
            get => visualUpperLimitDifference;
            set
            {
                if (Nullable.Equals(visualUpperLimitDifference, value))
                {
                    return;
                }

                visualUpperLimitDifference = value;

                NotifyOfPropertyChange(nameof(VisualUpperLimitDifference));
            }
        }

        /// <summary>
        /// Percentage form of the upper limit difference, from the same tuple.
        /// </summary>
        private double? visualUpperLimitDifferencePerc = null;

        public double? VisualUpperLimitDifferencePerc
        {
            get => visualUpperLimitDifferencePerc;
            set
            {
                if (Nullable.Equals(visualUpperLimitDifferencePerc, value))
                {
                    return;
                }

                visualUpperLimitDifferencePerc = value;

                NotifyOfPropertyChange(nameof(VisualUpperLimitDifferencePerc));
            }
        }
        #endregion
        #endregion
    }
}
