/*
 * Computes the report columns that show a nutrient analysis value from the previous solution, and
 * its difference from the current value, both as nullable numbers and as strings rounded for
 * display. Each column comes as an Unformatted double? and a Formatted string that rounds it with
 * a decimal count taken from NutrientDisplayFormatter. The plain previous-solution values read the
 * supply display values first and fall back to the matching Star value when those are null. Diff
 * columns subtract previous from current. The Option columns hand five basis variants to
 * ReportOptionHelper with AnalysisBaseName so it can pick one. All are read-only expression
 * properties excluded from JSON by JsonIgnore, so they are recomputed on every read.
 */
using System.Linq.Expressions;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Security;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Report
{
    public partial class ReportFormulaAnalysisValue : BlobValue
    {
        /// <summary>
        /// Dry-matter basis of the star value, rounded with the weight-base decimal count; when
        /// NutrientDisplayFormatter is null, a null decimal count is passed instead.
        /// </summary>
        [JsonIgnore]
        public string ReportPreviousSolutionValueStarOnDryMatterFormatted =>
            ReportPreviousSolutionValueStarOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Null when there is no dry-matter display value, because the null-conditional stops
        /// before Value is read.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionValueStarOnDryMatterUnformatted =>
            PreviousSolutionDisplayValueOnDryMatter?.Value;

        [JsonIgnore]
        public string ReportPreviousSolutionValueStarOnReferenceNutrientFormatted =>
            ReportPreviousSolutionValueStarOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionValueStarOnReferenceNutrientUnformatted =>
            PreviousSolutionDisplayValueOnReferenceNutrient?.Value;

        /// <summary>
        /// Passes the five formatted star variants to the helper in a fixed order: absolute,
        /// product, dry matter, reference nutrient, volume. The helper decides from
        /// AnalysisBaseName which one the report shows. The end-product variant is not among the
        /// candidates.
        /// </summary>
        [JsonIgnore]
        public string ReportPreviousSolutionValueStarOptionFormatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
                ReportPreviousSolutionValueStarAbsoluteFormatted,
                ReportPreviousSolutionValueStarOnProductFormatted,
                ReportPreviousSolutionValueStarOnDryMatterFormatted,
                ReportPreviousSolutionValueStarOnReferenceNutrientFormatted,
                ReportPreviousSolutionValueStarOnVolumeFormatted);

        /// <summary>
        /// Same selection as the formatted option, but over the unformatted numbers; both calls
        /// must keep the same argument order to stay in step.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionValueStarOptionUnformatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
                ReportPreviousSolutionValueStarAbsoluteUnformatted,
                ReportPreviousSolutionValueStarOnProductUnformatted,
                ReportPreviousSolutionValueStarOnDryMatterUnformatted,
                ReportPreviousSolutionValueStarOnReferenceNutrientUnformatted,
                ReportPreviousSolutionValueStarOnVolumeUnformatted);

        /// <summary>
        /// Volume columns round with the volume-base decimal count rather than the weight-base one.
        /// </summary>
        [JsonIgnore]
        public string ReportPreviousSolutionValueStarOnVolumeFormatted =>
                                        ReportPreviousSolutionValueStarOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter
                                            ?.VolumeBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionValueStarOnVolumeUnformatted =>
                                        PreviousSolutionDisplayValueOnVolume?.Value;

        /// <summary>
        /// The ?? fallback to the star string only takes effect when the formatting call returns
        /// null, since the unformatted value being formatted already falls back to the star number.
        /// </summary>
        [JsonIgnore]
        public string ReportPreviousSolutionValueAbsoluteFormatted => ReportPreviousSolutionValueAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport) ??
                                                                      ReportPreviousSolutionValueStarAbsoluteFormatted;
        
        /// <summary>
        /// Prefers the supply display value and falls back to the star value, so a row without a
        /// supply value still shows the star figure. Example: a null supply value with a star
        /// absolute of 8.0 gives 8.0.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionValueAbsoluteUnformatted => PreviousSolutionDisplaySupplyValueAbsolute?.Value ?? ReportPreviousSolutionValueStarAbsoluteUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionValueOnProductFormatted => ReportPreviousSolutionValueOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ??
                                                                       ReportPreviousSolutionValueStarOnProductFormatted;
        
        [JsonIgnore]
        public double? ReportPreviousSolutionValueOnProductUnformatted => PreviousSolutionDisplaySupplyValueOnProduct?.Value ?? ReportPreviousSolutionValueStarOnProductUnformatted;

        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string ReportPreviousSolutionValueOnEndProductFormatted => ReportPreviousSolutionValueOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ??
                                                                          ReportPreviousSolutionValueStarOnEndProductFormatted;

        /// <summary>
        /// Scales the supply-first product value by InclusionRate; lifted double? multiplication
        /// gives null if either operand is null. Example: 4.0 on product with an inclusion rate of
        /// 0.025 gives 0.1. The formatted fallback above uses the separate star end-product value
        /// instead.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportPreviousSolutionValueOnEndProductUnformatted => ReportPreviousSolutionValueOnProductUnformatted * InclusionRate;
        
        [JsonIgnore]
        public string ReportPreviousSolutionValueOnDryMatterFormatted => ReportPreviousSolutionValueOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ??
                                                                         ReportPreviousSolutionValueStarOnDryMatterFormatted;

        [JsonIgnore]
        public double? ReportPreviousSolutionValueOnDryMatterUnformatted => PreviousSolutionDisplaySupplyValueOnDryMatter?.Value ?? ReportPreviousSolutionValueStarOnDryMatterUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionValueOnReferenceNutrientFormatted => ReportPreviousSolutionValueOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport) ??
                                                                                 ReportPreviousSolutionValueStarOnReferenceNutrientFormatted;

        [JsonIgnore]
        public double? ReportPreviousSolutionValueOnReferenceNutrientUnformatted => PreviousSolutionDisplaySupplyValueOnReferenceNutrient?.Value ?? ReportPreviousSolutionValueStarOnReferenceNutrientUnformatted;

        /// <summary>
        /// Chooses among the supply-first variants, passed in the same order as in the star option.
        /// </summary>
        [JsonIgnore]
        public string ReportPreviousSolutionValueOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
            ReportPreviousSolutionValueAbsoluteFormatted,
            ReportPreviousSolutionValueOnProductFormatted,
            ReportPreviousSolutionValueOnDryMatterFormatted,
            ReportPreviousSolutionValueOnReferenceNutrientFormatted,
            ReportPreviousSolutionValueOnVolumeFormatted);

        [JsonIgnore]
        public double? ReportPreviousSolutionValueOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
            ReportPreviousSolutionValueAbsoluteUnformatted,
            ReportPreviousSolutionValueOnProductUnformatted,
            ReportPreviousSolutionValueOnDryMatterUnformatted,
            ReportPreviousSolutionValueOnReferenceNutrientUnformatted,
            ReportPreviousSolutionValueOnVolumeUnformatted);

        [JsonIgnore]
        public string ReportPreviousSolutionValueOnVolumeFormatted => ReportPreviousSolutionValueOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport) ??
                                                                      ReportPreviousSolutionValueStarOnVolumeFormatted;

        [JsonIgnore]
        public double? ReportPreviousSolutionValueOnVolumeUnformatted => PreviousSolutionDisplaySupplyValueOnVolume?.Value ?? ReportPreviousSolutionValueStarOnVolumeUnformatted;

        /// <summary>
        /// Difference columns round with the same decimal counts as the values they are computed
        /// from: absolute, weight-base or volume-base.
        /// </summary>
        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueStarAbsoluteFormatted =>
                    ReportPreviousSolutionDiffValueStarAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Current minus previous, so a positive result means the current solution is higher.
        /// Nullable subtraction gives null when either side is null. Example: current 12.5 and
        /// previous 10.0 give 2.5.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueStarAbsoluteUnformatted => 
            ReportValueStarAbsoluteUnformatted - ReportPreviousSolutionValueStarAbsoluteUnformatted;
        
        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueStarOnProductFormatted =>
            ReportPreviousSolutionDiffValueStarOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueStarOnProductUnformatted =>
            ReportValueStarOnProductUnformatted - ReportPreviousSolutionValueStarOnProductUnformatted;

        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string ReportPreviousSolutionDiffValueStarOnEndProductFormatted =>
            ReportPreviousSolutionDiffValueStarOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Subtracts the two star end-product values directly rather than scaling the product diff
        /// by InclusionRate.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportPreviousSolutionDiffValueStarOnEndProductUnformatted =>
            ReportValueStarOnEndProductUnformatted - ReportPreviousSolutionValueStarOnEndProductUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueStarOnDryMatterFormatted =>
            ReportPreviousSolutionDiffValueStarOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueStarOnDryMatterUnformatted =>
            ReportValueStarOnDryMatterUnformatted - ReportPreviousSolutionValueStarOnDryMatterUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueStarOnReferenceNutrientFormatted =>
            ReportPreviousSolutionDiffValueStarOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueStarOnReferenceNutrientUnformatted =>
            ReportValueStarOnReferenceNutrientUnformatted - ReportPreviousSolutionValueStarOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueStarOnVolumeFormatted =>
            ReportPreviousSolutionDiffValueStarOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueStarOnVolumeUnformatted =>
                    ReportValueStarOnVolumeUnformatted - ReportPreviousSolutionValueStarOnVolumeUnformatted;

        /// <summary>
        /// Picks among the five formatted star diffs, whereas the unformatted counterpart below
        /// subtracts two option picks.
        /// </summary>
        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueStarOptionFormatted =>
            ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
                ReportPreviousSolutionDiffValueStarAbsoluteFormatted,
                ReportPreviousSolutionDiffValueStarOnProductFormatted,
                ReportPreviousSolutionDiffValueStarOnDryMatterFormatted,
                ReportPreviousSolutionDiffValueStarOnReferenceNutrientFormatted,
                ReportPreviousSolutionDiffValueStarOnVolumeFormatted);

        /// <summary>
        /// Each side is chosen separately by the helper from AnalysisBaseName, and only then is the
        /// difference taken.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueStarOptionUnformatted => 
            ReportValueStarOptionUnformatted - ReportPreviousSolutionValueStarOptionUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueAbsoluteFormatted =>
            ReportPreviousSolutionDiffValueAbsoluteUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Uses the supply-first previous value, which itself falls back to the star value, so a
        /// missing supply value still yields a diff against the star figure.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueAbsoluteUnformatted =>
            ReportValueAbsoluteUnformatted - ReportPreviousSolutionValueAbsoluteUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueOnProductFormatted =>
            ReportPreviousSolutionDiffValueOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueOnProductUnformatted =>
            ReportValueOnProductUnformatted - ReportPreviousSolutionValueOnProductUnformatted;

        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public string ReportPreviousSolutionDiffValueOnEndProductFormatted =>
            ReportPreviousSolutionDiffValueOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Subtracts the previous product value scaled by InclusionRate from the current
        /// end-product value; null if either side is null.
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey("UsePremix")]
        public double? ReportPreviousSolutionDiffValueOnEndProductUnformatted =>
            ReportValueOnEndProductUnformatted - ReportPreviousSolutionValueOnEndProductUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueOnDryMatterFormatted =>
            ReportPreviousSolutionDiffValueOnDryMatterUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueOnDryMatterUnformatted =>
            ReportValueOnDryMatterUnformatted - ReportPreviousSolutionValueOnDryMatterUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueOnReferenceNutrientFormatted =>
            ReportPreviousSolutionDiffValueOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueOnReferenceNutrientUnformatted =>
            ReportValueOnReferenceNutrientUnformatted - ReportPreviousSolutionValueOnReferenceNutrientUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueOptionFormatted =>
                    ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
                        ReportPreviousSolutionDiffValueAbsoluteFormatted,
                        ReportPreviousSolutionDiffValueOnProductFormatted,
                        ReportPreviousSolutionDiffValueOnDryMatterFormatted,
                        ReportPreviousSolutionDiffValueOnReferenceNutrientFormatted,
                        ReportPreviousSolutionDiffValueOnVolumeFormatted);

        /// <summary>
        /// Like the star option diff, this is a difference of two option picks rather than a pick
        /// among the diff columns.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueOptionUnformatted =>
            ReportValueOptionUnformatted - ReportPreviousSolutionValueOptionUnformatted;

        [JsonIgnore]
        public string ReportPreviousSolutionDiffValueOnVolumeFormatted =>
                                        ReportPreviousSolutionDiffValueOnVolumeUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter
                                            ?.VolumeBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Null when either the current or the previous volume value is null.
        /// </summary>
        [JsonIgnore]
        public double? ReportPreviousSolutionDiffValueOnVolumeUnformatted =>
                    ReportValueOnVolumeUnformatted - ReportPreviousSolutionValueOnVolumeUnformatted;
    }
}
