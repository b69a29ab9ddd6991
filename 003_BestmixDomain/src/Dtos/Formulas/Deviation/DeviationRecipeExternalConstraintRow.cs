/*
 * Builds one display row of a recipe deviation report for an external constraint, plus an
 * observable collection of such rows. The main constructor takes the identity and texts from a
 * list entry and the actual amounts from a source external material constraint. It takes the
 * min/max, lower/upper and swing bounds from an optional target constraint. It then fills six
 * deviation values by passing each amount and bound pair to
 * DeviationReportHelper.CalculateDeviation, once plain and once with the trailing true flag. Every
 * settable property raises a change notification only when its stored value actually changes.
 */
namespace Bestmix.Domain.Dtos.Formulas.Deviation {
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.Helpers;
    using Bestmix.Domain.ListObjects;
    using Bestmix.Frontend.ViewModels.Helpers;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Row type that implements IHasCustomRowColor through RowColor and AlternateRowColor, and
    /// derives from OverwritableObject, whose NotifyOfPropertyChange every setter below uses.
    /// </summary>
    public class DeviationRecipeExternalConstraintRow : OverwritableObject, IHasCustomRowColor {
        private int id;
        private string? code;
        private string? description;
        private string? extendedDescription;
        private string? constraintTypeName;
        private string? translatedEnumKey;
        private double? visualAmountAbsoluteMain;
        private double? visualAmountPercentageMain;
        private double? visualAmountOnType;
        private int? ingredientsUsed;
        private double? minimum;
        private double? maximum;
        private double? lowerLimit;
        private double? upperLimit;
        private double? swingMinimum;
        private double? swingMaximum;
        private double? absoluteDeviationMinMax;
        private double? percentualDeviationMinMax;
        private double? absoluteDeviationLowerUpper;
        private double? percentualDeviationLowerUpper;
        private double? absoluteDeviationSwing;
        private double? percentualDeviationSwing;
        private NorrorelColor rowColor;
        private NorrorelColor alternateRowColor;

        /// <summary>
        /// Used by Newtonsoft.Json when restoring a row; nothing is computed here, so the deviation
        /// values come back exactly as they were serialized.
        /// </summary>
        [JsonConstructor]
        public DeviationRecipeExternalConstraintRow() : base()
        {
        }

        /// <summary>
        /// Source and list entry must be non-null because they are dereferenced directly; the
        /// target may be null, and translatedToken is null when omitted.
        /// </summary>
        public DeviationRecipeExternalConstraintRow(
            ListExternalConstraint sourceListExternalConstraint,
            ExternalMaterialConstraint sourceExtMaterialConstraint,
            ExternalMaterialConstraint? targetExtMaterialConstraint,
            BestmixExternalMaterialConstraintType externalConstraintType,
            string translatedToken = default!)
        {
            Id = sourceListExternalConstraint.Id;
            Code = sourceListExternalConstraint.Code;
            Description = sourceListExternalConstraint.DescriptionText;
            ExtendedDescription = sourceListExternalConstraint.ExtendedDescriptionText;
            TranslatedEnumKey = translatedToken;

            // Actual amounts always come from the source constraint, while the bounds further down
            // come from the target.
            VisualAmountOnType = sourceExtMaterialConstraint.VisualAmountOnType;
            VisualAmountAbsoluteMain = sourceExtMaterialConstraint.VisualAmountAbsolute;
            VisualAmountPercentageMain = sourceExtMaterialConstraint.VisualAmountPercentage;
            ConstraintTypeName = sourceExtMaterialConstraint.ConstraintTypeName;
            // Matched by Name, so IngredientsUsed is filled only for Comb constraints and
            // otherwise keeps its initial null.
            if (externalConstraintType.Name == BestmixExternalMaterialConstraintType.Comb.Name)
                IngredientsUsed = sourceExtMaterialConstraint.IngredientsUsed;

            // With a null target every one of these six bounds becomes null, and the deviations
            // below are computed from those nulls.
            Minimum = targetExtMaterialConstraint?.VisualMinimum;
            Maximum = targetExtMaterialConstraint?.VisualMaximum;
            LowerLimit = targetExtMaterialConstraint?.VisualLowerLimit;
            UpperLimit = targetExtMaterialConstraint?.VisualUpperLimit;
            SwingMinimum = targetExtMaterialConstraint?.VisualSwingMinimum;
            SwingMaximum = targetExtMaterialConstraint?.VisualSwingMaximum;

            // This branch reads IngredientsUsed and the bounds through their properties, so the
            // assignments above must run first or the calculation would see nulls.
            if (externalConstraintType == BestmixExternalMaterialConstraintType.Comb)
                {
                // For Comb, the count of ingredients is the compared amount, e.g. IngredientsUsed
                // 3 is passed as 3.0 against Minimum and Maximum; a null count is passed as null.
                AbsoluteDeviationMinMax =
                    DeviationReportHelper.CalculateDeviation(
                        IngredientsUsed.HasValue ? (double?)IngredientsUsed.Value : null,
                        Minimum,
                        Maximum);
                PercentualDeviationMinMax =
                    DeviationReportHelper.CalculateDeviation(
                        IngredientsUsed.HasValue ? (double?)IngredientsUsed.Value : null,
                        Minimum,
                        Maximum,
                        true);
                }
            else
                {
                // For every other type the min/max deviation compares VisualAmountOnType, e.g.
                // 12.5, against Minimum and Maximum.
                AbsoluteDeviationMinMax =
                    DeviationReportHelper.CalculateDeviation(
                        VisualAmountOnType,
                        Minimum,
                        Maximum);
                PercentualDeviationMinMax =
                    DeviationReportHelper.CalculateDeviation(
                        VisualAmountOnType,
                        Minimum,
                        Maximum,
                        true);
                }

            // Lower/upper and swing deviations always use VisualAmountOnType, even for Comb rows.
            AbsoluteDeviationLowerUpper =
                DeviationReportHelper.CalculateDeviation(
                    VisualAmountOnType,
                    LowerLimit,
                    UpperLimit);
            PercentualDeviationLowerUpper =
                DeviationReportHelper.CalculateDeviation(
                    VisualAmountOnType,
                    LowerLimit,
                    UpperLimit,
                    true);

            AbsoluteDeviationSwing =
                DeviationReportHelper.CalculateDeviation(
                    VisualAmountOnType,
                    SwingMinimum,
                    SwingMaximum);
            PercentualDeviationSwing =
                DeviationReportHelper.CalculateDeviation(
                    VisualAmountOnType,
                    SwingMinimum,
                    SwingMaximum,
                    true);
        }

