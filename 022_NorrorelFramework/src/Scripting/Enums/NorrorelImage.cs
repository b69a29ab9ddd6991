/*
 * Image identifiers whose Description attribute is the same text, NorrorelImage, on every member,
 * so the description cannot tell members apart; only the member name or its numeric value can.
 */
using System.ComponentModel;

namespace Norrorel.Framework.Scripting.Enums;

public enum NorrorelImage
{
    /// <summary>
    /// No member has an explicit value, so LoginBackground is 0 and therefore
    /// default(NorrorelImage), ahead of NotSet at 1 and None at 10.
    /// </summary>
    [Description("NorrorelImage")]
    LoginBackground,

    [Description("NorrorelImage")]
    NotSet,

    [Description("NorrorelImage")]
    User,

    [Description("NorrorelImage")]
    SecurityRole,

    [Description("NorrorelImage")]
    Folder,

    [Description("NorrorelImage")]
    DataLanguage,

    [Description("NorrorelImage")]
    Import,

    [Description("NorrorelImage")]
    SpreadsheetDefinition,

    [Description("NorrorelImage")]
    Export,

    [Description("NorrorelImage")]
    LookupTable,

    /// <summary>
    /// None, at 10, is a separate value from NotSet, at 1, so a test for one does not match the
    /// other.
    /// </summary>
    [Description("NorrorelImage")]
    None,

    [Description("NorrorelImage")]
    BestmixLogo,

    [Description("NorrorelImage")]
    Broken,

    [Description("NorrorelImage")]
    CreateNew,

    [Description("NorrorelImage")]
    Checked,

    [Description("NorrorelImage")]
    Checkmark,

    [Description("NorrorelImage")]
    Circle_Red,

    [Description("NorrorelImage")]
    Circle_Green,

    [Description("NorrorelImage")]
    Circle_Yellow,

    [Description("NorrorelImage")]
    Circle_Orange_md,

    [Description("NorrorelImage")]
    Copy,

    [Description("NorrorelImage")]
    CopyToExisting,

    [Description("NorrorelImage")]
    Close,

    /// <summary>
    /// Empty is a third placeholder-like member, beside NotSet and None, with a value of its own.
    /// </summary>
    [Description("NorrorelImage")]
    Empty,

    [Description("NorrorelImage")]
    Error,

    [Description("NorrorelImage")]
    Excel,

    [Description("NorrorelImage")]
    ExitApplication,

    [Description("NorrorelImage")]
    Help,

    [Description("NorrorelImage")]
    Logoff,

    [Description("NorrorelImage")]
    Logon,

    [Description("NorrorelImage")]
    LoginAs,

    [Description("NorrorelImage")]
    LoginAs_White,

    [Description("NorrorelImage")]
    Information,

    [Description("NorrorelImage")]
    Padlock,

    /// <summary>
    /// The colored variants that follow each base name, such as MoveRight_Black, are distinct
    /// values and not flags combined with MoveRight.
    /// </summary>
    [Description("NorrorelImage")]
    MoveRight,

    [Description("NorrorelImage")]
    MoveRight_Black,

    [Description("NorrorelImage")]
    MoveRight_Blue,

    [Description("NorrorelImage")]
    MoveRight_Gray,

    [Description("NorrorelImage")]
    MoveRight_White,

    [Description("NorrorelImage")]
    MoveLeft,

    [Description("NorrorelImage")]
    MoveLeft_Black,

    [Description("NorrorelImage")]
    MoveLeft_Blue,

    [Description("NorrorelImage")]
    MoveLeft_Gray,

    [Description("NorrorelImage")]
    MoveLeft_White,

    [Description("NorrorelImage")]
    MoveDown,

    [Description("NorrorelImage")]
    MoveUp,

    [Description("NorrorelImage")]
    NoPermission,

    [Description("NorrorelImage")]
    NoResults,

    [Description("NorrorelImage")]
    Warning,

