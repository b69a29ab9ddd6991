/*
 * Turns a NorrorelChartContext into a DevExpress chart on a NorrorelChartControl. Each public
 * Build method creates a new diagram, builds series from the context, copies each source point
 * into them through MapNorrorelChartPointsToserie, and assigns the diagram to the chart. Every
 * Build method then calls CreateTitle and CreateLegend, which clear and rebuild the chart's titles
 * and legends. The 2D bar and line charts share ApplyCommonDiagramSettings for their axes; the
 * funnel and pie charts use only the first series. The builder keeps no fields, so each call
 * depends only on its arguments.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Reporting.Charting;
using DevExpress.Xpf.Charts;
using Colors = System.Windows.Media.Colors;
using ScaleType = DevExpress.Xpf.Charts.ScaleType;
using Range = DevExpress.Xpf.Charts.Range;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Charting;

/// <summary>
/// Holds no state, so one instance can be reused across charts; calling a Build method again on the
/// same control replaces its diagram, titles and legends.
/// </summary>
public class NorrorelChartControlBuilder
{
    /// <summary>
    /// When rotated is true, the diagram swaps its axes, so the bars run horizontally.
    /// </summary>
    public void BuildBar2DChart(NorrorelChartControl chart, NorrorelChartContext ctx, bool rotated)
    {
        var diagram = new XYDiagram2D
        {
            Rotated = rotated
        };

        // The axes are set up before any series is added; the series below only add points and
        // styling.
        ApplyCommonDiagramSettings(diagram, ctx);

        // Each source series becomes one side-by-side bar series; an empty ctx.Series leaves a
        // diagram with axes and no bars.
        foreach (var norrorelSerie in ctx.Series)
        {
            var serie = new BarSideBySideSeries2D()
            {
                LabelsVisibility = true,
                ArgumentScaleType = ConvertToDxScaleType(ctx.ArgumentScaleType),
                ValueScaleType = ConvertToDxScaleType(ctx.ValueScaleType),
                Model = (Bar2DModel)CreateModel(ctx.Model)
            };
    
            // A null or empty pattern keeps the library's default label text.
            if (!string.IsNullOrEmpty(norrorelSerie.LabelTextPattern))
            {
                serie.Label = new SeriesLabel { TextPattern = norrorelSerie.LabelTextPattern };
            }

            if (!string.IsNullOrEmpty(norrorelSerie.CrossHairLabelPattern))
            {
                serie.CrosshairLabelPattern = norrorelSerie.CrossHairLabelPattern;
            }

            serie.DisplayName = norrorelSerie.Label;
            serie.Brush = GetBrush(norrorelSerie);
            // The point labels follow ctx.ShowSeriesPointLabels, which replaces the true set in
            // the initializer.
            serie.LabelsVisibility = ctx.ShowSeriesPointLabels;
            
            MapNorrorelChartPointsToserie(norrorelSerie, serie);

            diagram.Series.Add(serie);
        }
        
        // The diagram is assigned only after every series is filled.
        chart.Diagram = diagram;

        CreateTitle(chart, ctx);
        CreateLegend(chart, ctx);
    }

    /// <summary>
    /// Shares the whole line pipeline with BuildSplineChart; only the series type given by the
    /// factory differs.
    /// </summary>
    public void BuildLineChart(NorrorelChartControl chart, NorrorelChartContext ctx) =>
        BuildLineSeries2DChart(chart, ctx, () => new LineSeries2D());

    public void BuildSplineChart(NorrorelChartControl chart, NorrorelChartContext ctx) =>
        BuildLineSeries2DChart(chart, ctx, () => new SplineSeries2D());

    public void BuildBar3DChart(NorrorelChartControl chart, NorrorelChartContext ctx, bool rotated)
    {
        // The 3D bar chart skips ApplyCommonDiagramSettings. The X axis labels are hidden, the Y
        // axis labels use the "{A}" pattern, and no scale types, axis titles or custom labels are
        // applied.
        var diagram = new XYDiagram3D()
        {
            AxisX = new AxisX3D(){ Label = new AxisLabel(){  Visible = false } },
            AxisY = new AxisY3D() { Label = new AxisLabel{ TextPattern = "{A}" } },
        };

        foreach (var norrorelSerie in ctx.Series)
        {
            var serie = new BarSideBySideSeries3D
            {
                Model = (Bar3DModel)CreateModel(ctx.Model),
                Brush = GetBrush(norrorelSerie)
            };
            
            MapNorrorelChartPointsToserie(norrorelSerie, serie);
            diagram.Series.Add(serie);
        }
        
        chart.Diagram = diagram;
        CreateTitle(chart, ctx);
        CreateLegend(chart, ctx);
    }

    public void BuildFunnelChart(NorrorelChartControl chart, NorrorelChartContext ctx)
    {
        var diagram = new SimpleDiagram2D();

        var serie = new FunnelSeries2D
        {
            LabelsVisibility = true,
            Label = new SeriesLabel()
        };
        // The label position is set as an attached property on the label, and the label text is
        // set to the argument placeholder, so each funnel segment shows its argument in its
        // centre.
        serie.Label.SetValue(FunnelSeries2D.LabelPositionProperty, Funnel2DLabelPosition.Center);
        serie.Label.TextPattern = "{A}";

        // Only the first series is drawn. With no series, FirstOrDefault yields null, and the
        // mapping returns early, leaving an empty funnel.
        MapNorrorelChartPointsToserie(ctx.Series.FirstOrDefault(), serie);
        diagram.Series.Add(serie);
        
        chart.Diagram = diagram;
        CreateTitle(chart, ctx);
        CreateLegend(chart, ctx);
    }
    
    /// <summary>
    /// holeRadiusPercentage is passed straight to HoleRadiusPercent without any range check.
    /// </summary>
    public void BuildPie2DChart(NorrorelChartControl chart, NorrorelChartContext ctx, int holeRadiusPercentage)
    {
        var diagram = new SimpleDiagram2D();

        var serie = new PieSeries2D
        {
            HoleRadiusPercent = holeRadiusPercentage,
            Model = (Pie2DModel)CreateModel(ctx.Model)
        };
                
        // As in the funnel chart, only the first series is used, and a missing series gives a pie
        // with no slices.
        MapNorrorelChartPointsToserie(ctx.Series.FirstOrDefault(), serie);
        serie.SweepDirection = PieSweepDirection.Clockwise;
        serie.Rotation = -90;
        diagram.Series.Add(serie);

        chart.Diagram = diagram;
        CreateTitle(chart, ctx);
        CreateLegend(chart, ctx);
    }

    /// <summary>
    /// Replaces both axes of the diagram wholesale, so any axis setting made on the diagram before
    /// this call is lost. BuildLineSeries2DChart therefore sets its X range afterwards.
    /// </summary>
    private void ApplyCommonDiagramSettings(XYDiagram2D diagram, NorrorelChartContext ctx)
    {
        diagram.AxisX = new AxisX2D()
        {
            TickmarksVisible = ctx.ShowMajorTickMarks,
            TickmarksMinorVisible = ctx.ShowMinorTickMarks
        };
        // Only the X axis labels receive ctx.TextPattern; the Y axis labels keep the default text.
        diagram.AxisX.Label = new AxisLabel()
        {
            Visible = true,
            Background = Brushes.White,
            Padding = new Thickness(2),
            Margin = new Thickness( 2),
            TextPattern = ctx.TextPattern,
        };
        diagram.AxisX.Title = new AxisTitle
        {
            Content = ctx.XAxisTitle,
            Alignment = TitleAlignment.Center
        };

    
        // Custom labels are added only when the collection is neither null nor empty; otherwise
        // the axis shows just its generated labels.
        if (!ctx.CustomXAxisLabels.IsNullOrEmpty())
        {

            // Custom labels are shown alongside the generated ones rather than replacing them.
            diagram.AxisX.LabelVisibilityMode = AxisLabelVisibilityMode.AutoGeneratedAndCustom;

            // One LabelDisplayType governs every label in the collection, and it decides whether
            // each label is placed by StringValue, DoubleValue or DateTimeValue.
            switch (ctx.CustomXAxisLabels.LabelDisplayType)
            {
                case AxisLabelDisplayType.String:
                    diagram.AxisX.CustomLabels.AddRange(ctx.CustomXAxisLabels.Select(l => new CustomAxisLabel(l.StringValue, l.Text)));
                    break;
                case AxisLabelDisplayType.Double:
                    diagram.AxisX.CustomLabels.AddRange(ctx.CustomXAxisLabels.Select(l => new CustomAxisLabel(l.DoubleValue, l.Text)));
                    break;
                case AxisLabelDisplayType.DateTime:
                    diagram.AxisX.CustomLabels.AddRange(ctx.CustomXAxisLabels.Select(l => new CustomAxisLabel(l.DateTimeValue, l.Text)));
                    break;
                default:
                    // A display type outside the three handled values stops the whole build with
                    // an exception before the diagram is assigned.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        diagram.AxisY = new AxisY2D()
        {
            TickmarksVisible = ctx.ShowMajorTickMarks,
            TickmarksMinorVisible = ctx.ShowMinorTickMarks   
        };
        diagram.AxisY.Label = new AxisLabel()
        {
            Visible = true,
            Background = Brushes.White,
            Padding = new Thickness(2),
            Margin = new Thickness( 2)
        };
        diagram.AxisY.Title = new AxisTitle
        {
            Content = ctx.YAxisTitle,
            Alignment = TitleAlignment.Center
        };
    
        // Same rule as for the X axis: null or empty means no custom labels and no change of
        // visibility mode.
        if (!ctx.CustomYAxisLabels.IsNullOrEmpty())
        {
            diagram.AxisY.LabelVisibilityMode = AxisLabelVisibilityMode.AutoGeneratedAndCustom;

            switch (ctx.CustomYAxisLabels.LabelDisplayType)
            {
                case AxisLabelDisplayType.String:
                    diagram.AxisY.CustomLabels.AddRange(ctx.CustomYAxisLabels.Select(l => new CustomAxisLabel(l.StringValue, l.Text)));
                    break;
                case AxisLabelDisplayType.Double:
                    diagram.AxisY.CustomLabels.AddRange(ctx.CustomYAxisLabels.Select(l => new CustomAxisLabel(l.DoubleValue, l.Text)));
                    break;
                case AxisLabelDisplayType.DateTime:
                    diagram.AxisY.CustomLabels.AddRange(ctx.CustomYAxisLabels.Select(l => new CustomAxisLabel(l.DateTimeValue, l.Text)));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    private void CreateLegend(NorrorelChartControl chart, NorrorelChartContext ctx)
    {
        // Existing legends are cleared first, so repeated builds do not stack legends, and a null
        // ctx.Legend leaves the chart with none.
        chart.Legends.Clear();
        if (ctx.Legend is not { }) return;

        var legend = new Legend()
        {
            Title = new LegendTitle() { Content = ctx.Legend.Label }
        };

        // When BelowChart is false, no position or orientation is set, so the legend keeps the
        // library's default placement.
        if (ctx.Legend.BelowChart)
        {
            legend.VerticalPosition = VerticalPosition.BottomOutside;
            legend.Orientation = Orientation.Horizontal;
            legend.HorizontalPosition = HorizontalPosition.Center;
        }
        
        // Legend items come from the entries of ctx.Legend, each with its own label and marker
        // colour, not from the series.
        foreach (var entry in ctx.Legend)
        {
            legend.CustomItems.Add(new CustomLegendItem
            {
                Text = entry.Label, MarkerBrush = entry.Color.ToSolidColorBrush()
            });
        }
    
        chart.Legends.Add(legend);
    }

    private void CreateTitle(NorrorelChartControl chart, NorrorelChartContext ctx)
    {
        // Titles are cleared before the null check, so a context without a title also removes any
        // title from an earlier build.
        chart.Titles.Clear();
        if (ctx.Title is not { }) return;

        var title = new Title()
        {
            Dock = Dock.Top,
            HorizontalAlignment = HorizontalAlignment.Center,
            Content = ctx.Title.TokenTranslatedValue,
        };

        chart.Titles.Add(title);
    }

    /// <summary>
    /// Every chart type sends its points through here. A null source series adds nothing, and the
    /// points keep the order of the source.
    /// </summary>
    private void MapNorrorelChartPointsToserie(NorrorelChartSerie? norrorelChartSerie, Series serie)
    {
        if (norrorelChartSerie is not { }) return;
        
        foreach (var p in norrorelChartSerie)
        {
            // The point is created from the argument first, and the value is set afterwards.
            SeriesPoint point = CreateDxPoint(p.Argument);
            point.Value = p.Value;
            serie.Points.Add(point);
        }
    }

    /// <summary>
    /// Only double, string, DateTime and bool arguments are accepted. A bool becomes the text
    /// "True" or "False". An int argument such as 5, or a null argument, matches no case and throws
    /// ArgumentOutOfRangeException, which ends the whole build.
    /// </summary>
    private static SeriesPoint CreateDxPoint(object? argument) => argument switch
    {
        double d => new SeriesPoint(d),
        string s => new SeriesPoint(s),
        DateTime dt => new SeriesPoint(dt),
        bool b => new SeriesPoint(b.ToString()),
        _ => throw new ArgumentOutOfRangeException(nameof(argument))
    };
    
    /// <summary>
    /// Every NorrorelScaleType maps one to one. An undefined enum value throws instead of falling
    /// back to Auto.
    /// </summary>
    private ScaleType ConvertToDxScaleType(NorrorelScaleType scaleType)
    {
        // Used for both the argument and the value scale of 2D bar and line series.
        switch (scaleType)
        {
            case NorrorelScaleType.Auto:
                return ScaleType.Auto;
            case NorrorelScaleType.Numerical:
                return ScaleType.Numerical;
            case NorrorelScaleType.Qualitative:
                return ScaleType.Qualitative;
            case NorrorelScaleType.DateTime:
                return ScaleType.DateTime;
            case NorrorelScaleType.TimeInterval:
                return ScaleType.TimeInterval;
            default:
                throw new ArgumentOutOfRangeException(nameof(scaleType), scaleType, null);
        }
    }

    /// <summary>
    /// Returns null for any value not listed, including one that names no model. Callers cast the
    /// result to the model family their series expects, so a value from another family fails at
    /// that cast, not here.
    /// </summary>
    private object? CreateModel(NorrorelChartModel model)
    {
        switch (model)
        {
            case NorrorelChartModel.BoxBar3DModel:
                return new BoxBar3DModel();
            case NorrorelChartModel.ConeBar3DModel:
                return new ConeBar3DModel();
            case NorrorelChartModel.CustomBar3DModel:
                return new CustomBar3DModel();
            case NorrorelChartModel.CylinderBar3DModel:
                return new CylinderBar3DModel();
            case NorrorelChartModel.HexagonBar3DModel:
                return new HexagonBar3DModel();
            case NorrorelChartModel.PyramidBar3DModel:
                return new PyramidBar3DModel();
            case NorrorelChartModel.BorderlessGradientBar2DModel:
                return new BorderlessGradientBar2DModel();
            case NorrorelChartModel.BorderlessSimpleBar2DModel:
                return new BorderlessSimpleBar2DModel();
            case NorrorelChartModel.CustomBar2DModel:
                return new CustomBar2DModel();
            case NorrorelChartModel.FlatBar2DModel:
                return new FlatBar2DModel();
            case NorrorelChartModel.FlatGlassBar2DModel:
                return new FlatGlassBar2DModel();
            case NorrorelChartModel.GlassCylinderBar2DModel:
                return new GlassCylinderBar2DModel();
            case NorrorelChartModel.GradientBar2DModel:
                return new GradientBar2DModel();
            case NorrorelChartModel.OutsetBar2DModel:
                return new OutsetBar2DModel();
            case NorrorelChartModel.Quasi3DBar2DModel:
                return new Quasi3DBar2DModel();
            case NorrorelChartModel.SimpleBar2DModel:
                return new SimpleBar2DModel();
            case NorrorelChartModel.SteelColumnBar2DModel:
                return new SteelColumnBar2DModel();
            case NorrorelChartModel.TransparentBar2DModel:
                return new TransparentBar2DModel();
            //Pie2DModel
            case NorrorelChartModel.BorderlessFlatPie2DModel:
                return new BorderlessFlatPie2DModel();
            case NorrorelChartModel.CupidPie2DModel:
                return new CupidPie2DModel();
            case NorrorelChartModel.CustomPie2DModel:
                return new CustomPie2DModel();
            case NorrorelChartModel.FlatPie2DModel:
                return new FlatPie2DModel();
            case NorrorelChartModel.GlarePie2DModel:
                return new GlarePie2DModel();
            case NorrorelChartModel.GlassPie2DModel:
                return new GlassPie2DModel();
            case NorrorelChartModel.GlossyPie2DModel:
                return new GlossyPie2DModel();
            case NorrorelChartModel.SimplePie2DModel:
                return new SimplePie2DModel();
            //Pie3DModel
            case NorrorelChartModel.CirclePie3DModel:
                return new CirclePie3DModel();
            case NorrorelChartModel.CustomPie3DModel:
                return new CustomPie3DModel();
            case NorrorelChartModel.HexagonPie3DModel:
                return new HexagonPie3DModel();
            case NorrorelChartModel.PentagonPie3DModel:
                return new PentagonPie3DModel();
            case NorrorelChartModel.RectanglePie3DModel:
                return new RectanglePie3DModel();
            case NorrorelChartModel.RoundedRectanglePie3DModel:
                return new RoundedRectanglePie3DModel();
            case NorrorelChartModel.SemiCirclePie3DModel:
                return new SemiCirclePie3DModel();
            case NorrorelChartModel.SemiHexagonPie3DModel:
                return new SemiHexagonPie3DModel();
            case NorrorelChartModel.SemiPentagonPie3DModel:
                return new SemiPentagonPie3DModel();
            case NorrorelChartModel.SemiRectanglePie3DModel:
                return new SemiRectanglePie3DModel();
            case NorrorelChartModel.SemiRoundedRectanglePie3DModel:
                return new SemiRoundedRectanglePie3DModel();
            default:
                return null;
        }
    }

    /// <summary>
    /// The factory is called once per series, so each series gets its own instance.
    /// </summary>
    private void BuildLineSeries2DChart(
        NorrorelChartControl chart, 
        NorrorelChartContext ctx,
        Func<LineSeries2D> lineSeries2DFactory)
    {
        // Unlike the 2D bar chart, the line diagram is never rotated.
        var diagram = new XYDiagram2D();

        ApplyCommonDiagramSettings(diagram, ctx);
        // This is set after ApplyCommonDiagramSettings, because that method creates a new AxisX
        // and would otherwise discard this range.
        diagram.AxisX.WholeRange = new Range()
        {
            SideMarginsValue = 0,
            AutoSideMargins = true
        };

        foreach (var norrorelSerie in ctx.Series)
        {
            var serie = lineSeries2DFactory();

            // As in the bar chart, this true is replaced below by ctx.ShowSeriesPointLabels.
            serie.LabelsVisibility = true;
            serie.ArgumentScaleType = ConvertToDxScaleType(ctx.ArgumentScaleType);
            serie.ValueScaleType = ConvertToDxScaleType(ctx.ValueScaleType);
            if (!string.IsNullOrEmpty(norrorelSerie.LabelTextPattern))
            {
                serie.Label = new SeriesLabel { TextPattern = norrorelSerie.LabelTextPattern };
            }

            if (!string.IsNullOrEmpty(norrorelSerie.CrossHairLabelPattern))
            {
                serie.CrosshairLabelPattern = norrorelSerie.CrossHairLabelPattern;
            }

            serie.DisplayName = norrorelSerie.Label;

            serie.LabelsVisibility = ctx.ShowSeriesPointLabels;

            // Every line series is drawn with a LineStyle of 4, whatever the context says.
            serie.LineStyle = new LineStyle(4);
            // The brush is set before the points are mapped.
            serie.Brush = GetBrush(norrorelSerie);
            
            MapNorrorelChartPointsToserie(norrorelSerie, serie);

            diagram.Series.Add(serie);
        }

        chart.Diagram = diagram;
        CreateTitle(chart, ctx);
        CreateLegend(chart, ctx);
    }

    private static SolidColorBrush GetBrush(NorrorelChartSerie norrorelSerie)
    {
        // When the colour extension yields null, the series gets a transparent brush instead of
        // being left without one.
        return norrorelSerie.Color.ToSolidColorBrush() ?? new SolidColorBrush(Colors.Transparent);
    }
}
