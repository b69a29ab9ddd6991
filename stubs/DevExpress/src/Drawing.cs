// Stand-in for DevExpress.Drawing (DXFont, DXFontStyle, DXStringTrimming, the drawing-engine setting): only the members the project calls.
using System.Drawing;

namespace DevExpress.Drawing
{
    [Flags]
    public enum DXFontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8
    }

    public enum DXStringTrimming
    {
        None,
        Character,
        Word,
        EllipsisCharacter,
        EllipsisWord,
        EllipsisPath
    }

    public enum DrawingEngine
    {
        Default,
        Gdi,
        Skia
    }

    public static class Settings
    {
        public static DrawingEngine DrawingEngine { get; set; }
    }

    /// <summary>A font by name, size in points and style.</summary>
    public class DXFont
    {
        public DXFont(string name, float size) : this(name, size, DXFontStyle.Regular)
        {
        }

        public DXFont(string name, float size, DXFontStyle style)
        {
            Name = name;
            Size = size;
            Style = style;
        }

        public string Name { get; }
        public float Size { get; }
        public DXFontStyle Style { get; }
        public bool Bold => Style.HasFlag(DXFontStyle.Bold);
        public bool Italic => Style.HasFlag(DXFontStyle.Italic);
        public bool Underline => Style.HasFlag(DXFontStyle.Underline);
        public bool Strikeout => Style.HasFlag(DXFontStyle.Strikeout);

        public static implicit operator DXFont(Font font) =>
            font == null ? null : new DXFont(font.Name, font.SizeInPoints, (DXFontStyle)(int)font.Style);

        public static implicit operator Font(DXFont font) =>
            font == null ? null : new Font(font.Name, font.Size, (FontStyle)(int)font.Style);

        public override string ToString() => $"{Name}, {Size}pt, {Style}";
    }
}
