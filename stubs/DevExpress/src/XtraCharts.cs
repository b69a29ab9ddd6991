// Stand-in for DevExpress.XtraCharts (series, points, views, XY diagram, legend, titles): holds what the project sets; it draws nothing.
using System.Collections.ObjectModel;
using System.Drawing;
using DevExpress.Drawing;
using DevExpress.Utils;

namespace DevExpress.XtraCharts
{
    public enum ViewType
    {
        Bar,
        Line,
        Spline,
        Pie
    }

    public enum ScaleType
    {
        Auto,
        Qualitative,
        Numerical,
        DateTime,
        TimeInterval
    }

    public enum LegendAlignmentHorizontal
    {
        LeftOutside,
        Left,
        Center,
        Right,
        RightOutside
    }

    public enum LegendAlignmentVertical
    {
        TopOutside,
        Top,
        Center,
        Bottom,
        BottomOutside
    }

    public class Legend
    {
        public LegendAlignmentHorizontal AlignmentHorizontal { get; set; } = LegendAlignmentHorizontal.RightOutside;
        public LegendAlignmentVertical AlignmentVertical { get; set; } = LegendAlignmentVertical.Top;
        public DXFont Font { get; set; }
    }

    public class ChartTitle
    {
        public string Text { get; set; }
        public DXFont Font { get; set; }
    }

    public class ChartTitleCollection : Collection<ChartTitle>
    {
    }

    public class SeriesLabel
    {
        public string TextPattern { get; set; }
        public DXFont Font { get; set; }
    }

    public class SeriesViewBase
    {
        public Color Color { get; set; }
    }

    public class BarSeriesView : SeriesViewBase
    {
        public double BarWidth { get; set; } = 0.6;
    }

    public class LineSeriesView : SeriesViewBase
    {
        public DefaultBoolean MarkerVisibility { get; set; } = DefaultBoolean.Default;
    }

    public class SplineSeriesView : LineSeriesView
    {
    }

    public class PieSeriesView : SeriesViewBase
    {
    }

    public class SeriesPoint
    {
        public SeriesPoint(object argument)
        {
            Argument = argument;
        }

        public SeriesPoint(object argument, params double[] values) : this(argument)
        {
            Values = values;
        }

        public object Argument { get; }
        public double[] Values { get; set; } = [];
    }

    public class SeriesPointCollection : Collection<SeriesPoint>
    {
    }

    public class Series
    {
        public Series(string name, ViewType viewType)
        {
            Name = name;
            View = viewType switch
            {
                ViewType.Bar => new BarSeriesView(),
                ViewType.Spline => new SplineSeriesView(),
                ViewType.Pie => new PieSeriesView(),
                _ => new LineSeriesView()
            };
        }

        public string Name { get; set; }
        public SeriesViewBase View { get; }
        public SeriesPointCollection Points { get; } = [];
        public SeriesLabel Label { get; } = new();
        public DefaultBoolean LabelsVisibility { get; set; } = DefaultBoolean.Default;
        public bool ShowInLegend { get; set; } = true;
        public ScaleType ArgumentScaleType { get; set; } = ScaleType.Auto;
        public ScaleType ValueScaleType { get; set; } = ScaleType.Numerical;
    }

    public class SeriesCollection : Collection<Series>
    {
        public event EventHandler<Series> SeriesAdded;

        protected override void InsertItem(int index, Series item)
        {
            base.InsertItem(index, item);
            SeriesAdded?.Invoke(this, item);
        }
    }

    public class Diagram
    {
    }

    /// <summary>An axis range; until set it spans 0 to 0.</summary>
    public class AxisRange
    {
        public object MinValue { get; private set; } = 0.0;
        public object MaxValue { get; private set; } = 0.0;
        public double SideMarginsValue { get; set; }

        public void SetMinMaxValues(object minValue, object maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }

    public class AxisTitle
    {
        public string Text { get; set; }
        public DXFont Font { get; set; }
        public DefaultBoolean Visibility { get; set; } = DefaultBoolean.Default;
    }

    public class AxisLabel
    {
        public string TextPattern { get; set; }
        public DXFont Font { get; set; }
    }

    public class ConstantLineTitle
    {
        public bool Visible { get; set; } = true;
        public Color TextColor { get; set; }
        public DXFont Font { get; set; }
    }

    public class ConstantLine
    {
        public ConstantLine(string name, object axisValue)
        {
            Name = name;
            AxisValue = axisValue;
        }

        public string Name { get; set; }
        public object AxisValue { get; set; }
        public Color Color { get; set; }
        public string LegendText { get; set; }
        public bool ShowInLegend { get; set; } = true;
        public ConstantLineTitle Title { get; } = new();
    }

    public class ConstantLineCollection : Collection<ConstantLine>
    {
    }

    public class Axis
    {
        public AxisRange VisualRange { get; } = new();
        public AxisRange WholeRange { get; } = new();
        public AxisTitle Title { get; } = new();
        public AxisLabel Label { get; } = new();
        public ConstantLineCollection ConstantLines { get; } = [];
        public bool Interlaced { get; set; }
        public Color InterlacedColor { get; set; }
    }

    public class XYDiagram : Diagram
    {
        public Axis AxisX { get; } = new();
        public Axis AxisY { get; } = new();
    }
}
