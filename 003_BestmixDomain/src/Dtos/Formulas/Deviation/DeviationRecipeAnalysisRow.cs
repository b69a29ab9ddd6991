/*
 * Holds one nutrient's row in a recipe deviation report. A row carries the nutrient's identity and
 * display data, its analysed value, and three pairs of bounds: min/max, lower/upper limit and
 * swing. For each pair it also holds an absolute and a percentual deviation. The full constructor
 * reads the nutrient, its constraint and the analysis value, assigns all bounds, and only then
 * computes the six deviations through DeviationReportHelper. Later, SetFrameworkMaterialConstraint
 * replaces one bound pair and recomputes its deviations, while ClearMaterialConstraint wipes every
 * bound and deviation. Each setter skips unchanged values and notifies itself and the derived
 * properties that read it.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas.Deviation
{
    public class DeviationRecipeAnalysisRow : OverwritableObject, IHasCustomRowColor
    {
        private int _nutrientId;
        private string _nutrientValueTypeName;
        private string _nutrientCode;
        private string _nutrientDescription;
        private string _nutrientExtendedDescription;
        private string _nutrientUnitDescription;
        private double? _nutrientValue;
        private int _numberOfDecimals;
        private double? _minimum;
        private double? _maximum;
        private double? _lowerLimit;
        private double? _upperLimit;
        private double? _swingMinimum;
        private double? _swingMaximum;
        private double? _absoluteDeviationMinMax;
        private double? _percentualDeviationMinMax;
        private double? _absoluteDeviationLowerUpper;
        private double? _percentualDeviationLowerUpper;
        private double? _absoluteDeviationSwing;
        private double? _percentualDeviationSwing;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;

        /// <summary>
        /// JsonConstructor marks this as the constructor Json.NET uses. Deserialization starts from
        /// default fields and fills the properties through their setters, including the stored
        /// deviations, which are not recalculated on load.
        /// </summary>
        [JsonConstructor]
        public DeviationRecipeAnalysisRow()
        {
        }

        /// <summary>
        /// The constructor dereferences nutrient, nutrientConstraint and analysisValue directly, so
        /// they must be non-null; swingConstraint may be null. useProductRecalculatedValues picks
        /// which analysis value becomes NutrientValue.
        /// </summary>
        public DeviationRecipeAnalysisRow(ListNutrient nutrient, NutrientConstraint nutrientConstraint, AnalysisValue analysisValue, SwingNutrientConstraint swingConstraint, bool useProductRecalculatedValues = false)
        {
            NutrientId = nutrient.Id;
            NutrientCode = nutrient.Code;
            NutrientDescription = nutrient.DescriptionText;
            NutrientExtendedDescription = nutrient.ExtendedDescriptionText;
            // Unit and decimals both come from the constraint type plus the analysis value's
            // display formatter, so the shown unit and precision match the value chosen below.
            NutrientUnitDescription = FormulaNutrientConstraintHelper.GetUnit(nutrientConstraint.ConstraintType, analysisValue.NutrientDisplayFormatter).DescriptionOrNoDescription;
            NutrientValueTypeName = nutrientConstraint?.ConstraintType.Name;
            NumberOfDecimals = FormulaNutrientConstraintHelper.GetNumberOfDecimals(nutrientConstraint.ConstraintType, analysisValue.NutrientDisplayFormatter);
            // With recalculated product values requested, the plain display value is used and any
            // supply value is ignored.
            if (useProductRecalculatedValues)
            {
                NutrientValue = FormulaNutrientConstraintHelper.GetDisplayValueOnType(analysisValue, nutrientConstraint.ConstraintType)
                    .Value;
            }
            else
            {
                // Otherwise the supply value wins, and ?? falls back to the display value only
                // when the supply value is null. A supply value of 0 is therefore still used.
                NutrientValue = FormulaNutrientConstraintHelper.GetDisplaySupplyValueOnType(analysisValue, nutrientConstraint.ConstraintType) ??
                                FormulaNutrientConstraintHelper.GetDisplayValueOnType(analysisValue, nutrientConstraint.ConstraintType)
                                    .Value;
            }

            // Visual bounds are copied as they are. A null bound means no constraint on that side,
            // which the Has...Constraint properties read.
            Minimum = nutrientConstraint?.VisualMinimum;
            Maximum = nutrientConstraint?.VisualMaximum;
            LowerLimit = nutrientConstraint?.VisualLowerLimit;
            UpperLimit = nutrientConstraint?.VisualUpperLimit;
            // Swing bounds are set only when a swing constraint exists and the constraint type's
            // name equals OnProduct's name. Otherwise they stay null, the swing deviations below
            // are computed from null bounds, and HasSwingMinMaxConstraint stays false.
            if (swingConstraint != null)
            {
                if (nutrientConstraint?.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name)
                {
                    SwingMinimum = swingConstraint.Minimum;
                    SwingMaximum = swingConstraint.Maximum;
                }
            }

            // Deviations must come after every bound above is assigned, because they read the
            // properties. Moved earlier, they would see null bounds. The last argument false fills
            // the absolute variant and true the percentual variant of the same pair.
            AbsoluteDeviationMinMax = DeviationReportHelper.CalculateDeviation(NutrientValue, Minimum, Maximum, false);
            PercentualDeviationMinMax = DeviationReportHelper.CalculateDeviation(NutrientValue, Minimum, Maximum, true);

            AbsoluteDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(NutrientValue, LowerLimit, UpperLimit, false);
            PercentualDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(NutrientValue, LowerLimit, UpperLimit, true);

            AbsoluteDeviationSwing = DeviationReportHelper.CalculateDeviation(NutrientValue, SwingMinimum, SwingMaximum, false);
            PercentualDeviationSwing = DeviationReportHelper.CalculateDeviation(NutrientValue, SwingMinimum, SwingMaximum, true);
        }

        /// <summary>
        /// DomainKey combines the two DomainKeyField properties, NutrientId and
        /// NutrientValueTypeName, in that order. It is computed on each read rather than stored, so
        /// it is not serialized.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => CreateDomainKey(NutrientId, NutrientValueTypeName);

        /// <summary>
        /// SequenceId is computed on each read from the id and the value type. It changes whenever
        /// either key part changes, which is why both key setters notify it.
        /// </summary>
        [JsonIgnore]
        public int SequenceId => NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType);

        /// <summary>
        /// The property is serialized under the short name "Id". Renaming the JsonProperty changes
        /// the key, and JSON written under the old key would no longer bind here.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value)
                {
                    return;
                }

                // The derived DomainKey and SequenceId read this field, so they are notified along
                // with the property itself.
                _nutrientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        /// <summary>
        /// The name is resolved by lookup on each read. The name string, not the type object, is
        /// the stored and serialized form.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaNutrientValueType NutrientValueType => BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName);

        [ProtectedField]
        [DomainKeyField(2)]
        [JsonProperty("NVT")]
        public string NutrientValueTypeName
        {
            get => _nutrientValueTypeName;
            set
            {
                // Static string.Equals compares ordinally and treats two nulls as equal, so
                // setting null over null raises nothing.
                if (string.Equals(_nutrientValueTypeName, value))
                {
                    return;
                }

                _nutrientValueTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                // DomainKey, NutrientValueType and SequenceId all read the name, so each is
                // notified.
                NotifyOfPropertyChange(nameof(NutrientValueType));
                NotifyOfPropertyChange(nameof(SequenceId));
                NotifyOfPropertyChange(nameof(NutrientValueTypeName));
            }
        }

        public string NutrientCode
        {
            get => _nutrientCode;
            set
            {
                if (string.Equals(_nutrientCode, value))
                {
                    return;
                }

                _nutrientCode = value;
                NotifyOfPropertyChange(nameof(NutrientCode));
            }
        }

        public string NutrientDescription
        {
            get => _nutrientDescription;
            set
            {
                if (string.Equals(_nutrientDescription, value))
                {
                    return;
                }

                _nutrientDescription = value;
                NotifyOfPropertyChange(nameof(NutrientDescription));
            }
        }

        public string NutrientExtendedDescription
        {
            get => _nutrientExtendedDescription;
            set
            {
                if (string.Equals(_nutrientExtendedDescription, value))
                {
                    return;
                }

                _nutrientExtendedDescription = value;
                NotifyOfPropertyChange(nameof(NutrientExtendedDescription));
            }
        }

        public string NutrientUnitDescription
        {
            get => _nutrientUnitDescription;
            set
            {
                if (string.Equals(_nutrientUnitDescription, value))
                {
                    return;
                }

                _nutrientUnitDescription = value;
                NotifyOfPropertyChange(nameof(NutrientUnitDescription));
            }
        }

        public double? NutrientValue
        {
            get => _nutrientValue;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a number as different.
                // Clearing a value therefore notifies exactly once.
                if (Nullable.Equals(_nutrientValue, value))
                {
                    return;
                }

                _nutrientValue = value;
                // HasValue reads NutrientValue, so it is notified here.
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(NutrientValue));
            }
        }

        public int NumberOfDecimals
        {
            get => _numberOfDecimals;
            set
            {
                if (_numberOfDecimals == value)
                {
                    return;
                }

                _numberOfDecimals = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
            }
        }

        public double? Minimum
        {
            get => _minimum;
            set
            {
                if (Nullable.Equals(_minimum, value))
                {
                    return;
                }

                _minimum = value;
                // HasMinMaxConstraint depends on both Minimum and Maximum, so both setters notify
                // it.
                NotifyOfPropertyChange(nameof(HasMinMaxConstraint));
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        public double? Maximum
        {
            get => _maximum;
            set
            {
                if (Nullable.Equals(_maximum, value))
                {
                    return;
                }

                _maximum = value;
                NotifyOfPropertyChange(nameof(HasMinMaxConstraint));
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        public double? LowerLimit
        {
            get => _lowerLimit;
            set
            {
                if (Nullable.Equals(_lowerLimit, value))
                {
                    return;
                }

                _lowerLimit = value;
                // HasLowerUpperLimitConstraint depends on both limits, so both limit setters
                // notify it.
                NotifyOfPropertyChange(nameof(HasLowerUpperLimitConstraint));
                NotifyOfPropertyChange(nameof(LowerLimit));
            }
        }

        public double? UpperLimit
        {
            get => _upperLimit;
            set
            {
                if (Nullable.Equals(_upperLimit, value))
                {
                    return;
                }

                _upperLimit = value;
                NotifyOfPropertyChange(nameof(HasLowerUpperLimitConstraint));
                NotifyOfPropertyChange(nameof(UpperLimit));
            }
        }

        public double? SwingMinimum
        {
            get => _swingMinimum;
            set
            {
                if (Nullable.Equals(_swingMinimum, value))
                {
                    return;
                }

                _swingMinimum = value;
                // HasSwingMinMaxConstraint depends on both swing bounds, so both swing setters
                // notify it.
                NotifyOfPropertyChange(nameof(HasSwingMinMaxConstraint));
                NotifyOfPropertyChange(nameof(SwingMinimum));
            }
        }

        public double? SwingMaximum
        {
            get => _swingMaximum;
            set
            {
                if (Nullable.Equals(_swingMaximum, value))
                {
                    return;
                }

                _swingMaximum = value;
                NotifyOfPropertyChange(nameof(HasSwingMinMaxConstraint));
                NotifyOfPropertyChange(nameof(SwingMaximum));
            }
        }

        public double? AbsoluteDeviationMinMax
        {
            get => _absoluteDeviationMinMax;
            set
            {
                if (Nullable.Equals(_absoluteDeviationMinMax, value))
                {
                    return;
                }

                // Deviation setters notify only themselves. The Has...Deviation checks are methods
                // taking isVisible, so callers must re-evaluate them.
                _absoluteDeviationMinMax = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationMinMax));
            }
        }

        public double? PercentualDeviationMinMax
        {
            get => _percentualDeviationMinMax;
            set
            {
                if (Nullable.Equals(_percentualDeviationMinMax, value))
                {
                    return;
                }

                _percentualDeviationMinMax = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationMinMax));
            }
        }

        public double? AbsoluteDeviationLowerUpper
        {
            get => _absoluteDeviationLowerUpper;
            set
            {
                if (Nullable.Equals(_absoluteDeviationLowerUpper, value))
                {
                    return;
                }

                _absoluteDeviationLowerUpper = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationLowerUpper));
            }
        }

        public double? PercentualDeviationLowerUpper
        {
            get => _percentualDeviationLowerUpper;
            set
            {
                if (Nullable.Equals(_percentualDeviationLowerUpper, value))
                {
                    return;
                }

                _percentualDeviationLowerUpper = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationLowerUpper));
            }
        }

        public double? AbsoluteDeviationSwing
        {
            get => _absoluteDeviationSwing;
            set
            {
                if (Nullable.Equals(_absoluteDeviationSwing, value))
                {
                    return;
                }

                _absoluteDeviationSwing = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationSwing));
            }
        }

        public double? PercentualDeviationSwing
        {
            get => _percentualDeviationSwing;
            set
            {
                if (Nullable.Equals(_percentualDeviationSwing, value))
                {
                    return;
                }

                _percentualDeviationSwing = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationSwing));
            }
        }

        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                // Static object.Equals handles null on either side and otherwise uses
                // NorrorelColor's own Equals.
                if (Equals(_rowColor, value))
                {
                    return;
                }

                _rowColor = value;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;
            set
            {
                if (Equals(_alternateRowColor, value))
                {
                    return;
                }

                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        /// <summary>
        /// This is true whenever a value was found, including a value of 0.
        /// </summary>
        [JsonIgnore]
        public bool HasValue => NutrientValue != null;

        /// <summary>
        /// Depending on the mode, this restores one bound pair from the framework constraint and
        /// recomputes only that pair's deviations. Any other mode changes nothing, and swing bounds
        /// are never touched here. frameworkNutrientConstraint is dereferenced only inside the two
        /// matching branches.
        /// </summary>
        public void SetFrameworkMaterialConstraint(NutrientConstraint frameworkNutrientConstraint, FormulaPushPullRestoreMode formulaPushPullRestoreMode)
        {
            if (formulaPushPullRestoreMode == FormulaPushPullRestoreMode.RestoreMinMax)
            {
                Minimum = frameworkNutrientConstraint.VisualMinimum;
                Maximum = frameworkNutrientConstraint.VisualMaximum;
                AbsoluteDeviationMinMax = DeviationReportHelper.CalculateDeviation(NutrientValue, Minimum, Maximum, false);
                PercentualDeviationMinMax = DeviationReportHelper.CalculateDeviation(NutrientValue, Minimum, Maximum, true);
            }
            else if (formulaPushPullRestoreMode == FormulaPushPullRestoreMode.RestoreLowerUpperLimit)
            {
                LowerLimit = frameworkNutrientConstraint.VisualLowerLimit;
                UpperLimit = frameworkNutrientConstraint.VisualUpperLimit;
                AbsoluteDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(NutrientValue, LowerLimit, UpperLimit, false);
                PercentualDeviationLowerUpper = DeviationReportHelper.CalculateDeviation(NutrientValue, LowerLimit, UpperLimit, true);
            }
        }

        /// <summary>
        /// All bounds and deviations are removed, but the nutrient identity, display data and
        /// NutrientValue are kept. HasValue stays as it was, while every Has...Constraint becomes
        /// false through the setters' notifications.
        /// </summary>
        public void ClearMaterialConstraint()
        {
            Minimum = null;
            Maximum = null;
            LowerLimit = null;
            UpperLimit = null;
            SwingMinimum = null;
            SwingMaximum = null;

            AbsoluteDeviationMinMax = null;
            PercentualDeviationMinMax = null;
            AbsoluteDeviationLowerUpper = null;
            PercentualDeviationLowerUpper = null;
            AbsoluteDeviationSwing = null;
            PercentualDeviationSwing = null;
        }

        /// <summary>
        /// A deviation counts only when the column is visible, an absolute deviation exists and at
        /// least one bound is set; the percentual value is not checked. Example: isVisible true,
        /// Minimum 5, Maximum null, AbsoluteDeviationMinMax 0.3 gives true, but a null
        /// AbsoluteDeviationMinMax gives false.
        /// </summary>
        public bool HasMinMaxDeviation(bool isVisible)
        {
            return isVisible && AbsoluteDeviationMinMax != null && (Minimum != null || Maximum != null);
        }

        /// <summary>
        /// This applies the same rule as the min/max check to the lower and upper limits.
        /// </summary>
        public bool HasLowerUpperLimitDeviation(bool isVisible)
        {
            return isVisible && AbsoluteDeviationLowerUpper != null && (LowerLimit != null || UpperLimit != null);
        }

        /// <summary>
        /// This applies the same rule to the swing bounds, which are only set for OnProduct rows
        /// that had a swing constraint.
        /// </summary>
        public bool HasSwingMinMaxDeviation(bool isVisible)
        {
            return isVisible && AbsoluteDeviationSwing != null && (SwingMinimum != null || SwingMaximum != null);
        }

        /// <summary>
        /// A single bound is enough: Minimum 5 with Maximum null still counts as a constraint.
        /// </summary>
        public bool HasMinMaxConstraint => Minimum != null || Maximum != null;

        public bool HasLowerUpperLimitConstraint => LowerLimit != null || UpperLimit != null;

        public bool HasSwingMinMaxConstraint => SwingMinimum != null || SwingMaximum != null;
    }
}
