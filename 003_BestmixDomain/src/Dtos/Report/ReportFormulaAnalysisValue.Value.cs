/*
 * Turns one nutrient analysis line into report fields: nullable doubles read from display-value
 * objects, and strings formatted with the decimal counts that NutrientDisplayFormatter gives for
 * the absolute, weight and volume bases. The value* members read the display values directly,
 * while the value members prefer the supply display values and fall back to the value* result when
 * a supply value is null. End-product members multiply the on-product figure by InclusionRate, and
 * option members let ReportOptionHelper pick one basis according to AnalysisBaseName. Setting
 * AnalysisBaseName raises change notifications for the derived members so that bound report views
 * re-read them. Every derived member shown here is marked JsonIgnore, so Newtonsoft.Json writes
 * none of them.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.Report
{
    public partial class ReportFormulaAnalysisValue
    {
        /// <summary>
        /// AnalysisBaseName is the basis selector that each option member here passes as the first
        /// argument to ReportOptionHelper.GetReportOptionValue. Its value decides which of the
        /// absolute, on product, dry matter, reference nutrient or volume figures an option column
        /// shows.
        /// </summary>
        public string AnalysisBaseName
        {
            // Returns the stored string unchanged, with no trimming or case normalization, so the
            // option helper receives exactly what the setter accepted.
            get => _analysisBaseName;
            // The derived members are computed on every read and keep no cache. These
            // notifications are therefore the only signal that tells bound listeners to fetch
            // fresh values after the selector changes.
            set
            {
                // Ordinal comparison is exact and case-sensitive. Assigning the same string again
                // returns without any notification, and two nulls count as equal. Null and an
                // empty string count as different, as do "Product" and "product", and each such
                // change fires the whole list below.
                if (!string.Equals(_analysisBaseName, value, StringComparison.Ordinal))
                {
                    // The field is written before any notification, so a listener that reads a
                    // derived member inside its handler already sees the new selector. If this
                    // line moved below the calls, listeners would re-read the old option values.
                    _analysisBaseName = value;

                    // The formatter and the three unit descriptions are announced first. The
                    // formatted members further down reach NutrientDisplayFormatter through a
                    // null-conditional access, so a null formatter passes a null decimal count to
                    // FormatWithNumberOfDecimals instead of throwing.
                    NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                    NotifyOfPropertyChange(nameof(UnitOnWeightBaseDescription));
                    NotifyOfPropertyChange(nameof(UnitOnVolumeBaseDescription));
                    NotifyOfPropertyChange(nameof(UnitAbsoluteDescription));
                    // Value actual*
                    NotifyOfPropertyChange(nameof(ReportValueStarAbsoluteFormatted));
                    // Every value* and value member is announced for every basis, not only the
                    // option ones. For example, ReportValueStarAbsoluteFormatted does not read
                    // AnalysisBaseName in its getter, yet listeners are still told to re-read it.
                    // A new formatted member added to the class must be added to this list to be
                    // refreshed on a basis change.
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
                    // ReportValueIngoingOnProductFormatted applies a null-conditional to
                    // DisplayValueIngoingOnProduct, so it yields null rather than throwing when
                    // that display value is absent. Unlike the other value members, it has no
                    // value* fallback.
                    NotifyOfPropertyChange(nameof(ReportValueIngoingOnProductFormatted));
                    // Target
                    NotifyOfPropertyChange(nameof(ReportTargetAbsoluteFormatted));
                    // Target lists eight members, including ingoing on product and on volume. The
                    // minimum, maximum, guaranteed and limit blocks that follow list six each:
                    // absolute, option, on product, on end product, on dry matter and on reference
                    // nutrient.
                    NotifyOfPropertyChange(nameof(ReportTargetOptionFormatted));
                    NotifyOfPropertyChange(nameof(ReportTargetOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportTargetIngoingOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportTargetOnEndProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportTargetOnDryMatterFormatted));
                    NotifyOfPropertyChange(nameof(ReportTargetOnReferenceNutrientFormatted));
                    NotifyOfPropertyChange(nameof(ReportTargetOnVolumeFormatted));
                    // Minimum
                    NotifyOfPropertyChange(nameof(ReportMinimumAbsoluteFormatted));
                    // Each block keeps the same order of bases, absolute and option first and then
                    // the per-basis members. This order only decides which notification a listener
                    // receives first, not the values it reads.
                    NotifyOfPropertyChange(nameof(ReportMinimumOptionFormatted));
                    NotifyOfPropertyChange(nameof(ReportMinimumOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportMinimumOnEndProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportMinimumOnDryMatterFormatted));
                    NotifyOfPropertyChange(nameof(ReportMinimumOnReferenceNutrientFormatted));
                    // Maximum
                    NotifyOfPropertyChange(nameof(ReportMaximumAbsoluteFormatted));
                    // Maximum mirrors the minimum block name for name, so the two stay easy to
                    // compare when a basis is added to one of them.
                    NotifyOfPropertyChange(nameof(ReportMaximumOptionFormatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumOnEndProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumOnDryMatterFormatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumOnReferenceNutrientFormatted));
                    // MinimumGuaranteed
                    NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedAbsoluteFormatted));
                    // The guaranteed minimum and maximum follow the same six-member pattern as the
                    // plain minimum and maximum. Announcing a member whose value did not actually
                    // change costs each listener only one extra getter call.
                    NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOptionFormatted));
                    NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOnEndProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOnDryMatterFormatted));
                    NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOnReferenceNutrientFormatted));
                    // MaximumGuaranteed
                    NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedAbsoluteFormatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOptionFormatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOnEndProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOnDryMatterFormatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOnReferenceNutrientFormatted));
                    // LowerLimit
                    NotifyOfPropertyChange(nameof(ReportLowerLimitAbsoluteFormatted));
                    // The lower and upper limit blocks repeat the same six bases as minimum and
                    // maximum.
                    NotifyOfPropertyChange(nameof(ReportLowerLimitOptionFormatted));
                    NotifyOfPropertyChange(nameof(ReportLowerLimitOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportLowerLimitOnEndProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportLowerLimitOnDryMatterFormatted));
                    NotifyOfPropertyChange(nameof(ReportLowerLimitOnReferenceNutrientFormatted));
                    // UpperLimit
                    NotifyOfPropertyChange(nameof(ReportUpperLimitAbsoluteFormatted));
                    NotifyOfPropertyChange(nameof(ReportUpperLimitOptionFormatted));
                    NotifyOfPropertyChange(nameof(ReportUpperLimitOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportUpperLimitOnEndProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportUpperLimitOnDryMatterFormatted));
                    NotifyOfPropertyChange(nameof(ReportUpperLimitOnReferenceNutrientFormatted));
                    // Calculated
                    NotifyOfPropertyChange(nameof(ReportCalculatedMinimumOnProductFormatted));
                    // Calculated members exist here only for on product and on end product, each
                    // for minimum and maximum, giving four names. No absolute or option variant is
                    // announced for them.
                    NotifyOfPropertyChange(nameof(ReportCalculatedMinimumOnEndProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportCalculatedMaximumOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportCalculatedMaximumOnEndProductFormatted));
                    // Difference
                    NotifyOfPropertyChange(nameof(ReportDifferenceAbsAbsoluteFormatted));
                    // The difference block lists seven members, adding on volume to the six-member
                    // pattern used by the limit blocks.
                    NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionFormatted));
                    NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnEndProductFormatted));
                    NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnDryMatterFormatted));
                    NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnReferenceNutrientFormatted));
                    NotifyOfPropertyChange(nameof(ReportDifferenceAbsOnVolumeFormatted));
                    // ProductValueAbsolute
                    NotifyOfPropertyChange(nameof(ProductValueAbsoluteFormatted));
                    // The product value members are split across two blocks: absolute and option
                    // here, then on product, dry matter, reference nutrient and volume below.
                    // Their names use DryMatter and OnRefNutrient rather than OnDryMatter and
                    // OnReferenceNutrient, so copy them exactly when adding entries.
                    NotifyOfPropertyChange(nameof(ProductValueOptionFormatted));
                    // ProductValue
                    NotifyOfPropertyChange(nameof(ProductValueOnProductFormatted));
                    NotifyOfPropertyChange(nameof(ProductValueDryMatterFormatted));
                    NotifyOfPropertyChange(nameof(ProductValueOnRefNutrientFormatted));
                    NotifyOfPropertyChange(nameof(ProductValueOnVolumeFormatted));
                    // Reference
                    //			  Actual
                    NotifyOfPropertyChange(nameof(ReportReferenceValueStarAbsoluteFormatted));
                    // The reference actual block announces the same fourteen star and plain
                    // variants as the value block at the top, without the ingoing member.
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
                    //			  Difference
                    NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarAbsoluteFormatted));
                    // The reference difference block lists all seven star variants first and then
                    // the seven plain ones, while the actual block alternates star and plain.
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
                    // PreviousSolution
                    //			  Actual
                    NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarAbsoluteFormatted));
                    // The previous-solution actual block repeats the fourteen names of the
                    // reference actual block with the PreviousSolution prefix.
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
                    //			  Difference
                    NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarAbsoluteFormatted));
                    // The previous-solution difference block follows the reference difference
                    // ordering: seven star variants, then seven plain ones.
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
                    // The unformatted option members start here. They are the doubles that
                    // ReportOptionHelper picks by AnalysisBaseName.
                    // ReportValueStarOptionUnformatted, for example, passes the five value* bases
                    // in the order absolute, on product, dry matter, reference nutrient, volume.
                    NotifyOfPropertyChange(nameof(ReportValueStarOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportReferenceDiffValueStarOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueStarOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportValueOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportReferenceDiffValueOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportPreviousSolutionDiffValueOptionUnformatted));
                    // RemarkOption and the option-named members after it are announced alongside
                    // the unformatted option members, so the option-style columns listed here are
                    // refreshed together on a basis change.
                    NotifyOfPropertyChange(nameof(RemarkOption));
                    NotifyOfPropertyChange(nameof(ReportTargetOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportMinimumOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportMinimumGuaranteedOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportMaximumGuaranteedOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportLowerLimitOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportUpperLimitOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportDifferenceAbsOptionUnformatted));
                    // DifferencePercentageOption and ReportUseOption join the same option refresh.
                    // The order within this tail has no effect on the values listeners read.
                    NotifyOfPropertyChange(nameof(DifferencePercentageOption));
                    NotifyOfPropertyChange(nameof(ReportUseOption));
                    NotifyOfPropertyChange(nameof(CostPerUnitOption));
                    NotifyOfPropertyChange(nameof(CostPerUnitStdOption));
                    NotifyOfPropertyChange(nameof(FromOption));
                    NotifyOfPropertyChange(nameof(TillOption));
                    // This name is spelled ProductValueOptionUnFormatted with a capital F, unlike
                    // the other Unformatted members, so search for both spellings when tracing its
                    // uses.
                    NotifyOfPropertyChange(nameof(ProductValueOptionUnFormatted));
                    NotifyOfPropertyChange(nameof(ReportReferenceValueStarOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportReferenceValueOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueStarOptionUnformatted));
                    NotifyOfPropertyChange(nameof(ReportPreviousSolutionValueOptionUnformatted));
                    // AnalysisBaseName itself is announced last, after all of its dependents. A
                    // listener that reacts only to this property therefore runs after every
                    // dependent notification above has already fired.
                    NotifyOfPropertyChange(nameof(AnalysisBaseName));
                }
            }
        }

        /// <summary>
        /// Returns the nutrient value 
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* absolute (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public string ReportValueStarAbsoluteFormatted => ReportValueStarAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Returns the nutrient value 
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* absolute (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public double? ReportValueStarAbsoluteUnformatted => DisplayValueAbsolute?.Value;

        /// <summary>
        /// Returns the nutrient value on product
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public string ReportValueStarOnProductFormatted => ReportValueStarOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Returns the nutrient value on product
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public double? ReportValueStarOnProductUnformatted => DisplayValueOnProduct?.Value;

        /// <summary>
        /// Returns the nutrient value on the end product (on the product * inclusion rate)
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* on end product (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue, "Recipe", "Product")]
        [ReportPropertyApplicationSettingKeyAttribute("UsePremix")]
        public string ReportValueStarOnEndProductFormatted => ReportValueStarOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Returns the nutrient value on the end product (on the product * inclusion rate)
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* on end product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue, "Recipe", "Product")]
        [ReportPropertyApplicationSettingKeyAttribute("UsePremix")]
        public double? ReportValueStarOnEndProductUnformatted
        {
            // Computed on every read with no caching. Yields null when either the on-product
            // value* or the inclusion rate is missing. An inclusion rate of 0 gives 0, not null.
            get
            {
                // This reads DisplayValueOnProduct?.Value, so a null display value arrives here as
                // null.
                var reportValue = ReportValueStarOnProductUnformatted;
                // InclusionRate is read once into a local, so the HasValue check and the
                // multiplication use the same reading.
                var inclusionRate = InclusionRate;

                // Example: 2.5 on product with an inclusion rate of 0.04 gives 2.5 × 0.04 = 0.1.
                // If either value is null, the result is default(double?), which is null.
                return reportValue.HasValue && inclusionRate.HasValue ? reportValue * inclusionRate : default(double?);
            }
        }

        /// <summary>
        /// Returns the nutrient value on dry matter
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public string ReportValueStarOnDryMatterFormatted => ReportValueStarOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Returns the nutrient value on dry matter
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public double? ReportValueStarOnDryMatterUnformatted => DisplayValueOnDryMatter?.Value;

        /// <summary>
        /// Returns the nutrient value on reference nutrient
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* on reference nutrient (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public string ReportValueStarOnReferenceNutrientFormatted => ReportValueStarOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Returns the nutrient value on reference nutrient
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* on reference nutrient (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public double? ReportValueStarOnReferenceNutrientUnformatted => DisplayValueOnReferenceNutrient?.Value;

        /// <summary>
        /// Returns the nutrient value on volume
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* on volume (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue, "Recipe", "Product")]
        public string ReportValueStarOnVolumeFormatted => ReportValueStarOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Returns the nutrient value on volume
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* on volume (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue, "Recipe", "Product")]
        public double? ReportValueStarOnVolumeUnformatted => DisplayValueOnVolume?.Value;

        /// <summary>
        /// Returns the nutrient value based on selected option
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue, "Recipe", "Product")]
        public string ReportValueStarOptionFormatted => ReportOptionHelper.GetReportOptionValue(
            AnalysisBaseName,
            ReportValueStarAbsoluteFormatted,
            ReportValueStarOnProductFormatted,
            ReportValueStarOnDryMatterFormatted,
            ReportValueStarOnReferenceNutrientFormatted,
            ReportValueStarOnVolumeFormatted);

        /// <summary>
        /// Returns the nutrient value based on selected option
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value* (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue, "Recipe", "Product")]
        public double? ReportValueStarOptionUnformatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
                ReportValueStarAbsoluteUnformatted,
                ReportValueStarOnProductUnformatted,
                ReportValueStarOnDryMatterUnformatted,
                ReportValueStarOnReferenceNutrientUnformatted,
                ReportValueStarOnVolumeUnformatted);

        // Value

        /// <summary>
        /// Returns the nutrient value, if exists otherwise value* 
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value absolute (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public string ReportValueAbsoluteFormatted => ReportValueAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport) ?? ReportValueStarAbsoluteFormatted;

        /// <summary>
        /// Returns the nutrient value, if exists otherwise value* 
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value absolute (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public double? ReportValueAbsoluteUnformatted => DisplaySupplyValueAbsolute?.Value ?? ReportValueStarAbsoluteUnformatted;

        /// <summary>
        /// Returns the nutrient value on product, otherwise value* on the product.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public string ReportValueOnProductFormatted => ReportValueOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ?? ReportValueStarOnProductFormatted;

        /// <summary>
        /// Returns the nutrient value on product, otherwise value* on the product
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public double? ReportValueOnProductUnformatted => DisplaySupplyValueOnProduct?.Value ?? ReportValueStarOnProductUnformatted;

        /// <summary>
        /// Returns the nutrient value ingoing on product
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value ingoing on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue, "Recipe")]
        [ReportPropertyFeatures("Food")]
        public string ReportValueIngoingOnProductFormatted => DisplayValueIngoingOnProduct?.Value.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Returns the nutrient value ingoing on product
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value ingoing on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue, "Recipe")]
        [ReportPropertyFeatures("Food")]
        public double? ReportValueIngoingOnProductUnformatted => DisplayValueIngoingOnProduct?.Value;

        /// <summary>
        /// Returns the nutrient value on end product (on product * inclusion rate)
        /// if value* is missing then ReportValueStarOnEndProduct is returned
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on end product (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue, "Recipe", "Product")]
        [ReportPropertyApplicationSettingKeyAttribute("UsePremix")]
        public string ReportValueOnEndProductFormatted => ReportValueOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ?? ReportValueStarOnEndProductFormatted;

        /// <summary>
        /// Returns the nutrient value on end product (on product * inclusion rate)
        /// if value* is missing then ReportValueStarOnEndProduct is returned
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on end product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue, "Recipe", "Product")]
        [ReportPropertyApplicationSettingKeyAttribute("UsePremix")]
        public double? ReportValueOnEndProductUnformatted
        {
            // Uses the value-side on-product figure, so a supply value wins when present. With
            // supply 3.0, value* 2.5 and rate 0.04 the result is 0.12. With supply null it is 2.5
            // × 0.04 = 0.1, the same as the value* end-product result.
            get
            {
                // ReportValueOnProductUnformatted returns DisplaySupplyValueOnProduct?.Value when
                // it is present. Otherwise it returns the value* on product, so this local is null
                // only when both are null.
                var reportValue = ReportValueOnProductUnformatted;
                // The inclusion rate is read once here, as in the value* end-product getter, so
                // the check and the product agree.
                var inclusionRate = InclusionRate;

                // Example: with no supply value, no value* and a rate of 0.04, both locals cannot
                // pass the check, so the result is null. The formatted counterpart then turns to
                // its ?? fallback, the value* end-product string.
                return reportValue.HasValue && inclusionRate.HasValue ? reportValue * inclusionRate : default(double?);
            }
        }

        /// <summary>
        /// Returns the nutrient value on dry matter 
        ///	if value* is missing then ReportValueStarOnDryMatter is returned
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public string ReportValueOnDryMatterFormatted => ReportValueOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ?? ReportValueStarOnDryMatterFormatted;

        /// <summary>
        /// Returns the nutrient value on dry matter 
        /// if value* is missing then ReportValueStarOnDryMatter is returned
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public double? ReportValueOnDryMatterUnformatted => DisplaySupplyValueOnDryMatter?.Value ?? ReportValueStarOnDryMatterUnformatted;

        /// <summary>
        /// Returns the nutrient value based on reference nutrient 
        /// if value* is missing then ReportValueStarOnReferenceNutrient is returned
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Value on reference nutrient (formatted)", ReportPropertyAttribute.ShowReportProperty.ReportValue)]
        public string ReportValueOnReferenceNutrientFormatted => ReportValueOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ?? ReportValueStarOnReferenceNutrientFormatted;
    }
}
