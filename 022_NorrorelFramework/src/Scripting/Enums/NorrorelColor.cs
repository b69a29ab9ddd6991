/*
 * Named UI colors whose Description attribute holds a hex color string, or an empty string for
 * many members; the regions group the members by the control that uses them.
 */
using System.ComponentModel;

namespace Norrorel.Framework.Scripting.Enums;

public enum NorrorelColor
{
    /// <summary>
    /// Members have no explicit values, so None is 0 and is the default; inserting a member
    /// anywhere but the end shifts the numbers of all later members.
    /// </summary>
    [Description("")]
    None,

    [Description("")]
    Transparent,

    [Description("")]
    LightGray,

    [Description("")]
    Red,

    [Description("")]
    NormalText,

    [Description("")]
    Error,

    /// <summary>
    /// Every member from None down to this one, and the members up to the grid region's end, has an
    /// empty description, so no hex value can be read from them.
    /// </summary>
    [Description("")]
    Warning,

    #region Misc Controls
    [Description("")]
    Textbox_Readonly_Background,
    #endregion

    #region Controls/NorrorelGrid
    [Description("")]
    Grid_AlternateRow,
    [Description("")]
    Grid_FocusedCell,
    [Description("")]
    Grid_AutoFilterFocus,
    [Description("")]
    Grid_DragDropHeaderAllowDrop,
    [Description("")]
    Grid_DragDropHeaderCannotDrop,
    [Description("")]
    Grid_RowBackground,
    #endregion

    #region Controls/TreeGridWithSearch
    /// <summary>
    /// Six-digit descriptions such as this one follow the #RRGGBB layout; the eight-digit
    /// descriptions below follow #AARRGGBB, with alpha first.
    /// </summary>
    [Description("#e5eaf2")]
    TreeGridColor_LevelHighlightEvenRow,
    [Description("#E7EAF3")]
    TreeGridColor_LevelHighlightAlternateRow,
    #endregion

    #region Controls/Wizard
    [Description("")]
    Wizard_UnavailableItem,
    [Description("")]
    Wizard_Highlight,
    [Description("")]
    Wizard_Shadow,
    #endregion

    #region Controls/NorrorelTile
    /// <summary>
    /// Tile_HighlightBorder has no alpha digits, while the next two tile borders both start with
    /// alpha FF, fully opaque.
    /// </summary>
    [Description("#2A689E")]
    Tile_HighlightBorder,

    [Description("#D4E3F3")]
    Tile_LightBorder,

    [Description("#FF1668A8")]
    Tile_DarkBorder,

    /// <summary>
    /// The alpha here is 19 hex, which is 25 of 255, or about 10 percent, so this background is
    /// mostly transparent.
    /// </summary>
    [Description("#19CCD7E2")]
    Tile_HighlightBackground,
    #endregion

    #region Controls/GroupBox
    /// <summary>
    /// Unlike its neighbours, this description is a name rather than a hex string.
    /// </summary>
    [Description("Edit_AuditItems_BorderColor")]
    Navigation_Header,
    [Description("#FF9ec4e5")]
    GroupBox_Header,
    [Description("#FF7C828A")]
    GroupBox_Header_Collapsed,
    #endregion

    #region DetailViewControl
    [Description("#FFE9E8E6")]
    AuditFooter_Background,
    [Description("#FFAAABAC")]
    AuditFooter_Border,

    [Description("#FFa7bfff")]
    LayoutPanel_Header,
    #endregion

    #region NorrorelTabItem, Controls/ContentControls/NorrorelTabFoldout.cs
    [Description("#FFE1EDF9")]
    NorrorelTabItem_Normal_HeaderBackground,
    [Description("#FF23568F")]
    NorrorelTabItem_Selected_HeaderBackground,
    [Description("#FFC2D8F2")]
    NorrorelTabItem_Hover_HeaderBackground,
    [Description("#FFD3E4F7")]
    NorrorelTabItem_Focused_HeaderBackground,

    [Description("#FF1F568F")]
    NorrorelTabItem_Alternative_HeaderForeground,
    [Description("#FF1E5591")]
    NorrorelTabItem_Hover_HeaderForeground,

    [Description("#FFE8EFF3")]
    NorrorelHeaderedContentControl_HeaderBackground,
    [Description("#FF5C9CC5")]
    ButtonBackgroundBlue,
    [Description("#FF797B7C")]
    DisabledReadOnlyText,
    #endregion

    #region Controls/Dashboard/NorrorelDashboardGrid.cs
    /// <summary>
    /// This color is opaque with alpha FF; the drop feedback colors below use six digits and so
    /// carry no alpha.
    /// </summary>
    [Description("#FFEDEDED")]
    DashboardBackground,
    // Desktop: Generic drag-and-drop feedback colors
    [Description("#E0F5E0")]        // Very light green
    DashboardValidDropBackground,
    [Description("#228B22")]        // Dark green
    DashboardValidDropBorder,
    [Description("#FFD0D0")]        // Very light red
    DashboardInvalidDropBackground,
    [Description("#B22222")]        // Firebrick red (dark red)
    DashboardInvalidDropBorder,

    /// <summary>
    /// This member and the next four members through DashboardSelectedTileBorder all share #AAAAAA,
    /// yet each is its own enum value, so a change to one leaves the others as they are.
    /// </summary>
    [Description("#AAAAAA")]
    DashboardDragPreviewBackground,

    [Description("#AAAAAA")]
    DashboardDragPreviewBorder,

    // Grid lines for desktop layout editing
    [Description("#AAAAAA")]
    DashboardGridLines,

    [Description("#AAAAAA")]
    DashboardTileBorder,

    [Description("#AAAAAA")]
    DashboardSelectedTileBorder,
    #endregion
}
