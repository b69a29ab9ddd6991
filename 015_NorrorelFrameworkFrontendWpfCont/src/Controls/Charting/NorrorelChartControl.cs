/*
 * Turns a chart description into a configured DevExpress chart. Assigning ChartContext fires a
 * property-changed callback, which creates a NorrorelChartControlBuilder, picks a build method
 * from the context's Type and lets that method configure this control. Each new assignment
 * rebuilds the chart through a new builder.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Reporting.Charting;
using DevExpress.Xpf.Charts;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Charting;

public class NorrorelChartControl : ChartControl
{
    public NorrorelChartControl() { }

    /// <summary>
    /// The default is null and ChartContextChanged is the callback, so the chart is built only when
    /// a context object is assigned, including through a binding.
    /// </summary>
    public static readonly DependencyProperty ChartContextProperty = DependencyProperty.Register(nameof(ChartContext), typeof(NorrorelChartContext), typeof(NorrorelChartControl), new PropertyMetadata(null, ChartContextChanged));

    public NorrorelChartContext ChartContext
    {
        get { return (NorrorelChartContext)GetValue(ChartContextProperty); }
        set { SetValue(ChartContextProperty, value); }
    }

    private static void ChartContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var ctrl = (NorrorelChartControl)d;
        // Build the chart control based on the chart context
        var builder = new NorrorelChartControlBuilder();
        // A null value, such as a cleared binding, returns here and leaves the chart as it was.
        if (e.NewValue is not NorrorelChartContext context) return;

        // Paired types share one builder method and differ only in the argument: Bar2D passes true
        // and Column2D false, Pie2D passes 0 and Donut2D 60.
        switch (context.Type)
        {
            case NorrorelChartType.Bar2D:
                builder.BuildBar2DChart(ctrl, context, true);
                break;
            case NorrorelChartType.Column2D:
                builder.BuildBar2DChart(ctrl, context, false);
                break;
            case NorrorelChartType.Bar3D:
                builder.BuildBar3DChart(ctrl, context, true);
                break;
            case NorrorelChartType.Column3D:
                builder.BuildBar3DChart(ctrl, context, false);
                break;
            case NorrorelChartType.Pie2D:
                builder.BuildPie2DChart(ctrl, context, 0);
                break;
            case NorrorelChartType.Donut2D:
                builder.BuildPie2DChart(ctrl, context, 60);
                break;
            case NorrorelChartType.Funnel:
                builder.BuildFunnelChart(ctrl, context);
                break;
            case NorrorelChartType.Line:
                builder.BuildLineChart(ctrl, context);
                break;
            case NorrorelChartType.Spline:
                builder.BuildSplineChart(ctrl, context);
                break;
            default:
                // Any other enum value throws instead of leaving the chart unbuilt.
                throw new NorrorelException(NorrorelExceptionCode.WpfFramework, $"Invalid charttype '{context.Type}'");
        }
    }
}
