/*
 * Holds the settings for one chart: its series, chart type, model, legend, title, axis scales,
 * axis titles and labels, tick marks and point labels. Each With* and AddSerie method changes one
 * setting and returns the same instance, so calls can be chained after either constructor. The
 * type constructor first runs the parameterless one for the common defaults and then picks a model
 * from the chart type. The small classes below hold the custom axis labels that the context
 * carries for each axis.
 */
using System.Collections.ObjectModel;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Reporting.Charting
{
    

    public class NorrorelChartContext
    {
        /// <summary>
        /// The list is created once and only read through the getter, so series are added with
        /// AddSerie or straight onto this list.
        /// </summary>
        public List<NorrorelChartSerie> Series { get; } = new List<NorrorelChartSerie>();

        /// <summary>
        /// Defaults: arguments on a qualitative scale, values on a numerical scale, and point
        /// labels and both kinds of tick marks shown.
        /// </summary>
        public NorrorelChartContext()
        {
            ArgumentScaleType = NorrorelScaleType.Qualitative;
            ValueScaleType = NorrorelScaleType.Numerical;
            ShowSeriesPointLabels = true;
            ShowMajorTickMarks = true;
            ShowMinorTickMarks = true;
        }

        public NorrorelChartType Type { get; private set; }

        /// <summary>
        /// Each check below is separate. A type that matches none of them leaves Model at the
        /// enum's default value until WithModel sets it.
        /// </summary>
        public NorrorelChartContext(NorrorelChartType type) : this()
        {
            Type = type;
            // For example, VerticalBar gets FlatBar2D and VerticalBar3D gets BoxBar3D. Flat and 3D
            // pie and donut types are mapped the same way below.
            if (type == NorrorelChartType.HorizontalBar || type == NorrorelChartType.VerticalBar) Model = NorrorelChartModel.FlatBar2D;
            if (type == NorrorelChartType.HorizontalBar3D || type == NorrorelChartType.VerticalBar3D) Model = NorrorelChartModel.BoxBar3D;
            
            
            if (type == NorrorelChartType.Pie || type == NorrorelChartType.Donut) Model = NorrorelChartModel.FlatPie2D;
            if (type == NorrorelChartType.Pie3D || type == NorrorelChartType.Donut3D) Model = NorrorelChartModel.CirclePie3D;
        }

        public NorrorelChartLegend Legend { get; private set; }

        /// <summary>
        /// Like the other With methods, this replaces any earlier value, so the last call wins.
        /// </summary>
        public NorrorelChartContext WithLegend(NorrorelChartLegend legend)
        {
            Legend = legend;
            return this;
        }

        public NorrorelChartModel Model { get; private set; }

        public NorrorelChartContext WithModel(NorrorelChartModel model)
        {
            Model = model;
            return this;
        }

        public NorrorelTranslateToken Title { get; private set; }

        public NorrorelChartContext WithTitle(NorrorelTranslateToken title)
        {
            Title = title;
            return this;
        }

        public NorrorelChartContext AddSerie(NorrorelChartSerie serie)
        {
            Series.Add(serie);
            return this;
        }
        /// <summary>
        /// These have public setters as well as With methods, so a chain can be mixed with plain
        /// assignment.
        /// </summary>
        public NorrorelScaleType ArgumentScaleType { get; set; }
        public NorrorelScaleType ValueScaleType { get; set; }

        public NorrorelChartContext WithArgumentScaleType(NorrorelScaleType scaleType)
        {
            ArgumentScaleType = scaleType;
            return this;
        }

        public NorrorelChartContext WithValueScaleType(NorrorelScaleType scaleType)
        {
            ValueScaleType = scaleType;
            return this;
        }

        /// <summary>
        /// Null unless a caller assigns a collection; the context never fills them itself.
        /// </summary>
        public NorrorelAxisLabelCollection CustomXAxisLabels { get; set; }
        public NorrorelAxisLabelCollection CustomYAxisLabels { get; set; }

        public string XAxisTitle { get; set; }
        public string YAxisTitle { get; set; }

        public NorrorelChartContext WithXAxisTitle(NorrorelTranslateToken xAxisToken)
        {
            // The token is turned into a string here, when the method is called, while Title keeps
            // the token object itself.
            XAxisTitle = (string)xAxisToken;
            return this;
        }

        public NorrorelChartContext WithXAxisTitle(string xAxisTitle)
        {
            XAxisTitle = xAxisTitle;
            return this;
        }

        public NorrorelChartContext WithYAxisTitle(NorrorelTranslateToken yAxisToken)
        {
            YAxisTitle = (string)yAxisToken;
            return this;
        }

        public NorrorelChartContext WithYAxisTitle(string yAxisTitle)
        {
            YAxisTitle = yAxisTitle;
            return this;
        }

        public bool ShowMajorTickMarks { get; set; }
        public bool ShowMinorTickMarks { get; set; }

        public NorrorelChartContext WithShowMajorTickMarks(bool showMajorTickMarks)
        {
            ShowMajorTickMarks = showMajorTickMarks;
            return this;
        }

        public NorrorelChartContext WithShowMinorTickMarks(bool showMinorTickMarks)
        {
            ShowMinorTickMarks = showMinorTickMarks;
            return this;
        }

        public bool ShowSeriesPointLabels { get; set; }

        public NorrorelChartContext WithShowSeriesPointLabels(bool showSeriesPointLabels)
        {
            ShowSeriesPointLabels = showSeriesPointLabels;
            return this;
        }

        /// <summary>
        /// Has no default, so it stays null until WithTextPattern is called.
        /// </summary>
        public string TextPattern { get; private set; }

        public NorrorelChartContext WithTextPattern(string textPattern)
        {
            TextPattern = textPattern;
            return this;
        }
    }

    /// <summary>
    /// The display type is fixed when the collection is built and is shared by every label added to
    /// it.
    /// </summary>
    public class NorrorelAxisLabelCollection : Collection<NorrorelAxisLabel>
    {
        public AxisLabelDisplayType LabelDisplayType { get; }

        public NorrorelAxisLabelCollection(AxisLabelDisplayType labelDisplayType)
        {
            LabelDisplayType = labelDisplayType;
        }
    }

    /// <summary>
    /// Each constructor sets only one of the three value fields. The others keep their defaults:
    /// null for StringValue, 0 for DoubleValue and DateTime.MinValue for DateTimeValue.
    /// </summary>
    public class NorrorelAxisLabel
    {
        public NorrorelAxisLabel(string stringValue, string text)
        {
            StringValue = stringValue;
            Text = text;
        }

        public NorrorelAxisLabel(double doubleValue, string text)
        {
            DoubleValue = doubleValue;
            Text = text;
        }

        public NorrorelAxisLabel(DateTime dateTimeValue, string text)
        {
            DateTimeValue = dateTimeValue;
            Text = text;
        }

        public NorrorelAxisLabel()
        {
        }

        public string StringValue { get; set; }
        public double DoubleValue { get; set; }
        public DateTime DateTimeValue { get; set; }
        public string Text { get; set; }
    }


}
