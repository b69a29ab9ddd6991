/*
 * Chart report control that draws one table parameter as a graph. At print time ParameterValue
 * resolves the bound collection through ReportBindingExpression and picks the entry with
 * ParameterId. The title, series and x-axis are then built once, and chartCreated keeps later
 * print passes from rebuilding them. AddSeries turns the mapped chart series into DevExpress
 * series, except constant-line series, which become y-axis constant lines that also widen the y
 * range. Serializable properties such as FontName, LegendPosition, ArgumentScaleType and the
 * JSON-persisted ColorSettings carry the designer's choices into the layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting.Charting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Charting;
using Bestmix.Domain.ListObjects;
using DevExpress.Utils;
using DevExpress.Utils.Serializing;
using DevExpress.XtraCharts;
using DevExpress.XtraReports.UI;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Bestmix.Reporting.Reports.Charting;
using ReportControlHelper = Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers.ReportControlHelper;

namespace Bestmix.Frontend.Views.ReportControls.TableParameter
{
    [DisplayName("Table parameter graph")]
    [DevExpress.XtraReports.UserDesigner.XRToolboxSubcategory(-1, 16)]
    public class ReportTableParameterGraphControl : XRChart
    {
        #region Fields

        /// <summary>
        /// Backing field for ArgumentScaleType; null reads as Auto.
        /// </summary>
        private string _argumentScaleType;
        /// <summary>
        /// Set after the first successful build, so repeated OnBeforePrint calls leave the chart as
        /// it is.
        /// </summary>
        private bool chartCreated = false;

        #endregion

        #region binding fields

        [XtraSerializableProperty]
        public int ParameterId { get; set; } = -1;
        [XtraSerializableProperty]
        public string FontName { get; set; } = "Times New Roman";
        /// <summary>
        /// Read by the switch in OnBeforePrint; any value other than TopRight, TopLeft or
        /// BottomRight places the legend bottom left.
        /// </summary>
        [XtraSerializableProperty]
        public string LegendPosition { get; set; } = "BottomLeft";
        /// <summary>
        /// Expression passed to ReportControlHelper.GetReportData to find the parameter value
        /// collection in the report's data source.
        /// </summary>
        [XtraSerializableProperty]
        public string ReportBindingExpression { get; set; }
        /// <summary>
        /// Stores ColorSettings as JSON text so they are serialized with the report layout; a null
        /// string clears the settings, and null settings persist as null.
        /// </summary>
        [XtraSerializableProperty]
        public string PersistedColorSettings
        {
            get => ColorSettings?.ToJson();
            set => ColorSettings = value?.FromJson<List<ParameterChartColorSetting>>();
        }

        [XtraSerializableProperty]
        public string ArgumentScaleType
        {
            // Unset values read as the Auto scale type name; MapScaleType accepts only the Auto or
            // Qualitative names and throws for anything else.
            get => _argumentScaleType ?? BestmixChartScaleType.Auto.Name;
            set => _argumentScaleType = value;
        }

        /// <summary>
        /// Without color settings, AddSeries adds no series at all.
        /// </summary>
        public List<ParameterChartColorSetting> ColorSettings { get; set; }

        #endregion

        public Bestmix.Domain.Blobs.ParameterValue ParameterValue
        {
            get
            {
                // Returns null when there is no report data source, no binding expression, the
                // resolved data is not a ParameterValueCollection, or no entry has ParameterId.
                if (Report?.DataSource != null && ReportBindingExpression.IsNotNullOrEmpty())
                {
                    if (ReportControlHelper.GetReportData(Report.DataSource as Norrorel.Framework.Reporting.NorrorelReportDataSource, ReportBindingExpression) is ParameterValueCollection data)
                    {
                        return data.FirstOrDefault(x => x.ParameterId == ParameterId);
                    }
                }

                return null;
            }
        }

        private int LanguageId => ReportControlHelper.GetReportLanguageId(Report);

        /// <inheritdoc />
        protected override void OnBeforePrint(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBeforePrint(e);

            //Set dataset
            var pv = ParameterValue;
            // A missing value only sets the title and returns before chartCreated is set, so a
            // later print pass that has data can still build the chart.
            if (pv == null)
            {
                this.SetChartTitle("No data found");
                return;
            }

            if (this.chartCreated)
                return;

            this.SetChartTitle(pv.Parameter.Description.GetText(this.LanguageId));

            // Series and x-axis settings are applied only when the value is a table with at least
            // one row; otherwise the chart keeps just its title and legend settings.
            if (pv.VisualValue is TableParameterValue tableParameter &&  tableParameter.TableParameterRowCollection.Any())
            {           
                //Get and add all chart series
                this.AddSeries(pv);

                //Set xaxis parameter
                var parameter = pv.Parameter;
                // The x-axis comes from the first index column of the table definition; First
                // throws if the table has none.
                var xaxisParameter = parameter.TableData.ParameterIds.First(x => x.IsIndex).Parameter;

                //Set xaxis properties
                this.SetXAxisProperties(xaxisParameter);
            }

            switch (LegendPosition)
            {
                case "TopRight":
                    this.Legend.AlignmentHorizontal = LegendAlignmentHorizontal.Right;
                    this.Legend.AlignmentVertical = LegendAlignmentVertical.Top;
                    break;
                case "TopLeft":
                    this.Legend.AlignmentHorizontal = LegendAlignmentHorizontal.Left;
                    this.Legend.AlignmentVertical = LegendAlignmentVertical.Top;
                    break;
                case "BottomRight":
                    this.Legend.AlignmentHorizontal = LegendAlignmentHorizontal.Right;
                    this.Legend.AlignmentVertical = LegendAlignmentVertical.Bottom;
                    break;
                default:
                    this.Legend.AlignmentHorizontal = LegendAlignmentHorizontal.Left;
                    this.Legend.AlignmentVertical = LegendAlignmentVertical.Bottom;
                    break;
            }

            // The legend font is fixed at 8 points, like the series and axis labels, while the
            // chart title uses 14 and the x-axis title 10.
            this.Legend.Font = new Font(this.FontName, 8f);

            this.chartCreated = true;
        }

        private void SetChartTitle(string chartTitle)
        {
            // Reuses the first title when one exists, so repeated calls replace its text instead
            // of stacking titles.
            if (this.Titles.Count == 0)
                this.Titles.Add(new ChartTitle());

            //Set title
            var chartTitleObj = this.Titles[0];
            chartTitleObj.Text = chartTitle;
            chartTitleObj.Font = new Font(this.FontName, 14f);
        }

        private void AddSeries(Bestmix.Domain.Blobs.ParameterValue parameterValue)
        {
            if (ColorSettings == null)
                return;

            // ChartSeriesMapper builds the series data from the parameter value, color settings
            // and language; its ConstantLine series are handled separately below.
            var series = ChartSeriesMapper.MapToChartSeries(parameterValue, ColorSettings, LanguageId);

            // Existing series are removed first, so only the mapped series remain.
            this.Series.Clear();

            // Regular series take their view type from the chart type name and their argument
            // scale from ArgumentScaleType. Values are numeric, and the label pattern is built
            // from the series' report decimals, using 0 when unset.
            foreach (var serie in series.Where(x => x.ChartTypeName != BestmixChartType.ConstantLine.Name))
            {
                var series2 = new Series(serie.LegendLabel, MapViewType(serie.ChartTypeName))
                {
                    ArgumentScaleType = MapScaleType(ArgumentScaleType),
                    ValueScaleType = ScaleType.Numerical,
                    Label = { TextPattern = NorrorelChartTextPatternHelper.GetTextPatternForNumericParameter(serie.NumberOfDecimalsOnReport.GetValueOrDefault())}
                };


                // Line and spline markers are hidden, and bars are drawn at 0.6 of the available
                // width.
                if (series2.View is LineSeriesView lineSeriesView)
                    lineSeriesView.MarkerVisibility = DefaultBoolean.False;
                if (series2.View is SplineSeriesView splineSeriesView)
                    splineSeriesView.MarkerVisibility = DefaultBoolean.False;
                if (series2.View is BarSeriesView barSeriesView)
                    barSeriesView.BarWidth = 0.6;
                if (serie.Color != null)
                {
                    #region Set Color
                    series2.View.Color = serie.Color.ToDrawingColor();
                    #endregion
                }
                else
                {
                    #region Reset Color as on report half line will always be pickup line
                    series2.View.Color = Color.Transparent;
                    #endregion
                }
                
                // Each chart point becomes one DevExpress point, with X as the argument and Y as
                // its single value; an X of an unsupported type makes CreateDxPoint throw.
                foreach (var chartPoint in serie.ChartPoints)
                {
                    var dxPoint = CreateDxPoint(chartPoint.X);
                    dxPoint.Values = new[] { chartPoint.Y };
                    series2.Points.Add(dxPoint);
                }

                series2.LabelsVisibility = serie.ShowValuesOnGraph ? DefaultBoolean.True : DefaultBoolean.False;
                series2.Label.Font = new Font(this.FontName, 8f);
                this.Series.Add(series2);
            }

            // Constant-line series are not drawn as series; each of their points becomes a y-axis
            // constant line named after its X value and placed at its Y value.
            foreach (var serie in series.Where(x => x.ChartTypeName == BestmixChartType.ConstantLine.Name))
            {
                if (serie.ChartPoints.Any())
                {
                    // Tracks whether this series' legend entry has already been given to one of
                    // its lines.
                    bool isFirst = false;
                    foreach (var chartPoint in serie.ChartPoints)
                    {
                        var constantLine = CreateConstantLine(chartPoint.X.ToString(), chartPoint.Y);

                        #region Set Color
                        if (serie.Color != null)
                        {
                            constantLine.Color = serie.Color.ToDrawingColor();
                            constantLine.Title.TextColor = serie.Color.ToDrawingColor();
                        }
                        #endregion

                        
                        if (!isFirst)
                        {
                            #region Set LegendLabel
                            constantLine.LegendText = serie.LegendLabel;
                            isFirst = true;
                            #endregion
                        }
                        else
                        {
                            #region hide legend label to avoid duplicates
                            constantLine.ShowInLegend = false;
                            #endregion
                        }

                        constantLine.Title.Visible = serie.ShowValuesOnGraph;
                        constantLine.Title.Font = new Font(this.FontName, 8f);

                        // Diagram stays null until a series exists. The empty series added here
                        // creates the XYDiagram that the cast below relies on, and its y range
                        // runs from 0 to the series' largest Y.
                        if (this.Diagram == null)
                        {
                            //Create series with no points to force creation of x-axis
                            var newLineSeries = new Series(serie.LegendLabel, ViewType.Bar) { ShowInLegend = false };
                            this.Series.Add(newLineSeries);

                            // Set the numerical range of the diagram's y-axis.
                            ((XYDiagram)Diagram).AxisY.WholeRange.SetMinMaxValues(0, serie.ChartPoints.Max(x => x.Y));
                        }

                        if (this.Diagram is XYDiagram diagram)
                        {
                            // The y range is widened to cover this series' Y values: a visible
                            // range of 10 to 50 with constant-line Ys of 5 and 60 becomes 5 to 60.
                            // The range is recomputed for every point of the series.
                            double minY = Math.Min((double)diagram.AxisY.VisualRange.MinValue, serie.ChartPoints.Min(x => x.Y));
                            double maxY = Math.Max((double)diagram.AxisY.VisualRange.MaxValue, serie.ChartPoints.Max(x => x.Y));

                            // Set visual & whole range explicitly without including 0
                            diagram.AxisY.VisualRange.SetMinMaxValues(minY, maxY);
                            diagram.AxisY.WholeRange.SetMinMaxValues(minY, maxY);

                            diagram.AxisY.ConstantLines.Add(constantLine);
                        }
                    }
                }
            }
        }

        private DevExpress.XtraCharts.ConstantLine CreateConstantLine(string name, object argument)
        {
            // Chooses the ConstantLine constructor by the runtime type of the value; bools are
            // passed as text, and any other type throws.
            return argument switch
            {
                double d => new DevExpress.XtraCharts.ConstantLine(name, (double)d),
                string s => new DevExpress.XtraCharts.ConstantLine(name, (string)s),
                DateTime dt => new DevExpress.XtraCharts.ConstantLine(name, (DateTime)dt),
                bool b => new DevExpress.XtraCharts.ConstantLine(name, b.ToString()),
                _ => throw new ArgumentOutOfRangeException(nameof(argument))
            };
        }

        /// <summary>
        /// Same type dispatch as CreateConstantLine, applied to point arguments.
        /// </summary>
        private SeriesPoint CreateDxPoint(object argument)
        {
            return argument switch
            {
                double d => new SeriesPoint(d),
                string s => new SeriesPoint(s),
                DateTime dt => new SeriesPoint(dt),
                bool b => new SeriesPoint(b.ToString()),
                _ => throw new ArgumentOutOfRangeException(nameof(argument))
            };
        }

        /// <summary>
        /// Vertical bars map to Bar and spline to Spline; ConstantLine and every unrecognised name
        /// map to Line.
        /// </summary>
        private ViewType MapViewType(string graphTypeName)
        {
            if (graphTypeName == BestmixChartType.VerticalBar.Name)
                return ViewType.Bar;

            if (graphTypeName == BestmixChartType.Spline.Name)
                return ViewType.Spline;

            if (graphTypeName == BestmixChartType.ConstantLine.Name)
                return ViewType.Line;

            return ViewType.Line;
        }

        private ScaleType MapScaleType(string scaleType)
        {

            if (scaleType == BestmixChartScaleType.Auto.Name)
                return ScaleType.Auto;

            if (scaleType == BestmixChartScaleType.Qualitative.Name)
                return ScaleType.Qualitative;

            // Any name other than Auto or Qualitative ends here.
            throw new ArgumentOutOfRangeException(nameof(scaleType));
        }

        private void SetXAxisProperties(ListParameter xAxisParameter)
        {
            // Works only once an XY diagram exists, that is after AddSeries has added at least one
            // series; otherwise nothing is set.
            if (this.Diagram is XYDiagram diagram)
            {
                // The axis title is the parameter description, plus " - " and the unit description
                // when a unit is set, for example "Temperature - °C".
                var title = $"{xAxisParameter.Description.GetText(LanguageId).DescriptionOrNoDescription()}";
                if (xAxisParameter.Unit != null)
                    title = title + " - " + xAxisParameter.Unit.Description.GetText(LanguageId).DescriptionOrNoDescription();

                diagram.AxisX.Title.Visibility = DefaultBoolean.True;
                diagram.AxisX.Title.Font = new Font(this.FontName, 10f);
                diagram.AxisX.Title.Text = title;

                // Only numeric x parameters get the decimal-based label pattern and label font.
                if (xAxisParameter.IsNumeric)
                {
                    diagram.AxisX.Label.TextPattern = NorrorelChartTextPatternHelper.GetTextPatternForNumericParameter(xAxisParameter.NumberOfDecimalsOnReport.GetValueOrDefault());
                    diagram.AxisX.Label.Font = new Font(this.FontName, 8f);
                }


                diagram.AxisY.Label.Font = new Font(this.FontName, 8f);

                // Draws alternating y-axis bands in a near-white gray and removes the side
                // margins, so the x data reaches both ends of the axis.
                diagram.AxisY.Interlaced = true;
                diagram.AxisY.InterlacedColor = Color.FromArgb(250, 250, 250);
                diagram.AxisX.VisualRange.SideMarginsValue = 0.0;
            }
        }
    }
}