        /// <summary>
        /// PK of the <see cref="ListExternalConstraint"/>
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id {
            get { return id; }
            set {
                // Same pattern in every setter: an unchanged value returns early, so no
                // notification fires for a repeated assignment.
                if (id == value)
                    return;
                id = value;
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        /// <summary>
        /// Code of the <see cref="ListExternalConstraint"/>
        /// </summary>
        [RequiredField]
        [DomainKeyField(2)]
        public string? Code
        {
            get { return code; }
            set {
                // Ordinal comparison means a change in letter case alone counts as a change and
                // raises a notification.
                if (string.Equals(code, value, StringComparison.Ordinal))
                    return;
                code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }


        public string? Description
        {
            get { return description; }
            set {
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;
                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string? ExtendedDescription
        {
            get { return extendedDescription; }
            set {
                if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
                    return;
                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        /// <summary>
        /// Serialized under the short name CTName, so renaming that JSON key would stop existing
        /// data from filling this property.
        /// </summary>
        [EnumNameField(nameof(ConstraintType))]
        [JsonProperty("CTName")]
        public string? ConstraintTypeName
        {
            get { return constraintTypeName; }
            set {
                if (string.Equals(constraintTypeName, value, StringComparison.Ordinal))
                    return;
                constraintTypeName = value;
                // ConstraintType and TranslatedConstraintType are computed from this name, so
                // bound views are told to re-read them whenever it changes.
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        /// <summary>
        /// Not serialized because it is rebuilt on every read from ConstraintTypeName via
        /// GetByName.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType? ConstraintType
        {
            get { return BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName); }
        }

        [JsonIgnore]
        public string? TranslatedConstraintType
        {
            get
            {
                // Looks up a translation by TranslatedEnumKey and ConstraintTypeName; when no
                // entry is found the ?. yields null, and the ! only silences the nullability
                // warning.
                return FormulaTranslatedEnumHelper.TranslatedEnumTracker
                    .GetTranslatedExternalMaterialConstraintType(TranslatedEnumKey, ConstraintTypeName)?.DisplayValue!;
            }
        }

        public string? TranslatedEnumKey
        {
            get { return translatedEnumKey; }
            set {
                if (string.Equals(translatedEnumKey, value, StringComparison.Ordinal))
                    return;
                translatedEnumKey = value;
                // TranslatedConstraintType depends on this key as well as on the type name, hence
                // the extra notification.
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        public double? VisualAmountAbsoluteMain
        {
            get { return visualAmountAbsoluteMain; }
            set {
                // Nullable Equals treats two nulls as equal, so assigning null to an unset amount
                // raises nothing; a NaN assigned over NaN also counts as equal.
                if (visualAmountAbsoluteMain.Equals(value))
                    return;
                visualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMain));
            }
        }

        public double? VisualAmountPercentageMain
        {
            get { return visualAmountPercentageMain; }
            set {
                if (visualAmountPercentageMain.Equals(value))
                    return;
                visualAmountPercentageMain = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMain));
            }
        }

        public double? VisualAmountOnType
        {
            get { return visualAmountOnType; }
            set
            {
                if (visualAmountOnType.Equals(value))
                    return;
                visualAmountOnType = value;
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
            }
        }

        public int? IngredientsUsed
        {
            get { return ingredientsUsed; }
            set
            {
                // Same early return for the nullable int; it stays null unless the constructor
                // took the Comb path or a later assignment sets it.
                if (ingredientsUsed.Equals(value))
                    return;
                ingredientsUsed = value;
                NotifyOfPropertyChange(nameof(IngredientsUsed));
            }
        }

        public double? Minimum
        {
            get { return minimum; }
            set {
                if (minimum.Equals(value))
                    return;
                minimum = value;
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        public double? Maximum
        {
            get { return maximum; }
            set {
                if (maximum.Equals(value))
                    return;
                maximum = value;
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        public double? LowerLimit
        {
            get { return lowerLimit; }
            set {
                if (lowerLimit.Equals(value))
                    return;
                lowerLimit = value;
                NotifyOfPropertyChange(nameof(LowerLimit));
            }
        }

        public double? UpperLimit
        {
            get { return upperLimit; }
            set {
                if (upperLimit.Equals(value))
                    return;
                upperLimit = value;
                NotifyOfPropertyChange(nameof(UpperLimit));
            }
        }

        public double? SwingMinimum
        {
            get { return swingMinimum; }
            set {
                if (swingMinimum.Equals(value))
                    return;
                swingMinimum = value;
                NotifyOfPropertyChange(nameof(SwingMinimum));
            }
        }

        public double? SwingMaximum
        {
            get { return swingMaximum; }
            set
            {
                if (swingMaximum.Equals(value))
                    return;
                swingMaximum = value;
                NotifyOfPropertyChange(nameof(SwingMaximum));
            }
        }

        /// <summary>
        /// The six deviation properties are assigned once by the main constructor; later changes to
        /// amounts or bounds do not recompute them.
        /// </summary>
        public double? AbsoluteDeviationMinMax
        {
            get { return absoluteDeviationMinMax; }
            set {
                if (absoluteDeviationMinMax.Equals(value))
                    return;
                absoluteDeviationMinMax = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationMinMax));
            }
        }

        public double? PercentualDeviationMinMax
        {
            get { return percentualDeviationMinMax; }
            set {
                if (percentualDeviationMinMax.Equals(value))
                    return;
                percentualDeviationMinMax = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationMinMax));
            }
        }

        public double? AbsoluteDeviationLowerUpper
        {
            get { return absoluteDeviationLowerUpper; }
            set {
                if (absoluteDeviationLowerUpper.Equals(value))
                    return;
                absoluteDeviationLowerUpper = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationLowerUpper));
            }
        }

        public double? PercentualDeviationLowerUpper
        {
            get { return percentualDeviationLowerUpper; }
            set {
                if (percentualDeviationLowerUpper.Equals(value))
                    return;
                percentualDeviationLowerUpper = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationLowerUpper));
            }
        }

        public double? AbsoluteDeviationSwing
        {
            get { return absoluteDeviationSwing; }
            set {
                if (absoluteDeviationSwing.Equals(value))
                    return;
                absoluteDeviationSwing = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationSwing));
            }
        }

        public double? PercentualDeviationSwing
        {
            get { return percentualDeviationSwing; }
            set {
                if (percentualDeviationSwing.Equals(value))
                    return;
                percentualDeviationSwing = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationSwing));
            }
        }

        public NorrorelColor RowColor
        {
            get { return rowColor; }
            set {
                // Uses the static object.Equals, so a null on either side does not throw during
                // the comparison.
                if (Equals(rowColor, value))
                    return;
                rowColor = value;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        public NorrorelColor AlternateRowColor
        {
            get { return alternateRowColor; }
            set {
                if (Equals(alternateRowColor, value))
                    return;
                alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }
    }

    /// <summary>
    /// Observable list of rows; the constructor that takes rows fills it through AddRange.
    /// </summary>
    public class DeviationRecipeExternalConstraintRowCollection : NorrorelObservableCollection<DeviationRecipeExternalConstraintRow>
    {
        public DeviationRecipeExternalConstraintRowCollection() : base()
        {
        }

        public DeviationRecipeExternalConstraintRowCollection(IEnumerable<DeviationRecipeExternalConstraintRow> items) : base()
        {
            // Each supplied row is added in enumeration order.
            AddRange(items);
        }
    }
}