    /// <summary>
    /// Warning and WarningColor are adjacent but separate members, so each is chosen on its own.
    /// </summary>
    [Description("NorrorelImage")]
    WarningColor,

    [Description("NorrorelImage")]
    Print,

    [Description("NorrorelImage")]
    PrintPreview,

    [Description("NorrorelImage")]
    ResetSettings,

    [Description("NorrorelImage")]
    ConnectionSucceeded,

    [Description("NorrorelImage")]
    ConnectionFailed,

    [Description("NorrorelImage")]
    Ok,

    [Description("NorrorelImage")]
    Cancel,

    [Description("NorrorelImage")]
    Search,

    [Description("NorrorelImage")]
    Refresh,

    [Description("NorrorelImage")]
    Edit,

    [Description("NorrorelImage")]
    Delete,

    [Description("NorrorelImage")]
    SaveAndClose,

    [Description("NorrorelImage")]
    SaveAndOpen,

    [Description("NorrorelImage")]
    Save,

    [Description("NorrorelImage")]
    SaveAs,

    [Description("NorrorelImage")]
    Sync,

    [Description("NorrorelImage")]
    Unchecked,

    [Description("NorrorelImage")]
    General,

    [Description("NorrorelImage")]
    PermissionList,

    [Description("NorrorelImage")]
    PermissionCreate,

    [Description("NorrorelImage")]
    NoRights,

    [Description("NorrorelImage")]
    ReadRights,

    [Description("NorrorelImage")]
    FullRights,

    [Description("NorrorelImage")]
    View,

    [Description("NorrorelImage")]
    Funnel,

    [Description("NorrorelImage")]
    FunnelInvertedWithBackground,

    [Description("NorrorelImage")]
    FunnelInvertedWithBackgroundHover,

    [Description("NorrorelImage")]
    Dots,

    [Description("NorrorelImage")]
    Columns,

    [Description("NorrorelImage")]
    Plus,

    [Description("NorrorelImage")]
    ReportTableControl,

    [Description("NorrorelImage")]
    Language,

    [Description("NorrorelImage")]
    SelectFromList,

    [Description("NorrorelImage")]
    Browse,

    [Description("NorrorelImage")]
    DosingParameter,

    [Description("NorrorelImage")]
    AuditTrail,

    [Description("NorrorelImage")]
    IgnoreValue,

    [Description("NorrorelImage")]
    Replace,

    [Description("NorrorelImage")]
    AvailableStatus,

    [Description("NorrorelImage")]
    UnAvailableStatus,

    /// <summary>
    /// The TileSpan members alternate between a plain form and a _disabled form for each of the
    /// spans 1x1, 1x2, 2x1 and 2x2, eight members in all.
    /// </summary>
    [Description("NorrorelImage")]
    TileSpan1x1,

    [Description("NorrorelImage")]
    TileSpan1x1_disabled,

    [Description("NorrorelImage")]
    TileSpan1x2,

    [Description("NorrorelImage")]
    TileSpan1x2_disabled,

    [Description("NorrorelImage")]
    TileSpan2x1,

    [Description("NorrorelImage")]
    TileSpan2x1_disabled,

    [Description("NorrorelImage")]
    TileSpan2x2,

    [Description("NorrorelImage")]
    TileSpan2x2_disabled,

    /// <summary>
    /// The Tile_ members name the same four sizes as TileSpan, without disabled forms.
    /// </summary>
    [Description("NorrorelImage")]
    Tile_1x1,

    [Description("NorrorelImage")]
    Tile_1x2,

    [Description("NorrorelImage")]
    Tile_2x1,

    [Description("NorrorelImage")]
    Tile_2x2,

    [Description("NorrorelImage")]
    HideGeneralItems,

    [Description("NorrorelImage")]
    ShowGeneralItems,

    [Description("NorrorelImage")]
    Sort,

    /// <summary>
    /// PlusGreen is the last member, so a member appended after it keeps every existing value,
    /// while one inserted earlier shifts all later values by one.
    /// </summary>
    [Description("NorrorelImage")]
    PlusGreen
}
