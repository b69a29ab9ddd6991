/*
 * Draws one nutrient's analysis value in a report as a three-quarter circular dashboard gauge,
 * with an optional target marker and coloured constraint bands. At print time it finds the row
 * whose NutrientId matches in the report data resolved from ReportBindingExpression. It then
 * creates or reuses a title label and a gauge child, picks the value set named by
 * AnalysisBaseName, and writes the scale range, actual value, target marker and three arc ranges.
 * Children are found by name, so children already in Controls are reused instead of added again.
 * Size changes rerun the same child setup, and the chartCreated flag limits gauge configuration to
 * the first print that finds data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.ColorAttributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.ListObjects;
using DevExpress.Drawing;
using DevExpress.Utils.Serializing;
using DevExpress.XtraGauges.Core.Customization;
using DevExpress.XtraGauges.Core.Drawing;
using DevExpress.XtraGauges.Core.Model;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.UserDesigner;


namespace Bestmix.Frontend.Views.ReportControls
{
    [ToolboxItem(true)]
    [DisplayName("Gauge graph")]
    [XRToolboxSubcategory(-1, 37)]

    public class ReportChartGaugeControl : XRPanel
    {
        /// <summary>
        /// Caption texts cached by GetTexts on first use and kept for the control's lifetime; a
        /// null result is fetched again on the next call.
        /// </summary>
        private IList<ListLibrary> _texts;
        /// <summary>
        /// Re-read from Controls by name on every EnsureChildControls call, so it may be null until
        /// that runs.
        /// </summary>
        private XRLabel titleLabel;
        private XRGauge gaugeControl;
        #region Properties

        /// <summary>
        /// With the default of -1, no row matches unless a row has NutrientId -1, so AnalysisValue
        /// is null and OnBeforePrint stops before touching the gauge.
        /// </summary>
        [DisplayName("Nutrient id")]
        [Category("Graph Data")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int NutrientId { get; set; } = -1;

        /// <summary>
        /// Set by the report's expression binding before printing (ReportControlRegistrar registers
        /// it for BeforePrint).
        /// </summary>
        [Bindable(true)]
        [Browsable(false)]
        public IEnumerable<object> ValueObjects { get; set; }

        /// <summary>
        /// Passed with the report data source to ReportControlHelper.GetReportData; null or empty
        /// makes AnalysisValue null.
        /// </summary>
        [DisplayName("Report binding expression")]
        [Category("Graph Data")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public string ReportBindingExpression { get; set; }

        /// <summary>
        /// Compared with the Name of each value-type option; null or any unmatched text selects the
        /// on-product value set.
        /// </summary>
        [DisplayName("Analysis base")]
        [Category("Graph Data")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public string AnalysisBaseName { get; set; }
        
        
        [DisplayName("Show target")]
        [Category("Graph Properties")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public bool ShowTarget { get; set; } = true;

        /// <summary>
        /// Null or the None name draws no bands; the MinimumMaximum name uses minimum and maximum;
        /// any other value uses the lower and upper limits.
        /// </summary>
        [DisplayName("Show constraints")]
        [Category("Graph Properties")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public string ShowConstraintsName { get; set; }

        /// <summary>
        /// Cast to float? for the gauge; if null, SetConstraintsColors falls back to 0 for the band
        /// start.
        /// </summary>
        [DisplayName("Gauge minimum")]
        [Category("Graph Properties")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public double? GaugeMinimum { get; set; } = 0;

        /// <summary>
        /// If null, SetConstraintsColors falls back to 100 for the band end.
        /// </summary>
        [DisplayName("Gauge maximum")]
        [Category("Graph Properties")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public double? GaugeMaximum { get; set; } = 100;

        /// <summary>
        /// Looked up with GetCaptionText in the report language; the title label is created only
        /// when the resulting text is not blank.
        /// </summary>
        [DisplayName("Caption text id")]
        [Category("Graph Design")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public int LibaryId { get; set; } = -1;

        [DisplayName("Caption font")]
        [Category("Graph Design")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public DXFont GaugeFont { get; set; }

        /// <summary>
        /// Stored as a hex ARGB string so it serializes with the layout; TargetColor converts to
        /// and from Color.
        /// </summary>
        [DisplayName("Color target marker")]
        [Category("Graph Design")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public string TargetColorName { get; set; }

        public Color TargetColor
        {
            get => TargetColorName.FromHexArgb();
            set => TargetColorName = value.ToHexArgb();
        }

        [DisplayName("Color within constraints2")]
        [Category("Graph Design")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public string WithinConstraintsColorName { get; set; }

        public Color WithinConstraintsColor
        {
            get => WithinConstraintsColorName.FromHexArgb();
            set => WithinConstraintsColorName = value.ToHexArgb();
        }

        [DisplayName("Color outside constraints")]
        [Category("Graph Design")]
        [Browsable(true)]
        [Bindable(false)]
        [XtraSerializableProperty]
        public string OutsideConstraintsColorName { get; set; }

        public Color OutsideConstraintsColor
        {
            get => OutsideConstraintsColorName.FromHexArgb();
            set => OutsideConstraintsColorName = value.ToHexArgb();
        }
        #endregion

        private bool chartCreated = false;

        /// <summary>
        /// Computed on every read, with no caching. Returns null when there is no report, data
        /// source or expression, when the data is not a ReportRationAnalysis, or when no row has
        /// this NutrientId.
        /// </summary>
        public ReportRationAnalysisValue AnalysisValue
        {
            get
            {
                if (Report?.DataSource != null && ReportBindingExpression.IsNotNullOrEmpty())
                {
                    // The as cast passes null to the helper when the data source is not a
                    // NorrorelReportDataSource.
                    var valuesFormulaAnalysisReportDataSource = ReportControlHelper.GetReportData(Report.DataSource as NorrorelReportDataSource, ReportBindingExpression);
                    if (valuesFormulaAnalysisReportDataSource is ReportRationAnalysis valuesFormulaAnalysis)
                    {
                        return valuesFormulaAnalysis.FirstOrDefault(x => x.NutrientId == this.NutrientId);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the report language id.
        /// </summary>
        public int LanguageId => this.Report.GetReportLanguageId();


        public IList<ListLibrary> GetTexts()
        {
            // Blocks the calling thread on the async API call, but only until the list is cached.
            return _texts ??= AsyncHelpers.RunSync(async () => await ApiClient.GetListObjects<ListLibrary>());
        }

        private INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

        public ReportChartGaugeControl()
        {
            this.WithinConstraintsColor = Color.Lime;
            this.OutsideConstraintsColor = Color.Red;
            this.TargetColor = Color.Blue;
            // Keeps child widths and the gauge height in step with the panel whenever it is
            // resized in the designer or layout.
            SizeChanged += ReportChartGaugeControl_SizeChanged;
        }

        protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBeforePrint(e);

            // Runs before the data check, so children exist and are sized even when there is no
            // matching analysis row.
            EnsureChildControls();

            var analysisValue = AnalysisValue;
            if (analysisValue is null) return;
            // The null check returns before chartCreated is set, so a later print that does find
            // data still configures the gauge; once configured, later prints keep the first
            // values.
            if (chartCreated) return;
            gaugeControl.ViewType = DashboardGaugeType.Circular;
            gaugeControl.ViewStyle = DashboardGaugeStyle.ThreeFourth;

            // Диапазон шкалы
            gaugeControl.Minimum = (float?) GaugeMinimum;
            gaugeControl.Maximum = (float?) GaugeMaximum;

            // Safe to call here only because analysisValue was checked for null above; the helper
            // reads AnalysisValue again itself.
            GetValuesOnAnalysisBase(out double? actualValue, out double? targetValue, out double? minimumValue, out double? maximumValue, out double? lowerLimitValue, out double? upperLimitValue);
            //// Фактическое значение
            if (actualValue.HasValue)
                gaugeControl.ActualValue = (float?) actualValue;

            //// Маркер целевого значения
            if (ShowTarget && targetValue.HasValue)
            {
                gaugeControl.TargetValue = (float?) targetValue;
                // Reached only when a target is shown and has a value; otherwise the marker keeps
                // its default colours.
                CustomizeTargetMarker(gaugeControl.Gauge as DashboardGauge);
            }

            //// Цвета диапазонов
            SetConstraintsColors(minimumValue, maximumValue, lowerLimitValue, upperLimitValue);
            chartCreated = true;
        }

        /// <summary>
        /// Selects one of five parallel value sets by comparing AnalysisBaseName with option names.
        /// It assumes AnalysisValue is not null, which OnBeforePrint guarantees before calling it.
        /// </summary>
        private void GetValuesOnAnalysisBase(out double? actualValue, out double? targetValue, out double? minimumValue, out double? maximumValue, out double? lowerLimitValue, out double? upperLimitValue)
        {
            var analysisValue = AnalysisValue;
            if (AnalysisBaseName == BestmixFormulaNutrientValueType.Absolute.Name)
            {
                actualValue = analysisValue.ReportValueAbsoluteUnformatted;
                targetValue = analysisValue.ReportTargetAbsoluteUnformatted;
                minimumValue = analysisValue.ReportMinimumAbsoluteUnformatted;
                maximumValue = analysisValue.ReportMaximumAbsoluteUnformatted;
                lowerLimitValue = analysisValue.ReportLowerLimitAbsoluteUnformatted;
                upperLimitValue = analysisValue.ReportUpperLimitAbsoluteUnformatted;
            }
            else if (AnalysisBaseName == BestmixFormulaNutrientValueType.OnDM.Name)
            {
                actualValue = analysisValue.ReportValueOnDryMatterUnformatted;
                targetValue = analysisValue.ReportTargetOnDryMatterUnformatted;
                minimumValue = analysisValue.ReportMinimumOnDryMatterUnformatted;
                maximumValue = analysisValue.ReportMaximumOnDryMatterUnformatted;
                lowerLimitValue = analysisValue.ReportLowerLimitOnDryMatterUnformatted;
                upperLimitValue = analysisValue.ReportUpperLimitOnDryMatterUnformatted;
            }
            else if (AnalysisBaseName == BestmixFormulaNutrientValueType.OnRef.Name)
            {
                actualValue = analysisValue.ReportValueOnReferenceNutrientUnformatted;
                targetValue = analysisValue.ReportTargetOnReferenceNutrientUnformatted;
                minimumValue = analysisValue.ReportMinimumOnReferenceNutrientUnformatted;
                maximumValue = analysisValue.ReportMaximumOnReferenceNutrientUnformatted;
                lowerLimitValue = analysisValue.ReportLowerLimitOnReferenceNutrientUnformatted;
                upperLimitValue = analysisValue.ReportUpperLimitOnReferenceNutrientUnformatted;
            }
            else if (AnalysisBaseName == BestmixFormulaNutrientValueType.InConcentrate.Name)
            {
                actualValue = analysisValue.ReportValueInConcentrateUnformatted;
                targetValue = analysisValue.ReportTargetValueInConcentrateUnformatted;
                minimumValue = analysisValue.ReportMinimumValueInConcentrateUnformatted;
                maximumValue = analysisValue.ReportMaximumValueInConcentrateUnformatted;
                lowerLimitValue = analysisValue.ReportLowerLimitValueInConcentrateUnformatted;
                upperLimitValue = analysisValue.ReportUpperLimitValueInConcentrateUnformatted;
            }
            else
            {
                // Fallback for null or unrecognised AnalysisBaseName, so the outputs are always
                // assigned.
                actualValue = analysisValue.ReportValueOnProductUnformatted;
                targetValue = analysisValue.ReportTargetOnProductUnformatted;
                minimumValue = analysisValue.ReportMinimumOnProductUnformatted;
                maximumValue = analysisValue.ReportMaximumOnProductUnformatted;
                lowerLimitValue = analysisValue.ReportLowerLimitOnProductUnformatted;
                upperLimitValue = analysisValue.ReportUpperLimitOnProductUnformatted;
            }
        }

        /// <summary>
        /// Builds one coloured arc band whose thickness changes from startThickness at its start
        /// value to endThickness at its end value, shifted by offset.
        /// </summary>
        private ArcScaleRange CreateCustomRange(float start, float end, float startThickness, float endThickness, float offset, Color color)
        {
            var range = new ArcScaleRange
            {
                StartValue = start,
                EndValue = end,
                StartThickness = startThickness,
                EndThickness = endThickness,
                ShapeOffset = offset
            };
            range.AppearanceRange.ContentBrush = new SolidBrushObject(color);
            return range;
        }

        private void SetConstraintsColors(double? minimumValue, double? maximumValue, double? lowerLimitValue, double? upperLimitValue)
        {
            // Skips all band drawing when the inner gauge is not a DashboardGauge or constraints
            // are switched off.
            if (gaugeControl.Gauge is DashboardGauge gauge && ShowConstraintsName is not null && ShowConstraintsName != BestmixReportChartShowConstraints.None.Name)
            {
                // 3. Arc шкала — контейнер для кастомного диапазона
                var arc = gauge.Elements.OfType<ArcScale>().FirstOrDefault();
                // Adds an arc scale when the gauge has none, so the ranges always have a
                // container.
                if (arc == null)
                {
                    arc = new ArcScale();
                    gauge.Elements.Add(arc);
                }

                // Batches the range changes. The finally block ensures EndUpdate runs even if
                // adding a range throws.
                arc.BeginUpdate();
                try
                {
                    // Clearing first stops repeated calls from stacking duplicate bands.
                    arc.Ranges.Clear();

                    // Each bound falls back to the gauge bound, then to a fixed default. Example:
                    // gauge 0–100, MinimumMaximum, minimum 20, maximum null gives start 20 and end
                    // 100, so the bands are 0–20 outside, 20–100 within, and an empty 100–100
                    // band.
                    float start = (float?)(ShowConstraintsName == BestmixReportChartShowConstraints.MinimumMaximum.Name    ? minimumValue : lowerLimitValue) ?? gaugeControl.Minimum ?? 0;
                    float end   = (float?)(ShowConstraintsName == BestmixReportChartShowConstraints.MinimumMaximum.Name ? maximumValue : upperLimitValue) ?? gaugeControl.Maximum ?? 100;

                    // Outer band edges use the gauge's scale, not the constraint values, so the
                    // three bands cover the whole arc.
                    float min = gaugeControl.Minimum ?? 0;
                    float max = gaugeControl.Maximum ?? 100;

                    // Widths in gauge units shared by all three bands, so the bands taper
                    // identically from thin to thick.
                    float baseThickness = 15;
                    float thickThickness = 38;
                    float thicknessSlideOff = 6;

                    // Order matters: below-constraint, within-constraint, then above-constraint,
                    // each ending where the next begins.
                    arc.Ranges.Add(CreateCustomRange(min, start, baseThickness, thickThickness, thicknessSlideOff, OutsideConstraintsColor));
                    arc.Ranges.Add(CreateCustomRange(start, end, baseThickness, thickThickness, thicknessSlideOff, WithinConstraintsColor));
                    arc.Ranges.Add(CreateCustomRange(end, max, baseThickness, thickThickness, thicknessSlideOff, OutsideConstraintsColor));


                }
                finally
                {
                    arc.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Lays out the title label at the top, 25 units high, and the gauge below it from y 25. It
        /// adds either child only when one with the expected name is not already present.
        /// </summary>
        private void EnsureChildControls()
        {
            // Reading the caption calls GetTexts, which may trigger the blocking API load on first
            // use.
            string titleText = ReportControlHelper.GetCaptionText(GetTexts(), LibaryId, LanguageId);
            titleLabel = this.Controls["SubTitleLabel"] as XRLabel;
            gaugeControl = this.Controls["SubGaugeControl"] as XRGauge;

            // An existing label keeps its old text and font; only a newly created label gets the
            // current caption and GaugeFont.
            if (titleLabel == null && titleText.IsNotNullOrWhiteSpace())
            {
                titleLabel = new XRLabel
                {
                    Name = "SubTitleLabel",
                    Text = titleText,
                    TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter,
                    Font = GaugeFont,
                    ForeColor = Color.Black,
                    LocationF = new PointF(0, 0),
                    HeightF = 25
                };
                this.Controls.Add(titleLabel);
            }

            if (gaugeControl == null)
            {
                gaugeControl = new XRGauge
                {
                    Name = "SubGaugeControl",
                    LocationF = new PointF(0, 25)
                };
                this.Controls.Add(gaugeControl);
            }

            // Runs on every call, including when both children already existed, so resizing always
            // refreshes their bounds.
            UpdateChildBounds();
        }

        private void ReportChartGaugeControl_SizeChanged(object sender, EventArgs e)
        {
            EnsureChildControls();
        }

        private void UpdateChildBounds()
        {
            if (titleLabel != null)
            {
                titleLabel.WidthF = this.WidthF;
            }

            if (gaugeControl != null)
            {
                gaugeControl.WidthF = this.WidthF;
                // Example: panel height 200 with a 25-high label gives a 175-high gauge. Without a
                // label, 25 is still subtracted, matching the gauge's fixed y offset.
                gaugeControl.HeightF = this.HeightF - (titleLabel?.HeightF ?? 25);
            }
        }

        /// <summary>
        /// Recolours the first ArcScaleMarker found among the gauge elements with a shader using
        /// TargetColor for both style colours. It does nothing if there is no gauge, no arc scale
        /// or no marker.
        /// </summary>
        private void CustomizeTargetMarker(DashboardGauge internalGauge)
        {
            if (internalGauge == null) return;

            // Ищем Arc-шкалу
            var arcScale = internalGauge.Elements
                .OfType<ArcScale>()
                .FirstOrDefault();

            if (arcScale == null) return;

            ArcScaleMarker markerCopied = null;
            foreach (var item in internalGauge.Elements)
            {
                if (item is ArcScaleMarker marker)
                {
                    markerCopied = marker;
                    break;
                }
            }
            // Both shader colours are set to the same value, so the marker is drawn in a single
            // solid colour.
            if (markerCopied != null)
                markerCopied.Shader = new StyleShader
                {
                    // Цвет маркера
                    StyleColor1 = TargetColor,
                    StyleColor2 = TargetColor,
                };
        }
    }
}
