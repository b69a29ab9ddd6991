/*
 * Holds one parameter value as captured in a snapshot, together with how it changed since the
 * previous snapshot, and chooses what a comparison view shows. Each setter returns early on an
 * equal value and otherwise raises change notifications, including for the computed VisualValue,
 * DataTypeName and DataType that read it. One constructor compares the value with the previous
 * one: numeric and price values get a difference, a percentage and a flag from
 * ValueComparisonHelper, while other types are compared as strings. The other constructor builds a
 * row that carries only an optimization status. SetVisualValue then switches the shown number
 * between none, the difference and the percentage.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
    /// <summary>
    /// NotifyOfPropertyChange, called by every setter below, is not declared here and comes from
    /// OverwritableObject or its bases.
    /// </summary>
    public class SnapshotParameterValue : OverwritableObject
    {
        private DateTime _createdOn;

        public DateTime CreatedOn
        {
            get { return _createdOn; }
            set
            {
                if (DateTime.Equals(_createdOn, value))
                {
                    return;
                }

                _createdOn = value;
                NotifyOfPropertyChange(nameof(CreatedOn));
            }
        }

        private ParameterValue _parameterValue;

        public ParameterValue ParameterValue
        {
            get { return _parameterValue; }
            set
            {
                if (Equals(_parameterValue, value))
                {
                    return;
                }

                _parameterValue = value;
                // DataTypeName reads ParameterValue and DataType reads DataTypeName, so both are
                // notified together with the property itself.
                NotifyOfPropertyChange(nameof(DataTypeName));
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(ParameterValue));
            }
        }

        /// <summary>
        /// Display copy; the three-argument constructor fills it from ParameterValue.Clone()
        /// instead of sharing the same reference.
        /// </summary>
        private ParameterValue _visualParameterValue;

        public ParameterValue VisualParameterValue
        {
            get { return _visualParameterValue; }
            set
            {
                if (Equals(_visualParameterValue, value))
                {
                    return;
                }

                _visualParameterValue = value;
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(VisualParameterValue));
            }
        }

        /// <summary>
        /// A non-empty OptimizationStatus comes first, then VisualValueNumeric when set, then the
        /// visual parameter's own value. The status check has to come first because the status-only
        /// constructor never sets VisualParameterValue.
        /// </summary>
        [JsonIgnore]
        public object VisualValue => !string.IsNullOrEmpty(OptimizationStatus) ? 
            (object)OptimizationStatus : (VisualValueNumeric != null) ?
            VisualValueNumeric : VisualParameterValue.VisualValue;

        private double? _difference;

        /// <summary>
        /// The three-argument constructor sets this only for numeric and price values; otherwise it
        /// stays null unless assigned directly.
        /// </summary>
        public double? Difference
        {
            get { return _difference; }
            set
            {
                if (Nullable.Equals(_difference, value))
                {
                    return;
                }

                _difference = value;
                NotifyOfPropertyChange(nameof(Difference));
            }
        }

        private double? _differencePercentage;

        public double? DifferencePercentage
        {
            get { return _differencePercentage; }
            set
            {
                if (Nullable.Equals(_differencePercentage, value))
                {
                    return;
                }

                _differencePercentage = value;
                NotifyOfPropertyChange(nameof(DifferencePercentage));
            }
        }

        private double? _visualValueNumeric;

        /// <summary>
        /// When not null, it replaces the visual parameter value in VisualValue. SetVisualValue
        /// sets it to Difference or DifferencePercentage, or clears it.
        /// </summary>
        public double? VisualValueNumeric
        {
            get { return _visualValueNumeric; }
            set
            {
                if (Nullable.Equals(_visualValueNumeric, value))
                {
                    return;
                }

                _visualValueNumeric = value;
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(VisualValueNumeric));
            }
        }

        private bool _isDifferent;

        public bool IsDifferent
        {
            get { return _isDifferent; }
            set
            {
                if (_isDifferent == value)
                {
                    return;
                }

                _isDifferent = value;
                NotifyOfPropertyChange(nameof(IsDifferent));
            }
        }

        /// <summary>
        /// Comes from ParameterValue; without one, a non-empty status gives the Text type name and
        /// anything else gives null.
        /// </summary>
        [JsonIgnore]
        public string DataTypeName => ParameterValue?.DataTypeName ?? 
            (!String.IsNullOrEmpty(OptimizationStatus) ? NorrorelDataType.Text.Name : (string) null) ;

        private string _dataTypeNameOverride;

        /// <summary>
        /// When not null, it takes the place of DataTypeName in DataType. SetVisualValue clears it
        /// and never sets it.
        /// </summary>
        public string DataTypeNameOverride
        {
            get { return _dataTypeNameOverride; }
            set
            {
                if (string.Equals(_dataTypeNameOverride, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dataTypeNameOverride = value;
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(DataTypeNameOverride));
            }
        }

        private string _optimizationStatus;

        public string OptimizationStatus
        {
            get { return _optimizationStatus; }
            set
            {
                if (string.Equals(_optimizationStatus, value, StringComparison.Ordinal))
                {
                    return;
                }

                _optimizationStatus = value;
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(DataTypeName));
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(OptimizationStatus));
            }
        }

        [JsonIgnore]
        public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeNameOverride ?? DataTypeName);

        /// <summary>
        /// Sets nothing, so every value comes from later property assignment.
        /// </summary>
        public SnapshotParameterValue()
        {
        }

        /// <summary>
        /// parameterValue is cloned and read, so it must be present; previousParameterValue may be
        /// null, in which case the helpers receive null as the previous value.
        /// </summary>
        public SnapshotParameterValue(DateTime createdOn, ParameterValue parameterValue, ParameterValue previousParameterValue)
        {
            CreatedOn = createdOn;
            ParameterValue = parameterValue;
            VisualParameterValue = parameterValue.Clone();
            if (ParameterValue.DataTypeName == NorrorelDataType.Numeric.Name ||
                ParameterValue.DataTypeName == NorrorelDataType.Price.Name )
            {
                Difference = ValueComparisonHelper.CalculateDifference( previousParameterValue?.VisualValue.ToNullableDouble(), parameterValue.VisualValue.ToNullableDouble());
                DifferencePercentage = ValueComparisonHelper.CalculateDifferencePercentage(previousParameterValue?.VisualValue.ToNullableDouble(), parameterValue.VisualValue.ToNullableDouble());
                // Receives the Difference computed just above, so it must stay after that
                // assignment.
                IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousParameterValue?.VisualValue.ToNullableDouble(), parameterValue.VisualValue.ToNullableDouble(), Difference);
            }
            else
            {
                // Non-numeric types compare as strings: previous "A" and current "B" give true.
                // With no previous value, a non-null current value gives true, and both null give
                // false.
                IsDifferent = ParameterValue.VisualValue?.ToString() != previousParameterValue?.VisualValue?.ToString();
            }
        }

        /// <summary>
        /// Status-only row: VisualValue shows the status and DataTypeName yields the Text type
        /// name.
        /// </summary>
        public SnapshotParameterValue(DateTime createdOn, string optimizationStatusName)
        {
            CreatedOn = createdOn;
            OptimizationStatus = optimizationStatusName;
        }

        public void SetVisualValue(string valueOptionName, bool isOptimizationStatusNameRow, bool signDifference)
        {
            // Status rows have no ParameterValue, and the check below reads it, so they return
            // untouched.
            if (isOptimizationStatusNameRow) return;
            DataTypeNameOverride = null;
            // && binds tighter than ||, so this reads: the Value option, or a type that is neither
            // numeric nor price; either way the captured value is shown.
            if (valueOptionName == BestmixSequenceComparisonValue.Value.Name || 
                ParameterValue.DataTypeName != NorrorelDataType.Numeric.Name &&
                ParameterValue.DataTypeName != NorrorelDataType.Price.Name )
            {
                VisualValueNumeric = null;
                return;
            }

            // Example: a numeric row with Difference 2 and this option ends with VisualValue 2.
            if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name)
            {
                VisualValueNumeric = Difference;
            }
            else if (valueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name)
            {
                VisualValueNumeric = DifferencePercentage;
            }
            else
            {
                // Reached only for a numeric or price row whose option is none of the three known
                // names.
                throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid type name provided");
            }
        }
    }
}
