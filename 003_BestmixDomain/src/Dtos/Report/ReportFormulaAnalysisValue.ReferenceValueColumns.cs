/*
 * Derives report columns that set this analysis value beside a product value, a reference, and a
 * previous solution, each on the absolute, on-product, dry-matter, reference-nutrient and volume
 * bases. Every column is a read-only computed property marked JsonIgnore, so Json.NET skips it and
 * it is recalculated on each read from display values held elsewhere in the class. Unformatted
 * double? columns feed matching Formatted string columns, which round through
 * FormatWithNumberOfDecimals using a decimal count that NutrientDisplayFormatter gives for each
 * base. Option columns pick one base through ReportOptionHelper keyed by AnalysisBaseName, and
 * end-product columns scale on-product values by InclusionRate.
 */
namespace Bestmix.Domain.Dtos.Report
{
    using Bestmix.Domain.Helpers;
    using Bestmix.Domain.ListObjects;
    using global::Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using global::Norrorel.Framework.Blobs;
    using global::Norrorel.Framework.Extensions;
    using Newtonsoft.Json;

    public partial class ReportFormulaAnalysisValue : BlobValue
    {
        /// <summary>
        /// When ProductAnalysisValue or its reference-nutrient value is null, the ?. stops before
        /// formatting and yields null; like the on-product and dry-matter columns, this one takes
        /// the weight-base decimal count.
        /// </summary>
        [JsonIgnore]
        public string ProductValueOnRefNutrientFormatted => ProductValueOnRefNutrientUnFormatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Volume columns take their decimal count from VolumeBaseNumberOfDecimalsOnReport; when
        /// NutrientDisplayFormatter is null, null is passed as that count.
        /// </summary>
        [JsonIgnore]
        public string ProductValueOnVolumeFormatted => ProductValueOnVolumeUnFormatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Passes the five bases in the order absolute, on product, dry matter, reference nutrient,
        /// volume; every Option call in this file keeps that order, and swapping two arguments in
        /// one call would make AnalysisBaseName select the wrong base there.
        /// </summary>
        [JsonIgnore]
        public double? ProductValueOptionUnFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ProductValueAbsoluteUnFormatted, ProductValueOnProductUnFormatted, ProductValueDryMatterUnFormatted, ProductValueOnRefNutrientUnFormatted, ProductValueOnVolumeUnFormatted);

        /// <summary>
        /// All five UnFormatted product columns read straight from ProductAnalysisValue, so they
        /// are all null when it is null.
        /// </summary>
        [JsonIgnore]
        public double? ProductValueAbsoluteUnFormatted => ProductAnalysisValue?.DisplayValueAbsolute;

        [JsonIgnore]
        public double? ProductValueOnProductUnFormatted => ProductAnalysisValue?.DisplayValueOnProduct;

        [JsonIgnore]
        public double? ProductValueDryMatterUnFormatted => ProductAnalysisValue?.DisplayValueOnDryMatter;

        [JsonIgnore]
        public double? ProductValueOnRefNutrientUnFormatted => ProductAnalysisValue?.DisplayValueOnReferenceNutrient;

        [JsonIgnore]
        public double? ProductValueOnVolumeUnFormatted => ProductAnalysisValue?.DisplayValueOnVolume;

        /// <summary>
        /// Absolute columns take AbsoluteNumberOfDecimalsOnReport. Unlike the product columns, the
        /// nullable value goes to the extension without a ?. guard, so what a null value prints as
        /// is left to FormatWithNumberOfDecimals.
        /// </summary>
        [JsonIgnore]
        public string ReportReferenceValueStarAbsoluteFormatted => ReportReferenceValueStarAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Star reference values come only from the ReferenceDisplayValue properties, with no
        /// supply fallback; the non-star reference columns below fall back to them.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceValueStarAbsoluteUnformatted => ReferenceDisplayValueAbsolute?.Value;

        [JsonIgnore]
        public string ReportReferenceValueStarOnProductFormatted => ReportReferenceValueStarOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// The star on-product value is also the base that the star end-product column scales.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceValueStarOnProductUnformatted => ReferenceDisplayValueOnProduct?.Value;

