/*
 * Exposes a nutrient analysis row's actual values, remarks, targets, minimums and maximums as
 * report fields, each on several bases: absolute, on product, on dry matter, on reference
 * nutrient, on volume, and in places ingoing on product or on end product. Most values are
 * read-only and computed from the nutrient constraint and display-supply members of the class.
 * Each is offered raw as a nullable double and as a string rounded to a base-specific number of
 * decimals. The "option" properties pass AnalysisBaseName and one candidate per base to
 * ReportOptionHelper, which picks the value. The remark setters also raise change notifications
 * for the combined remark option.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Dtos.Report
{
    public partial class ReportFormulaAnalysisValue : BlobValue
    {
        [JsonIgnore]
        [ReportProperty("Value on reference nutrient (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportValueOnReferenceNutrientUnformatted
        {
            // Uses the display-supply value on the reference nutrient when that supply object
            // exists. If it is null, or its Value is null, the star variant is returned instead,
            // so the result is null only when both are missing.
            get => DisplaySupplyValueOnReferenceNutrient?.Value ?? ReportValueStarOnReferenceNutrientUnformatted;
        }

        [JsonIgnore]
        [ReportProperty("Value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportValueOptionFormatted
        {
            get
            {
                // Passes the candidates in a fixed order: absolute, on product, on dry matter, on
                // reference nutrient, on volume, ingoing on product. ReportOptionHelper picks
                // among them using AnalysisBaseName. The unformatted option below uses the same
                // order, so the two stay in step as long as both lists are kept aligned.
                return ReportOptionHelper.GetReportOptionValue(
                    AnalysisBaseName,
                    ReportValueAbsoluteFormatted,
                    ReportValueOnProductFormatted,
                    ReportValueOnDryMatterFormatted,
                    ReportValueOnReferenceNutrientFormatted,
                    ReportValueOnVolumeFormatted,
                    ReportValueIngoingOnProductFormatted);
            }
        }

        [JsonIgnore]
        [ReportProperty("Value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportValueOptionUnformatted
        {
            get
            {
                // Mirrors the formatted option above with raw doubles and the same argument order.
                // Every candidate is a computed property, so all six are evaluated on each read,
                // even though only one is picked.
                return ReportOptionHelper.GetReportOptionValue(
                    AnalysisBaseName,
                    ReportValueAbsoluteUnformatted,
                    ReportValueOnProductUnformatted,
                    ReportValueOnDryMatterUnformatted,
                    ReportValueOnReferenceNutrientUnformatted,
                    ReportValueOnVolumeUnformatted,
                    ReportValueIngoingOnProductUnformatted);
            }
        }

        [JsonIgnore]
        [ReportProperty("Value on volume (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        public string? ReportValueOnVolumeFormatted
        {
            // Rounds the volume value to the volume-base decimals. When NutrientDisplayFormatter
            // is null the decimal count passed is null. If formatting yields null, the formatted
            // star-on-volume text is used as the fallback.
            get => ReportValueOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport) ?? ReportValueStarOnVolumeFormatted;
        }

        [JsonIgnore]
        [ReportProperty("Value on volume (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        public double? ReportValueOnVolumeUnformatted
        {
            // Same fallback rule as the reference-nutrient value: the display-supply value on
            // volume wins when present, otherwise the star variant is used.
            get => DisplaySupplyValueOnVolume?.Value ?? ReportValueStarOnVolumeUnformatted;
        }

        [JsonIgnore]
        [ReportProperty("Remark (option)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        public string? RemarkOption
        {
            // Only five candidates are passed here, with no ingoing-on-product slot, because
            // remarks exist just for these five bases. Because this value is derived from the five
            // remark fields, each of their setters also notifies a change for RemarkOption.
            get => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, RemarkAbsolute, RemarkOnProduct, RemarkOnDM, RemarkOnRefNutrient, RemarkOnVolume);
        }
        [JsonIgnore]
        [ReportProperty("Remark absolute", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        public string? RemarkAbsolute
        {
            get => _remarkAbsolute;
            set
            {
                // An ordinal comparison skips the assignment and both notifications when the text
                // is unchanged. A null compared with null counts as equal, so setting null twice
                // raises nothing.
                if (string.Equals(_remarkAbsolute, value, StringComparison.Ordinal))
                    return;

                _remarkAbsolute = value;
                // RemarkOption is notified before the remark itself, because the option is derived
                // from this field. Without this notification, bound views would keep showing a
                // stale option after the remark changes.
                NotifyOfPropertyChange(nameof(RemarkOption));
                NotifyOfPropertyChange(nameof(RemarkAbsolute));
            }
        }
        [JsonIgnore]
        [ReportProperty("Remark on dry matter", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        public string? RemarkOnDM
        {
            get => _remarkOnDM;
            set
            {
                // Same unchanged-value guard as in the other remark setters. The ordinal
                // comparison means a change in letter case alone counts as a change and is
                // notified.
                if (string.Equals(_remarkOnDM, value, StringComparison.Ordinal))
                    return;

                _remarkOnDM = value;
                NotifyOfPropertyChange(nameof(RemarkOption));
                NotifyOfPropertyChange(nameof(RemarkOnDM));
            }
        }
        [JsonIgnore]
        [ReportProperty("Remark on product", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        public string? RemarkOnProduct
        {
            get => _remarkOnProduct;
            set
            {
                // Guard against re-assigning the same product remark, so no redundant change
                // events are raised.
                if (string.Equals(_remarkOnProduct, value, StringComparison.Ordinal))
                    return;

                _remarkOnProduct = value;
                NotifyOfPropertyChange(nameof(RemarkOption));
                NotifyOfPropertyChange(nameof(RemarkOnProduct));
            }
        }
        [JsonIgnore]
        [ReportProperty("Remark on reference nutrient", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        public string? RemarkOnRefNutrient
        {
            get => _remarkOnRefNutrient;
            set
            {
                // Guard against re-assigning the same reference-nutrient remark; otherwise the
                // option and the field are both notified as in the other setters.
                if (string.Equals(_remarkOnRefNutrient, value, StringComparison.Ordinal))
                    return;

                _remarkOnRefNutrient = value;
                NotifyOfPropertyChange(nameof(RemarkOption));
                NotifyOfPropertyChange(nameof(RemarkOnRefNutrient));
            }
        }
        [JsonIgnore]
        [ReportProperty("Remark on volume", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        public string? RemarkOnVolume
        {
            get => _remarkOnVolume;
            set
            {
                // Guard for the volume remark. Any new setter for a remark base must also notify
                // RemarkOption, or the option will go stale.
                if (string.Equals(_remarkOnVolume, value, StringComparison.Ordinal))
                    return;

                _remarkOnVolume = value;
                NotifyOfPropertyChange(nameof(RemarkOption));
                NotifyOfPropertyChange(nameof(RemarkOnVolume));
            }
        }

        [JsonIgnore]
        [ReportProperty("Target value absolute (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportTargetAbsoluteFormatted
        {
            // Absolute values use AbsoluteNumberOfDecimalsOnReport. Product, end-product,
            // dry-matter, reference-nutrient and ingoing values use the weight-base count, and
            // volume values use the volume-base count.
            get => ReportTargetAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Target value absolute (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportTargetAbsoluteUnformatted
        {
            // Reads VisualTarget from the absolute constraint. The result is null when that
            // constraint object is absent, and that null carries through to the formatted and
            // option properties.
            get => NutrientConstraintAbsolute?.VisualTarget;
        }

        [JsonIgnore]
        [ReportProperty("Target value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportTargetOnProductFormatted
        {
            // The target on product is rounded with the weight-base decimals. The same count is
            // also used for the dry-matter and reference-nutrient targets.
            get => ReportTargetOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Target value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportTargetOnProductUnformatted
        {
            get => NutrientConstraintOnProduct?.VisualTarget;
        }

        [JsonIgnore]
        [ReportProperty("Target value ingoing on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, new string[] { "Recipe" })]
        [ReportPropertyFeatures("Food")]
        public string? ReportTargetIngoingOnProductFormatted
        {
            // The ingoing target comes from the same on-product constraint as the plain product
            // target, but from its VisualIngoingTarget. It is formatted with the weight-base
            // decimals.
            get => ReportTargetIngoingOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Target value ingoing on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, new string[] { "Recipe" })]
        [ReportPropertyFeatures("Food")]
        public double? ReportTargetIngoingOnProductUnformatted
        {
            get => NutrientConstraintOnProduct?.VisualIngoingTarget;
        }

        [JsonIgnore]
        [ReportProperty("Target value on end product (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string? ReportTargetOnEndProductFormatted
        {
            // Formats the derived end-product target. It is null-driven like the others, so a
            // missing inclusion rate leaves this field without a number.
            get => ReportTargetOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Target value on end product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportTargetOnEndProductUnformatted
        {
            get
            {
                // The end-product value is the product target scaled by InclusionRate. For
                // example, a target of 2.5 on product with an inclusion rate of 0.04 gives 2.5 ×
                // 0.04 = 0.1. No clamping or rounding happens here; rounding is left to the
                // formatted property.
                if (ReportTargetOnProductUnformatted is double targetOnProduct && InclusionRate is double inclusionRate)
                    return targetOnProduct * inclusionRate;

                // Returned when either the product target or InclusionRate is null. A null
                // InclusionRate does not fall back to treating the product value as the
                // end-product value.
                return null;
            }
        }

        [JsonIgnore]
        [ReportProperty("Target value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportTargetOnDryMatterFormatted
        {
            // The dry-matter target is rounded with the weight-base decimals, not a separate
            // dry-matter setting.
            get => ReportTargetOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Target value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportTargetOnDryMatterUnformatted
        {
            // Reads VisualTarget from the dry-matter constraint, or null when there is no such
            // constraint.
            get => NutrientConstraintOnDryMatter?.VisualTarget;
        }

        [JsonIgnore]
        [ReportProperty("Target value on reference nutrient (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportTargetOnReferenceNutrientFormatted
        {
            // The reference-nutrient target also uses the weight-base decimal count.
            get => ReportTargetOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Target value on reference nutrient (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportTargetOnReferenceNutrientUnformatted
        {
            get => NutrientConstraintOnReferenceNutrient?.VisualTarget;
        }

        [JsonIgnore]
        [ReportProperty("Target value on volume (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        public string? ReportTargetOnVolumeFormatted
        {
            // The volume target uses the volume-base decimals, matching the actual-value-on-volume
            // field above.
            get => ReportTargetOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Target value on volume (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        public double? ReportTargetOnVolumeUnformatted
        {
            get => NutrientConstraintOnVolume?.VisualTarget;
        }

        [JsonIgnore]
        [ReportProperty("Target value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportTargetOptionFormatted
        {
            get
            {
                // Target candidates follow the same six-slot order as the value option, including
                // the ingoing-on-product target as the last slot.
                return ReportOptionHelper.GetReportOptionValue(
                    AnalysisBaseName,
                    ReportTargetAbsoluteFormatted,
                    ReportTargetOnProductFormatted,
                    ReportTargetOnDryMatterFormatted,
                    ReportTargetOnReferenceNutrientFormatted,
                    ReportTargetOnVolumeFormatted,
                    ReportTargetIngoingOnProductFormatted);
            }
        }

        [JsonIgnore]
        [ReportProperty("Target value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportTargetOptionUnformatted
        {
            get
            {
                // Raw counterpart of the target option, with the same order, so the formatted and
                // unformatted picks refer to the same base.
                return ReportOptionHelper.GetReportOptionValue(
                    AnalysisBaseName,
                    ReportTargetAbsoluteUnformatted,
                    ReportTargetOnProductUnformatted,
                    ReportTargetOnDryMatterUnformatted,
                    ReportTargetOnReferenceNutrientUnformatted,
                    ReportTargetOnVolumeUnformatted,
                    ReportTargetIngoingOnProductUnformatted);
            }
        }

        [JsonIgnore]
        [ReportProperty("Minimum value absolute (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportMinimumAbsoluteFormatted
        {
            // The absolute minimum is rounded with the absolute decimal count, like the absolute
            // target.
            get => ReportMinimumAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Minimum value absolute (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportMinimumAbsoluteUnformatted
        {
            // Reads VisualMinimum rather than VisualTarget from the same absolute constraint used
            // for targets.
            get => NutrientConstraintAbsolute?.VisualMinimum;
        }

        [JsonIgnore]
        [ReportProperty("Minimum value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportMinimumOnProductFormatted
        {
            get => ReportMinimumOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Minimum value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportMinimumOnProductUnformatted
        {
            get => NutrientConstraintOnProduct?.VisualMinimum;
        }

        [JsonIgnore]
        [ReportProperty("Minimum value on end product (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string? ReportMinimumOnEndProductFormatted
        {
            // Formats the end-product minimum with the weight-base decimals. It is null whenever
            // the product minimum or InclusionRate is missing.
            get => ReportMinimumOnEndProductUnFormatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Minimum value on end product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportMinimumOnEndProductUnFormatted
        {
            get
            {
                // The product minimum is scaled by InclusionRate. For example, a minimum of 10
                // with a rate of 0.25 becomes 2.5. The end-product target and maximum use the same
                // formula.
                if (ReportMinimumOnProductUnformatted is double minimumOnProduct && InclusionRate is double inclusionRate)
                    return minimumOnProduct * inclusionRate;

                return null;
            }
        }

        [JsonIgnore]
        [ReportProperty("Minimum value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportMinimumOnDryMatterFormatted
        {
            // The dry-matter minimum uses the weight-base decimals.
            get => ReportMinimumOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Minimum value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportMinimumOnDryMatterUnformatted
        {
            get => NutrientConstraintOnDryMatter?.VisualMinimum;
        }

        [JsonIgnore]
        [ReportProperty("Minimum value on reference nutrient (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportMinimumOnReferenceNutrientFormatted
        {
            get => ReportMinimumOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Minimum value on reference nutrient (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportMinimumOnReferenceNutrientUnformatted
        {
            get => NutrientConstraintOnReferenceNutrient?.VisualMinimum;
        }

        [JsonIgnore]
        [ReportProperty("Minimum value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportMinimumOptionFormatted
        {
            get
            {
                // The fifth slot is an explicitly typed null because no minimum-on-volume
                // candidate is offered. The cast fixes which overload of the helper is chosen. No
                // ingoing candidate is passed, so this call supplies five candidates.
                return ReportOptionHelper.GetReportOptionValue(
                    AnalysisBaseName,
                    ReportMinimumAbsoluteFormatted,
                    ReportMinimumOnProductFormatted,
                    ReportMinimumOnDryMatterFormatted,
                    ReportMinimumOnReferenceNutrientFormatted,
                    (string?)null);
            }
        }

        [JsonIgnore]
        [ReportProperty("Minimum value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportMinimumOptionUnformatted
        {
            get
            {
                // Raw counterpart of the minimum option. The typed null in the volume slot keeps
                // the double overload chosen and the candidate positions aligned with the
                // formatted call.
                return ReportOptionHelper.GetReportOptionValue(
                    AnalysisBaseName,
                    ReportMinimumAbsoluteUnformatted,
                    ReportMinimumOnProductUnformatted,
                    ReportMinimumOnDryMatterUnformatted,
                    ReportMinimumOnReferenceNutrientUnformatted,
                    (double?)null);
            }
        }

        [JsonIgnore]
        [ReportProperty("Maximum value absolute (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportMaximumAbsoluteFormatted
        {
            // The absolute maximum uses the absolute decimal count and reads VisualMaximum from
            // the absolute constraint.
            get => ReportMaximumAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Maximum value absolute (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportMaximumAbsoluteUnformatted
        {
            get => NutrientConstraintAbsolute?.VisualMaximum;
        }

        [JsonIgnore]
        [ReportProperty("Maximum value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportMaximumOnProductFormatted
        {
            get => ReportMaximumOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Maximum value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportMaximumOnProductUnformatted
        {
            get => NutrientConstraintOnProduct?.VisualMaximum;
        }

        [JsonIgnore]
        [ReportProperty("Maximum value on end product (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string? ReportMaximumOnEndProductFormatted
        {
            // Formats the derived end-product maximum with the weight-base decimals.
            get => ReportMaximumOnEndProductUnFormatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Maximum value on end product (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport, "Recipe", "Product")]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportMaximumOnEndProductUnFormatted
        {
            get
            {
                // The product maximum is scaled by InclusionRate; a maximum of 8 with a rate of
                // 0.5 gives 4. The result is null if either operand is null.
                if (ReportMaximumOnProductUnformatted is double maximumOnProduct && InclusionRate is double inclusionRate)
                    return maximumOnProduct * inclusionRate;

                return null;
            }
        }

        [JsonIgnore]
        [ReportProperty("Maximum value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportMaximumOnDryMatterFormatted
        {
            // The dry-matter maximum uses the weight-base decimals and reads VisualMaximum from
            // the dry-matter constraint.
            get => ReportMaximumOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
        [JsonIgnore]
        [ReportProperty("Maximum value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public double? ReportMaximumOnDryMatterUnformatted
        {
            get => NutrientConstraintOnDryMatter?.VisualMaximum;
        }

        [JsonIgnore]
        [ReportProperty("Maximum value on reference nutrient (formatted)", ReportPropertyAttribute.ShowReportProperty.ShowReport)]
        public string? ReportMaximumOnReferenceNutrientFormatted
        {
            // Formats the reference-nutrient maximum with the weight-base decimal count, like the
            // reference-nutrient target and minimum.
            get => ReportMaximumOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        }
    }
}
