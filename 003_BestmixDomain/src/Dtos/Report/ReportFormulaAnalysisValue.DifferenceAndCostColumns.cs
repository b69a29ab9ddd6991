using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.Dtos.Report
{
    public partial class ReportFormulaAnalysisValue : BlobValue
    {
        #region Report Upper Limit

        /// <summary>
        /// Upper limit value on dry matter (unformatted)
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value on dry matter (unformatted)", ReportPropertyAttribute.ShowReportProperty.Any)]
        public double? ReportUpperLimitOnDryMatterUnformatted => NutrientConstraintOnDryMatter?.VisualUpperLimit;

        /// <summary>
        /// Upper limit value on reference nutrient (formatted)
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value on reference nutrient (formatted)", ReportPropertyAttribute.ShowReportProperty.Any)]
        public string ReportUpperLimitOnReferenceNutrientFormatted => ReportUpperLimitOnReferenceNutrientUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Upper limit value on reference nutrient (unformatted)
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value on reference nutrient (unformatted)", ReportPropertyAttribute.ShowReportProperty.Any)]
        public double? ReportUpperLimitOnReferenceNutrientUnformatted => NutrientConstraintOnReferenceNutrient?.VisualUpperLimit;

        /// <summary>
        /// Upper limit value (option) (formatted)
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value (option) (formatted)", ReportPropertyAttribute.ShowReportProperty.Any)]
        public string ReportUpperLimitOptionFormatted =>  ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
                                                                ReportUpperLimitAbsoluteFormatted,
                                                                ReportUpperLimitOnProductFormatted,
                                                                ReportUpperLimitOnDryMatterFormatted,
                                                                ReportUpperLimitOnReferenceNutrientFormatted,
                                                                (string)null);

        /// <summary>
        /// Upper limit value (option) (unformatted)
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Upper limit value (option) (unformatted)", ReportPropertyAttribute.ShowReportProperty.Any)]
        public double? ReportUpperLimitOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
                                                                ReportUpperLimitAbsoluteUnformatted,
                                                                ReportUpperLimitOnProductUnformatted,
                                                                ReportUpperLimitOnDryMatterUnformatted,
            ReportUpperLimitOnReferenceNutrientUnformatted, null);


        /// <summary>
        /// Calculated minimum value on product (formatted)
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Calculated minimum value on product (formatted)", ReportPropertyAttribute.ShowReportProperty.Any)]
        public string ReportCalculatedMinimumOnProductFormatted => ReportCalculatedMinimumOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Calculated minimum value on product (unformatted)
        /// </summary>
        [JsonIgnore]
        [ReportProperty("Calculated minimum value on product (unformatted)", ReportPropertyAttribute.ShowReportProperty.Any)]
        public double? ReportCalculatedMinimumOnProductUnformatted => CalculatedMinMaxNutrientConstraintOnProduct?.CalculatedMinimum;

        #endregion

        #region Report CalculatedMinimumOnEndProduct

        /// <summary>
        /// Report Calculated Minimum on end product 
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(ReportPropertyApplicationKeys.UsePremix)]
        public string ReportCalculatedMinimumOnEndProductFormatted => ReportCalculatedMinimumOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Report Calculated Minimum on end product 
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(ReportPropertyApplicationKeys.UsePremix)]
        public double? ReportCalculatedMinimumOnEndProductUnformatted => ReportCalculatedMinimumOnProductUnformatted * InclusionRate;

        #endregion


        #region Report CalculatedMaximumOnProduct

        /// <summary>
        /// Report Calculated Maximum on Product
        /// </summary>
        [JsonIgnore]
        public string ReportCalculatedMaximumOnProductFormatted => ReporCalculatedtMaximumOnProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Report Calculated Maximum on Product
        /// </summary>
        [JsonIgnore] 
        public double? ReporCalculatedtMaximumOnProductUnformatted => CalculatedMinMaxNutrientConstraintOnProduct?.CalculatedMaximum;

        #endregion

        #region Report CalculatedMaximumOnEndProduct

        /// <summary>
        /// Report Calculated Maximum on end product
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(ReportPropertyApplicationKeys.UsePremix)]
        public string ReportCalculatedMaximumOnEndProductFormatted => ReportCalculatedMaximumOnEndProductUnformatted.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        /// Report Calculated Maximum on end product
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(ReportPropertyApplicationKeys.UsePremix)]
        public double? ReportCalculatedMaximumOnEndProductUnformatted => ReporCalculatedtMaximumOnProductUnformatted * InclusionRate;

        #endregion

        #region Difference
        #region ReportDifferenceAbsAbsolute

        /// <summary>
        /// Report Difference Absolute (formating)
        /// </summary>
        [JsonIgnore]
        public string ReportDifferenceAbsAbsoluteFormatted => ReportDifferenceAbsAbsoluteUnformatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// Report Difference Absolute (Unformatted)
        /// </summary>
        [JsonIgnore]
        public double? ReportDifferenceAbsAbsoluteUnformatted => ReportValueAbsoluteUnformatted - NutrientConstraintAbsolute?.VisualTarget;
        #endregion

        #region ReportDifferenceAbsOnProduct

        /// <summary>
        /// Report Difference Absolute the product (formating)
        /// </summary> 
        [JsonIgnore]
        public string ReportDifferenceAbsOnProductFormatted => ReportDifferenceAbsOnProductUnformatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        ///  Report Difference Absolute the product 
        /// </summary>
        [JsonIgnore]
        public double? ReportDifferenceAbsOnProductUnformatted => ReportValueOnProductUnformatted - NutrientConstraintOnProduct?.VisualTarget;

        #endregion

        #region ReportDifferenceAbsOnEndProduct
        /// <summary>
        /// Report Difference Absolute on end product(formating)
        /// </summary> 
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(ReportPropertyApplicationKeys.UsePremix)]
        public string ReportDifferenceAbsOnEndProductFormatted => ReportDifferenceAbsOnEndProductUnformatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        ///  Report Difference Absolute on end product 
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(ReportPropertyApplicationKeys.UsePremix)]
        public double? ReportDifferenceAbsOnEndProductUnformatted => ReportValueOnEndProductUnformatted - ReportTargetOnEndProductUnformatted;
        #endregion

        #region ReportDifferenceAbsOnDryMatter

        /// <summary>
        /// Report Difference Absolute on dry matter(formating)
        /// </summary> 
        [JsonIgnore]
        public string ReportDifferenceAbsOnDryMatterFormatted => ReportDifferenceAbsOnDryMatterUnformatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        ///  Report Difference Absolute on dry matter 
        /// </summary>
        [JsonIgnore]
        public double? ReportDifferenceAbsOnDryMatterUnformatted => ReportValueOnDryMatterUnformatted - NutrientConstraintOnDryMatter?.VisualTarget;

        #endregion

        #region ReportDifferenceAbsOnReferenceNutrient

        /// <summary>
        /// Report Difference Absolute on reference nutrient(formating)
        /// </summary> 
        [JsonIgnore]
        public string ReportDifferenceAbsOnReferenceNutrientFormatted => ReportDifferenceAbsOnReferenceNutrientUnformatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        /// <summary>
        ///  Report Difference Absolute on reference nutrient 
        /// </summary>
        [JsonIgnore]
        public double? ReportDifferenceAbsOnReferenceNutrientUnformatted => ReportValueOnReferenceNutrientUnformatted - NutrientConstraintOnReferenceNutrient?.VisualTarget;

        #endregion

        #region ReportDifferenceAbsOnVolume
        /// <summary>
        /// Report Difference Absolute on volume (formatting)
        /// </summary> 
        [JsonIgnore]
        public string ReportDifferenceAbsOnVolumeFormatted => ReportDifferenceAbsOnVolumeUnformatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.VolumeBaseNumberOfDecimalsOnReport);

        /// <summary>
        ///  Report Difference Absolute on volume
        /// </summary>
        [JsonIgnore]
        public double? ReportDifferenceAbsOnVolumeUnformatted => ReportValueOnVolumeUnformatted - NutrientConstraintOnVolume?.VisualTarget;
        #endregion

        #region ReportDifferenceAbsOption 

        /// <summary>
        /// Report Difference Absolute option (formatting)
        /// </summary>
        [JsonIgnore]
        public string ReportDifferenceAbsOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
                                                    ReportDifferenceAbsAbsoluteFormatted,
                                                   ReportDifferenceAbsOnProductFormatted,
                                                 ReportDifferenceAbsOnDryMatterFormatted,
                                                 ReportDifferenceAbsOnReferenceNutrientFormatted,
                                                 ReportDifferenceAbsOnVolumeFormatted);

        /// <summary>
        /// Report Difference Absolute option (unformatting)
        /// </summary> 
        [JsonIgnore]
        public double? ReportDifferenceAbsOptionUnformatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
                                                ReportDifferenceAbsAbsoluteUnformatted,
                                                ReportDifferenceAbsOnProductUnformatted,
                                                ReportDifferenceAbsOnDryMatterUnformatted,
                                                ReportDifferenceAbsOnReferenceNutrientUnformatted,
                                                ReportDifferenceAbsOnVolumeUnformatted);
        #endregion

        #region Difference Percentage

        /// <summary>
        /// The Difference on Percentage Absolute
        /// </summary>
        [JsonIgnore]
        public double? DifferencePercentageAbsolute => (ReportValueAbsoluteUnformatted / NutrientConstraintAbsolute?.VisualTarget) * 100 - 100;


        /// <summary>
        /// The Difference on Percentage on product 
        /// </summary>
        [JsonIgnore]
        public double? DifferencePercentageOnProduct => (ReportValueOnProductUnformatted / NutrientConstraintOnProduct?.VisualTarget) * 100 - 100;

        /// <summary>
        /// The Difference on Percentage on end product 
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(ReportPropertyApplicationKeys.UsePremix)]
        public double? DifferencePercentageOnEndProduct => DifferencePercentageOnProduct;

        /// <summary>
        /// The Difference on Percentage on dry matter 
        /// </summary>
        [JsonIgnore]
        public double? DifferencePercentageOnDryMatter => (ReportValueOnDryMatterUnformatted / NutrientConstraintOnDryMatter?.VisualTarget) * 100 - 100;

        /// <summary>
        /// The Difference on Percentage on reference nutrient 
        /// </summary>
        [JsonIgnore]
        public double? DifferencePercentageOnReferenceNutrient => (ReportValueOnReferenceNutrientUnformatted / NutrientConstraintOnReferenceNutrient?.VisualTarget) * 100 - 100;

        /// <summary>
        /// The Difference on Percentage on volume 
        /// </summary>
        [JsonIgnore]
        public double? DifferencePercentageOnVolume => (ReportValueOnVolumeUnformatted / NutrientConstraintOnVolume?.VisualTarget) * 100 - 100;

        /// <summary>
        ///  The Difference on Percentage option 
        /// </summary>
        [JsonIgnore]
        public double? DifferencePercentageOption => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName,
                                                    DifferencePercentageAbsolute,
                                                    DifferencePercentageOnProduct,
                                                    DifferencePercentageOnDryMatter,
                                                    DifferencePercentageOnReferenceNutrient,
                                                    DifferencePercentageOnVolume);


        #endregion

        #region Report in use

        /// <summary>
        /// Report Use Absolute
        /// </summary>
        [JsonIgnore]
        public bool ReportUseAbsolute => NutrientConstraintAbsolute?.Use ?? true;

        /// <summary>
        /// Report Use on product 
        /// </summary>
        [JsonIgnore]
        public bool ReportUseOnProduct => NutrientConstraintOnProduct?.Use ?? true;

        /// <summary>
        /// Report Use on dry matter 
        /// </summary>
        [JsonIgnore]
        public bool ReportUseOnDryMatter => NutrientConstraintOnDryMatter?.Use ?? true;

        /// <summary>
        /// Report Use on refence nutrient 
        /// </summary>
        [JsonIgnore]
        public bool ReportUseOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.Use ?? true;

        /// <summary>
        /// Report Use option
        /// </summary>
        [JsonIgnore]
        public bool ReportUseOption => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ReportUseAbsolute, ReportUseOnProduct, ReportUseOnDryMatter, ReportUseOnReferenceNutrient, false, true);


        #endregion

        #region CostPerUnit

        /// <summary>
        /// Report Cost per unit absolute
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitAbsolute => NutrientConstraintAbsolute?.VisualCostUnit;


        /// <summary>
        /// Report Cost per unit on product 
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitOnProduct => NutrientConstraintOnProduct?.VisualCostUnit;


        /// <summary>
        /// Report Cost per unit on-end product 
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(ReportPropertyApplicationKeys.UsePremix)]
        public double? CostPerUnitOnEndProduct => CostPerUnitOnProduct * InclusionRate;

        /// <summary>
        /// Report Cost per unit on dry matter 
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitOnDryMatter => NutrientConstraintOnDryMatter?.VisualCostUnit;

        /// <summary>
        /// Report Cost per unit on reference nutrient 
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.VisualCostUnit;


        /// <summary>
        /// Report Cost per unit option 
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitOption => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, CostPerUnitAbsolute, CostPerUnitOnProduct, CostPerUnitOnDryMatter, CostPerUnitOnReferenceNutrient, null);


        #endregion

        #region Cost per Unit Std value
        /// <summary>
        /// Report cost per unit STD absolute
        /// </summary> 
        [JsonIgnore]
        public double? CostPerUnitStdAbsolute => NutrientConstraintAbsolute?.VisualStdCostPerUnit;

        /// <summary>
        /// Report cost per unit STD on product 
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitStdOnProduct => NutrientConstraintOnProduct?.VisualStdCostPerUnit;

        /// <summary>
        /// Report cost per unit STD on end product
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitStdOnEndProduct => NutrientConstraintOnProduct?.VisualStdCostPerUnit * InclusionRate;


        /// <summary>
        /// Report cost per unit STD on dry matter 
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitStdOnDryMatter => NutrientConstraintOnDryMatter?.VisualStdCostPerUnit;


        /// <summary>
        /// Report cost per unit STD on reference nutrient 
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitStdOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.VisualStdCostPerUnit;


        /// <summary>
        /// Report cost per unit STD option 
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnitStdOption => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, CostPerUnitStdAbsolute, CostPerUnitStdOnProduct, CostPerUnitStdOnDryMatter, CostPerUnitStdOnReferenceNutrient, null);
        #endregion

        #region From
        /// <summary>
        /// Report From Absolute 
        /// </summary>
        [JsonIgnore]
        public double? FromAbsolute => NutrientConstraintAbsolute?.VisualCostFrom;


        /// <summary>
        /// Report From on product 
        /// </summary>
        [JsonIgnore]
        public double? FromOnProduct => NutrientConstraintOnProduct?.VisualCostFrom;

        /// <summary>
        /// Report From on end  product 
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(ReportPropertyApplicationKeys.UsePremix)]
        public double? FromOnEndProduct => FromOnProduct * InclusionRate;

        /// <summary>
        /// Report From on dry matter 
        /// </summary>
        [JsonIgnore]
        public double? FromOnDryMatter => NutrientConstraintOnDryMatter?.VisualCostFrom;


        /// <summary>
        /// Report From on reference nutrient
        /// </summary>
        [JsonIgnore]
        public double? FromOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.VisualCostFrom;


        /// <summary>
        /// Report From option 
        /// </summary>
        [JsonIgnore]
        public double? FromOption => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, FromAbsolute, FromOnProduct, FromOnDryMatter, FromOnReferenceNutrient, null);

        #endregion

        #region Till
        /// <summary>
        /// Report Till Absolute 
        /// </summary>
        [JsonIgnore]
        public double? TillAbsolute => NutrientConstraintAbsolute?.VisualCostTill;


        /// <summary>
        /// Report Till on product 
        /// </summary>
        [JsonIgnore]
        public double? TillOnProduct => NutrientConstraintOnProduct?.VisualCostTill;

        /// <summary>
        /// Report Till on end  product 
        /// </summary>
        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(ReportPropertyApplicationKeys.UsePremix)]
        public double? TillOnEndProduct => TillOnProduct * InclusionRate;

        /// <summary>
        /// Report Till on dry matter 
        /// </summary>
        [JsonIgnore]
        public double? TillOnDryMatter => NutrientConstraintOnDryMatter?.VisualCostTill;


        /// <summary>
        /// Report Till on reference nutrient
        /// </summary>
        [JsonIgnore]
        public double? TillOnReferenceNutrient => NutrientConstraintOnReferenceNutrient?.VisualCostTill;


        /// <summary>
        /// Report Till option 
        /// </summary>
        [JsonIgnore]
        public double? TillOption => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, TillAbsolute, TillOnProduct, TillOnDryMatter, TillOnReferenceNutrient, null);

        #endregion

        #region ProductValueOption
        /// <summary>
        /// Report product value 
        /// </summary>
        [JsonIgnore]
        public string ProductValueOptionFormatted => ReportOptionHelper.GetReportOptionValue(AnalysisBaseName, ProductValueAbsoluteFormatted, ProductValueOnProductFormatted, ProductValueDryMatterFormatted, ProductValueOnRefNutrientFormatted, ProductValueOnVolumeFormatted);
        #endregion

        #region ProductValueAbsolute
        /// <summary>
        /// Report Product Value Absolute formatting
        /// </summary>
        [JsonIgnore]
        public string ProductValueAbsoluteFormatted => ProductValueAbsoluteUnFormatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        #endregion

        #region ProductValueOnProduct
        /// <summary>
        /// Report Product Value on Product formatting
        /// </summary>
        [JsonIgnore]
        public string ProductValueOnProductFormatted => ProductValueOnProductUnFormatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        #endregion

        #region ProductValueDryMatter
        /// <summary>
        /// Report Product Value on Dry Matter formatting
        /// </summary>
        [JsonIgnore]
        public string ProductValueDryMatterFormatted => ProductValueDryMatterUnFormatted?.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);

        #endregion        
        #endregion
    }
}