        /// <summary>
        /// Tagged with the "UsePremix" application setting key through
        /// ReportPropertyApplicationSettingKey, as is every end-product column in this file.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string ReportReferenceValueStarOnEndProductFormatted => ReportReferenceValueStarOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Lifted multiplication yields null when either the on-product value or InclusionRate is
        /// null; for example, an on-product value of 20 at an InclusionRate of 0.05 gives 1.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportReferenceValueStarOnEndProductUnformatted => ReportReferenceValueStarOnProductUnformatted * InclusionRate;

        [JsonIgnore]
        public string ReportReferenceValueStarOnDryMatterFormatted => ReportReferenceValueStarOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Dry-matter values use the weight-base decimal count, not a separate one.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceValueStarOnDryMatterUnformatted => ReferenceDisplayValueOnDryMatter?.Value;

        [JsonIgnore]
        public string ReportReferenceValueStarOnReferenceNutrientFormatted => ReportReferenceValueStarOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportReferenceValueStarOnReferenceNutrientUnformatted => ReferenceDisplayValueOnReferenceNutrient?.Value;

        /// <summary>
        /// Selects among strings that are already formatted, so each base keeps its own decimal
        /// count; the unformatted twin below selects among raw doubles instead.
        /// </summary>
        [JsonIgnore]
        public string ReportReferenceValueStarOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportReferenceValueStarAbsoluteFormatted, ReportReferenceValueStarOnProductFormatted, ReportReferenceValueStarOnDryMatterFormatted, ReportReferenceValueStarOnReferenceNutrientFormatted, ReportReferenceValueStarOnVolumeFormatted);

        [JsonIgnore]
        public double? ReportReferenceValueStarOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportReferenceValueStarAbsoluteUnformatted, ReportReferenceValueStarOnProductUnformatted, ReportReferenceValueStarOnDryMatterUnformatted, ReportReferenceValueStarOnReferenceNutrientUnformatted, ReportReferenceValueStarOnVolumeUnformatted);

        [JsonIgnore]
        public string ReportReferenceValueStarOnVolumeFormatted => ReportReferenceValueStarOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Star volume value, the last argument of both star Option calls above.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceValueStarOnVolumeUnformatted => ReferenceDisplayValueOnVolume?.Value;

        /// <summary>
        /// Formats the supply-first value; if that formatting yields null, it falls back to the
        /// star formatted string, which uses the same decimal count.
        /// </summary>
        [JsonIgnore]
        public string ReportReferenceValueAbsoluteFormatted => ReportReferenceValueAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport) ?? ReportReferenceValueStarAbsoluteFormatted;

        /// <summary>
        /// Prefers the supply value and falls back to the star reference value; for example, a null
        /// supply with a star value of 10 gives 10, while a supply of 12 gives 12 whatever the star
        /// value is.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceValueAbsoluteUnformatted => ReferenceDisplaySupplyValueAbsolute?.Value ?? ReportReferenceValueStarAbsoluteUnformatted;

        [JsonIgnore]
        public string ReportReferenceValueOnProductFormatted => ReportReferenceValueOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ?? ReportReferenceValueStarOnProductFormatted;

        [JsonIgnore]
        public double? ReportReferenceValueOnProductUnformatted => ReferenceDisplaySupplyValueOnProduct?.Value ?? ReportReferenceValueStarOnProductUnformatted;

        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string ReportReferenceValueOnEndProductFormatted => ReportReferenceValueOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ?? ReportReferenceValueStarOnEndProductFormatted;

        /// <summary>
        /// Built on the supply-first on-product value, so it falls back to the star value before it
        /// is scaled by InclusionRate.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportReferenceValueOnEndProductUnformatted => ReportReferenceValueOnProductUnformatted * InclusionRate;

        [JsonIgnore]
        public string ReportReferenceValueOnDryMatterFormatted => ReportReferenceValueOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ?? ReportReferenceValueStarOnDryMatterFormatted;

        /// <summary>
        /// Same supply-first rule as the absolute and on-product columns.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceValueOnDryMatterUnformatted => ReferenceDisplaySupplyValueOnDryMatter?.Value ?? ReportReferenceValueStarOnDryMatterUnformatted;

        [JsonIgnore]
        public string ReportReferenceValueOnReferenceNutrientFormatted => ReportReferenceValueOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ?? ReportReferenceValueStarOnReferenceNutrientFormatted;

        [JsonIgnore]
        public double? ReportReferenceValueOnReferenceNutrientUnformatted => ReferenceDisplaySupplyValueOnReferenceNutrient?.Value ?? ReportReferenceValueStarOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public string ReportReferenceValueOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportReferenceValueAbsoluteFormatted, ReportReferenceValueOnProductFormatted, ReportReferenceValueOnDryMatterFormatted, ReportReferenceValueOnReferenceNutrientFormatted, ReportReferenceValueOnVolumeFormatted);

        /// <summary>
        /// Selects among the supply-first values, so the chosen base already carries the star
        /// fallback.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceValueOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportReferenceValueAbsoluteUnformatted, ReportReferenceValueOnProductUnformatted, ReportReferenceValueOnDryMatterUnformatted, ReportReferenceValueOnReferenceNutrientUnformatted, ReportReferenceValueOnVolumeUnformatted);

        [JsonIgnore]
        public string ReportReferenceValueOnVolumeFormatted => ReportReferenceValueOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport) ?? ReportReferenceValueStarOnVolumeFormatted;

        /// <summary>
        /// Volume follows the same supply-first, star-fallback rule.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceValueOnVolumeUnformatted => ReferenceDisplaySupplyValueOnVolume?.Value ?? ReportReferenceValueStarOnVolumeUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueStarAbsoluteFormatted => ReportReferenceDiffValueStarAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Each Diff column subtracts the reference from the matching ReportValue column; lifted
        /// subtraction gives null when either side is null, so 12.5 minus 10 gives 2.5 but 12.5
        /// minus null gives null.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceDiffValueStarAbsoluteUnformatted => ReportValueStarAbsoluteUnformatted - ReportReferenceValueStarAbsoluteUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueStarOnProductFormatted => ReportReferenceDiffValueStarOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportReferenceDiffValueStarOnProductUnformatted => ReportValueStarOnProductUnformatted - ReportReferenceValueStarOnProductUnformatted;

        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string ReportReferenceDiffValueStarOnEndProductFormatted => ReportReferenceDiffValueStarOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Subtracts the two end-product values, each already scaled by InclusionRate, rather than
        /// scaling the on-product difference; with one shared rate the two results agree.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportReferenceDiffValueStarOnEndProductUnformatted => ReportValueStarOnEndProductUnformatted - ReportReferenceValueStarOnEndProductUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueStarOnDryMatterFormatted => ReportReferenceDiffValueStarOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportReferenceDiffValueStarOnDryMatterUnformatted => ReportValueStarOnDryMatterUnformatted - ReportReferenceValueStarOnDryMatterUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueStarOnReferenceNutrientFormatted => ReportReferenceDiffValueStarOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportReferenceDiffValueStarOnReferenceNutrientUnformatted => ReportValueStarOnReferenceNutrientUnformatted - ReportReferenceValueStarOnReferenceNutrientUnformatted;

        /// <summary>
        /// Picks among the formatted per-base differences, so the selected difference keeps its
        /// base's decimal count.
        /// </summary>
        [JsonIgnore]
        public string ReportReferenceDiffValueStarOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportReferenceDiffValueStarAbsoluteFormatted, ReportReferenceDiffValueStarOnProductFormatted, ReportReferenceDiffValueStarOnDryMatterFormatted, ReportReferenceDiffValueStarOnReferenceNutrientFormatted, ReportReferenceDiffValueStarOnVolumeFormatted);

        /// <summary>
        /// Unlike its formatted twin, this subtracts the two Option values rather than asking
        /// ReportOptionHelper to pick among the differences; the result equals a per-base
        /// difference only when both Option values select the same base.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceDiffValueStarOptionUnformatted => ReportValueStarOptionUnformatted - ReportReferenceValueStarOptionUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueStarOnVolumeFormatted => ReportReferenceDiffValueStarOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportReferenceDiffValueStarOnVolumeUnformatted => ReportValueStarOnVolumeUnformatted - ReportReferenceValueStarOnVolumeUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueAbsoluteFormatted => ReportReferenceDiffValueAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Non-star differences use the supply-first reference, so wherever a supply value exists
        /// it replaces the star reference in the subtraction.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceDiffValueAbsoluteUnformatted => ReportValueAbsoluteUnformatted - ReportReferenceValueAbsoluteUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueOnProductFormatted => ReportReferenceDiffValueOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportReferenceDiffValueOnProductUnformatted => ReportValueOnProductUnformatted - ReportReferenceValueOnProductUnformatted;

        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string ReportReferenceDiffValueOnEndProductFormatted => ReportReferenceDiffValueOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Both operands are already scaled by InclusionRate, and the reference side keeps its star
        /// fallback.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportReferenceDiffValueOnEndProductUnformatted => ReportValueOnEndProductUnformatted - ReportReferenceValueOnEndProductUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueOnDryMatterFormatted => ReportReferenceDiffValueOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportReferenceDiffValueOnDryMatterUnformatted => ReportValueOnDryMatterUnformatted - ReportReferenceValueOnDryMatterUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueOnReferenceNutrientFormatted => ReportReferenceDiffValueOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportReferenceDiffValueOnReferenceNutrientUnformatted => ReportValueOnReferenceNutrientUnformatted - ReportReferenceValueOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportReferenceDiffValueAbsoluteFormatted, ReportReferenceDiffValueOnProductFormatted, ReportReferenceDiffValueOnDryMatterFormatted, ReportReferenceDiffValueOnReferenceNutrientFormatted, ReportReferenceDiffValueOnVolumeFormatted);

        /// <summary>
        /// Subtracts Option values directly, like the star Option difference above.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceDiffValueOptionUnformatted => ReportValueOptionUnformatted - ReportReferenceValueOptionUnformatted;

        [JsonIgnore]
        public string ReportReferenceDiffValueOnVolumeFormatted => ReportReferenceDiffValueOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Null when either the report volume value or the supply-first reference volume value is
        /// null.
        /// </summary>
        [JsonIgnore]
        public double? ReportReferenceDiffValueOnVolumeUnformatted => ReportValueOnVolumeUnformatted - ReportReferenceValueOnVolumeUnformatted;

        /// <summary>
        /// The analysis method comes from the nutrient; the id is nullable and stays null when the
        /// nutrient has no method.
        /// </summary>
        [JsonIgnore]
        public int? AnalysisMethodId => Nutrient.AnalysisMethodId;

        /// <summary>
        /// Looked up through GetListObject by the nullable id on every read, since the property is
        /// expression-bodied.
        /// </summary>
        [JsonIgnore]
        public ListAnalysisMethod AnalysisMethod => GetListObject<ListAnalysisMethod>(AnalysisMethodId);

        /// <summary>
        /// Wraps the method's description, or null when AnalysisMethod is null, in
        /// MultiLanguageTextNoDescriptionDecorator, so this property always returns a new decorator
        /// instance rather than null.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead AnalysisMethodDescription => new MultiLanguageTextNoDescriptionDecorator(AnalysisMethod?.Description);

        /// <summary>
        /// Previous-solution columns mirror the star reference columns: they read the
        /// PreviousSolutionDisplayValue properties with the same decimal count for each base, and
        /// no supply fallback or Diff column is built for them here.
        /// </summary>
        [JsonIgnore]
        public string ReportPreviousSolutionValueStarAbsoluteFormatted => ReportPreviousSolutionValueStarAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionValueStarAbsoluteUnformatted => PreviousSolutionDisplayValueAbsolute?.Value;

        [JsonIgnore]
        public string ReportPreviousSolutionValueStarOnProductFormatted => ReportPreviousSolutionValueStarOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionValueStarOnProductUnformatted => PreviousSolutionDisplayValueOnProduct?.Value;

        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string ReportPreviousSolutionValueStarOnEndProductFormatted => ReportPreviousSolutionValueStarOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// As with the reference end product, the result is null when either operand is null; for
        /// example, 8 on product at an InclusionRate of 0.25 gives 2.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportPreviousSolutionValueStarOnEndProductUnformatted => ReportPreviousSolutionValueStarOnProductUnformatted * InclusionRate;
    }
}
