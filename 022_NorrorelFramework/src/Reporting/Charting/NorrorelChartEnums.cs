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
        SemiRoundedRectanglePie3D,
        #endregion
        BorderlessFlatPie2DModel = BorderlessFlatPie2D,
        BorderlessGradientBar2DModel = BorderlessGradientBar2D,
        BorderlessSimpleBar2DModel = BorderlessSimpleBar2D,
        BoxBar3DModel = BoxBar3D,
        CirclePie3DModel = CirclePie3D,
        ConeBar3DModel = ConeBar3D,
        CupidPie2DModel = CupidPie2D,
        CustomBar2DModel = CustomBar2D,
        CustomBar3DModel = CustomBar3D,
        CustomPie2DModel = CustomPie2D,
        CustomPie3DModel = CustomPie3D,
        CylinderBar3DModel = CylinderBar3D,
        FlatBar2DModel = FlatBar2D,
        FlatGlassBar2DModel = FlatGlassBar2D,
        FlatPie2DModel = FlatPie2D,
        GlarePie2DModel = GlarePie2D,
        GlassCylinderBar2DModel = GlassCylinderBar2D,
        GlassPie2DModel = GlassPie2D,
        GlossyPie2DModel = GlossyPie2D,
        GradientBar2DModel = GradientBar2D,
        HexagonBar3DModel = HexagonBar3D,
        HexagonPie3DModel = HexagonPie3D,
        OutsetBar2DModel = OutsetBar2D,
        PentagonPie3DModel = PentagonPie3D,
        PyramidBar3DModel = PyramidBar3D,
        Quasi3DBar2DModel = Quasi3DBar2D,
        RectanglePie3DModel = RectanglePie3D,
        RoundedRectanglePie3DModel = RoundedRectanglePie3D,
        SemiCirclePie3DModel = SemiCirclePie3D,
        SemiHexagonPie3DModel = SemiHexagonPie3D,
        SemiPentagonPie3DModel = SemiPentagonPie3D,
        SemiRectanglePie3DModel = SemiRectanglePie3D,
        SemiRoundedRectanglePie3DModel = SemiRoundedRectanglePie3D,
        SimpleBar2DModel = SimpleBar2D,
        SimplePie2DModel = SimplePie2D,
        SteelColumnBar2DModel = SteelColumnBar2D,
        TransparentBar2DModel = TransparentBar2D,
        // More names the callers use for the members above.
        Undefined = None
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
        Spline,
        Bar2D = HorizontalBar,
        Column2D = VerticalBar,
        Bar3D = HorizontalBar3D,
        Column3D = VerticalBar3D,
        Pie2D = Pie,
        Donut2D = Donut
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
        Auto,                // Sample data after strings, try and parse as either int, decimal or datetime, if unsucceful fallback to string
        TimeInterval = TimeSpan,
        // More names the callers use for the members above.
        Categorical = Qualitative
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
        DateTime,
        String = Text,
        Double = Numeric
    }
}
