/*
 * Tracks six inputs of a report formula analysis value and tells listeners which derived report
 * properties to re-read when one of them changes. The inputs are four display-base selections, a
 * unit system id and an inclusion rate. Each setter compares the incoming value with its backing
 * field and returns with no side effects when they match. Otherwise it stores the value, passes
 * each dependent property name to the base class's NotifyOfPropertyChange, and finally passes the
 * input's own name. The setters share no state with each other, but many dependent names appear in
 * several lists, so one derived property can be announced by more than one input.
 */
using System;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Dtos.Report {
    public partial class ReportFormulaAnalysisValue : BlobValue {
        /// <summary>
        /// Selects the absolute display basis. Its setter lists 30 dependent names: the Absolute
        /// and Option forms of report values, absolute differences, difference percentages, and
        /// reference and previous-solution differences, each in Star and plain form. Every name is
        /// listed as both a formatted and an unformatted property, except the percentages.
        /// </summary>
        public AnalysisDisplayValue DisplayValueAbsolute {
            get => displayValueAbsolute;
            set {
                // Static object.Equals treats two nulls as equal and a null on one side only as
                // different. In every other case it defers to the instance Equals of
                // AnalysisDisplayValue. Assigning the current value therefore returns here, so the
                // field is not written and no notification is raised.
                if (Equals(displayValueAbsolute, value)) {
                    return;
                }
                // The field is written before any name is announced. A listener that reads a
                // dependent getter while handling a notification, where that getter uses this
                // field, therefore already sees the new selection. If the assignment were moved
                // below the calls, such listeners would read the old value.
                displayValueAbsolute = value;
                // Names are passed through nameof. Renaming a listed property with the IDE's
                // rename tool keeps this list in step, and deleting one makes the setter fail to
                // compile instead of announcing a name that no longer exists.
                NotifyOfPropertyChange(nameof(ReportValueStarAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueStarAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportValueAbsoluteFormatted));
                // ReportValueOptionFormatted is one of the Option names listed by all four display
                // setters. The same holds for ReportValueOptionUnformatted and the unformatted
                // reference and previous-solution Option differences. The Star Option names are
                // listed by every display setter except the ingoing-on-product one.
                NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
                // DifferencePercentageOption is listed here and in the on-product and dry-matter
                // setters. DifferencePercentageAbsolute appears only in this setter.
                NotifyOfPropertyChange(nameof(DifferencePercentageAbsolute));
                NotifyOfPropertyChange(nameof(DifferencePercentageOption));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarAbsoluteUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));

                // The input's own name is always announced last, after every dependent name. This
                // fixes the order that listeners observe: dependents first, then
                // DisplayValueAbsolute.
                NotifyOfPropertyChange(nameof(DisplayValueAbsolute));
            }
        }
        /// <summary>
        /// Selects the on-product display basis. At 45 names its list is the longest of the four
        /// display setters, because it also covers the OnEndProduct forms of report values,
        /// absolute differences, percentages, and reference and previous-solution differences.
        /// </summary>
        public AnalysisDisplayValue DisplayValueOnProduct {
            get => displayValueOnProduct;
            set {
                // This uses the same null-aware comparison as the absolute setter. An unchanged
                // selection returns before the field is touched, so reassigning the same object
                // raises none of the 45 notifications.
                if (Equals(displayValueOnProduct, value)) {
                    return;
                }
                displayValueOnProduct = value;
                NotifyOfPropertyChange(nameof(ReportValueStarOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
                // The OnEndProduct report values listed here are also listed under InclusionRate,
                // so a change to either input refreshes them. A new end-product property that
                // depends on both inputs has to be added to both lists, or changes to the missing
                // input will not announce it.
                NotifyOfPropertyChange(nameof(ReportValueStarOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                // The on-product absolute-difference names are followed by the Option ones. The
                // Option absolute differences are therefore announced whenever the absolute,
                // on-product or dry-matter selection changes.
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
                // This setter lists both DifferencePercentageOnProduct and
                // DifferencePercentageOnEndProduct. InclusionRate lists neither, so a change in
                // the inclusion rate alone does not announce either percentage.
                NotifyOfPropertyChange(nameof(DifferencePercentageOnProduct));
                NotifyOfPropertyChange(nameof(DifferencePercentageOnEndProduct));
                NotifyOfPropertyChange(nameof(DifferencePercentageOption));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));

                // As in the other setters, the input itself is announced only after all of its
                // dependents.
                NotifyOfPropertyChange(nameof(DisplayValueOnProduct));
            }
        }
        /// <summary>
        /// Selects the ingoing-on-product display basis. Its list is the shortest at six names: the
        /// ingoing-on-product value in formatted and unformatted form, plus four Option names. It
        /// has no Star, absolute-difference or percentage entries.
        /// </summary>
        public AnalysisDisplayValue DisplayValueIngoingOnProduct {
            get => displayValueIngoingOnProduct;
            set {
                // Moving from null to a selection makes Equals return false. The setter then
                // raises seven notifications: the six dependents plus DisplayValueIngoingOnProduct
                // itself.
                if (Equals(displayValueIngoingOnProduct, value)) {
                    return;
                }
                displayValueIngoingOnProduct = value;
                NotifyOfPropertyChange(nameof(ReportValueIngoingOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportValueIngoingOnProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
                // Only the unformatted reference and previous-solution Option differences are
                // listed here. Their formatted Option counterparts are announced by the other
                // three display setters but not by this one.
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));

                NotifyOfPropertyChange(nameof(DisplayValueIngoingOnProduct));
            }
        }
        /// <summary>
        /// Selects the dry-matter display basis. Its 30 names match the absolute setter's list in
        /// the same order, with OnDryMatter in place of Absolute, while the Option names stay the
        /// same.
        /// </summary>
        public AnalysisDisplayValue DisplayValueOnDryMatter {
            get => displayValueOnDryMatter;
            set {
                // An unchanged selection returns here, so none of the 30 dry-matter dependents is
                // announced.
                if (Equals(displayValueOnDryMatter, value)) {
                    return;
                }
                displayValueOnDryMatter = value;
                NotifyOfPropertyChange(nameof(ReportValueStarOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
                // DifferencePercentageOnDryMatter is listed only in this setter, next to the
                // shared DifferencePercentageOption.
                NotifyOfPropertyChange(nameof(DifferencePercentageOnDryMatter));
                NotifyOfPropertyChange(nameof(DifferencePercentageOption));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnDryMatterUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));

                // The input's own name comes after all 30 dependents.
                NotifyOfPropertyChange(nameof(DisplayValueOnDryMatter));
            }
        }

        /// <summary>
        /// Nullable unit system id. Its setter announces 136 names: NutrientDisplayFormatter, the
        /// three unit descriptions, and 132 properties whose names all end in Formatted. No
        /// unformatted name appears, so in these lists a unit system change announces only
        /// formatted text.
        /// </summary>
        public int? UnitSystemId {
            get => unitSystemId;
            set {
                // The lifted == on int? treats null == null as true and null against a number as
                // false. Switching from null to 3 therefore announces all 136 names plus
                // UnitSystemId, while setting null twice returns here.
                if (unitSystemId == value) {
                    return;
                }
                unitSystemId = value;
                // The formatter and the three unit descriptions are announced before every
                // formatted value. Listeners on those four names run first in the notification
                // order.
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange(nameof(UnitOnWeightBaseDescription));
                NotifyOfPropertyChange(nameof(UnitOnVolumeBaseDescription));
                NotifyOfPropertyChange(nameof(UnitAbsoluteDescription));
                NotifyOfPropertyChange(nameof(ReportValueStarAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportValueIngoingOnProductFormatted));
                // Targets, minimums, maximums, guaranteed bounds, lower and upper limits, and
                // calculated bounds appear here only in formatted form. Their unformatted
                // end-product forms are listed under InclusionRate instead.
                NotifyOfPropertyChange(nameof(ReportTargetAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportTargetOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportTargetOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportTargetIngoingOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportTargetOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportTargetOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportTargetOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportTargetOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitOnReferenceNutrientFormatted));
                // Calculated minimum and maximum are listed only on product and on end product. No
                // absolute, option, dry-matter or reference-nutrient form of them appears in any
                // list.
                NotifyOfPropertyChange(nameof(ReportCalculatedMinimumOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportCalculatedMinimumOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportCalculatedMaximumOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportCalculatedMaximumOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnVolumeFormatted));
                // The ProductValue names are listed only in this setter. No display-value setter
                // and not InclusionRate announces them.
                NotifyOfPropertyChange(nameof(ProductValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ProductValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ProductValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ProductValueDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ProductValueOnRefNutrientFormatted));
                NotifyOfPropertyChange(nameof(ProductValueOnVolumeFormatted));
                // Reference values, as opposed to reference differences, are announced for every
                // basis, including OnReferenceNutrient and OnVolume. Among the other inputs only
                // InclusionRate lists them, and only their end-product forms.
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnVolumeFormatted));
                // Both reference and previous-solution differences are listed here for all seven
                // bases in Star and plain form. That gives 14 formatted names each, counting the
                // absolute and Option forms.
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnVolumeFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueAbsoluteFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnDryMatterFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnReferenceNutrientFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnVolumeFormatted));

                // UnitSystemId is announced last, after all 136 dependents.
                NotifyOfPropertyChange(nameof(UnitSystemId));
            }
        }
        /// <summary>
        /// Nullable inclusion rate. Its setter lists 44 names, every one of them containing
        /// OnEndProduct: report values, targets, bounds, limits, calculated bounds, costs, the From
        /// and Till values, and reference and previous-solution values and differences.
        /// </summary>
        public double? InclusionRate {
            get => inclusionRate;
            set {
                // Nullable.Equals treats two nulls as equal and compares two present values with
                // double.Equals, under which NaN equals NaN. Going from 0.25 to 0.25, or from NaN
                // to NaN, returns here. Going from null to 0.25 announces all 44 names plus
                // InclusionRate.
                if (Nullable.Equals(inclusionRate, value)) {
                    return;
                }
                inclusionRate = value;
                // The first fourteen names here repeat the end-product entries of the on-product
                // display setter, so those properties are refreshed by either input.
                NotifyOfPropertyChange(nameof(ReportValueStarOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOnEndProductFormatted));
                // Targets and bounds on end product are listed in both unformatted and formatted
                // form here, while UnitSystemId lists only the formatted form. Every entry must
                // match an existing member name exactly, because nameof is checked at compile
                // time.
                NotifyOfPropertyChange(nameof(ReportTargetOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportTargetOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumOnEndProductUnFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumOnEndProductUnFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOnEndProductUnFormatted));
                NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOnEndProductUnFormatted));
                NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportLowerLimitOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportUpperLimitOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportCalculatedMinimumOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportCalculatedMinimumOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportCalculatedMaximumOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportCalculatedMaximumOnEndProductFormatted));
                // Cost, standard cost, From and Till on end product appear in no other list here,
                // so the inclusion rate is the only input that announces them.
                NotifyOfPropertyChange(nameof(CostPerUnitOnEndProduct));
                NotifyOfPropertyChange(nameof(CostPerUnitStdOnEndProduct));
                NotifyOfPropertyChange(nameof(FromOnEndProduct));
                NotifyOfPropertyChange(nameof(TillOnEndProduct));
                // Reference and previous-solution values on end product are announced here in both
                // forms. This is the only place where their unformatted names are listed.
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportReferenceValueOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnEndProductUnformatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnEndProductFormatted));
                NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOnEndProductUnformatted));

                // The input's own name is announced after all 44 end-product dependents.
                NotifyOfPropertyChange(nameof(InclusionRate));
            }
        }
    }
}
