/*
 * A label control that formats its bound value for label output just before printing. Multilingual
 * values are merged through print settings built from the data source, the chosen language option
 * and an optional override language. Other values go through LabelingValueHelper with the
 * decimals, rounding and unit settings from this control. Without a LabelDataSource the text
 * becomes a status message.
 */
using System.ComponentModel;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Helpers;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.Utils.Serializing;
using Newtonsoft.Json;

namespace Bestmix.Frontend.Views.ReportControls.Labeling
{
    [XRToolboxSubcategory(-1, 0)]
    [DisplayName("Label control")]
    [ToolboxItem(true)]
    public class ReportLabelingProductFieldControl : DevExpress.XtraReports.UI.XRLabel
    {
        /// <summary>
        /// Not nullable, unlike the other language settings, so it always adds exactly one language
        /// to FormatSettings (0 when unset).
        /// </summary>
        [DisplayName("LanguageId")]
        [Category("Value settings")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int LanguageId { get; set; }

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

        [DisplayName("RoundingMethod")]
        [Category("Value settings")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public string RoundingMethod { get; set; }

        /// <summary>
        /// Built anew on every read from the current property values. JsonIgnore keeps this
        /// computed value out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        public LabelValueFormatSettings FormatSettings => new(new[] { this.LanguageId },
            this.MinDecimals, this.MaxDecimals, this.RoundingMethod, RoundingFactor, this.OverrideUnitId);

        [DisplayName("OverrideLanguageId")]
        [Category("Value settings")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int? OverrideLanguageId { get; set; }

        /// <summary>
        /// Recomputed on each read. OverrideLanguageId and LabelLanguageOptionName adjust the data
        /// source's own print settings.
        /// </summary>
        [Browsable(false)]
        public LabelPrintSettings PrintSettings => LabelPrintSettings.CreatePrintSettings((this.Report.DataSource as LabelDataSource)?.PrintSettings, this.LabelLanguageOptionName, this.OverrideLanguageId);


        protected override void OnBeforePrint(CancelEventArgs e)
        {
            // The base handler runs first, and the Text set below replaces whatever it left.
            base.OnBeforePrint(e);
            if (this.Report.DataSource is not LabelDataSource labelDataSource)
            {
                this.Text = "Datasource not set";
                return;
            }

            // Multilingual values skip numeric formatting and are joined according to the language
            // option.
            if (this.Value is LabelLocaleValues multi)
            {
                var text = this.PrintSettings.CreateConcatMultiLanguage(multi, false);
                this.Text = text;
                return;
            }

            // Plain values use the data source's print settings directly, not the per-control
            // PrintSettings.
            var helper = new LabelingValueHelper(labelDataSource.PrintSettings, null);
            var displayValue = helper.GetVisualValue(this.Value, this.FormatSettings);
            this.Text = displayValue;
        }

        /// <summary>
        /// Defaults to the option for main and extra languages.
        /// </summary>
        [DisplayName("LabelLanguageOptionName")]
        [Category("Value settings")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public string LabelLanguageOptionName { get; set; } = BestmixLabelLanguageOption.MainAndExtraLanguages.Name;
    }
}
