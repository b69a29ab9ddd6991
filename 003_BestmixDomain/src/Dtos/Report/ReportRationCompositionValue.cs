/*
 * Extends the formula composition row with concentrate columns that read from CompositionValue.
 * Two factors for concentrate percentage and concentrate batch both default to 1.0, and their
 * setters raise change notifications for the computed columns that depend on them. Every
 * concentrate column returns null for rows flagged IsConsolidated. Percentage-type columns are
 * multiplied by one of the factors, while absolute weights pass through unscaled. The ration
 * composition constructors assign both factors to each filled value before consolidation and
 * sorting.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// Represents Rationcategory data for Report
    /// </summary>
    public class ReportRationCompositionValue : ReportFormulaCompositionValue
    {
        /// <summary>
        /// With the default of 1.0, percentage columns show the concentrate values unscaled until a
        /// ration composition constructor assigns the concentrate percentage factor.
        /// </summary>
        private double _concentratePercentageFactor = 1.0;

        public double ConcentratePercentageFactor
        {
            get { return _concentratePercentageFactor; }
            set
            {
                // Returning early on an equal value means no notifications are raised when the
                // constructors reassign an unchanged factor.
                if (value == _concentratePercentageFactor)
                    return;
                _concentratePercentageFactor = value;

                // notify changes
                NotifyOfPropertyChange(() => ConcentrateOptionFactor);
                // Each column that multiplies by this factor is notified here, along with
                // ConcentrateOptionFactor, which may return it. A new property that depends on
                // this factor must be added here, or listeners won't see its change.
                NotifyOfPropertyChange(() => PercentageConcentrate);
                NotifyOfPropertyChange(() => ReferencePercentConcentrate);
                NotifyOfPropertyChange(() => ReferenceDiffPercentConcentrate);
                NotifyOfPropertyChange(() => PreviousSolutionPercentageConcentrate);
                NotifyOfPropertyChange(() => PreviousSolutionDiffPercentageConcentrate);
                NotifyOfPropertyChange(() => ConcentratePercentageFactor);
            }
        }

        /// <summary>
        /// Uses the same 1.0 default as the percentage factor but applies only to the batch-scaled
        /// columns.
        /// </summary>
        private double _concentrateBatchFactor = 1.0;

        public double ConcentrateBatchFactor
        {
            get { return _concentrateBatchFactor; }
            set
            {
                if (value == _concentrateBatchFactor)
                    return;
                _concentrateBatchFactor = value;

                // notify changes
                NotifyOfPropertyChange(() => ConcentrateOptionFactor);
                // Only batch-scaled columns are notified because the percentage columns do not
                // read this factor.
                NotifyOfPropertyChange(() => BatchConcentrate);
                NotifyOfPropertyChange(() => PreviousSolutionBatchConcentrate);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchConcentrate);
                NotifyOfPropertyChange(() => ConcentrateBatchFactor);
            }
        }

        #region Report properties

        [JsonIgnore]
        public double ConcentrateOptionFactor
        {
            get
            {
                // Returns the batch factor only when DisplayTypeName equals the OnBatchWeight
                // display type name, and any other display type, including null, falls back to the
                // percentage factor.
                return DisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name
                    ? ConcentrateBatchFactor
                    : ConcentratePercentageFactor;
            }
        }
        
        //Visual values
        [JsonIgnore]
        public bool ReportIsConcentrate => !IsConsolidated && CompositionValue.IsConcentrate;

        /// <summary>
        /// Absolute concentrate weights are passed through without any factor and are null on
        /// consolidated rows, like every column below.
        /// </summary>
        [JsonIgnore]
        public double? WeightInConcentrate => IsConsolidated
            ? (double?) null
            : CompositionValue?.VisualAmountAbsoluteConcentrate;

        /// <summary>
        /// For example, VisualAmountPercentageConcentrate 40 with ConcentratePercentageFactor 0.25
        /// gives 10, and a null percentage gives null.
        /// </summary>
        [JsonIgnore]
        public double? PercentageConcentrate => IsConsolidated
            ? (double?) null
            : CompositionValue.VisualAmountPercentageConcentrate *
              ConcentratePercentageFactor;

        /// <summary>
        /// Scales the same concentrate percentage as PercentageConcentrate but by the batch factor,
        /// so 40 with a batch factor of 5 gives 200.
        /// </summary>
        [JsonIgnore]
        public double? BatchConcentrate => IsConsolidated
            ? (double?) null
            : CompositionValue.VisualAmountPercentageConcentrate *
              ConcentrateBatchFactor;

        [JsonIgnore]
        public double? ReferenceIngoingWeightConcentrate => IsConsolidated
            ? (double?) null
            : CompositionValue?.ReferenceVisualIngoingWeightConcentrate;

        [JsonIgnore]
        public double? ReferenceDiffIngoingWeightConcentrate => IsConsolidated
            ? (double?) null
            : CompositionValue?.ReferenceDiffIngoingWeightConcentrate;

        /// <summary>
        /// Reference percent and its difference are scaled by the percentage factor, while the
        /// reference ingoing weights above are not.
        /// </summary>
        [JsonIgnore]
        public double? ReferencePercentConcentrate => IsConsolidated
            ? (double?)null
            : CompositionValue?.ReferenceVisualPercentConcentrate
            * ConcentratePercentageFactor;

        [JsonIgnore]
        public double? ReferenceDiffPercentConcentrate => IsConsolidated
            ? (double?)null
            : CompositionValue?.ReferenceDiffPercentConcentrate
            * ConcentratePercentageFactor;

        /// <summary>
        /// Previous-solution weights follow the same rule as the current weights: unscaled, and
        /// null on consolidated rows.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionWeightInConcentrate => IsConsolidated
            ? (double?) null
            : CompositionValue?.PreviousSolutionVisualAmountAbsoluteConcentrate;

        [JsonIgnore]
        public double? PreviousSolutionDiffWeightInConcentrate => IsConsolidated
            ? (double?)null
            : CompositionValue?.PreviousSolutionDiffVisualAmountAbsoluteConcentrate;

        /// <summary>
        /// Previous-solution percentages and their differences use the percentage factor, and the
        /// batch variants below reuse the same percentage inputs with the batch factor.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionPercentageConcentrate => IsConsolidated
            ? (double?) null
            : CompositionValue.PreviousSolutionVisualAmountPercentageConcentrate *
              ConcentratePercentageFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffPercentageConcentrate => IsConsolidated
            ? (double?) null
            : CompositionValue.PreviousSolutionDiffVisualAmountPercentageConcentrate *
              ConcentratePercentageFactor;


        [JsonIgnore]
        public double? PreviousSolutionBatchConcentrate => IsConsolidated
            ? (double?) null
            : CompositionValue.PreviousSolutionVisualAmountPercentageConcentrate *
              ConcentrateBatchFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffBatchConcentrate => IsConsolidated
            ? (double?) null
            : CompositionValue.PreviousSolutionDiffVisualAmountPercentageConcentrate *
              ConcentrateBatchFactor;

        #endregion

    }
}
