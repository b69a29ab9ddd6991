// Stand-in for DevExpress.XtraGauges (dashboard gauge, arc scale, ranges, shaders): holds what the project sets; it draws nothing.
using System.Collections.ObjectModel;
using System.Drawing;

namespace DevExpress.XtraGauges.Core.Customization
{
    public enum DashboardGaugeType
    {
        Circular,
        Linear
    }

    public enum DashboardGaugeStyle
    {
        Full,
        Half,
        ThreeFourth
    }
}

namespace DevExpress.XtraGauges.Core.Drawing
{
    public class BrushObject
    {
    }

    public class SolidBrushObject : BrushObject
    {
        public SolidBrushObject(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class StyleShader
    {
        public Color StyleColor1 { get; set; }
        public Color StyleColor2 { get; set; }
    }
}

namespace DevExpress.XtraGauges.Core.Model
{
    using DevExpress.XtraGauges.Core.Drawing;

    public interface IGauge
    {
    }

    public class GaugeElement
    {
    }

    public class RangeAppearance
    {
        public BrushObject ContentBrush { get; set; }
    }

    public class ArcScaleRange
    {
        public float StartValue { get; set; }
        public float EndValue { get; set; }
        public float StartThickness { get; set; }
        public float EndThickness { get; set; }
        public float ShapeOffset { get; set; }
        public RangeAppearance AppearanceRange { get; } = new();
    }

    public class ArcScale : GaugeElement
    {
        private int _updating;

        public Collection<ArcScaleRange> Ranges { get; } = [];
        public bool IsUpdateLocked => _updating > 0;
        public void BeginUpdate() => _updating++;
        public void EndUpdate() => _updating--;
    }

    public class ArcScaleMarker : GaugeElement
    {
        public StyleShader Shader { get; set; }
    }

    /// <summary>A circular dashboard gauge: an arc scale and its target marker.</summary>
    public class DashboardGauge : IGauge
    {
        public Collection<GaugeElement> Elements { get; } = [new ArcScale(), new ArcScaleMarker()];
    }
}
