/*
 * Turns a nutrient constraint's guaranteed minimum, guaranteed maximum, lower limit and upper
 * limit into read-only report columns on a formula analysis value. Each unformatted column reads a
 * Visual* value from one of four constraint objects (absolute, on product, on dry matter, on
 * reference nutrient), using null propagation so a missing constraint gives null. Each formatted
 * column rounds its unformatted partner with a decimal count taken from NutrientDisplayFormatter.
 * End-product columns scale the on-product value by InclusionRate. Option columns hand
 * AnalysisBaseName and the four per-base values to ReportOptionHelper.GetReportOptionValue, which
 * returns a single value. Every column is computed on each read, stores no state, and is marked
 * JsonIgnore, so Newtonsoft leaves it out of the serialized blob.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    public partial class ReportFormulaAnalysisValue : BlobValue
    {

        #region Reflection
        /// <summary>
        /// Reads VisualMaximum from the reference-nutrient constraint. If that constraint is null
        /// the result is null, so the column comes out empty instead of throwing.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum value on reference nutrient (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public double? ReportMaximumOnReferenceNutrientUnformatted =>
            NutrientConstraintOnReferenceNutrient?.VisualMaximum;

        /// <summary>
        /// Passes AnalysisBaseName and the four formatted maxima to ReportOptionHelper in a fixed
        /// order: absolute, on product, on dry matter, on reference nutrient. The helper makes the
        /// choice, so this order must match the unformatted twin below.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public string ReportMaximumOptionFormatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportMaximumAbsoluteFormatted, ReportMaximumOnProductFormatted, ReportMaximumOnDryMatterFormatted, ReportMaximumOnReferenceNutrientFormatted);

        /// <summary>
        /// Makes the same selection over the raw double? maxima, with the arguments in the same
        /// order. For a given AnalysisBaseName, the formatted and unformatted option columns then
        /// come from the same base.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public double? ReportMaximumOptionUnformatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportMaximumAbsoluteUnformatted, ReportMaximumOnProductUnformatted, ReportMaximumOnDryMatterUnformatted, ReportMaximumOnReferenceNutrientUnformatted);


        /// <summary>
        /// Rounds with AbsoluteNumberOfDecimalsOnReport, which in this file is used only by the
        /// absolute columns; every per-base column uses WeightBaseNumberOfDecimalsOnReport. If
        /// NutrientDisplayFormatter is null, null is passed as the decimal count and the extension
        /// method decides the output.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Minimum guaranteed value absolute (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMinimumGuaranteedAbsoluteFormatted =>
            ReportMinimumGuaranteedAbsoluteUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Reads VisualMinimumGuaranteed from the absolute constraint. The result is null when that
        /// constraint is missing.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Minimum guaranteed value absolute (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMinimumGuaranteedAbsoluteUnformatted =>
            NutrientConstraintAbsolute?.VisualMinimumGuaranteed;

        /// <summary>
        /// Rounds the on-product guaranteed minimum with WeightBaseNumberOfDecimalsOnReport, like
        /// the other per-base columns.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Minimum guaranteed value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMinimumGuaranteedOnProductFormatted =>
            ReportMinimumGuaranteedOnProductUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// The end-product guaranteed minimum reads NutrientConstraintOnProduct directly, not
        /// through this property. An edit made only here would therefore not reach the end-product
        /// column.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Minimum guaranteed value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMinimumGuaranteedOnProductUnformatted =>
            NutrientConstraintOnProduct?.VisualMinimumGuaranteed;

        /// <summary>
        /// Rounds the scaled end-product value with the same weight-based decimals as the
        /// on-product column. The UsePremix attribute ties this column to that application setting
        /// key.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        [ReportProperty("Minimum guaranteed value on end product (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMinimumGuaranteedOnEndProductFormatted =>
            ReportMinimumGuaranteedOnEndProductUnFormatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Multiplies the on-product guaranteed minimum by InclusionRate; for example, 2.5 × 0.04
        /// gives 0.1. Lifted nullable multiplication returns null whenever either operand is null,
        /// so a missing constraint yields an empty column rather than zero.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        [ReportProperty("Minimum guaranteed value on end product (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMinimumGuaranteedOnEndProductUnFormatted => NutrientConstraintOnProduct?.VisualMinimumGuaranteed * InclusionRate;

        /// <summary>
        /// Rounds the dry-matter guaranteed minimum with the weight-based decimal count.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Minimum guaranteed value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMinimumGuaranteedOnDryMatterFormatted =>
            ReportMinimumGuaranteedOnDryMatterUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Reads the value from NutrientConstraintOnDryMatter and returns null when that constraint
        /// is absent.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Minimum guaranteed value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMinimumGuaranteedOnDryMatterUnformatted =>
            NutrientConstraintOnDryMatter?.VisualMinimumGuaranteed;

        /// <summary>
        /// Rounds the reference-nutrient guaranteed minimum with weight-based decimals, not the
        /// absolute ones.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Minimum guaranteed value on reference nutrient (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMinimumGuaranteedOnReferenceNutrientFormatted =>
            ReportMinimumGuaranteedOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Reads VisualMinimumGuaranteed from the reference-nutrient constraint, with null
        /// propagation.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Minimum guaranteed value on reference nutrient (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMinimumGuaranteedOnReferenceNutrientUnformatted =>
            NutrientConstraintOnReferenceNutrient?.VisualMinimumGuaranteed;

        /// <summary>
        /// The candidates are the four per-base formatted minima. The end-product column is not
        /// among them, so premix scaling never reaches the option column.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Minimum guaranteed value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMinimumGuaranteedOptionFormatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportMinimumGuaranteedAbsoluteFormatted, ReportMinimumGuaranteedOnProductFormatted, ReportMinimumGuaranteedOnDryMatterFormatted, ReportMinimumGuaranteedOnReferenceNutrientFormatted);

        /// <summary>
        /// Makes the same selection over the unformatted minima, in the same argument order as the
        /// formatted option column.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Minimum guaranteed value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMinimumGuaranteedOptionUnformatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportMinimumGuaranteedAbsoluteUnformatted, ReportMinimumGuaranteedOnProductUnformatted, ReportMinimumGuaranteedOnDryMatterUnformatted, ReportMinimumGuaranteedOnReferenceNutrientUnformatted);

        /// <summary>
        /// Follows the same scheme as the guaranteed minimum, applied to VisualMaximumGuaranteed;
        /// the absolute column again uses the absolute decimal count.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum guaranteed value absolute (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMaximumGuaranteedAbsoluteFormatted =>
            ReportMaximumGuaranteedAbsoluteUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Reads VisualMaximumGuaranteed from the absolute constraint. The result is null when that
        /// constraint is missing.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum guaranteed value absolute (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMaximumGuaranteedAbsoluteUnformatted =>
            NutrientConstraintAbsolute?.VisualMaximumGuaranteed;

        /// <summary>
        /// Rounds the on-product guaranteed maximum with the weight-based decimal count.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum guaranteed value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMaximumGuaranteedOnProductFormatted =>
            ReportMaximumGuaranteedOnProductUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// The end-product guaranteed maximum reads the constraint value directly, not through this
        /// property.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum guaranteed value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMaximumGuaranteedOnProductUnformatted =>
            NutrientConstraintOnProduct?.VisualMaximumGuaranteed;

        /// <summary>
        /// Formats the end-product guaranteed maximum with weight-based decimals. This column
        /// carries the UsePremix setting key attribute.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        [ReportProperty("Maximum guaranteed value on end product (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMaximumGuaranteedOnEndProductFormatted =>
            ReportMaximumGuaranteedOnEndProductUnFormatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Multiplies the on-product guaranteed maximum by InclusionRate; for example, 8 × 0.25
        /// gives 2. A null on either side gives null.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        [ReportProperty("Maximum guaranteed value on end product (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMaximumGuaranteedOnEndProductUnFormatted => NutrientConstraintOnProduct?.VisualMaximumGuaranteed * InclusionRate;

        /// <summary>
        /// Rounds the dry-matter guaranteed maximum with weight-based decimals.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum guaranteed value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMaximumGuaranteedOnDryMatterFormatted =>
            ReportMaximumGuaranteedOnDryMatterUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Reads the value from NutrientConstraintOnDryMatter, with null propagation.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum guaranteed value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMaximumGuaranteedOnDryMatterUnformatted =>
            NutrientConstraintOnDryMatter?.VisualMaximumGuaranteed;

        /// <summary>
        /// Rounds the reference-nutrient guaranteed maximum with weight-based decimals.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum guaranteed value on reference nutrient (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMaximumGuaranteedOnReferenceNutrientFormatted =>
            ReportMaximumGuaranteedOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Reads VisualMaximumGuaranteed from the reference-nutrient constraint.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum guaranteed value on reference nutrient (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMaximumGuaranteedOnReferenceNutrientUnformatted =>
            NutrientConstraintOnReferenceNutrient?.VisualMaximumGuaranteed;

        /// <summary>
        /// Picks among the four formatted guaranteed maxima through ReportOptionHelper, in the
        /// usual argument order. The end-product value is not a candidate.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum guaranteed value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public string ReportMaximumGuaranteedOptionFormatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportMaximumGuaranteedAbsoluteFormatted, ReportMaximumGuaranteedOnProductFormatted, ReportMaximumGuaranteedOnDryMatterFormatted, ReportMaximumGuaranteedOnReferenceNutrientFormatted);

        /// <summary>
        /// Makes the same selection over the unformatted guaranteed maxima.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Maximum guaranteed value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        public double? ReportMaximumGuaranteedOptionUnformatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportMaximumGuaranteedAbsoluteUnformatted, ReportMaximumGuaranteedOnProductUnformatted, ReportMaximumGuaranteedOnDryMatterUnformatted, ReportMaximumGuaranteedOnReferenceNutrientUnformatted);

        /// <summary>
        /// Unlike the guaranteed columns, the limit columns pass no Recipe/Product array to
        /// ReportProperty, except for the end-product limit columns. The absolute lower limit uses
        /// the absolute decimal count.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value absolute (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public string ReportLowerLimitAbsoluteFormatted =>
            ReportLowerLimitAbsoluteUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Reads VisualLowerLimit from the absolute constraint. The result is null when that
        /// constraint is missing.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value absolute (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public double? ReportLowerLimitAbsoluteUnformatted =>
            NutrientConstraintAbsolute?.VisualLowerLimit;

        /// <summary>
        /// Rounds the on-product lower limit with weight-based decimals.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public string ReportLowerLimitOnProductFormatted =>
            ReportLowerLimitOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// The end-product lower limit is computed from this property, so any change here also
        /// changes that column.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public double? ReportLowerLimitOnProductUnformatted =>
            NutrientConstraintOnProduct?.VisualLowerLimit;

        /// <summary>
        /// Formats the scaled lower limit with the same weight-based decimals as the on-product
        /// column. This column carries the UsePremix setting key attribute.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value on end product (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string ReportLowerLimitOnEndProductFormatted =>
            ReportLowerLimitOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Multiplies the on-product lower-limit property by InclusionRate; for example, 12 × 0.5
        /// gives 6. The guaranteed end-product columns read the constraint directly, but this one
        /// goes through the property, so the two paths can drift apart if only one is edited.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value on end product (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportLowerLimitOnEndProductUnformatted => ReportLowerLimitOnProductUnformatted * InclusionRate;

        /// <summary>
        /// Rounds the dry-matter lower limit with weight-based decimals.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public string ReportLowerLimitOnDryMatterFormatted =>
            ReportLowerLimitOnDryMatterUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Reads VisualLowerLimit from NutrientConstraintOnDryMatter, with null propagation.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public double? ReportLowerLimitOnDryMatterUnformatted =>
            NutrientConstraintOnDryMatter?.VisualLowerLimit;

        /// <summary>
        /// Rounds the reference-nutrient lower limit with weight-based decimals.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value on reference nutrient (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public string ReportLowerLimitOnReferenceNutrientFormatted =>
            ReportLowerLimitOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Reads VisualLowerLimit from the reference-nutrient constraint.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value on reference nutrient (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public double? ReportLowerLimitOnReferenceNutrientUnformatted =>
            NutrientConstraintOnReferenceNutrient?.VisualLowerLimit;

        /// <summary>
        /// Picks among the four formatted lower limits in the order absolute, on product, on dry
        /// matter, on reference nutrient. The end-product value is not a candidate.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public string ReportLowerLimitOptionFormatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportLowerLimitAbsoluteFormatted, ReportLowerLimitOnProductFormatted, ReportLowerLimitOnDryMatterFormatted, ReportLowerLimitOnReferenceNutrientFormatted);

        /// <summary>
        /// Makes the same selection over the unformatted lower limits, so both option columns use
        /// the same base.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Lower limit value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public double? ReportLowerLimitOptionUnformatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportLowerLimitAbsoluteUnformatted, ReportLowerLimitOnProductUnformatted, ReportLowerLimitOnDryMatterUnformatted, ReportLowerLimitOnReferenceNutrientUnformatted);

        /// <summary>
        /// Formats the absolute upper limit with AbsoluteNumberOfDecimalsOnReport, like the other
        /// absolute columns.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value absolute (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public string ReportUpperLimitAbsoluteFormatted =>
            ReportUpperLimitAbsoluteUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Reads VisualUpperLimit from the absolute constraint. The result is null when that
        /// constraint is missing.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value absolute (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public double? ReportUpperLimitAbsoluteUnformatted =>
            NutrientConstraintAbsolute?.VisualUpperLimit;

        /// <summary>
        /// Rounds the on-product upper limit with weight-based decimals.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public string ReportUpperLimitOnProductFormatted =>
            ReportUpperLimitOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// The end-product upper limit is derived from this property, so changes here carry over to
        /// it.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public double? ReportUpperLimitOnProductUnformatted =>
            NutrientConstraintOnProduct?.VisualUpperLimit;

        /// <summary>
        /// Formats the scaled upper limit with weight-based decimals. This column carries the
        /// UsePremix setting key attribute.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value on end product (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string ReportUpperLimitOnEndProductFormatted =>
            ReportUpperLimitOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Multiplies the on-product upper limit by InclusionRate; for example, 20 × 0.1 gives 2. A
        /// null on either side gives null.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value on end product (unformatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly, new[] { "Recipe", "Product" })]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportUpperLimitOnEndProductUnformatted => ReportUpperLimitOnProductUnformatted * InclusionRate;

        /// <summary>
        /// Rounds the dry-matter upper limit with WeightBaseNumberOfDecimalsOnReport. If
        /// NutrientDisplayFormatter is null, the decimal argument is null.
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value on dry matter (formatted)", ReportPropertyAttribute.ShowReportProperty.EndProductOnly)]
        public string ReportUpperLimitOnDryMatterFormatted =>
            ReportUpperLimitOnDryMatterUnformatted.FormatWithNumberOfDecimals(
                NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
        #endregion
    }
}
