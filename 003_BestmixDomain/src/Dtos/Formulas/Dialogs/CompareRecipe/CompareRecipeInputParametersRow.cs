/*
 * Holds one row of the recipe comparison dialog for a single input parameter. It pairs the source
 * and target recipe's displayed value, target, minimum and maximum with the differences between
 * them. The constructor copies the parameter's identification data. SetSourceParameterValues and
 * SetTargetParameterValues then fill the two sides, and CalculateDifferences, called after both,
 * derives absolute and percentage differences through CompareDifferenceHelper. The three public
 * methods return the row itself so calls can be chained, and every property has a private setter
 * that skips unchanged values and otherwise raises a change notification for binding.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    /// <summary>
    /// Rows for the input parameters dialog in compare recipes
    /// </summary>
    public class CompareRecipeInputParametersRow : OverwritableObject
    {
        private const double _tol = 0.000001;

        #region Private fields

        private int _parameterId;
        private string _parameterCode;
        private string _parameterDescription;
        private string _parameterExtendedDescription;
        private string _parameterType;
        private string _parameterUnit;
        private int _numberOfDecimals;
        private NorrorelDataType _dataType;
        private ParameterListValueCollection _listValues;
        /// <summary>
        /// Compared values are held as object because they come from the parameter values' visual
        /// forms; only those that are boxed doubles take part in the difference calculations.
        /// </summary>
        private object _sourceParameterValue;
        private object _targetParameterValue;
        /// <summary>
        /// Each difference field pairs with a percentage field; both stay null until
        /// CalculateDifferences writes them for a price or numeric parameter.
        /// </summary>
        private double? _parameterValueDifference;
        private double? _parameterValueDifferencePerc;
        private object _sourceParameterTarget;
        private object _targetParameterTarget;
        private double? _parameterTargetDifference;
        private double? _parameterTargetDifferencePerc;
        private object _sourceParameterMinimum;
        private object _targetParameterMinimum;
        private double? _parameterMinimumDifference;
        private double? _parameterMinimumDifferencePerc;
        private object _sourceParameterMaximum;
        private object _targetParameterMaximum;
        private double? _parameterMaximumDifference;
        private double? _parameterMaximumDifferencePerc;

        #endregion Private fields

        /// <summary>
        /// Only identification data is filled here, so all compared values and differences stay
        /// null until the Set...ParameterValues methods and CalculateDifferences are called.
        /// </summary>
        public CompareRecipeInputParametersRow(ListParameter parameter)
        {
            SetIdentificationInformation(parameter);
        }

        #region Public properties

        #region Identification Info

        [Norrorel.Framework.Attributes.DomainPropertyAttributes.ProtectedField]
        public int ParameterId
        {
            get { return _parameterId; }
            // Every setter in the row follows this pattern: it returns early when the value is
            // unchanged, so bound views get no redundant change notification.
            private set
            {
                if (_parameterId == value)
                    return;
                _parameterId = value;
                NotifyOfPropertyChange(() => ParameterId);
            }
        }

        public string ParameterCode
        {
            get { return _parameterCode; }
            private set
            {
                // Ordinal comparison is case-sensitive, so a code that changes only in letter
                // case, such as "ab" to "AB", still counts as a change and notifies.
                if (String.Equals(_parameterCode, value, StringComparison.Ordinal))
                    return;
                _parameterCode = value;
                NotifyOfPropertyChange(() => ParameterCode);
            }
        }

        public string ParameterDescription
        {
            get { return _parameterDescription; }
            private set
            {
                if (String.Equals(_parameterDescription, value, StringComparison.Ordinal))
                    return;
                _parameterDescription = value;
                NotifyOfPropertyChange(() => ParameterDescription);
            }
        }

        public string ParameterExtendedDescription
        {
            get { return _parameterExtendedDescription; }
            private set
            {
                if (String.Equals(_parameterExtendedDescription, value, StringComparison.Ordinal))
                    return;
                _parameterExtendedDescription = value;
                NotifyOfPropertyChange(() => ParameterExtendedDescription);
            }
        }

        public string ParameterType
        {
            get { return _parameterType; }
            private set
            {
                if (String.Equals(_parameterType, value, StringComparison.Ordinal))
                    return;
                _parameterType = value;
                NotifyOfPropertyChange(() => ParameterType);
            }
        }

        public string ParameterUnit
        {
            get { return _parameterUnit; }
            private set
            {
                if (String.Equals(_parameterUnit, value, StringComparison.Ordinal))
                    return;
                _parameterUnit = value;
                NotifyOfPropertyChange(() => ParameterUnit);
            }
        }

        public int NumberOfDecimals
        {
            get { return _numberOfDecimals; }
            private set
            {
                if (_numberOfDecimals == value)
                    return;
                _numberOfDecimals = value;
                NotifyOfPropertyChange(() => NumberOfDecimals);
            }
        }

        public NorrorelDataType DataType
        {
            get { return _dataType; }
            private set
            {
                // IsPriceParameter and IsNumericParameter are computed from DataType, so they are
                // notified here as well; without this, bindings to them would keep values from the
                // previous data type.
                if (Equals(_dataType, value))
                    return;

                _dataType = value;

                NotifyOfPropertyChange(() => IsPriceParameter);
                NotifyOfPropertyChange(() => IsNumericParameter);

                NotifyOfPropertyChange(() => DataType);
            }
        }

        public ParameterListValueCollection ListValues
        {
            get { return _listValues; }
            private set
            {
                if (Equals(_listValues, value))
                    return;
                _listValues = value;
                NotifyOfPropertyChange(() => ListValues);
            }
        }

        #endregion Identification Info

        #region Value

        public object SourceParameterValue
        {
            get { return _sourceParameterValue; }
            private set
            {
                // Equals(object, object) compares boxed values by content, so replacing a boxed
                // 1.5 with another boxed 1.5 raises no notification even though the instances
                // differ.
                if (Equals(_sourceParameterValue, value))
                    return;
                _sourceParameterValue = value;
                NotifyOfPropertyChange(() => SourceParameterValue);
            }
        }

        public object TargetParameterValue
        {
            get { return _targetParameterValue; }
            private set
            {
                if (Equals(_targetParameterValue, value))
                    return;
                _targetParameterValue = value;
                NotifyOfPropertyChange(() => TargetParameterValue);
            }
        }

        public double? ParameterValueDifference
        {
            get { return _parameterValueDifference; }
            private set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the doubles, so
                // recomputing the same difference does not notify again.
                if (Nullable.Equals(_parameterValueDifference, value))
                    return;
                _parameterValueDifference = value;
                NotifyOfPropertyChange(() => ParameterValueDifference);
            }
        }

        public double? ParameterValueDifferencePerc
        {
            get { return _parameterValueDifferencePerc; }
            private set
            {
                if (Nullable.Equals(_parameterValueDifferencePerc, value))
                    return;
                _parameterValueDifferencePerc = value;
                NotifyOfPropertyChange(() => ParameterValueDifferencePerc);
            }
        }

        #endregion Value

        #region Target

        public object SourceParameterTarget
        {
            get { return _sourceParameterTarget; }
            private set
            {
                if (Equals(_sourceParameterTarget, value))
                    return;
                _sourceParameterTarget = value;
                NotifyOfPropertyChange(() => SourceParameterTarget);
            }
        }

        public object TargetParameterTarget
        {
            get { return _targetParameterTarget; }
            private set
            {
                if (Equals(_targetParameterTarget, value))
                    return;
                _targetParameterTarget = value;
                NotifyOfPropertyChange(() => TargetParameterTarget);
            }
        }

        public double? ParameterTargetDifference
        {
            get { return _parameterTargetDifference; }
            private set
            {
                if (Nullable.Equals(_parameterTargetDifference, value))
                    return;
                _parameterTargetDifference = value;
                NotifyOfPropertyChange(() => ParameterTargetDifference);
            }
        }

        public double? ParameterTargetDifferencePerc
        {
            get { return _parameterTargetDifferencePerc; }
            private set
            {
                if (Nullable.Equals(_parameterTargetDifferencePerc, value))
                    return;
                _parameterTargetDifferencePerc = value;
                NotifyOfPropertyChange(() => ParameterTargetDifferencePerc);
            }
        }

        #endregion Target

        #region Minimum

        public object SourceParameterMinimum
        {
            get { return _sourceParameterMinimum; }
            private set
            {
                if (Equals(_sourceParameterMinimum, value))
                    return;
                _sourceParameterMinimum = value;
                NotifyOfPropertyChange(() => SourceParameterMinimum);
            }
        }

        public object TargetParameterMinimum
        {
            get { return _targetParameterMinimum; }
            private set
            {
                if (Equals(_targetParameterMinimum, value))
                    return;
                _targetParameterMinimum = value;
                NotifyOfPropertyChange(() => TargetParameterMinimum);
            }
        }

        public double? ParameterMinimumDifference
        {
            get { return _parameterMinimumDifference; }
            private set
            {
                if (Nullable.Equals(_parameterMinimumDifference, value))
                    return;
                _parameterMinimumDifference = value;
                NotifyOfPropertyChange(() => ParameterMinimumDifference);
            }
        }

        public double? ParameterMinimumDifferencePerc
        {
            get { return _parameterMinimumDifferencePerc; }
            private set
            {
                if (Nullable.Equals(_parameterMinimumDifferencePerc, value))
                    return;
                _parameterMinimumDifferencePerc = value;
                NotifyOfPropertyChange(() => ParameterMinimumDifferencePerc);
            }
        }

        #endregion Minimum

        #region Maximum

        public object SourceParameterMaximum
        {
            get { return _sourceParameterMaximum; }
            private set
            {
                if (Equals(_sourceParameterMaximum, value))
                    return;
                _sourceParameterMaximum = value;
                NotifyOfPropertyChange(() => SourceParameterMaximum);
            }
        }

        public object TargetParameterMaximum
        {
            get { return _targetParameterMaximum; }
            private set
            {
                if (Equals(_targetParameterMaximum, value))
                    return;
                _targetParameterMaximum = value;
                NotifyOfPropertyChange(() => TargetParameterMaximum);
            }
        }

        public double? ParameterMaximumDifference
        {
            get { return _parameterMaximumDifference; }
            private set
            {
                if (Nullable.Equals(_parameterMaximumDifference, value))
                    return;
                _parameterMaximumDifference = value;
                NotifyOfPropertyChange(() => ParameterMaximumDifference);
            }
        }

        public double? ParameterMaximumDifferencePerc
        {
            get { return _parameterMaximumDifferencePerc; }
            private set
            {
                if (Nullable.Equals(_parameterMaximumDifferencePerc, value))
                    return;
                _parameterMaximumDifferencePerc = value;
                NotifyOfPropertyChange(() => ParameterMaximumDifferencePerc);
            }
        }

        #endregion Maximum

        #endregion Public properties

        #region Private methods

        private void SetIdentificationInformation(ListParameter parameter)
        {
            ParameterId = parameter.Id;
            ParameterCode = parameter.Code;
            ParameterDescription = parameter.DescriptionOrNoDescription;
            ParameterExtendedDescription = parameter.ExtendedDescriptionText;
            // The null-conditional gives a null type text for a parameter without a data type
            // instead of throwing.
            ParameterType = parameter.DataType?.DisplayValue;
            // A parameter without a unit likewise leaves ParameterUnit null.
            ParameterUnit = parameter.Unit?.DescriptionOrNoDescription;
            // IsPriceParameter and IsNumericParameter are false when DataType is null, so a
            // parameter without a data type keeps its differences at null.
            DataType = parameter.DataType;
            // ListValues and NumberOfDecimals are copied for display only and play no part in the
            // difference calculation.
            ListValues = parameter.ListValues;
            NumberOfDecimals = parameter.NumberOfDecimals;
        }

        #endregion Private methods

        /// <summary>
        /// Copies the source recipe's visual value, target, minimum and maximum from
        /// parameterValue, whose members are read directly, so it must not be null. Returning this
        /// allows a chain such as new
        /// row(p).SetSourceParameterValues(a).SetTargetParameterValues(b).CalculateDifferences().
        /// </summary>
        public CompareRecipeInputParametersRow SetSourceParameterValues(ParameterValue parameterValue)
        {
            SourceParameterValue = parameterValue.VisualValue;
            SourceParameterTarget = parameterValue.TargetVisualValue;
            SourceParameterMinimum = parameterValue.MinimumVisualValue;
            SourceParameterMaximum = parameterValue.MaximumVisualValue;

            return this;
        }

        /// <summary>
        /// Mirror of SetSourceParameterValues for the target recipe. Both must run before
        /// CalculateDifferences, because a side left unset stays null and reaches the helpers as
        /// null input.
        /// </summary>
        public CompareRecipeInputParametersRow SetTargetParameterValues(ParameterValue parameterValue)
        {
            TargetParameterValue = parameterValue.VisualValue;
            TargetParameterTarget = parameterValue.TargetVisualValue;
            TargetParameterMinimum = parameterValue.MinimumVisualValue;
            TargetParameterMaximum = parameterValue.MaximumVisualValue;

            return this;
        }

        /// <summary>
        /// Builds a source/target pair for each kind (value, target, minimum, maximum) and writes
        /// each kind's absolute difference and percentage into its own property pair. The
        /// percentage call receives the difference just computed, so the order of the two
        /// assignments in each case matters.
        /// </summary>
        public CompareRecipeInputParametersRow CalculateDifferences()
        {
            // For any other data type, or none, the method changes nothing, and all difference
            // properties keep their current values, which are null for a fresh row.
            if (this.IsPriceParameter || this.IsNumericParameter)
            {
                var parametersValuesByType = CreateParametersValuesByType();

                foreach (var parameterValues in parametersValuesByType)
                {
                    var type = parameterValues.Key;
                    // Deconstructs the stored tuple into the source and target doubles, either of
                    // which may be null.
                    var (sourceValue, targetValue) = parameterValues.Value;

                    // The enum is qualified with global:: because inside this class the simple
                    // name ParameterType resolves to the string property of that name, not to the
                    // enum.
                    switch (type)
                    {
                        // The dictionary holds exactly these four keys, so each case runs once per
                        // call.
                        case global::Bestmix.Domain.Enums.ParameterType.Value:
                            ParameterValueDifference = CalculateDifference(sourceValue, targetValue);
                            ParameterValueDifferencePerc = CalculateDifferencePerc(sourceValue, targetValue, ParameterValueDifference);

                            break;

                        case global::Bestmix.Domain.Enums.ParameterType.TargetValue:
                            ParameterTargetDifference = this.CalculateDifference(sourceValue, targetValue);
                            ParameterTargetDifferencePerc = this.CalculateDifferencePerc(sourceValue, targetValue, ParameterTargetDifference);
                            break;

                        case global::Bestmix.Domain.Enums.ParameterType.MinimumValue:
                            ParameterMinimumDifference = CalculateDifference(sourceValue, targetValue);
                            ParameterMinimumDifferencePerc = CalculateDifferencePerc(sourceValue, targetValue, ParameterMinimumDifference);
                            break;

                        case global::Bestmix.Domain.Enums.ParameterType.MaximumValue:
                            ParameterMaximumDifference = CalculateDifference(sourceValue, targetValue);
                            ParameterMaximumDifferencePerc = CalculateDifferencePerc(sourceValue, targetValue, ParameterMaximumDifference);
                            break;
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Maps each comparison kind to its source and target values converted by CastToDouble; a
        /// value that is not a boxed double becomes null in the pair.
        /// </summary>
        private Dictionary<global::Bestmix.Domain.Enums.ParameterType, (double? sourceValue, double? targetValue)> CreateParametersValuesByType()
        {
            return new Dictionary<global::Bestmix.Domain.Enums.ParameterType, (double? sourceValue, double? targetValue)>()
            {
                { global::Bestmix.Domain.Enums.ParameterType.Value,         CastToDouble(SourceParameterValue, TargetParameterValue)  },
                { global::Bestmix.Domain.Enums.ParameterType.TargetValue,   CastToDouble(SourceParameterTarget, TargetParameterTarget)},
                { global::Bestmix.Domain.Enums.ParameterType.MinimumValue,  CastToDouble(SourceParameterMinimum, TargetParameterMinimum)  },
                { global::Bestmix.Domain.Enums.ParameterType.MaximumValue,  CastToDouble(SourceParameterMaximum, TargetParameterMaximum)  }
            };

        }
        /// <summary>
        /// Thin wrapper that delegates to CompareDifferenceHelper, which decides how null inputs
        /// are treated.
        /// </summary>
        private double? CalculateDifference(double? sourceValue, double? targetValue)
        {
           return CompareDifferenceHelper.CalculateDifference(sourceValue, targetValue);
        }

        /// <summary>
        /// Numeric parameters get a percentage from source, target and difference, while price
        /// parameters get one from the source value and difference only; any other data type leaves
        /// the result at its default of null.
        /// </summary>
        private double? CalculateDifferencePerc(double? sourceValue, double? targetValue, double? difference)
        {
            double? differencePercentage = default;

            if (IsNumericParameter)
            {
                // The values are already nullable doubles, so boxing them into CastToDouble and
                // unboxing them again returns them unchanged.
                var (source, target) = CastToDouble(sourceValue, targetValue);

                differencePercentage = CompareDifferenceHelper.CalculateNumericDifferencePercentage(source, target, difference);
            }
            else if(IsPriceParameter)
            {
                // Only the source value serves as the base of a price percentage; the target
                // enters solely through the difference that was already computed.
                differencePercentage = CompareDifferenceHelper.
                    CalculateDifferencePercentage(valueSource: CastToDouble(sourceValue, targetValue).sourceValue, difference);
            }

            return differencePercentage;

        }

        /// <summary>
        /// The as double? conversion succeeds only for a boxed double or null; a boxed int 5, a
        /// decimal or a string yields null rather than throwing, so such values become null inputs
        /// to the difference helpers.
        /// </summary>
        private (double? sourceValue, double? targetValue) CastToDouble(object sourceValue, object targetValue)
        {
            return (sourceValue as double?, targetValue as double?);
        }

        /// <summary>
        /// With a null DataType the left side is null and never equals the display value, so the
        /// parameter counts as neither price nor numeric.
        /// </summary>
        private bool IsPriceParameter => DataType?.Name == BestmixParameterType.PriceParameter.DisplayValue;

        private bool IsNumericParameter => DataType?.Name == BestmixParameterType.NumericParameter.DisplayValue;
    }
}
