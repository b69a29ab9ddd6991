using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
    /// <summary>
    /// One value of a snapshot comparison row at a single snapshot date. VisualValue holds
    /// whichever figure the grid shows: the raw value, the difference, the percentage or the
    /// optimisation status text.
    /// </summary>
    public class SnapshotAnalysisValue : OverwritableObject
    {
        #region Properties

        #region CreatedOn

        private DateTime _createdOn;

        /// <summary>
        /// Gets or sets the date and time the value was created on.
        /// </summary>
        public DateTime CreatedOn
        {
            get { return _createdOn; }
            set
            {
                // Setters skip equal values so no change notification is raised when nothing
                // changed.
                if (EqualityComparer<DateTime>.Default.Equals(_createdOn, value)) return;

                _createdOn = value;
                NotifyOfPropertyChange(nameof(CreatedOn));
            }
        }

        #endregion

        #region Value

        private double? _value;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public double? Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<double?>.Default.Equals(_value, value)) return;

                _value = value;
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        #endregion

        #region NrOfDecimals

        private int? _nrOfDecimals;

        /// <summary>
        /// Gets or sets the number of decimals of the value.
        /// </summary>
        /// <value>
        /// The number of decimals.
        /// </value>
        public int? NrOfDecimals
        {
            get { return _nrOfDecimals; }
            set
            {
                if (EqualityComparer<int?>.Default.Equals(_nrOfDecimals, value)) return;

                _nrOfDecimals = value;
                NotifyOfPropertyChange(nameof(NrOfDecimals));
            }
        }

        #endregion

        #region Difference

        private double? _difference;

        /// <summary>
        /// Gets or sets the difference.
        /// </summary>
        public double? Difference
        {
            get { return _difference; }
            set
            {
                if (EqualityComparer<double?>.Default.Equals(_difference, value)) return;

                _difference = value;
                NotifyOfPropertyChange(nameof(Difference));
            }
        }

        #endregion

        #region DifferencePercentage

        private double? _differencePercentage;

        /// <summary>
        /// Gets or sets the difference percentage.
        /// </summary>
        public double? DifferencePercentage
        {
            get { return _differencePercentage; }
            set
            {
                if (EqualityComparer<double?>.Default.Equals(_differencePercentage, value)) return;

                _differencePercentage = value;
                NotifyOfPropertyChange(nameof(DifferencePercentage));
            }
        }

        #endregion

        #region VisualValue

        /// <summary>
        /// Typed as object because it holds a nullable double for numeric rows and a string for
        /// optimisation-status rows.
        /// </summary>
        private object _visualValue;

        /// <summary>
        /// Gets or sets the visual value.
        /// </summary>
        public object VisualValue
        {
            get { return _visualValue; }
            set
            {
                if (EqualityComparer<object>.Default.Equals(_visualValue, value)) return;

                _visualValue = value;
                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        #endregion

        #region IsDifferent

        private bool _isDifferent;

        /// <summary>
        /// Gets or sets a value indicating whether this value is different.
        /// </summary>
        public bool IsDifferent
        {
            get { return _isDifferent; }
            set
            {
                if (_isDifferent == value) return;

                _isDifferent = value;
                NotifyOfPropertyChange(nameof(IsDifferent));
            }
        }

        #endregion

        #region OptimizationStatus

        private string _optimizationStatus;

        /// <summary>
        /// Gets or sets the optimization status.
        /// </summary>
        public string OptimizationStatus
        {
            get { return _optimizationStatus; }
            set
            {
                if (StringComparer.Ordinal.Equals(_optimizationStatus, value)) return;

                _optimizationStatus = value;
                NotifyOfPropertyChange(nameof(OptimizationStatus));
            }
        }

        #endregion

        #endregion

        #region Constructors

        public SnapshotAnalysisValue() { }

        /// <summary>
        /// Gets an instance of the <see cref="SnapshotAnalysisValue"/> class.
        /// </summary>
        /// <param name="createdOn">Date and time the value was created on.</param>
        /// <param name="value">The value</param>
        /// <param name="previousValue">The previous value.</param>
        /// <param name="rowNrOfDecimals">The number of decimals specified on the snapshot row.</param>
        public SnapshotAnalysisValue(DateTime createdOn, double? value, double? previousValue, int? rowNrOfDecimals)
        {
            // Difference must be assigned before IsDifferent, which reads it back from the
            // property.
            CreatedOn = createdOn;
            Value = value;
            NrOfDecimals = rowNrOfDecimals;
            // Starts out showing the raw value; SetVisualValue switches it to the difference or
            // the percentage later.
            VisualValue = value;
            // Both figures compare against the previous snapshot's value, so the first snapshot
            // passes its previous value as given by the caller.
            Difference = ValueComparisonHelper.CalculateDifference(previousValue, value);
            DifferencePercentage = ValueComparisonHelper.CalculateDifferencePercentage(previousValue, value);
            IsDifferent = ValueComparisonHelper.CalculateIsDifferent(previousValue, value, Difference);
        }

        /// <summary>
        /// Gets an instance of the <see cref="SnapshotAnalysisValue"/> class.
        /// </summary>
        /// <param name="createdOn">Date and time the value was created on.</param>
        /// <param name="optimizationStatusName">Name of the optimization status.</param>
        public SnapshotAnalysisValue(DateTime createdOn, string optimizationStatusName)
        {
            // Status values carry no numeric Value, Difference or percentage; those stay null and
            // IsDifferent stays false.
            CreatedOn = createdOn;
            OptimizationStatus = optimizationStatusName;
            VisualValue = optimizationStatusName;
        }

        #endregion

        /// <summary>
        /// Picks the figure to show from the chosen comparison option name. Status rows always show
        /// the status text and ignore the option and the decimals.
        /// </summary>
        public void SetVisualValue(string valueOptionName, bool isOptimizationStatusNameRow, int? decimals)
        {
            if (isOptimizationStatusNameRow)
            {
                VisualValue = OptimizationStatus;
                return;
            }

            // Decimals are stored before the option is checked, so they are already set when an
            // unknown name throws.
            NrOfDecimals = decimals;
            // Names are compared with == on strings, so the match is ordinal and case-sensitive.
            if (valueOptionName == BestmixSequenceComparisonValue.Value.Name)
            {
                VisualValue = Value;
                return;
            }
            if (valueOptionName == BestmixSequenceComparisonValue.Difference.Name)
            {
                VisualValue = Difference;
                return;
            }
            if (valueOptionName == BestmixSequenceComparisonValue.DifferencePercentage.Name)
            {
                VisualValue = DifferencePercentage;
                return;
            }

            // Any option name other than Value, Difference or DifferencePercentage, including
            // null, ends here.
            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid type name provided");
        }
    }
}
