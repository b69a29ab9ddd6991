/*
 * An immutable set of background, foreground, icon and opacity for grid formatting. The shorter
 * constructors chain to the full one and fill defaults for the parts they omit.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class NorrorelGridFormat : INorrorelGridFormat
    {
        private readonly NorrorelColor _background;
        private readonly NorrorelColor _foreground;
        private readonly NorrorelImage _icon;
        private readonly double _opacity;

        public NorrorelGridFormat(NorrorelColor background, NorrorelColor foreground, NorrorelImage icon, double opacity = 1d)
        {
            _background = background;
            _opacity = opacity;
            _foreground = foreground;
            _icon = icon;
        }

        /// <summary>
        /// Background-only format with normal text colour, no icon, and the given opacity (1 by
        /// default).
        /// </summary>
        public NorrorelGridFormat(NorrorelColor background, double opacity = 1d) : this(background, NorrorelColor.NormalText, NorrorelImage.None, opacity)
        {
        }

        /// <summary>
        /// Icon-only format with a transparent background, normal text colour and full opacity.
        /// </summary>
        public NorrorelGridFormat(NorrorelImage icon) : this(NorrorelColor.Transparent, NorrorelColor.NormalText, icon, 1d)
        {
        }

        public NorrorelColor Background => _background;

        public NorrorelColor Foreground => _foreground;

        public NorrorelImage Icon => _icon;

        public double Opacity => _opacity;

        /// <summary>
        /// Shared presets with an error background at 0.2 opacity, differing only in whether the
        /// Cancel icon is shown.
        /// </summary>
        public static NorrorelGridFormat ErrorWithIcon { get; } = new NorrorelGridFormat(NorrorelColor.Error, NorrorelColor.NormalText, NorrorelImage.Cancel, 0.2);

        public static NorrorelGridFormat ErrorWithoutIcon { get; } = new NorrorelGridFormat(NorrorelColor.Error, NorrorelColor.NormalText, NorrorelImage.None, 0.2);
    }
}
