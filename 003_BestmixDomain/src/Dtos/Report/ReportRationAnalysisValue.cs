/*
 * Holds one analysis row of a ration report, adding concentrate-based figures to what
 * ReportFormulaAnalysisValue already offers. Six AnalysisDisplayValue inputs (current, reference
 * and previous solution, each with a plain and a supply variant), a NutrientConstraint, the
 * remarks and a dry-matter concentrate value are the only stored state. Every other member is
 * computed on read: supply values take precedence over plain ones, differences subtract two such
 * values, and each Formatted property rounds its Unformatted twin. Each setter raises change
 * notifications for every computed property that reads it, so bound views refresh without any
 * further calls. The block of `new` members at the end re-exposes base reference and
 * previous-solution values under ration-specific names.
 */
using System;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    // ReSharper disable ExplicitCallerInfoArgument
    public class ReportRationAnalysisValue : ReportFormulaAnalysisValue
    {
        /// <summary>
        /// Backing fields for the three pairs of concentrate values: the current solution, the
        /// reference and the previous solution. In each pair, the plain value feeds the "Star"
        /// properties and the supply value overrides it in the non-star properties when it has a
        /// value.
        /// </summary>
        private AnalysisDisplayValue displayValueInConcentrate;
        private AnalysisDisplayValue displaySupplyValueInConcentrate;
        private AnalysisDisplayValue referenceDisplayValueInConcentrate;
        /// <summary>
        /// Reference pair. Only the Reference* computed properties and the reference differences
        /// read these fields.
        /// </summary>
        private AnalysisDisplayValue referenceDisplaySupplyValueInConcentrate;
        private AnalysisDisplayValue previousSolutionDisplayValueInConcentrate;
        private AnalysisDisplayValue previousSolutionDisplaySupplyValueInConcentrate;
        /// <summary>
        /// Null until a constraint is assigned. While it is null, every target, limit and cost
        /// property returns null, and ReportUseInConcentrate returns true.
        /// </summary>
        private NutrientConstraint nutrientConstraintInConcentrate = null;
        /// <summary>
        /// Remarks start as null. Of these, only the absolute, on-product, on-DM and
        /// on-reference-nutrient remarks feed RemarkOption.
        /// </summary>
        private string remarkAbsolute = null;
        private string remarkInConcentrate = null;
        private string remarkOnDM = null;
        private string remarkOnProduct = null;
        private string remarkOnRefNutrient = null;
        /// <summary>
        /// A stored value, not a derived one. Only the setter of
        /// ReportValueOnDryMatterConcentrateUnformatted changes it.
        /// </summary>
        private double? reportValueOnDryMatterConcentrateUnformatted = null;

        /// <summary>
        /// Current-solution plain value. Because ReportValueInConcentrateUnformatted falls back to
        /// it, changing it also affects every non-star difference, not only the star ones.
        /// </summary>
        public AnalysisDisplayValue DisplayValueInConcentrate
        {
            get => displayValueInConcentrate;
            set
            {
                // The static Equals treats two nulls as equal, and otherwise uses the value's own
                // Equals. Assigning an equal value therefore raises no notifications.
                if (Equals(displayValueInConcentrate, value)) return;
                displayValueInConcentrate = value;
                // Dependents are notified first and the property itself last. A new computed
                // property that reads this value must be added to this list, or bound views will
                // show stale figures.
                NotifyOfPropertyChange(nameof(ReportValueStarInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueStarInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(DifferencePercentageInConcentrate));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(DisplayValueInConcentrate));
            }
        }

        /// <summary>
        /// Supply variant of the current value. The star properties never read it, so its setter
        /// notifies only the non-star value, the constraint difference and percentage, and the
        /// reference and previous-solution non-star differences.
        /// </summary>
        public AnalysisDisplayValue DisplaySupplyValueInConcentrate
        {
            get => displaySupplyValueInConcentrate;
            set
            {
                if (Equals(displaySupplyValueInConcentrate, value)) return;
                displaySupplyValueInConcentrate = value;
                // Because the resolved value changes, the difference to the target and the
                // percentage are recomputed as well.
                NotifyOfPropertyChange(nameof(ReportValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(DifferencePercentageInConcentrate));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(DisplaySupplyValueInConcentrate));
            }
        }

        /// <summary>
        /// Reference plain value. It feeds the reference star values and both kinds of reference
        /// difference; the resolved reference value falls back to it.
        /// </summary>
        public AnalysisDisplayValue ReferenceDisplayValueInConcentrate
        {
            get => referenceDisplayValueInConcentrate;
            set
            {
                if (Equals(referenceDisplayValueInConcentrate, value)) return;
                referenceDisplayValueInConcentrate = value;
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReferenceDisplayValueInConcentrate));
            }
        }
        /// <summary>
        /// Reference supply variant. It only influences the non-star reference value and the
        /// non-star reference difference, and those are the names notified.
        /// </summary>
        public AnalysisDisplayValue ReferenceDisplaySupplyValueInConcentrate
        {
            get => referenceDisplaySupplyValueInConcentrate;
            set
            {
                if (Equals(referenceDisplaySupplyValueInConcentrate, value)) return;
                referenceDisplaySupplyValueInConcentrate = value;
                NotifyOfPropertyChange(nameof(ReportReferenceValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReferenceDisplaySupplyValueInConcentrate));
            }
        }

        /// <summary>
        /// Previous-solution plain value. It mirrors ReferenceDisplayValueInConcentrate for the
        /// previous-solution family of properties.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplayValueInConcentrate
        {
            get => previousSolutionDisplayValueInConcentrate;
            set
            {
                if (Equals(previousSolutionDisplayValueInConcentrate, value)) return;
                previousSolutionDisplayValueInConcentrate = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplayValueInConcentrate));
            }
        }
        /// <summary>
        /// Previous-solution supply variant. When its Value is present, it overrides the plain
        /// previous-solution value in the non-star properties.
        /// </summary>
        public AnalysisDisplayValue PreviousSolutionDisplaySupplyValueInConcentrate
        {
            get => previousSolutionDisplaySupplyValueInConcentrate;
            set
            {
                if (Equals(previousSolutionDisplaySupplyValueInConcentrate, value)) return;
                previousSolutionDisplaySupplyValueInConcentrate = value;
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(PreviousSolutionDisplaySupplyValueInConcentrate));
            }
        }

        /// <summary>
        /// Drives every property that reads the constraint: target, minimum, maximum, the lower and
        /// upper limits, the difference to target, the percentage, the use flag and the three cost
        /// values.
        /// </summary>
        public NutrientConstraint NutrientConstraintInConcentrate
        {
            get => nutrientConstraintInConcentrate;
            set
            {
                if (Equals(nutrientConstraintInConcentrate, value)) return;
                nutrientConstraintInConcentrate = value;
                // The reference and previous-solution properties are not notified here because
                // none of them read the constraint.
                NotifyOfPropertyChange(nameof(ReportTargetValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportTargetValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportMinimumValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportMaximumValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsValueInConcentrateUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsValueInConcentrateFormatted));
                NotifyOfPropertyChange(nameof(DifferencePercentageInConcentrate));
                // The use flag and the cost properties are expression-bodied, but they still
                // depend on this field and so need explicit notification.
                NotifyOfPropertyChange(nameof(ReportUseInConcentrate));
                NotifyOfPropertyChange(nameof(CostPerUnitInConcentrate));
                NotifyOfPropertyChange(nameof(FromInConcentrate));
                NotifyOfPropertyChange(nameof(TillInConcentrate));
                NotifyOfPropertyChange(nameof(NutrientConstraintInConcentrate));
            }
        }
        /// <summary>
        /// Combines AnalysisBaseName with four of the remarks and RemarkOnVolume from the base
        /// class through ReportOptionHelper. It is recomputed on every read. The setters of the
        /// contributing remarks declared here notify it.
        /// </summary>
        [JsonIgnore]
        public string RemarkOption => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, RemarkAbsolute, RemarkOnProduct, RemarkOnDM, RemarkOnRefNutrient, RemarkOnVolume);

        /// <summary>
        /// Like every remark here, it is excluded from JSON by the attribute, so it is not restored
        /// on deserialization.
        /// </summary>
        [JsonIgnore]
        public string RemarkAbsolute
        {
            get => remarkAbsolute;
            set
            {
                // string.Equals compares by ordinal and treats two nulls as equal. Setting the
                // same text, or null over null, therefore does nothing.
                if (string.Equals(remarkAbsolute, value)) return;
                remarkAbsolute = value;
                NotifyOfPropertyChange(nameof(RemarkOption));
                NotifyOfPropertyChange(nameof(RemarkAbsolute));
            }
        }

        /// <summary>
        /// Does not take part in RemarkOption, so its setter notifies only itself.
        /// </summary>
        [JsonIgnore]
        public string RemarkInConcentrate
        {
            get => remarkInConcentrate;
            set
            {
                if (string.Equals(remarkInConcentrate, value)) return;
                remarkInConcentrate = value;
                NotifyOfPropertyChange(nameof(RemarkInConcentrate));
            }
        }

        /// <summary>
        /// Remark for the dry-matter basis. It feeds RemarkOption, so both names are notified.
        /// </summary>
        [JsonIgnore]
        public string RemarkOnDM
        {
            get => remarkOnDM;
            set
            {
                if (string.Equals(remarkOnDM, value)) return;
                remarkOnDM = value;
                NotifyOfPropertyChange(nameof(RemarkOption));
                NotifyOfPropertyChange(nameof(RemarkOnDM));
            }
        }

        /// <summary>
        /// Remark for the on-product basis. It feeds RemarkOption in the same way as RemarkOnDM.
        /// </summary>
        [JsonIgnore]
        public string RemarkOnProduct
        {
            get => remarkOnProduct;
            set
            {
                if (string.Equals(remarkOnProduct, value)) return;
                remarkOnProduct = value;
                NotifyOfPropertyChange(nameof(RemarkOption));
                NotifyOfPropertyChange(nameof(RemarkOnProduct));
            }
        }

        /// <summary>
        /// Remark for the reference-nutrient basis. It is the fourth remark passed to
        /// ReportOptionHelper.
        /// </summary>
        [JsonIgnore]
        public string RemarkOnRefNutrient
        {
            get => remarkOnRefNutrient;
            set
            {
                if (string.Equals(remarkOnRefNutrient, value)) return;
                remarkOnRefNutrient = value;
                NotifyOfPropertyChange(nameof(RemarkOption));
                NotifyOfPropertyChange(nameof(RemarkOnRefNutrient));
            }
        }
        /// <summary>
        /// Every Formatted property in this class follows this pattern: it rounds its Unformatted
        /// twin to AbsoluteNumberOfDecimalsOnReport. Only the dry-matter one differs, using the
        /// weight-base decimals.
        /// </summary>
        [JsonIgnore]
        public string ReportValueStarInConcentrateFormatted
        {
            get { return ReportValueStarInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// The raw plain value, with no fallback. It is null when DisplayValueInConcentrate is null
        /// or its Value is null.
        /// </summary>
        [JsonIgnore]
        public double? ReportValueStarInConcentrateUnformatted
        {
            get
            {
                return DisplayValueInConcentrate?.Value;
            }
        }
        [JsonIgnore]
        public string ReportValueInConcentrateFormatted
        {
            get { return ReportValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// The resolved current value: the supply value when present, otherwise the plain value.
        /// For example, supply 4.2 and plain 3.9 give 4.2; supply null and plain 3.9 give 3.9; both
        /// null gives null.
        /// </summary>
        [JsonIgnore]
        public double? ReportValueInConcentrateUnformatted
        {
            get
            {
                // The check tests Value rather than the object, so a supply object whose Value is
                // null still falls through to the plain value.
                if (DisplaySupplyValueInConcentrate?.Value != null)
                {
                    return DisplaySupplyValueInConcentrate?.Value;
                }
                // Reached when there is no supply value. The result is then identical to the star
                // value.
                return ReportValueStarInConcentrateUnformatted;
            }
        }


        ///----------------NutrientConstraint------------------------------------///

        [JsonIgnore]
        public string ReportTargetValueInConcentrateFormatted
        {
            get { return ReportTargetValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// Target, minimum, maximum and the two limits are passed through unchanged from the
        /// constraint's Visual* members. They are all null when no constraint is set.
        /// </summary>
        [JsonIgnore]
        public double? ReportTargetValueInConcentrateUnformatted
        {
            get
            {
                return NutrientConstraintInConcentrate?.VisualTarget;
            }
        }

        /// <summary>
        /// Minimum from the constraint. This is the value the setter of
        /// NutrientConstraintInConcentrate announces as ReportMinimumValueInConcentrate*.
        /// </summary>
        [JsonIgnore]
        public string ReportMinimumValueInConcentrateFormatted
        {
            get { return ReportMinimumValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        [JsonIgnore]
        public double? ReportMinimumValueInConcentrateUnformatted
        {
            get
            {
                return NutrientConstraintInConcentrate?.VisualMinimum;
            }
        }

        /// <summary>
        /// Maximum from the constraint. It follows the same null rule as the target.
        /// </summary>
        [JsonIgnore]
        public string ReportMaximumValueInConcentrateFormatted
        {
            get { return ReportMaximumValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        [JsonIgnore]
        public double? ReportMaximumValueInConcentrateUnformatted
        {
            get
            {
                return NutrientConstraintInConcentrate?.VisualMaximum;
            }
        }

        /// <summary>
        /// Lower limit. It is kept separate from the minimum because the constraint exposes both
        /// VisualLowerLimit and VisualMinimum.
        /// </summary>
        [JsonIgnore]
        public string ReportLowerLimitValueInConcentrateFormatted
        {
            get { return ReportLowerLimitValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        [JsonIgnore]
        public double? ReportLowerLimitValueInConcentrateUnformatted
        {
            get
            {
                return NutrientConstraintInConcentrate?.VisualLowerLimit;
            }
        }

        /// <summary>
        /// Upper limit from VisualUpperLimit. It is null when no constraint is set.
        /// </summary>
        [JsonIgnore]
        public string ReportUpperLimitValueInConcentrateFormatted
        {
            get { return ReportUpperLimitValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        [JsonIgnore]
        public double? ReportUpperLimitValueInConcentrateUnformatted
        {
            get
            {
                return NutrientConstraintInConcentrate?.VisualUpperLimit;
            }
        }

        [JsonIgnore]
        public string ReportDifferenceAbsValueInConcentrateFormatted
        {
            get { return ReportDifferenceAbsValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// The signed distance of the resolved value from the target. For value 12.5 and target 10,
        /// the result is 2.5; for value 8, it is -2. If either value is missing, the result is
        /// null, not zero.
        /// </summary>
        [JsonIgnore]
        public double? ReportDifferenceAbsValueInConcentrateUnformatted
        {
            get
            {
                var numVal = ReportValueInConcentrateUnformatted;
                var numTar = NutrientConstraintInConcentrate?.VisualTarget;
                // Both values must be present. Without this check, a missing value would surface
                // as null only through lifted arithmetic, so the explicit check keeps the rule
                // visible.
                if (numVal.HasValue && numTar.HasValue)
                {
                    return numVal.Value - numTar.Value;
                }
                return null;
            }
        }

        /// <summary>
        /// The percentage by which the resolved value deviates from the target. For value 12 and
        /// target 10, 12/10 = 1.2, times 100 is 120, minus 100 gives 20; value 8 gives -20.
        /// </summary>
        [JsonIgnore]
        public double? DifferencePercentageInConcentrate
        {
            get
            {
                // The nullable operators propagate null when either operand is null. With a target
                // of 0, double division yields Infinity (or NaN when the value is also 0), which
                // then reaches the report unchanged.
                return ((ReportValueInConcentrateUnformatted / NutrientConstraintInConcentrate?.VisualTarget) * 100d) - 100d;
            }
        }

        /// <summary>
        /// Reference star value: the raw reference plain value with no supply fallback.
        /// </summary>
        [JsonIgnore]
        public string ReportReferenceValueStarInConcentrateFormatted
        {
            get { return ReportReferenceValueStarInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        [JsonIgnore]
        public double? ReportReferenceValueStarInConcentrateUnformatted
        {
            get
            {
                return ReferenceDisplayValueInConcentrate?.Value;
            }
        }

        [JsonIgnore]
        public string ReportReferenceValueInConcentrateFormatted
        {
            get { return ReportReferenceValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// The resolved reference value follows the same rule as the current one: the supply Value
        /// if present, otherwise the plain reference value.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceValueInConcentrateUnformatted
        {
            get
            {
                if (ReferenceDisplaySupplyValueInConcentrate?.Value != null)
                {
                    return ReferenceDisplaySupplyValueInConcentrate?.Value;
                }
                return ReportReferenceValueStarInConcentrateUnformatted;
            }
        }

        [JsonIgnore]
        public string ReportReferenceDiffValueStarInConcentrateFormatted
        {
            get { return ReportReferenceDiffValueStarInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// Star difference: current plain minus reference plain, ignoring supply values. For
        /// current 5 and reference 3.5, the result is 1.5. It is null if either value is missing.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceDiffValueStarInConcentrateUnformatted
        {
            get
            {
                var numVal = ReportValueStarInConcentrateUnformatted;
                var numTar = ReportReferenceValueStarInConcentrateUnformatted;
                if (numVal.HasValue && numTar.HasValue)
                {
                    return numVal.Value - numTar.Value;
                }
                return null;
            }
        }

        [JsonIgnore]
        public string ReportReferenceDiffValueInConcentrateFormatted
        {
            get { return ReportReferenceDiffValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// Non-star difference, using both resolved values. A supply value on either side therefore
        /// changes this result but not the star difference.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceDiffValueInConcentrateUnformatted
        {
            get
            {
                var numVal = ReportValueInConcentrateUnformatted;
                var numTar = ReportReferenceValueInConcentrateUnformatted;
                if (numVal.HasValue && numTar.HasValue)
                {
                    return numVal.Value - numTar.Value;
                }
                return null;
            }
        }

        /// <summary>
        /// Previous-solution star value: the raw previous plain value.
        /// </summary>
        [JsonIgnore]
        public string ReportPreviousSolutionValueStarInConcentrateFormatted
        {
            get { return ReportPreviousSolutionValueStarInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        [JsonIgnore]
        public double? ReportPreviousSolutionValueStarInConcentrateUnformatted
        {
            get
            {
                return PreviousSolutionDisplayValueInConcentrate?.Value;
            }
        }

        [JsonIgnore]
        public string ReportPreviousSolutionValueInConcentrateFormatted
        {
            get { return ReportPreviousSolutionValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// The resolved previous-solution value: the supply Value first, then the plain value.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionValueInConcentrateUnformatted
        {
            get
            {
                if (PreviousSolutionDisplaySupplyValueInConcentrate?.Value != null)
                {
                    return PreviousSolutionDisplaySupplyValueInConcentrate?.Value;
                }
                return ReportPreviousSolutionValueStarInConcentrateUnformatted;
            }
        }

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueStarInConcentrateFormatted
        {
            get { return ReportPreviousSolutionDiffValueStarInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// Current plain minus previous plain. For example, 7 and 6.25 give 0.75. The result is
        /// null when either value is missing.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueStarInConcentrateUnformatted
        {
            get
            {
                var numVal = ReportValueStarInConcentrateUnformatted;
                var numTar = ReportPreviousSolutionValueStarInConcentrateUnformatted;
                if (numVal.HasValue && numTar.HasValue)
                {
                    return numVal.Value - numTar.Value;
                }
                return null;
            }
        }

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueInConcentrateFormatted
        {
            get { return ReportPreviousSolutionDiffValueInConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter.AbsoluteNumberOfDecimalsOnReport); }
        }

        /// <summary>
        /// The resolved current value minus the resolved previous value. Both sides apply their
        /// supply override independently.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueInConcentrateUnformatted
        {
            get
            {
                var numVal = ReportValueInConcentrateUnformatted;
                var numTar = ReportPreviousSolutionValueInConcentrateUnformatted;
                if (numVal.HasValue && numTar.HasValue)
                {
                    return numVal.Value - numTar.Value;
                }
                return null;
            }
        }

        /// <summary>
        /// Defaults to true when there is no constraint, so rows without one count as in use.
        /// </summary>
        [JsonIgnore]
        public bool ReportUseInConcentrate => NutrientConstraintInConcentrate?.Use ?? true;

        /// <summary>
        /// The cost properties pass the constraint's visual cost values through. They are null when
        /// the constraint is absent.
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitInConcentrate => NutrientConstraintInConcentrate?.VisualCostUnit;

        [JsonIgnore]
        public double? FromInConcentrate => NutrientConstraintInConcentrate?.VisualCostFrom;

        [JsonIgnore]
        public double? TillInConcentrate => NutrientConstraintInConcentrate?.VisualCostTill;

        /// <summary>
        /// A stored value with no fallback. It is not marked JsonIgnore, so unlike the derived
        /// properties it is visible to the JSON serializer.
        /// </summary>
        public double? ReportValueOnDryMatterConcentrateUnformatted
        {
            get { return reportValueOnDryMatterConcentrateUnformatted; }
            set
            {
                // Boxed nullable comparison: null equals null, and otherwise the doubles are
                // compared by value. Reassigning the same number raises nothing.
                if (Equals(reportValueOnDryMatterConcentrateUnformatted, value))
                    return;
                reportValueOnDryMatterConcentrateUnformatted = value;
                NotifyOfPropertyChange(nameof(ReportValueOnDryMatterConcentrateFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnDryMatterConcentrateUnformatted));
            }
        }

        /// <summary>
        /// Uses the weight-base decimal count instead of the absolute one. The null-conditional
        /// passes a null decimal count when NutrientDisplayFormatter itself is null.
        /// </summary>
        [JsonIgnore]
        public string ReportValueOnDryMatterConcentrateFormatted => ReportValueOnDryMatterConcentrateUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// From here on, each `new` member hides a base member of the same name and returns the
        /// base's reference value under the ration name. Code that reaches this object through a
        /// ReportFormulaAnalysisValue reference gets the base member instead.
        /// </summary>
        [JsonIgnore]
        public new string ReportRationReferenceValueStarAbsoluteFormatted => ReportReferenceValueStarAbsoluteFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceValueStarAbsoluteUnformatted => ReportReferenceValueStarAbsoluteUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceValueStarOnProductFormatted => ReportReferenceValueStarOnProductFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceValueStarOnProductUnformatted => ReportReferenceValueStarOnProductUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceValueStarOnDryMatterFormatted => ReportReferenceValueStarOnDryMatterFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceValueStarOnDryMatterUnformatted => ReportReferenceValueStarOnDryMatterUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceValueStarOnReferenceNutrientFormatted => ReportReferenceValueStarOnReferenceNutrientFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceValueStarOnReferenceNutrientUnformatted => ReportReferenceValueStarOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceValueStarOptionFormatted => ReportReferenceValueStarOptionFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceValueStarOptionUnformatted => ReportReferenceValueStarOptionUnformatted;



        /// <summary>
        /// Reference values (non-star) for the absolute, on-product, on-dry-matter,
        /// on-reference-nutrient and option bases. Each returns the matching base property
        /// unchanged.
        /// </summary>
        [JsonIgnore]
        public new string ReportRationReferenceValueAbsoluteFormatted => ReportReferenceValueAbsoluteFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceValueAbsoluteUnformatted => ReportReferenceValueAbsoluteUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceValueOnProductFormatted => ReportReferenceValueOnProductFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceValueOnProductUnformatted => ReportReferenceValueOnProductUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceValueOnDryMatterFormatted => ReportReferenceValueOnDryMatterFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceValueOnDryMatterUnformatted => ReportReferenceValueOnDryMatterUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceValueOnReferenceNutrientFormatted => ReportReferenceValueOnReferenceNutrientFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceValueOnReferenceNutrientUnformatted => ReportReferenceValueOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceValueOptionFormatted => ReportReferenceValueOptionFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceValueOptionUnformatted => ReportReferenceValueOptionUnformatted;



        /// <summary>
        /// Reference star differences, forwarded basis by basis from the base class. None of them
        /// involve the concentrate fields above.
        /// </summary>
        [JsonIgnore]
        public new string ReportRationReferenceDiffValueStarAbsoluteFormatted => ReportReferenceDiffValueStarAbsoluteFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceDiffValueStarAbsoluteUnformatted => ReportReferenceDiffValueStarAbsoluteUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceDiffValueStarOnProductFormatted => ReportReferenceDiffValueStarOnProductFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceDiffValueStarOnProductUnformatted => ReportReferenceDiffValueStarOnProductUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceDiffValueStarOnDryMatterFormatted => ReportReferenceDiffValueStarOnDryMatterFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceDiffValueStarOnDryMatterUnformatted => ReportReferenceDiffValueStarOnDryMatterUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceDiffValueStarOnReferenceNutrientFormatted => ReportReferenceDiffValueStarOnReferenceNutrientFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceDiffValueStarOnReferenceNutrientUnformatted => ReportReferenceDiffValueStarOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceDiffValueStarOptionFormatted => ReportReferenceDiffValueStarOptionFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceDiffValueStarOptionUnformatted => ReportReferenceDiffValueStarOptionUnformatted;



        /// <summary>
        /// Reference non-star differences for each basis. Each is a pure pass-through to the base
        /// property.
        /// </summary>
        [JsonIgnore]
        public new string ReportRationReferenceDiffValueAbsoluteFormatted => ReportReferenceDiffValueAbsoluteFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceDiffValueAbsoluteUnformatted => ReportReferenceDiffValueAbsoluteUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceDiffValueOnProductFormatted => ReportReferenceDiffValueOnProductFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceDiffValueOnProductUnformatted => ReportReferenceDiffValueOnProductUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceDiffValueOnDryMatterFormatted => ReportReferenceDiffValueOnDryMatterFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceDiffValueOnDryMatterUnformatted => ReportReferenceDiffValueOnDryMatterUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceDiffValueOnReferenceNutrientFormatted => ReportReferenceDiffValueOnReferenceNutrientFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceDiffValueOnReferenceNutrientUnformatted => ReportReferenceDiffValueOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public new string ReportRationReferenceDiffValueOptionFormatted => ReportReferenceDiffValueOptionFormatted;

        [JsonIgnore]
        public new double? ReportRationReferenceDiffValueOptionUnformatted => ReportReferenceDiffValueOptionUnformatted;


        /// <summary>
        /// Previous-solution star values per basis. They are forwarded from the base in the same
        /// way as the reference members.
        /// </summary>
        [JsonIgnore]
        public new string ReportRationPreviousSolutionValueStarAbsoluteFormatted => ReportPreviousSolutionValueStarAbsoluteFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionValueStarAbsoluteUnformatted => ReportPreviousSolutionValueStarAbsoluteUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionValueStarOnProductFormatted => ReportPreviousSolutionValueStarOnProductFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionValueStarOnProductUnformatted => ReportPreviousSolutionValueStarOnProductUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionValueStarOnDryMatterFormatted => ReportPreviousSolutionValueStarOnDryMatterFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionValueStarOnDryMatterUnformatted => ReportPreviousSolutionValueStarOnDryMatterUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionValueStarOnReferenceNutrientFormatted => ReportPreviousSolutionValueStarOnReferenceNutrientFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionValueStarOnReferenceNutrientUnformatted => ReportPreviousSolutionValueStarOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionValueStarOptionFormatted => ReportPreviousSolutionValueStarOptionFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionValueStarOptionUnformatted => ReportPreviousSolutionValueStarOptionUnformatted;



        /// <summary>
        /// Previous-solution non-star values per basis. Each returns the base property of the same
        /// suffix.
        /// </summary>
        [JsonIgnore]
        public new string ReportRationPreviousSolutionValueAbsoluteFormatted => ReportPreviousSolutionValueAbsoluteFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionValueAbsoluteUnformatted => ReportPreviousSolutionValueAbsoluteUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionValueOnProductFormatted => ReportPreviousSolutionValueOnProductFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionValueOnProductUnformatted => ReportPreviousSolutionValueOnProductUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionValueOnDryMatterFormatted => ReportPreviousSolutionValueOnDryMatterFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionValueOnDryMatterUnformatted => ReportPreviousSolutionValueOnDryMatterUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionValueOnReferenceNutrientFormatted => ReportPreviousSolutionValueOnReferenceNutrientFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionValueOnReferenceNutrientUnformatted => ReportPreviousSolutionValueOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionValueOptionFormatted => ReportPreviousSolutionValueOptionFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionValueOptionUnformatted => ReportPreviousSolutionValueOptionUnformatted;



        /// <summary>
        /// Previous-solution star differences per basis. Each forwards to the base class.
        /// </summary>
        [JsonIgnore]
        public new string ReportRationPreviousSolutionDiffValueStarAbsoluteFormatted => ReportPreviousSolutionDiffValueStarAbsoluteFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionDiffValueStarAbsoluteUnformatted => ReportPreviousSolutionDiffValueStarAbsoluteUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionDiffValueStarOnProductFormatted => ReportPreviousSolutionDiffValueStarOnProductFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionDiffValueStarOnProductUnformatted => ReportPreviousSolutionDiffValueStarOnProductUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionDiffValueStarOnDryMatterFormatted => ReportPreviousSolutionDiffValueStarOnDryMatterFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionDiffValueStarOnDryMatterUnformatted => ReportPreviousSolutionDiffValueStarOnDryMatterUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionDiffValueStarOnReferenceNutrientFormatted => ReportPreviousSolutionDiffValueStarOnReferenceNutrientFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionDiffValueStarOnReferenceNutrientUnformatted => ReportPreviousSolutionDiffValueStarOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionDiffValueStarOptionFormatted => ReportPreviousSolutionDiffValueStarOptionFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionDiffValueStarOptionUnformatted => ReportPreviousSolutionDiffValueStarOptionUnformatted;



        /// <summary>
        /// Previous-solution non-star differences per basis. Each forwards to the base class, and
        /// like every member in this block, it is excluded from JSON.
        /// </summary>
        [JsonIgnore]
        public new string ReportRationPreviousSolutionDiffValueAbsoluteFormatted => ReportPreviousSolutionDiffValueAbsoluteFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionDiffValueAbsoluteUnformatted => ReportPreviousSolutionDiffValueAbsoluteUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionDiffValueOnProductFormatted => ReportPreviousSolutionDiffValueOnProductFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionDiffValueOnProductUnformatted => ReportPreviousSolutionDiffValueOnProductUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionDiffValueOnDryMatterFormatted => ReportPreviousSolutionDiffValueOnDryMatterFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionDiffValueOnDryMatterUnformatted => ReportPreviousSolutionDiffValueOnDryMatterUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionDiffValueOnReferenceNutrientFormatted => ReportPreviousSolutionDiffValueOnReferenceNutrientFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionDiffValueOnReferenceNutrientUnformatted => ReportPreviousSolutionDiffValueOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public new string ReportRationPreviousSolutionDiffValueOptionFormatted => ReportPreviousSolutionDiffValueOptionFormatted;

        [JsonIgnore]
        public new double? ReportRationPreviousSolutionDiffValueOptionUnformatted => ReportPreviousSolutionDiffValueOptionUnformatted;
    }
    // ReSharper restore ExplicitCallerInfoArgument
}
