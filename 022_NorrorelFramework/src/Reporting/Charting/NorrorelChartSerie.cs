using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Reporting.Charting
{
    /// <summary>
    /// One point of a serie: its argument (category, number or date) and its value.
    /// </summary>
    public class NorrorelChartPoint
    {
        public NorrorelChartPoint(object argument, double value)
        {
            Argument = argument;
            Value = value;
        }

        public object Argument { get; }
        public double Value { get; }
    }

    /// <summary>
    /// A named, coloured list of points; each With method sets a value and returns the same
    /// instance for chaining.
    /// </summary>
    public class NorrorelChartSerie : List<NorrorelChartPoint>
    {
        public NorrorelChartSerie(string label)
        {
            Label = label;
        }

        public NorrorelChartSerie(NorrorelTranslateToken label) : this((string)label)
        {
        }

        public string Label { get; }
        public NorrorelColor Color { get; private set; }
        public string LabelTextPattern { get; private set; }
        public string CrossHairLabelPattern { get; private set; }

        public NorrorelChartSerie WithColor(NorrorelColor color)
        {
            Color = color;
            return this;
        }

        public NorrorelChartSerie WithNumericLabelPatternFromNumberOfDecimals(int numberOfDecimals)
        {
            LabelTextPattern = NorrorelChartTextPatternHelper.GetTextPatternForNumericParameter(numberOfDecimals);
            CrossHairLabelPattern = "{A}: " + LabelTextPattern;
            return this;
        }
    }

    /// <summary>
    /// Legend of a chart; its items are listed apart from the series.
    /// </summary>
    public class NorrorelChartLegend : List<NorrorelChartLegendItem>
    {
        public NorrorelChartLegend(NorrorelTranslateToken label)
        {
            Label = label;
        }

        public string Label { get; }
        public bool BelowChart { get; set; }
    }

    public class NorrorelChartLegendItem
    {
        public NorrorelChartLegendItem(string label, NorrorelColor color)
        {
            Label = label;
            Color = color;
        }

        public NorrorelChartLegendItem(NorrorelTranslateToken label, NorrorelColor color) : this((string)label, color)
        {
        }

        public string Label { get; }
        public NorrorelColor Color { get; }
    }

    public static class NorrorelChartTextPatternHelper
    {
        /// <summary>
        /// Value pattern with the given number of decimals, e.g. 2 gives "{V:F2}".
        /// </summary>
        public static string GetTextPatternForNumericParameter(int numberOfDecimals)
        {
            return "{V:F" + Math.Max(0, numberOfDecimals) + "}";
        }
    }
}
