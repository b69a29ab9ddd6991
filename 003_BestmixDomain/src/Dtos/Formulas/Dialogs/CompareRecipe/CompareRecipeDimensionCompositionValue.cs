/*
 * Holds the values that one recipe contributes to a single row of a recipe comparison, and the
 * differences between those values and another instance of the same type.
 * SetCompositionValueWithConstraint is the entry point. It first copies bounds and a constraint
 * type name from the given material constraints, then copies amounts from a CompositionValue, then
 * compares everything with an optional source instance. Each difference is a pair made of a
 * difference property and its Perc companion, both filled from one CompareDifferenceHelper result.
 * Amounts go through CalculateDifferences, while all constraint bounds go through
 * CalculateConstraintDifferences, which also receives both constraint type names.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeDimensionCompositionValue : OverwritableObject
    {
        /// <summary>
        /// Only the key is set here. ConstraintTypeName stays null until SetMaterialConstraint
        /// runs, so before that TranslatedConstraintType is looked up with a null type name.
        /// </summary>
        public CompareRecipeDimensionCompositionValue(string translatedEnumKey) 
        {
            TranslatedEnumKey = translatedEnumKey;
        }

        /// <summary>
        /// Fills this instance as the target side of a comparison and returns it. Calling it again
        /// on the same instance overwrites the amounts, the main bounds and all differences from
        /// the new arguments.
        /// </summary>
        public CompareRecipeDimensionCompositionValue SetCompositionValueWithConstraint(
            CompositionValue targetCompositionValue,
            MaterialConstraint materialConstraint,
            MainMaterialConstraint mainMaterialConstraint,
            SwingMaterialConstraint swingMaterialConstraint,
            CompareRecipeDimensionCompositionValue sourceCompositionValue = null) 
        {
            // Bounds come first because the ConstraintTypeName set here feeds both
            // TranslatedConstraintType and the constraint difference calls below.
            SetMaterialConstraint(materialConstraint, mainMaterialConstraint, swingMaterialConstraint);
            SetCompositionValue(targetCompositionValue);
            // Must run last, because SetDifferences reads this instance's amounts, bounds and
            // ConstraintTypeName, which the two calls above have just set. With the default null
            // source, every source value handed to the helper is null.
            SetDifferences(sourceCompositionValue);
            // Returning this lets a caller create, fill and use the instance in one expression,
            // for example new
            // CompareRecipeDimensionCompositionValue(key).SetCompositionValueWithConstraint(...).
            return this;
        }

        private string _translatedEnumKey;
        /// <summary>
        /// Key passed to the translation lookup together with ConstraintTypeName.
        /// </summary>
        public string TranslatedEnumKey 
        {
            get => _translatedEnumKey;
            set
            {
                // string.Equals(string, string) is ordinal and treats two nulls as equal, so
                // assigning the same key again raises no notifications.
                if (string.Equals(_translatedEnumKey, value)) return;
                _translatedEnumKey = value;
                // TranslatedConstraintType is computed from this key, so its notification is
                // raised too; otherwise a view bound to it would keep the old display text.
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        private string _constraintTypeName;
        /// <summary>
        /// SetMaterialConstraint fills this from the chosen constraint, falls back to the
        /// AmountRecipe name, or sets it to null when there is no material constraint.
        /// </summary>
        public string ConstraintTypeName 
        {
            get => _constraintTypeName;
            set
            {
                if (string.Equals(_constraintTypeName, value)) return;
                _constraintTypeName = value;
                // Same dependency as in TranslatedEnumKey: the display text is derived from both
                // strings.
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        /// <summary>
        /// Computed on every read rather than stored, so it is left out of JSON. The ?. yields null
        /// when the tracker returns no entry for this key and type name pair.
        /// </summary>
        [JsonIgnore]
        public string TranslatedConstraintType
            => FormulaTranslatedEnumHelper.TranslatedEnumTracker
                .GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintTypeName)?
                .DisplayValue;

        /// <summary>
        /// Chooses which constraint supplies the bounds and type name. A mainMaterialConstraint
        /// passed alongside a null materialConstraint is ignored, because the null branch only
        /// clears values.
        /// </summary>
        private void SetMaterialConstraint(
            MaterialConstraint materialConstraint,
            MainMaterialConstraint mainMaterialConstraint,
            SwingMaterialConstraint swingMaterialConstraint)
        {
            // With no material constraint the type name, min, max and the limits are cleared, so a
            // reused instance does not carry stale bounds.
            if (materialConstraint == null)
            {
                ConstraintTypeName = null;
                VisualMinimum = null;
                VisualMaximum = null;
                VisualLowerLimit = null;
                VisualUpperLimit = null;
            }
            else
            {
                // A non-null mainMaterialConstraint takes precedence over materialConstraint. The
                // cast gives the ?? expression the interface type, so either concrete constraint
                // can be held in relevantMaterialConstraint.
                IHasMaterialConstraint relevantMaterialConstraint = mainMaterialConstraint ?? (IHasMaterialConstraint)materialConstraint;
                // A chosen constraint with a null type name is treated as AmountRecipe by taking
                // that type's Name.
                ConstraintTypeName = relevantMaterialConstraint.ConstraintTypeName ??
                                     BestmixFormulaMaterialConstraintType.AmountRecipe.Name;

                // All four bounds come from the same chosen constraint, so min, max and limits
                // never mix values from the main and the plain constraint.
                VisualMinimum = relevantMaterialConstraint.VisualMinimum;
                VisualMaximum = relevantMaterialConstraint.VisualMaximum;
                VisualLowerLimit = relevantMaterialConstraint.VisualLowerLimit;
                VisualUpperLimit = relevantMaterialConstraint.VisualUpperLimit;
            }

            // Swing bounds depend only on swingMaterialConstraint, whatever materialConstraint is,
            // and are assigned only when it is given.
            if (swingMaterialConstraint != null)
            { 
                // Swing bounds are read from Minimum and Maximum, not from Visual properties as
                // the other bounds are.
                VisualSwingMinimum = swingMaterialConstraint.Minimum;
                VisualSwingMaximum = swingMaterialConstraint.Maximum;
            }
        }

        private double? _visualMinimum;
        /// <summary>
        /// The bound setters have no equality check, so every assignment, including those in
        /// SetMaterialConstraint, calls NotifyOfPropertyChange even when the value is unchanged.
        /// </summary>
        public double? VisualMinimum
        {
            get => _visualMinimum;
            set
            {
                _visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        private double? _visualMaximum;
        public double? VisualMaximum
        {
            get => _visualMaximum;
            set
            {
                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        private double? _visualLowerLimit;
        public double? VisualLowerLimit
        {
            get => _visualLowerLimit;
            set
            {
                _visualLowerLimit = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
            }
        }

        private double? _visualUpperLimit;
        public double? VisualUpperLimit
        {
            get => _visualUpperLimit;
            set
            {
                _visualUpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }

        private double? _visualSwingMinimum;
        public double? VisualSwingMinimum
        {
            get => _visualSwingMinimum;
            set
            {
                _visualSwingMinimum = value;
                NotifyOfPropertyChange(nameof(VisualSwingMinimum));
            }
        }

        private double? _visualSwingMaximum;
        /// <summary>
        /// Same setter pattern as VisualSwingMinimum. Within this class only SetMaterialConstraint
        /// writes it, and only when a swing constraint is given.
        /// </summary>
        public double? VisualSwingMaximum
        {
            get => _visualSwingMaximum;
            set
            {
                _visualSwingMaximum = value;
                NotifyOfPropertyChange(nameof(VisualSwingMaximum));
            }
        }

        /// <summary>
        /// Copies the two main amounts that the amount comparisons use. It does not touch bounds or
        /// ConstraintTypeName.
        /// </summary>
        private void SetCompositionValue(CompositionValue compositionValue)
        {
            // A null CompositionValue clears both amounts, so SetDifferences then compares the
            // source against null target amounts.
            if (compositionValue == null)
            {
                VisualAmountAbsoluteMain = null;
                VisualAmountPercentageMain = null;
                return;
            }

            // The FE-suffixed values of the composition are the ones copied and later compared.
            VisualAmountAbsoluteMain = compositionValue.VisualAmountAbsoluteMainFE;
            VisualAmountPercentageMain = compositionValue.VisualAmountPercentageMainFE;
        }

        private double? _visualAmountAbsoluteMain;

        public double? VisualAmountAbsoluteMain
        {
            get => _visualAmountAbsoluteMain;
            set
            { 
                // Nullable.Equals treats two nulls as equal and a null and a number as different.
                // For doubles it uses double.Equals, so NaN matches NaN and no repeated
                // notification is raised.
                if (Nullable.Equals(_visualAmountAbsoluteMain, value)) return;
                _visualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMain));
            }
        }

        private double? _visualAmountPercentageMain;
        public double? VisualAmountPercentageMain
        {
            get => _visualAmountPercentageMain;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageMain, value)) return;
                _visualAmountPercentageMain = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMain));
            }
        }

        /// <summary>
        /// Public, so the comparison can be recomputed against another source without reloading
        /// this instance's values. Each call overwrites all eight difference pairs.
        /// </summary>
        public void SetDifferences(CompareRecipeDimensionCompositionValue sourceCompositionValue)
        {
            // Each call passes the source value first and this instance's value second; swapping
            // them would swap the roles of the two recipes in the helper.
            SetDifferencesAmountAbsolute(sourceCompositionValue?.VisualAmountAbsoluteMain, VisualAmountAbsoluteMain);
            SetDifferencesAmountPercentage(sourceCompositionValue?.VisualAmountPercentageMain, VisualAmountPercentageMain);
            // The bound comparisons also hand over both ConstraintTypeName values, while the two
            // amount comparisons above pass none.
            SetDifferencesMinimum(sourceCompositionValue?.VisualMinimum, sourceCompositionValue?.ConstraintTypeName, VisualMinimum, ConstraintTypeName);
            SetDifferencesMaximum(sourceCompositionValue?.VisualMaximum, sourceCompositionValue?.ConstraintTypeName, VisualMaximum, ConstraintTypeName);
            SetDifferencesLowerLimit(sourceCompositionValue?.VisualLowerLimit, sourceCompositionValue?.ConstraintTypeName, VisualLowerLimit, ConstraintTypeName);
            SetDifferencesUpperLimit(sourceCompositionValue?.VisualUpperLimit, sourceCompositionValue?.ConstraintTypeName, VisualUpperLimit, ConstraintTypeName);
            // Swing bounds are compared using each side's main ConstraintTypeName, since this
            // class holds no separate swing type name.
            SetDifferencesSwingMinimum(sourceCompositionValue?.VisualSwingMinimum, sourceCompositionValue?.ConstraintTypeName, VisualSwingMinimum, ConstraintTypeName);
            SetDifferencesSwingMaximum(sourceCompositionValue?.VisualSwingMaximum, sourceCompositionValue?.ConstraintTypeName, VisualSwingMaximum, ConstraintTypeName);
        }

        /// <summary>
        /// Each compared value has a difference property and a Perc companion, filled together from
        /// one helper result.
        /// </summary>
        private double? _visualAmountAbsoluteMainDifference;
        public double? VisualAmountAbsoluteMainDifference
        {
            get => _visualAmountAbsoluteMainDifference;
            set
            {
                if (Nullable.Equals(_visualAmountAbsoluteMainDifference, value)) return;
                _visualAmountAbsoluteMainDifference = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDifference));
            }
        }

        private double? _visualAmountAbsoluteMainDifferencePerc;
        public double? VisualAmountAbsoluteMainDifferencePerc
        {
            get => _visualAmountAbsoluteMainDifferencePerc;
            set
            {
                if (Nullable.Equals(_visualAmountAbsoluteMainDifferencePerc, value)) return;
                _visualAmountAbsoluteMainDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDifferencePerc));
            }
        }

        /// <summary>
        /// Amount comparisons take no type names, so a change of constraint type between the two
        /// recipes does not affect this pair.
        /// </summary>
        private void SetDifferencesAmountAbsolute(double? valueSource, double? valueTarget) 
        {
            (VisualAmountAbsoluteMainDifference, VisualAmountAbsoluteMainDifferencePerc) =
                CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
        }

        private double? _visualAmountPercentageMainDifference;
        public double? VisualAmountPercentageMainDifference
        {
            get => _visualAmountPercentageMainDifference;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageMainDifference, value)) return;
                _visualAmountPercentageMainDifference = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDifference));
            }
        }

        private double? _visualAmountPercentageMainDifferencePerc;
        public double? VisualAmountPercentageMainDifferencePerc
        {
            get => _visualAmountPercentageMainDifferencePerc;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageMainDifferencePerc, value)) return;
                _visualAmountPercentageMainDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDifferencePerc));
            }
        }

        private void SetDifferencesAmountPercentage(double? valueSource, double? valueTarget)
        {
            (VisualAmountPercentageMainDifference, VisualAmountPercentageMainDifferencePerc) =
                CompareDifferenceHelper.CalculateDifferences(valueSource, valueTarget);
        }

        private double? _visualMinimumDifference;
        public double? VisualMinimumDifference
        {
            get => _visualMinimumDifference;
            set
            {
                if (Nullable.Equals(_visualMinimumDifference, value)) return;
                _visualMinimumDifference = value;
                NotifyOfPropertyChange(nameof(VisualMinimumDifference));
            }
        }

        private double? _visualMinimumDifferencePerc;
        public double? VisualMinimumDifferencePerc
        {
            get => _visualMinimumDifferencePerc;
            set
            {
                if (Nullable.Equals(_visualMinimumDifferencePerc, value)) return;
                _visualMinimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualMinimumDifferencePerc));
            }
        }

        /// <summary>
        /// Like the other bound comparisons, the minimum uses CalculateConstraintDifferences with
        /// both type names rather than CalculateDifferences.
        /// </summary>
        private void SetDifferencesMinimum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (VisualMinimumDifference, VisualMinimumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
        }

        private double? _visualMaximumDifference;
        public double? VisualMaximumDifference
        {
            get => _visualMaximumDifference;
            set
            {
                if (Nullable.Equals(_visualMaximumDifference, value)) return;
                _visualMaximumDifference = value;
                NotifyOfPropertyChange(nameof(VisualMaximumDifference));
            }
        }

        private double? _visualMaximumDifferencePerc;
        public double? VisualMaximumDifferencePerc
        {
            get => _visualMaximumDifferencePerc;
            set
            {
                if (Nullable.Equals(_visualMaximumDifferencePerc, value)) return;
                _visualMaximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualMaximumDifferencePerc));
            }
        }

        /// <summary>
        /// The maximum uses the same type-aware helper and the same argument order as the minimum.
        /// </summary>
        private void SetDifferencesMaximum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (VisualMaximumDifference, VisualMaximumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
        }

        private double? _visualLowerLimitDifference;
        public double? VisualLowerLimitDifference
        {
            get => _visualLowerLimitDifference;
            set
            {
                if (Nullable.Equals(_visualLowerLimitDifference, value)) return;
                _visualLowerLimitDifference = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimitDifference));
            }
        }

        private double? _visualLowerLimitDifferencePerc;
        public double? VisualLowerLimitDifferencePerc
        {
            get => _visualLowerLimitDifferencePerc;
            set
            {
                if (Nullable.Equals(_visualLowerLimitDifferencePerc, value)) return;
                _visualLowerLimitDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimitDifferencePerc));
            }
        }

        /// <summary>
        /// A source with a null VisualLowerLimit reaches the helper as a null value, the same as a
        /// missing source instance.
        /// </summary>
        private void SetDifferencesLowerLimit(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (VisualLowerLimitDifference, VisualLowerLimitDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
        }

        private double? _visualUpperLimitDifference;
        public double? VisualUpperLimitDifference
        {
            get => _visualUpperLimitDifference;
            set
            {
                if (Nullable.Equals(_visualUpperLimitDifference, value)) return;
                _visualUpperLimitDifference = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimitDifference));
            }
        }

        private double? _visualUpperLimitDifferencePerc;
        public double? VisualUpperLimitDifferencePerc
        {
            get => _visualUpperLimitDifferencePerc;
            set
            {
                if (Nullable.Equals(_visualUpperLimitDifferencePerc, value)) return;
                _visualUpperLimitDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimitDifferencePerc));
            }
        }

        /// <summary>
        /// Pairs with VisualUpperLimit, which is null whenever no material constraint was given to
        /// SetMaterialConstraint.
        /// </summary>
        private void SetDifferencesUpperLimit(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (VisualUpperLimitDifference, VisualUpperLimitDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
        }

        private double? _visualSwingMinimumDifference;
        public double? VisualSwingMinimumDifference
        {
            get => _visualSwingMinimumDifference;
            set
            {
                if (Nullable.Equals(_visualSwingMinimumDifference, value)) return;
                _visualSwingMinimumDifference = value;
                NotifyOfPropertyChange(nameof(VisualSwingMinimumDifference));
            }
        }

        private double? _visualSwingMinimumDifferencePerc;
        public double? VisualSwingMinimumDifferencePerc
        {
            get => _visualSwingMinimumDifferencePerc;
            set
            {
                if (Nullable.Equals(_visualSwingMinimumDifferencePerc, value)) return;
                _visualSwingMinimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualSwingMinimumDifferencePerc));
            }
        }

        /// <summary>
        /// Computed like the other bounds. With a null source, the helper receives null for both
        /// source arguments.
        /// </summary>
        private void SetDifferencesSwingMinimum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (VisualSwingMinimumDifference, VisualSwingMinimumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
        }

        private double? _visualSwingMaximumDifference;
        public double? VisualSwingMaximumDifference
        {
            get => _visualSwingMaximumDifference;
            set
            {
                if (Nullable.Equals(_visualSwingMaximumDifference, value)) return;
                _visualSwingMaximumDifference = value;
                NotifyOfPropertyChange(nameof(VisualSwingMaximumDifference));
            }
        }

        private double? _visualSwingMaximumDifferencePerc;
        public double? VisualSwingMaximumDifferencePerc
        {
            get => _visualSwingMaximumDifferencePerc;
            set
            {
                if (Nullable.Equals(_visualSwingMaximumDifferencePerc, value)) return;
                _visualSwingMaximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(VisualSwingMaximumDifferencePerc));
            }
        }

        /// <summary>
        /// The last of the eight comparisons run by SetDifferences; its pair is overwritten on each
        /// call just like the others.
        /// </summary>
        private void SetDifferencesSwingMaximum(double? valueSource, string typeSource, double? valueTarget, string typeTarget)
        {
            (VisualSwingMaximumDifference, VisualSwingMaximumDifferencePerc) =
                CompareDifferenceHelper.CalculateConstraintDifferences(valueSource, typeSource, valueTarget, typeTarget);
        }
    }
}
