namespace Norrorel.Framework.Reporting.Charting
{
    /// <summary>
    /// None is 0, and every later value is numbered by its position. Inserting or reordering
    /// members shifts the numbers of all that follow, which breaks any stored chart settings.
    /// </summary>
    public enum NorrorelChartModel
    {
        None = 0,

        #region 3D Bar Chart Model
        BoxBar3D,
        ConeBar3D,
        CustomBar3D,
        CylinderBar3D,
        HexagonBar3D,
        PyramidBar3D,
        #endregion

        #region 2D Bar Chart Model
        BorderlessGradientBar2D,
        BorderlessSimpleBar2D,
        CustomBar2D,
        FlatBar2D,
        FlatGlassBar2D,
        GlassCylinderBar2D,
        GradientBar2D,
        OutsetBar2D,
        Quasi3DBar2D,
        SimpleBar2D,
        SteelColumnBar2D,
        TransparentBar2D,
        #endregion

        #region 2D Pie Chart Model
        BorderlessFlatPie2D,
        CupidPie2D,
        CustomPie2D,
        FlatPie2D,
        GlarePie2D,
        GlassPie2D,
        GlossyPie2D,
        SimplePie2D,
        #endregion

        #region 3D Pie Chart Model
        CirclePie3D,
        CustomPie3D,
        HexagonPie3D,
        PentagonPie3D,
        RectanglePie3D,
        RoundedRectanglePie3D,
        SemiCirclePie3D,
        SemiHexagonPie3D,
        SemiPentagonPie3D,
        SemiRectanglePie3D,
        SemiRoundedRectanglePie3D
        #endregion
    }

    /// <summary>
    /// These are the charts that Infragistics support + a few more.
    /// </summary>
    public enum NorrorelChartType
    {
        /// <summary>
        /// The values are numbered by declaration order, so stored values depend on that order.
        /// </summary>
        Pie,
        Pie3D,
        Donut,
        Donut3D,
        HorizontalBar,
        HorizontalBar3D,
        VerticalBar,
        VerticalBar3D,
        Line,
        Funnel,
        Spline
    }

    /// <summary>
    /// Specific forms of IntFieldInterval, where the interval determines how the scale is created within the chart.
    /// </summary>
    public enum NorrorelScaleType
    {
        /// <summary>
        /// The numbers of these values follow their order, so new values go at the end.
        /// </summary>
        Qualitative,        // It has no inherent order or structure - not so useful
        Numerical,          // Probably the most useful one (qty,cost,etc)
        DateTime,           // Second most useful
        TimeSpan,           // TimeSpan like hh:mm:ss
        Auto                // Sample data after strings, try and parse as either int, decimal or datetime, if unsucceful fallback to string
    }

    /// <summary>
    /// Override the display type of the axis labels
    /// </summary>
    public enum AxisLabelDisplayType
    {
        // Corresponds to NumericCategoryDisplayMode.Value
        Text,
        // Corresponds to NumericCategoryDisplayMode.Item
        Numeric,
        // Corresponds to CategoryDateTimeDisplayMode.AutoCustom
        DateTime
    }
}
