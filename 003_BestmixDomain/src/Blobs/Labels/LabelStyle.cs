/*
 * Plain, mutable holder for the font, size, colors, text decoration and alignment of a piece of
 * label text.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.Blobs.Labels
{
    public class LabelStyle
    {
        /// <summary>
        /// Omitted back color and alignment become Transparent and Left, so both are non-null after
        /// construction.
        /// </summary>
        public LabelStyle(NorrorelFont font, int fontSize, NorrorelColor fontColor, NorrorelColor backColor = null, bool isBold = false,
            bool isUnderline = false, bool isItalic = false, NorrorelAlignment alignment = null)
        {
            Font = font;
            FontSize = fontSize;
            FontColor = fontColor;
            Alignment = alignment ?? NorrorelAlignment.Left;
            BackColor = backColor ?? NorrorelColor.Transparent;
            IsBold = isBold;
            IsUnderline = isUnderline;
            IsItalic = isItalic;
        }

        public NorrorelFont Font { get; set; }

        public int FontSize { get; set; }

        public NorrorelColor FontColor { get; set; }

        public NorrorelColor BackColor { get; set; }

        public bool IsBold { get; set; }

        public bool IsUnderline { get; set; }

        public bool IsItalic { get; set; }

        /// <summary>
        /// Builds a new instance on each access, so changing one caller's copy does not change the
        /// default others get: Roboto 10 in DarkGray, transparent background, left aligned, no
        /// bold, underline or italic.
        /// </summary>
        public static LabelStyle DefaultStyle => new LabelStyle(
            new NorrorelFont("Roboto"), 
            10,NorrorelColor.FromHexValueOrName("DarkGray"),
            null,false, false, false);
        public NorrorelAlignment Alignment { get; set; }
    }
}
