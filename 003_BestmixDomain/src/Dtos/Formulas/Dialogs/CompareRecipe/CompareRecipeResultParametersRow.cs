/*
 * Builds one row of the recipe comparison's parameter table. The row holds the parameter's
 * identity and, for a source and a target formula, its value, target, minimum and maximum, each
 * with a difference and a percentage. The constructor copies identity data from a ListParameter.
 * Callers then chain SetSourceParameterValues, SetTargetParameterValues and CalculateDifferences,
 * each of which returns the same row. CalculateDifferences must come last because it reads what
 * the two setters stored, and nothing recomputes the differences when those values change. Every
 * setter is private, ignores an equal value and otherwise raises a change notification.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeResultParametersRow : OverwritableObjectWithListObjects
    {
        private int parameterId;
        private string? parameterCode;
        private string? parameterDescription;
        private string? parameterExtendedDescription;
        private string? parameterType;
        private string? parameterUnit;
        private int numberOfDecimals;
        private NorrorelDataType? dataType;
        private ParameterListValueCollection? listValues;
        /// <summary>
        /// Source and target values are stored as object exactly as read from the parameter value;
        /// only those boxed as double take part in the difference calculations, see CastToDouble.
        /// </summary>
        private object? sourceParameterValue;
        private object? targetParameterValue;
        private double? parameterValueDifference;
        private double? parameterValueDifferencePerc;
        private object? sourceParameterTarget;
        private object? targetParameterTarget;
        private double? parameterTargetDifference;
        private double? parameterTargetDifferencePerc;
        private object? sourceParameterMinimum;
        private object? targetParameterMinimum;
        private double? parameterMinimumDifference;
        private double? parameterMinimumDifferencePerc;
        private object? sourceParameterMaximum;
        private object? targetParameterMaximum;
        private double? parameterMaximumDifference;
        private double? parameterMaximumDifferencePerc;

        /// <summary>
        /// Only the identification part is filled here; all source, target and difference
        /// properties stay null until the chained calls set them.
        /// </summary>
        public CompareRecipeResultParametersRow(ListParameter parameter)
        {
            SetIdentificationInformation(parameter);
        }

        [ProtectedField]
        public int ParameterId
        {
            get => parameterId;
            private set
            {
                if (parameterId == value)
                    return;

                parameterId = value;
                NotifyOfPropertyChange(nameof(ParameterId));
            }
        }

        public string? ParameterCode
        {
            get => parameterCode;
            private set
            {
                if (string.Equals(parameterCode, value, StringComparison.Ordinal))
                    return;

                parameterCode = value;
                NotifyOfPropertyChange(nameof(ParameterCode));
            }
        }

        public string? ParameterDescription
        {
            get => parameterDescription;
            private set
            {
                if (string.Equals(parameterDescription, value, StringComparison.Ordinal))
                    return;

                parameterDescription = value;
                NotifyOfPropertyChange(nameof(ParameterDescription));
            }
        }

        public string? ParameterExtendedDescription
        {
            get => parameterExtendedDescription;
            private set
            {
                if (string.Equals(parameterExtendedDescription, value, StringComparison.Ordinal))
                    return;

                parameterExtendedDescription = value;
                NotifyOfPropertyChange(nameof(ParameterExtendedDescription));
            }
        }

        public string? ParameterType
        {
            get => parameterType;
            private set
            {
                if (string.Equals(parameterType, value, StringComparison.Ordinal))
                    return;

                parameterType = value;
                NotifyOfPropertyChange(nameof(ParameterType));
            }
        }

        public string? ParameterUnit
        {
            get => parameterUnit;
            private set
            {
                if (string.Equals(parameterUnit, value, StringComparison.Ordinal))
                    return;

                parameterUnit = value;
                NotifyOfPropertyChange(nameof(ParameterUnit));
            }
        }

        public int NumberOfDecimals
        {
            get => numberOfDecimals;
            private set
            {
                if (numberOfDecimals == value)
                    return;

                numberOfDecimals = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
            }
        }

        public NorrorelDataType? DataType
        {
            get => dataType;
            private set
            {
                if (Equals(dataType, value))
                    return;

                dataType = value;
                // IsPriceParameter and IsNumericParameter are computed from DataType, so their
                // notifications are raised here as well; they decide whether any difference is
                // calculated at all.
                NotifyOfPropertyChange(nameof(IsPriceParameter));
                NotifyOfPropertyChange(nameof(IsNumericParameter));
                NotifyOfPropertyChange(nameof(DataType));
            }
        }

        public ParameterListValueCollection? ListValues
        {
            get => listValues;
            private set
            {
                if (Equals(listValues, value))
                    return;

                listValues = value;
                NotifyOfPropertyChange(nameof(ListValues));
            }
        }

        public object? SourceParameterValue
        {
            get => sourceParameterValue;
            private set
            {
                // Equals(object, object) compares boxed values by value, so storing the same
                // double again raises no notification.
                if (Equals(sourceParameterValue, value))
                    return;

                sourceParameterValue = value;
                NotifyOfPropertyChange(nameof(SourceParameterValue));
            }
        }

        public object? TargetParameterValue
        {
            get => targetParameterValue;
            private set
            {
                if (Equals(targetParameterValue, value))
                    return;

                targetParameterValue = value;
                NotifyOfPropertyChange(nameof(TargetParameterValue));
            }
        }

        public double? ParameterValueDifference
        {
            get => parameterValueDifference;
            private set
            {
                if (Nullable.Equals(parameterValueDifference, value))
                    return;

                parameterValueDifference = value;
                NotifyOfPropertyChange(nameof(ParameterValueDifference));
            }
        }

        public double? ParameterValueDifferencePerc
        {
            get => parameterValueDifferencePerc;
            private set
            {
                if (Nullable.Equals(parameterValueDifferencePerc, value))
                    return;

                parameterValueDifferencePerc = value;
                NotifyOfPropertyChange(nameof(ParameterValueDifferencePerc));
            }
        }

        public object? SourceParameterTarget
        {
            get => sourceParameterTarget;
            private set
            {
                if (Equals(sourceParameterTarget, value))
                    return;

                sourceParameterTarget = value;
                NotifyOfPropertyChange(nameof(SourceParameterTarget));
            }
        }

        public object? TargetParameterTarget
        {
            get => targetParameterTarget;
            private set
            {
                if (Equals(targetParameterTarget, value))
                    return;

                targetParameterTarget = value;
                NotifyOfPropertyChange(nameof(TargetParameterTarget));
            }
        }

        public double? ParameterTargetDifference
        {
            get => parameterTargetDifference;
            private set
            {
                if (Nullable.Equals(parameterTargetDifference, value))
                    return;

                parameterTargetDifference = value;
                NotifyOfPropertyChange(nameof(ParameterTargetDifference));
            }
        }

        public double? ParameterTargetDifferencePerc
        {
            get => parameterTargetDifferencePerc;
            private set
            {
                if (Nullable.Equals(parameterTargetDifferencePerc, value))
                    return;

                parameterTargetDifferencePerc = value;
                NotifyOfPropertyChange(nameof(ParameterTargetDifferencePerc));
            }
        }

        public object? SourceParameterMinimum
        {
            get => sourceParameterMinimum;
            private set
            {
                if (Equals(sourceParameterMinimum, value))
                    return;

                sourceParameterMinimum = value;
                NotifyOfPropertyChange(nameof(SourceParameterMinimum));
            }
        }

        public object? TargetParameterMinimum
        {
            get => targetParameterMinimum;
            private set
            {
                if (Equals(targetParameterMinimum, value))
                    return;

                targetParameterMinimum = value;
                NotifyOfPropertyChange(nameof(TargetParameterMinimum));
            }
        }

        public double? ParameterMinimumDifference
        {
            get => parameterMinimumDifference;
            private set
            {
                if (Nullable.Equals(parameterMinimumDifference, value))
                    return;

                parameterMinimumDifference = value;
                NotifyOfPropertyChange(nameof(ParameterMinimumDifference));
            }
        }

        public double? ParameterMinimumDifferencePerc
        {
            get => parameterMinimumDifferencePerc;
            private set
            {
                if (Nullable.Equals(parameterMinimumDifferencePerc, value))
                    return;

                parameterMinimumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(ParameterMinimumDifferencePerc));
            }
        }

        public object? SourceParameterMaximum
        {
            get => sourceParameterMaximum;
            private set
            {
                if (Equals(sourceParameterMaximum, value))
                    return;

                sourceParameterMaximum = value;
                NotifyOfPropertyChange(nameof(SourceParameterMaximum));
            }
        }

        public object? TargetParameterMaximum
        {
            get => targetParameterMaximum;
            private set
            {
                if (Equals(targetParameterMaximum, value))
                    return;

                targetParameterMaximum = value;
                NotifyOfPropertyChange(nameof(TargetParameterMaximum));
            }
        }

        public double? ParameterMaximumDifference
        {
            get => parameterMaximumDifference;
            private set
            {
                if (Nullable.Equals(parameterMaximumDifference, value))
                    return;

                parameterMaximumDifference = value;
                NotifyOfPropertyChange(nameof(ParameterMaximumDifference));
            }
        }

        public double? ParameterMaximumDifferencePerc
        {
            get => parameterMaximumDifferencePerc;
            private set
            {
                if (Nullable.Equals(parameterMaximumDifferencePerc, value))
                    return;

                parameterMaximumDifferencePerc = value;
                NotifyOfPropertyChange(nameof(ParameterMaximumDifferencePerc));
            }
        }

        /// <summary>
        /// ParameterType and ParameterUnit become null through the null-conditional reads when the
        /// parameter has no data type or no unit. DataType itself is kept for the price and numeric
        /// checks.
        /// </summary>
        private void SetIdentificationInformation(ListParameter parameter)
        {
            ParameterId = parameter.Id;
            ParameterCode = parameter.Code;
            ParameterDescription = parameter.DescriptionOrNoDescription;
            ParameterExtendedDescription = parameter.ExtendedDescriptionText;
            ParameterType = parameter.DataType?.DisplayValue;
            ParameterUnit = parameter.Unit?.DescriptionOrNoDescription;

            DataType = parameter.DataType;
            ListValues = parameter.ListValues;
            NumberOfDecimals = parameter.NumberOfDecimals;
        }

        /// <summary>
        /// Copies the four visual values of the source side and returns the row, so the target
        /// setter and CalculateDifferences can be chained.
        /// </summary>
        public CompareRecipeResultParametersRow SetSourceParameterValues(ParameterValue parameterValue)
        {
            SourceParameterValue = parameterValue.VisualValue;
            SourceParameterTarget = parameterValue.TargetVisualValue;
            SourceParameterMinimum = parameterValue.MinimumVisualValue;
            SourceParameterMaximum = parameterValue.MaximumVisualValue;
            return this;
        }

        /// <summary>
        /// Mirrors SetSourceParameterValues for the target side. If either side is never set, its
        /// four values stay null.
        /// </summary>
        public CompareRecipeResultParametersRow SetTargetParameterValues(ParameterValue parameterValue)
        {
            TargetParameterValue = parameterValue.VisualValue;
            TargetParameterTarget = parameterValue.TargetVisualValue;
            TargetParameterMinimum = parameterValue.MinimumVisualValue;
            TargetParameterMaximum = parameterValue.MaximumVisualValue;
            return this;
        }

        public CompareRecipeResultParametersRow CalculateDifferences()
        {
            // IsPriceParameter and IsNumericParameter read DataType, so a row whose
            // parameter had no data type leaves all differences null.
            if (IsPriceParameter || IsNumericParameter)
            {
                // Builds all four (source, target) pairs up front. Each pair writes only its own
                // two properties, so the order in which the dictionary yields them does not
                // matter.
                var parametersValuesByType = CreateParametersValuesByType();

                foreach (var parameterValue in parametersValuesByType)
                {
                    switch (parameterValue.Key)
                    {
                        case Enums.ParameterType.Value:
                            // The absolute difference is stored before the percentage because the
                            // percentage calculation takes it as input.
                            ParameterValueDifference = CalculateDifference(parameterValue.Value.sourceValue,
                                parameterValue.Value.targetValue);
                            ParameterValueDifferencePerc = CalculateDifferencePerc(parameterValue.Value.sourceValue, parameterValue.Value.targetValue, ParameterValueDifference);
                            break;
                        case Enums.ParameterType.TargetValue:
                            ParameterTargetDifference = CalculateDifference(parameterValue.Value.sourceValue,
                                parameterValue.Value.targetValue);
                            ParameterTargetDifferencePerc = CalculateDifferencePerc(parameterValue.Value.sourceValue, parameterValue.Value.targetValue, ParameterTargetDifference);
                            break;
                        case Enums.ParameterType.MinimumValue:
                            ParameterMinimumDifference = CalculateDifference(parameterValue.Value.sourceValue,
                                parameterValue.Value.targetValue);
                            ParameterMinimumDifferencePerc = CalculateDifferencePerc(parameterValue.Value.sourceValue, parameterValue.Value.targetValue, ParameterMinimumDifference);
                            break;
                        case Enums.ParameterType.MaximumValue:
                            ParameterMaximumDifference = CalculateDifference(parameterValue.Value.sourceValue,
                                parameterValue.Value.targetValue);
                            ParameterMaximumDifferencePerc = CalculateDifferencePerc(parameterValue.Value.sourceValue, parameterValue.Value.targetValue, ParameterMaximumDifference);
                            break;
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Maps each value kind to its source and target pair, already converted to double?; for
        /// example, Value maps to (SourceParameterValue, TargetParameterValue).
        /// </summary>
        private Dictionary<Enums.ParameterType, (double? sourceValue, double? targetValue)> CreateParametersValuesByType()
        {
            return new Dictionary<Enums.ParameterType, (double? sourceValue, double? targetValue)>
            {
                { Enums.ParameterType.Value, CastToDouble(SourceParameterValue, TargetParameterValue) },
                { Enums.ParameterType.TargetValue, CastToDouble(SourceParameterTarget, TargetParameterTarget) },
                { Enums.ParameterType.MinimumValue, CastToDouble(SourceParameterMinimum, TargetParameterMinimum) },
                { Enums.ParameterType.MaximumValue, CastToDouble(SourceParameterMaximum, TargetParameterMaximum) },
            };
        }

        /// <summary>
        /// Delegates to CompareDifferenceHelper so that rows and price rows use the same difference
        /// rule.
        /// </summary>
        private double? CalculateDifference(double? sourceValue, double? targetValue)
        {
            return CompareDifferenceHelper.CalculateDifference(sourceValue, targetValue);
        }

        /// <summary>
        /// Chooses the percentage formula by data type. Numeric parameters pass source, target and
        /// difference to CalculateNumericDifferencePercentage. Price parameters pass only source
        /// and difference to CalculateDifferencePercentage. The numeric check comes first. If
        /// neither matches, the result stays null, but CalculateDifferences only calls this for one
        /// of the two types.
        /// </summary>
        private double? CalculateDifferencePerc(double? sourceValue, double? targetValue, double? difference)
        {
            double? result = default;

            if (IsNumericParameter)
            {
                var (source, target) = CastToDouble(sourceValue, targetValue);
                result = CompareDifferenceHelper.CalculateNumericDifferencePercentage(source, target, difference);
            }
            else if (IsPriceParameter)
            {
                var (source, target) = CastToDouble(sourceValue, targetValue);
                result = CompareDifferenceHelper.CalculateDifferencePercentage(source, difference);
            }

            return result;
        }

        /// <summary>
        /// The as double? cast only unboxes values boxed as double. A boxed int such as 5, a
        /// decimal or a string yields null, as does null itself, so values stored as any other type
        /// enter the difference calculations as null.
        /// </summary>
        private (double? sourceValue, double? targetValue) CastToDouble(object? sourceValue, object? targetValue)
        {
            return (sourceValue as double?, targetValue as double?);
        }

        /// <summary>
        /// Both checks compare DataType.Name with the display value of the matching parameter type;
        /// a null DataType makes both false.
        /// </summary>
        private bool IsPriceParameter => DataType?.Name == NorrorelEnums.BestmixParameterType.PriceParameter.DisplayValue;
        private bool IsNumericParameter => DataType?.Name == NorrorelEnums.BestmixParameterType.NumericParameter.DisplayValue;
    }
}
