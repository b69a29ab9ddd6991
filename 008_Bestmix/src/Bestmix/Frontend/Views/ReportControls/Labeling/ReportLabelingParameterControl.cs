/*
 * Renders one parameter value on a label report, picking the row by ParameterId from the label
 * data source. Multilingual values print in the language set by LanguageId. When LanguageId is
 * empty, they print as every non-blank translation joined with the print settings' language
 * separator. The Value settings properties are saved with the report layout and can be edited in
 * the designer.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting.Reports.ReportProperty;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.Utils.Serializing;

namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    [ToolboxItem(true)]
    [DisplayName("Parameter property label")]
    [XRToolboxSubcategory(-1, 17)]
    public class ReportLabelingParameterControl : NorrorelReportPropertyControl<LabelParameterValue, ListParameter>
    {
        public override string ForeignkeyPropertyName => nameof(LabelParameterValue.ParameterId);
        public override Size DefaultSize => new Size(200, 23);
        public override NorrorelImage Image => BestmixImage.Parameter;
        public override string GetDesignTimeText() => $"[{ReferenceObject?.Code}].[{ReportPropertyName}]";

        /// <summary>
        /// Null means all translations are joined instead of one language being picked.
        /// </summary>
        [DisplayName("LanguageId")]
        [Category("Value settings")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int? LanguageId { get; set; }

        [DisplayName("OverrideUnitId")]
        [Category("Value settings")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int? OverrideUnitId { get; set; }

        [DisplayName("MinDecimals")]
        [Category("Value settings")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int MinDecimals { get; set; }

        [DisplayName("MaxDecimals")]
        [Category("Value settings")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int MaxDecimals { get; set; }

        [DisplayName("RoundingFactor")]
        [Category("Value settings")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public double RoundingFactor { get; set; }

        /// <summary>
        /// Starts as "Rounding"; the other value settings start at their type defaults.
        /// </summary>
        [DisplayName("RoundingMethod")]
        [Category("Value settings")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public string RoundingMethod { get; set; } = "Rounding";


        protected override string GetVisualValue()
        {
            var values = (this.Report.DataSource as LabelDataSource)?.ProductData?.ParameterValues;
            if (values == null)
            {
                return "Datasource not set";
            }
            // The separator is only used when LanguageId is null. A data source that is not a
            // LabelDataSource has already returned above through the null check on values.
            var separator = (this.Report.DataSource as LabelDataSource)?.PrintSettings.LanguageSeparator;
            var data = values.FirstOrDefault(x => x.ParameterId == this.ReferenceObjectId);
            try
            {
                var propertyValue = data?.GetPropertyValue(this.PropertyName);
                // Case order matters. A LabelLocaleValues property is handled first.
                // ValueFormatted falls back to the row's ValueMultiLanguage when that is present.
                // Anything else prints through ToString. Example with LanguageId null, texts "A",
                // " " and "B" and separator " / ": the blank is dropped, giving "A / B".
                return propertyValue switch
                {
                    LabelLocaleValues multi => this.LanguageId.HasValue ? multi.GetText(this.LanguageId.Value) : string.Join(separator, multi.Where(x => !string.IsNullOrWhiteSpace(x.Text)).Select(x => x.Text)),
                    _ when PropertyName == nameof(LabelParameterValue.ValueFormatted) && data?.ValueMultiLanguage != null => this.LanguageId.HasValue ? data.ValueMultiLanguage.GetText(this.LanguageId.Value) : string.Join(separator, data.ValueMultiLanguage.Where(x => !string.IsNullOrWhiteSpace(x.Text)).Select(x => x.Text)),
                    _ => propertyValue?.ToString()
                };

            }
            catch
            {
                // Any exception while reading or converting the value shows this text instead of
                // stopping the report.
                return "Wrong property";
            }
        }

    }

}
