/*
 * Defines four shared tab-style presets as static NorrorelTabStyle instances: application tabs,
 * entity tabs, floating sub-tabs and rounded sub-tabs. Each preset sets only the properties it
 * needs and tags itself with an AutomationIdTabLevel; anything left unset keeps NorrorelTabStyle's
 * defaults. The fields are static and not readonly, so all users share one instance, and a change
 * made through one reference shows up everywhere.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Helpers;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class BestmixTabStyles
{
    /// <summary>
    /// The class holds no instance state, so an instance gives access to nothing beyond the static
    /// fields.
    /// </summary>
    public BestmixTabStyles() { }

    /// <summary>
    /// Normal and hover share the same background and text colours and are both bold, so hovering
    /// looks like the normal state; only selection changes the colours.
    /// </summary>
    public static NorrorelTabStyle ApplicationTopLevel = new()
    {
        BorderCornerRadius = 10,
        BorderMarginRightSize = 5,
        TabItemHeight = 20,
        TabItemWidth = 100,
        SelectedTabMinWidth = 150,
        FirstTabIndentWidth = 0.8,
        TextSize = 13,
        AllowBoundingBox = true,
        IsTabVariableWidth = true,
        IsTextCenter = true,
        IsTextBoldNormal = true,
        IsTextBoldSelected = true,
        IsTextBoldHover = true,
        BorderColor = NorrorelColor.FromHexValueOrName("#FFACACAC"),
        BackgroundColorNormal = NorrorelColor.FromHexValueOrName("#797979"),
        BackgroundColorHover = NorrorelColor.FromHexValueOrName("#797979"),
        BackgroundColorSelected = NorrorelColor.FromHexValueOrName("#FFFFFFFF"),
        TextColorNormal = NorrorelColor.FromHexValueOrName("#FFFFFFFF"),
        TextColorHover = NorrorelColor.FromHexValueOrName("#FFFFFFFF"),
        TextColorSelected = NorrorelColor.FromHexValueOrName("#333333"),
        TabLevel = AutomationIdTabLevel.ApplicationLevel
    };

    /// <summary>
    /// This is the only preset that enables closing, moving, dragging, a spinner and an image. Its
    /// hover and selected text share one colour.
    /// </summary>
    public static NorrorelTabStyle EntityTopLevel = new()
    {
        BorderThickness = 1,
        BorderCornerRadius = 7,
        TabItemHeight = 16,
        TabItemWidth = 300,
        SelectedTabMinWidth = 150,
        FirstTabIndentWidth = 0,
        TextSize = 13,
        AllowClose = true,
        AllowMove = true,
        AllowSpinner = true,
        AllowImage = true,
        AllowBoundingBox = true,
        IsTabDraggable = true,
        BorderColor = NorrorelColor.FromHexValueOrName("#FFACACAC"),
        BackgroundColorNormal = NorrorelColor.FromHexValueOrName("#FFF5F5F5").WithOpacity(0.9),
        BackgroundColorSelected = NorrorelColor.FromHexValueOrName("#FFFFFFFF"),
        BackgroundColorHover = NorrorelColor.FromHexValueOrName("#FFF0FFFF").WithOpacity(0.4),
        TextColorNormal = NorrorelColor.FromHexValueOrName("#FF000000"),
        TextColorSelected = NorrorelColor.FromHexValueOrName("#ff16579e"),
        TextColorHover = NorrorelColor.FromHexValueOrName("#ff16579e"),
        TabLevel = AutomationIdTabLevel.EntityLevel
    };

    /// <summary>
    /// The border and all backgrounds are transparent, so selected and hovered tabs differ from
    /// normal ones only by text colour and underline. It is the only preset tagged
    /// SubSubEntityLevel, and it sets no border thickness or corner radius.
    /// </summary>
    public static NorrorelTabStyle EntityFloatingSubLevel = new()
    {
        MarginTopSize = 0,
        MarginBottomSize = 0,
        TabItemHeight = 17,
        TabItemWidth = 150,
        SelectedTabMinWidth = 150,
        TextSize = 13,
	    TextUnderlineOffset = 4,
	    TextUnderlineThickness = 2,
	    IsTabVariableWidth = true,
	    IsTextBoldNormal = true,
	    IsTextBoldSelected = true,
	    IsTextBoldHover = true,
	    IsTextUnderlinedSelected = true,
	    IsTextUnderlinedHover = true,
        BorderColor = NorrorelColor.Transparent,
        BackgroundColorSelected = NorrorelColor.Transparent,
        BackgroundColorHover = NorrorelColor.Transparent,
        BackgroundColorNormal = NorrorelColor.Transparent,
        TextColorNormal = NorrorelColor.FromHexValueOrName("#FF000000"),
        TextColorSelected = NorrorelColor.FromHexValueOrName("#ff16579e"),
        TextColorHover = NorrorelColor.FromHexValueOrName("#ff16579e"),
        TabLevel = AutomationIdTabLevel.SubSubEntityLevel
    };
    /// <summary>
    /// Uses the same border, background and text colours as EntityTopLevel, but has variable width
    /// and no close, move, drag, spinner or image support.
    /// </summary>
    public static NorrorelTabStyle EntityRoundedSubLevelWithoutImage = new()
    {
        BorderThickness = 1,
        BorderCornerRadius = 7,
        TabItemHeight = 15,
        TabItemWidth = 250,
        SelectedTabMinWidth = 150,
        TextSize = 13,
        TextUnderlineOffset = 4,
        TextUnderlineThickness = 2,
        AllowBoundingBox = true,
        IsTabVariableWidth = true,
        BorderColor = NorrorelColor.FromHexValueOrName("#FFACACAC"),
        BackgroundColorNormal = NorrorelColor.FromHexValueOrName("#FFF5F5F5").WithOpacity(0.9),
        BackgroundColorSelected = NorrorelColor.FromHexValueOrName("#FFFFFFFF"),
        BackgroundColorHover = NorrorelColor.FromHexValueOrName("#FFF0FFFF").WithOpacity(0.4),
        TextColorNormal = NorrorelColor.FromHexValueOrName("#FF000000"),
        TextColorSelected = NorrorelColor.FromHexValueOrName("#ff16579e"),
        TextColorHover = NorrorelColor.FromHexValueOrName("#ff16579e"),
        TabLevel = AutomationIdTabLevel.SubEntityLevel
    };
}
