/*
 * Holds one external material constraint row in a recipe comparison: the constraint's display
 * values and, for each value, a difference and a percentage difference against a matching row from
 * a source recipe. A caller constructs the row with a translated enum key, then calls
 * SetExternalMaterialConstraintAndValue, which copies values from an ExternalMaterialConstraint
 * and then runs SetDifferences. Each SetDifferences* helper passes one source/target pair to
 * CompareDifferenceHelper and stores the pair of results it returns. Values must be in place
 * before differences are computed, because SetDifferences reads this object's current properties
 * as the target side. Setters report changes through NotifyOfPropertyChange, inherited from
 * OverwritableObject.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    /// <summary>
    /// An instance is the target side of every comparison it computes; the source row is passed in
    /// separately and is only read, never written.
    /// </summary>
    public class CompareRecipeDimensionExternalConstraintValue : OverwritableObject
    {
        #region Value properties
        /// <summary>
        /// Combined with ConstraintTypeName to look up the translated display text; it is set by
        /// the constructor or by callers and is never copied from an ExternalMaterialConstraint.
        /// </summary>
        private string _translatedEnumKey;
        public string TranslatedEnumKey
        {
            get { return _translatedEnumKey; }
            set
            {
                // The static String.Equals(string, string) compares ordinally and treats null
                // equal to null, so assigning the same text, or null over null, raises no
                // notifications.
                if (String.Equals(_translatedEnumKey, value))
                    return;
                _translatedEnumKey = value;
                // TranslatedConstraintType has no backing field and is derived from this key, so
                // listeners are told it changed too; without this a bound display would keep the
                // old translation.
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        /// <summary>
        /// Besides feeding the translation lookup, this name is passed from both rows into every
        /// bound-related difference calculation in SetDifferences.
        /// </summary>
        private string _constraintTypeName;
        public string ConstraintTypeName
        {
            get { return _constraintTypeName; }
            set
            {
                if (String.Equals(_constraintTypeName, value))
                    return;
                _constraintTypeName = value;
                // A new type name can change the translated text, so the derived property is
                // announced before the name itself, as in TranslatedEnumKey.
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }
        /// <summary>
        /// Recomputed on every read and excluded from Newtonsoft JSON serialization, so it never
        /// round-trips and reflects whatever the tracker returns for the current key and type name.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string TranslatedConstraintType
        {
            get
            {
                // The tracker is reached through a static member, so every instance of this row
                // reads from the same translation source.
                var type = FormulaTranslatedEnumHelper.TranslatedEnumTracker
                    .GetTranslatedExternalMaterialConstraintType(TranslatedEnumKey, ConstraintTypeName);
                // The null-conditional access yields null instead of throwing when the lookup
                // finds no matching type.
                return type?.DisplayValue;
            }
        }
        /// <summary>
        /// The bound properties from here through VisualSwingMaximum have no equality check, so
        /// each assignment raises a notification even when the value is unchanged; one call to
        /// SetExternalMaterialConstraintAndValue with a constraint therefore fires all six.
        /// </summary>
        private double? _visualMinimum;
        public double? VisualMinimum
        {
            get { return _visualMinimum; }
            set
            {
                _visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }
        private double? _visualMaximum;
        public double? VisualMaximum
        {
            get { return _visualMaximum; }
            set
            {
                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }
        private double? _visualLowerLimit;
        public double? VisualLowerLimit
        {
            get { return _visualLowerLimit; }
            set
            {
                _visualLowerLimit = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
            }
        }
        private double? _visualUpperLimit;
        public double? VisualUpperLimit
        {
            get { return _visualUpperLimit; }
            set
            {
                _visualUpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }
        private double? _visualSwingMinimum;
        public double? VisualSwingMinimum
        {
            get { return _visualSwingMinimum; }
            set
            {
                _visualSwingMinimum = value;
                NotifyOfPropertyChange(nameof(VisualSwingMinimum));
            }
        }
        private double? _visualSwingMaximum;
        public double? VisualSwingMaximum
        {
            get { return _visualSwingMaximum; }
            set
            {
                _visualSwingMaximum = value;
                NotifyOfPropertyChange(nameof(VisualSwingMaximum));
            }
        }
        /// <summary>
        /// Unlike the bound properties, the amount and ingredient setters skip the notification
        /// when the nullable value is unchanged; with lifted equality, null compared with null
        /// counts as equal, and null compared with 0 does not.
        /// </summary>
        private double? _visualAmountAbsolute;
        public double? VisualAmountAbsolute
        {
            get
            {
                return _visualAmountAbsolute;
            }
            set
            {
                if (_visualAmountAbsolute == value)
                    return;
                _visualAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsolute));
            }
        }
        private double? _visualAmountPercentage;
        public double? VisualAmountPercentage
        {
            get
            {
                return _visualAmountPercentage;
            }
            set
            {
                if (_visualAmountPercentage == value)
                    return;
                _visualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentage));
            }
        }
        /// <summary>
        /// A whole-number count; SetDifferences passes it to a double? parameter through the
        /// implicit int?-to-double? conversion, so 3 arrives as 3.0 and its differences are stored
        /// as double?.
        /// </summary>
        private int? _ingredientsUsed;
        public int? IngredientsUsed
        {
            get
            {
                return _ingredientsUsed;
            }
            set
            {
                if (_ingredientsUsed == value)
                    return;
                _ingredientsUsed = value;
                NotifyOfPropertyChange(nameof(IngredientsUsed));
            }
        }

        #endregion

        #region Difference properties
        /// <summary>
        /// Copies display values from a constraint into this row, recomputes all differences
        /// against the optional source row, and returns this so construction and filling fit into
        /// one expression.
        /// </summary>
        public CompareRecipeDimensionExternalConstraintValue SetExternalMaterialConstraintAndValue(
            ExternalMaterialConstraint externalMaterialConstraint,
            CompareRecipeDimensionExternalConstraintValue sourceExternalConstraintValue = null)
        {
            // With a null constraint the values already held are kept, yet the differences below
            // are still recomputed, so the same call can refresh differences against a new source
            // without supplying new values.
            if (externalMaterialConstraint != null)
            {
                // ConstraintTypeName is copied in the middle of this block; its setter also
                // announces TranslatedConstraintType, so the translated text updates as part of
                // the copy.
                VisualAmountAbsolute = externalMaterialConstraint.VisualAmountAbsolute;
                VisualAmountPercentage = externalMaterialConstraint.VisualAmountPercentage;
                IngredientsUsed = externalMaterialConstraint.IngredientsUsed;
                ConstraintTypeName = externalMaterialConstraint.ConstraintTypeName;
                VisualMinimum = externalMaterialConstraint.VisualMinimum;
                VisualMaximum = externalMaterialConstraint.VisualMaximum;
                VisualLowerLimit = externalMaterialConstraint.VisualLowerLimit;
                VisualUpperLimit = externalMaterialConstraint.VisualUpperLimit;
                VisualSwingMinimum = externalMaterialConstraint.VisualSwingMinimum;
                VisualSwingMaximum = externalMaterialConstraint.VisualSwingMaximum;
            }
            // Must follow the copy, since SetDifferences compares the source with this object's
            // just-updated properties; calling it first would measure against the previous values.
            SetDifferences(sourceExternalConstraintValue);
            // Returning the same instance rather than a copy means the caller's reference now
            // holds both the new values and the new differences.
            return this;
        }

        /// <summary>
        /// Only the translation key is set; all values and differences stay null until
        /// SetExternalMaterialConstraintAndValue or the setters fill them.
        /// </summary>
        public CompareRecipeDimensionExternalConstraintValue(string translatedEnumKey)
        {
            TranslatedEnumKey = translatedEnumKey;
        }

        /// <summary>
        /// Recomputes all nine difference pairs with this object as the target and the argument as
        /// the source. A null source makes every source argument null through the null-conditional
        /// operator, for example CalculateConstraintDifferences(null, null, VisualMinimum,
        /// ConstraintTypeName), and the helper decides what difference that produces.
        /// </summary>
        public void SetDifferences(CompareRecipeDimensionExternalConstraintValue sourceCompositionValue)
        {
            // Amount and ingredient comparisons use CalculateDifferences, which receives only the
            // two values and no constraint type.
            SetDifferencesAmountAbsolute(sourceCompositionValue?.VisualAmountAbsolute, VisualAmountAbsolute);
            SetDifferencesAmountPercentage(sourceCompositionValue?.VisualAmountPercentage, VisualAmountPercentage);
            SetDifferencesIngredientsUsed(sourceCompositionValue?.IngredientsUsed, IngredientsUsed);

            // Bound comparisons use CalculateConstraintDifferences and also pass both rows'
            // constraint type names, so their results can depend on the types as well as on the
            // values; each bound is compared only with the same bound of the source row.
            SetDifferencesMinimum(sourceCompositionValue?.VisualMinimum, sourceCompositionValue?.ConstraintTypeName,
                                  VisualMinimum, ConstraintTypeName);
            SetDifferencesMaximum(sourceCompositionValue?.VisualMaximum, sourceCompositionValue?.ConstraintTypeName,
                                  VisualMaximum, ConstraintTypeName);
            SetDifferencesLowerLimit(sourceCompositionValue?.VisualLowerLimit, sourceCompositionValue?.ConstraintTypeName,
                                     VisualLowerLimit, ConstraintTypeName);
            SetDifferencesUpperLimit(sourceCompositionValue?.VisualUpperLimit, sourceCompositionValue?.ConstraintTypeName,
                                     VisualUpperLimit, ConstraintTypeName);
            SetDifferencesSwingMinimum(sourceCompositionValue?.VisualSwingMinimum, sourceCompositionValue?.ConstraintTypeName,
                                       VisualSwingMinimum, ConstraintTypeName);
            SetDifferencesSwingMaximum(sourceCompositionValue?.VisualSwingMaximum, sourceCompositionValue?.ConstraintTypeName,
                                       VisualSwingMaximum, ConstraintTypeName);
        }

        /// <summary>
        /// Difference between source and target absolute amount as returned by the helper; it is
        /// written together with the percentage variant below and never on its own.
        /// </summary>
        private double? _visualAmountAbsoluteDifference;
        public double? VisualAmountAbsoluteDifference
        {
            get
            {
                return _visualAmountAbsoluteDifference;
            }
            set
            {
                if (_visualAmountAbsoluteDifference == value)
                    return;
                _visualAmountAbsoluteDifference = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteDifference));
            }
        }
        private double? _visualAmountAbsoluteDifferencePerc;
        public double? VisualAmountAbsoluteDifferencePerc
        {
            get
            {
                return _visualAmountAbsoluteDifferencePerc;
            }
            set
            {
                if (_visualAmountAbsoluteDifferencePerc == value)
                    return;
                _visualAmountAbsoluteDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteDifferencePerc));
            }
        }
        /// <summary>
        /// Each SetDifferences* method has this shape: one helper call returns a tuple, and both
        /// halves go through their setters, so listeners hear only about the halves whose value
        /// actually changed.
        /// </summary>
        private void SetDifferencesAmountAbsolute(double? valueSource, double? valueTarget)
        {
            // Source comes first and target second, matching the order used in SetDifferences;
            // swapping them would hand the helper the two recipes in reversed roles.
            var (visualAmountAbsoluteDifference, visualAmountAbsoluteDifferencePerc) =
                CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
            VisualAmountAbsoluteDifference = visualAmountAbsoluteDifference;
            VisualAmountAbsoluteDifferencePerc = visualAmountAbsoluteDifferencePerc;
        }

        /// <summary>
        /// Difference of the percentage amount, kept apart from the absolute-amount difference so
        /// each amount column has its own comparison.
        /// </summary>
        private double? _visualAmountPercentageDifference;
        public double? VisualAmountPercentageDifference
        {
            get
            {
                return _visualAmountPercentageDifference;
            }
            set
            {
                if (_visualAmountPercentageDifference == value)
                    return;
                _visualAmountPercentageDifference = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageDifference));
            }
        }
        /// <summary>
        /// Relative change of the percentage amount as the helper reports it; it is a separate
        /// result of the same call, not derived from the difference above.
        /// </summary>
        private double? _visualAmountPercentageDifferencePerc;
        public double? VisualAmountPercentageDifferencePerc
        {
            get
            {
                return _visualAmountPercentageDifferencePerc;
            }
            set
            {
                if (_visualAmountPercentageDifferencePerc == value)
                    return;
                _visualAmountPercentageDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageDifferencePerc));
            }
        }
        /// <summary>
        /// Same pattern as SetDifferencesAmountAbsolute, applied to VisualAmountPercentage.
        /// </summary>
        private void SetDifferencesAmountPercentage(double? valueSource, double? valueTarget)
        {
            var (visualAmountPercentageDifference, visualAmountPercentageDifferencePerc) =
                CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
            VisualAmountPercentageDifference = visualAmountPercentageDifference;
            VisualAmountPercentageDifferencePerc = visualAmountPercentageDifferencePerc;
        }

        /// <summary>
        /// Declared double? although IngredientsUsed is int?, because the helper works on and
        /// returns double? values.
        /// </summary>
        private double? _ingredientsUsedDifference;
        public double? IngredientsUsedDifference
        {
            get
            {
                return _ingredientsUsedDifference;
            }
            set
            {
                if (_ingredientsUsedDifference == value)
                    return;
                _ingredientsUsedDifference = value;
                NotifyOfPropertyChange(nameof(IngredientsUsedDifference));
            }
        }
        private double? _ingredientsUsedDifferencePerc;
        public double? IngredientsUsedDifferencePerc
        {
            get
            {
                return _ingredientsUsedDifferencePerc;
            }
            set
            {
                if (_ingredientsUsedDifferencePerc == value)
                    return;
                _ingredientsUsedDifferencePerc = value;
                NotifyOfPropertyChange(nameof(IngredientsUsedDifferencePerc));
            }
        }
        /// <summary>
        /// The parameters are double?, so the int? counts are already converted when SetDifferences
        /// passes them in.
        /// </summary>
        private void SetDifferencesIngredientsUsed(double? valueSource, double? valueTarget)
        {
            var (ingredientsUsedDifference, ingredientsUsedDifferencePerc) =
                CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
            IngredientsUsedDifference = ingredientsUsedDifference;
            IngredientsUsedDifferencePerc = ingredientsUsedDifferencePerc;
        }

        /// <summary>
        /// Minimum-bound difference pair; written only by SetDifferencesMinimum, which takes both
        /// constraint types into account.
        /// </summary>
        private double? _visualMinimumDifference;
        public double? VisualMinimumDifference
        {
            get
            {
                return _visualMinimumDifference;
            }
            set
            {
                if (_visualMinimumDifference == value)
                    return;
                _visualMinimumDifference = value;
                NotifyOfPropertyChange(nameof(VisualMinimumDifference));
            }
        }
        private double? _visualMinimumDifferencePerc;
        public double? VisualMinimumDifferencePerc
        {
            get
            {
                return _visualMinimumDifferencePerc;
            }
            set
            {
                if (_visualMinimumDifferencePerc == value)
                    return;
                _visualMinimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualMinimumDifferencePerc));
            }
        }
        /// <summary>
        /// Wraps CalculateConstraintDifferences for the minimum bound; each value travels with its
        /// own row's type name so the helper sees which constraint type each side has.
        /// </summary>
        private void SetDifferencesMinimum(double? valueSource, string typeSource,
            double? valueTarget, string typeTarget)
        {
            // Both halves come from a single call, so the difference and its percentage always
            // describe the same pair of inputs and types.
            var (visualMinimumDifference, visualMinimumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
            VisualMinimumDifference = visualMinimumDifference;
            VisualMinimumDifferencePerc = visualMinimumDifferencePerc;
        }

        /// <summary>
        /// Maximum-bound difference pair; written only by SetDifferencesMaximum.
        /// </summary>
        private double? _visualMaximumDifference;
        public double? VisualMaximumDifference
        {
            get
            {
                return _visualMaximumDifference;
            }
            set
            {
                if (_visualMaximumDifference == value)
                    return;
                _visualMaximumDifference = value;
                NotifyOfPropertyChange(nameof(VisualMaximumDifference));
            }
        }
        private double? _visualMaximumDifferencePerc;
        public double? VisualMaximumDifferencePerc
        {
            get
            {
                return _visualMaximumDifferencePerc;
            }
            set
            {
                if (_visualMaximumDifferencePerc == value)
                    return;
                _visualMaximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualMaximumDifferencePerc));
            }
        }
        /// <summary>
        /// Same as SetDifferencesMinimum, applied to VisualMaximum and the two type names.
        /// </summary>
        private void SetDifferencesMaximum(double? valueSource, string typeSource,
            double? valueTarget, string typeTarget)
        {
            var (visualMaximumDifference, visualMaximumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
            VisualMaximumDifference = visualMaximumDifference;
            VisualMaximumDifferencePerc = visualMaximumDifferencePerc;
        }

        /// <summary>
        /// Lower-limit difference pair; written only by SetDifferencesLowerLimit.
        /// </summary>
        private double? _visualLowerLimitDifference;
        public double? VisualLowerLimitDifference
        {
            get
            {
                return _visualLowerLimitDifference;
            }
            set
            {
                if (_visualLowerLimitDifference == value)
                    return;
                _visualLowerLimitDifference = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimitDifference));
            }
        }
        private double? _visualLowerLimitDifferencePerc;
        public double? VisualLowerLimitDifferencePerc
        {
            get
            {
                return _visualLowerLimitDifferencePerc;
            }
            set
            {
                if (_visualLowerLimitDifferencePerc == value)
                    return;
                _visualLowerLimitDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimitDifferencePerc));
            }
        }
        /// <summary>
        /// Same type-aware pattern, applied to VisualLowerLimit.
        /// </summary>
        private void SetDifferencesLowerLimit(double? valueSource, string typeSource,
            double? valueTarget, string typeTarget)
        {
            var (visualLowerLimitDifference, visualLowerLimitDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
            VisualLowerLimitDifference = visualLowerLimitDifference;
            VisualLowerLimitDifferencePerc = visualLowerLimitDifferencePerc;
        }

        /// <summary>
        /// Upper-limit difference pair; written only by SetDifferencesUpperLimit.
        /// </summary>
        private double? _visualUpperLimitDifference;
        public double? VisualUpperLimitDifference
        {
            get
            {
                return _visualUpperLimitDifference;
            }
            set
            {
                if (_visualUpperLimitDifference == value)
                    return;
                _visualUpperLimitDifference = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimitDifference));
            }
        }
        private double? _visualUpperLimitDifferencePerc;
        public double? VisualUpperLimitDifferencePerc
        {
            get
            {
                return _visualUpperLimitDifferencePerc;
            }
            set
            {
                if (_visualUpperLimitDifferencePerc == value)
                    return;
                _visualUpperLimitDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimitDifferencePerc));
            }
        }
        /// <summary>
        /// Same type-aware pattern, applied to VisualUpperLimit.
        /// </summary>
        private void SetDifferencesUpperLimit(double? valueSource, string typeSource,
            double? valueTarget, string typeTarget)
        {
            var (visualUpperLimitDifference, visualUpperLimitDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
            VisualUpperLimitDifference = visualUpperLimitDifference;
            VisualUpperLimitDifferencePerc = visualUpperLimitDifferencePerc;
        }

        /// <summary>
        /// Swing-minimum difference pair; written only by SetDifferencesSwingMinimum.
        /// </summary>
        private double? _visualSwingMinimumDifference;
        public double? VisualSwingMinimumDifference
        {
            get
            {
                return _visualSwingMinimumDifference;
            }
            set
            {
                if (_visualSwingMinimumDifference == value)
                    return;
                _visualSwingMinimumDifference = value;
                NotifyOfPropertyChange(nameof(VisualSwingMinimumDifference));
            }
        }
        private double? _visualSwingMinimumDifferencePerc;
        public double? VisualSwingMinimumDifferencePerc
        {
            get
            {
                return _visualSwingMinimumDifferencePerc;
            }
            set
            {
                if (_visualSwingMinimumDifferencePerc == value)
                    return;
                _visualSwingMinimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualSwingMinimumDifferencePerc));
            }
        }
        /// <summary>
        /// Same type-aware pattern, applied to VisualSwingMinimum.
        /// </summary>
        private void SetDifferencesSwingMinimum(double? valueSource, string typeSource,
            double? valueTarget, string typeTarget)
        {
            var (visualSwingMinimumDifference, visualSwingMinimumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
            VisualSwingMinimumDifference = visualSwingMinimumDifference;
            VisualSwingMinimumDifferencePerc = visualSwingMinimumDifferencePerc;
        }

        /// <summary>
        /// Swing-maximum difference pair; written only by SetDifferencesSwingMaximum, the last step
        /// of SetDifferences.
        /// </summary>
        private double? _visualSwingMaximumDifference;
        public double? VisualSwingMaximumDifference
        {
            get
            {
                return _visualSwingMaximumDifference;
            }
            set
            {
                if (_visualSwingMaximumDifference == value)
                    return;
                _visualSwingMaximumDifference = value;
                NotifyOfPropertyChange(nameof(VisualSwingMaximumDifference));
            }
        }
        private double? _visualSwingMaximumDifferencePerc;
        public double? VisualSwingMaximumDifferencePerc
        {
            get
            {
                return _visualSwingMaximumDifferencePerc;
            }
            set
            {
                if (_visualSwingMaximumDifferencePerc == value)
                    return;
                _visualSwingMaximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualSwingMaximumDifferencePerc));
            }
        }
        /// <summary>
        /// Same type-aware pattern, applied to VisualSwingMaximum.
        /// </summary>
        private void SetDifferencesSwingMaximum(double? valueSource, string typeSource,
            double? valueTarget, string typeTarget)
        {
            var (visualSwingMaximumDifference, visualSwingMaximumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
            // Like the other helpers, the assignments go through the setters, so an unchanged
            // result raises no notification.
            VisualSwingMaximumDifference = visualSwingMaximumDifference;
            VisualSwingMaximumDifferencePerc = visualSwingMaximumDifferencePerc;
        }
        #endregion
    }
}
