/*
 * Describes a coloured mark on a grid scrollbar with alignment and size; by default it is
 * right-aligned, width 8 and height 1.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class NorrorelGridScrollbarDecoration
    {
        public enum Alignment : int
        {
            Left,
            Center,
            Right,
            Full,
            /// <summary>
            /// The vertical names alias the horizontal ones: Bottom equals Left (0), Middle equals
            /// Center (1) and Top equals Right (2). Full (3) has no alias.
            /// </summary>
            Bottom = Left,
            Middle = Center,
            Top = Right
        }

        public NorrorelGridScrollbarDecoration(NorrorelColor color, Alignment align = Alignment.Right, int width = 8, int height = 1)
        {
            Align = align;
            Height = height;
            Width = width;
            NorrorelColor = color;
        }

        public NorrorelColor NorrorelColor { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public Alignment Align { get; set; }
    }
}
