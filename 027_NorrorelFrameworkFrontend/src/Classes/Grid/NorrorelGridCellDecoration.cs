/*
 * Holds the visual state of one grid cell: background and text colours, border and corner-triangle
 * colours, icons with tooltips, row error tokens, an optional text style and a postfix. Every
 * other constructor chains to the parameterless one, which sets the defaults, and then overrides
 * some of them. IsEmpty tests for those same defaults. The fluent With methods change this
 * instance and return it so calls can be chained.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using System.Collections.Generic;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class NorrorelGridCellDecoration
    {
        public NorrorelGridCellDecoration()
        {
            // None, NormalText and Transparent here are the baseline IsEmpty compares against, so
            // changing a default here means changing IsEmpty to match.
            BackgroundColor = NorrorelColor.None;
            RowErrors = new List<NorrorelTranslateToken>();
            Icons = new List<NorrorelGridIcon>();
            TextColor = NorrorelColor.NormalText;
            BorderColor = NorrorelColor.Transparent;
            TriangleColor = NorrorelColor.Transparent;
            TriangleTooltip = NorrorelTranslateToken.Empty;
            // BackgroundOpacity starts fully opaque, while BorderOpacity is left at the double
            // default of 0.
            BackgroundOpacity = 1;
        }
        public NorrorelGridCellDecoration(NorrorelColor backColor) : this()
        {
            BackgroundColor = backColor;
        }
        public NorrorelGridCellDecoration(NorrorelImage image, NorrorelTranslateToken token = null, bool isRowError = false) : this()
        {
            // The icon gets no menu items; the cast selects the NorrorelGridIcon constructor that
            // takes a menu list when null is passed.
            Icons.Add(new NorrorelGridIcon(image, token, (IList<NorrorelMenuItem>)null));
            // The same token serves as both the icon tooltip and the row error, so if the token is
            // left null and isRowError is true, a null entry goes into RowErrors.
            if (isRowError)
            {
                RowErrors.Add(token);
            }
        }
        public NorrorelGridCellDecoration(NorrorelImage image, INorrorelViewModel tooltip) : this()
        {
            Icons.Add(new NorrorelGridIcon(image, tooltip, (IList<NorrorelMenuItem>)null));
        }
        public NorrorelGridCellDecoration(NorrorelColor backColor, NorrorelImage image, NorrorelTranslateToken token = null, bool isRowError = false) : this()
        {
            BackgroundColor = backColor;
            Icons.Add(new NorrorelGridIcon(image, token, (IList<NorrorelMenuItem>)null));
            if (isRowError)
            {
                RowErrors.Add(token);
            }
        }
        public NorrorelGridCellDecoration(NorrorelColor backColor, NorrorelImage image, INorrorelViewModel tooltip) : this()
        {
            BackgroundColor = backColor;
            Icons.Add(new NorrorelGridIcon(image, tooltip, (IList<NorrorelMenuItem>)null));
        }
        /// <summary>
        /// Named form used by the screens: a background colour, a text (foreground) colour and an
        /// icon with its tooltip; whatever is left out keeps the default.
        /// </summary>
        public NorrorelGridCellDecoration(NorrorelColor backgroundColor = null, NorrorelColor foregroundColor = null, NorrorelImage icon = null, NorrorelTranslateToken toolTipToken = null) : this()
        {
            // Each argument overrides its default only when it is non-null, so passing null keeps
            // the default; a tooltip token given without an icon is dropped.
            if (backgroundColor != null)
            {
                BackgroundColor = backgroundColor;
            }
            if (foregroundColor != null)
            {
                TextColor = foregroundColor;
            }
            if (icon != null)
            {
                Icons.Add(new NorrorelGridIcon(icon, toolTipToken, (IList<NorrorelMenuItem>)null));
            }
        }
        public NorrorelColor BackgroundColor { get; set; }
        public double BackgroundOpacity { get; set; }
        public NorrorelColor TextColor { get; set; }
        public IList<NorrorelGridIcon> Icons { get; }
        public List<NorrorelTranslateToken> RowErrors { get; }
        public NorrorelColor BorderColor { get; set; }
        public NorrorelColor TriangleColor { get; set; }
        public NorrorelTranslateToken TriangleTooltip { get; set; }
        public double BorderOpacity { get; set; }
        /// <summary>
        /// Text style for the decorated cell; null when no decorator set one.
        /// </summary>
        public NorrorelTextStyle RichTextStyle { get; set; }

        /// <summary>
        /// Mutates this instance rather than copying it, so the change is seen by everything
        /// holding a reference to it.
        /// </summary>
        public NorrorelGridCellDecoration WithApplyRichTextStyle(NorrorelTextStyle textStyle)
        {
            RichTextStyle = textStyle;
            return this;
        }

        public NorrorelGridCellDecoration WithBackgroundColor(NorrorelColor backgroundColor)
        {
            BackgroundColor = backgroundColor;
            return this;
        }
        public bool IsEmpty
        {
            get
            {
                // Only the colours, the icon and error lists and the triangle tooltip are checked;
                // opacities, RichTextStyle and Postfix do not affect the result. A null list would
                // make the null-conditional count compare unequal to 0 and count as not empty, but
                // every constructor chains to the one that creates both lists.
                return BackgroundColor == NorrorelColor.None && TextColor == NorrorelColor.NormalText &&
                       Icons?.Count == 0 && RowErrors?.Count == 0 && BorderColor == NorrorelColor.Transparent &&
                       TriangleColor == NorrorelColor.Transparent && TriangleTooltip == NorrorelTranslateToken.Empty;
            }
        }

        public string Postfix { get; set; }
    }
}
