using System.Drawing;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Reporting.Helpers;

/// <summary>
/// Defines the look and feel of an exported table.
/// </summary>
public class ReportTableSettings
{
    #region Title settings
    /// <summary>
    /// Title text reserves no height unless ShowTableTitle is set.
    /// </summary>
    public string TableTitleText { get; set; }
    public bool ShowTableTitle { get; set; }

    /// <summary>
    /// Fonts stay null when unset, because this class sets no fallback.
    /// </summary>
    public Font TableTitleFont { get; set; }
    #endregion

    #region Header Settings
    /// <summary>
    /// Colors are structs, so an unset color is Color.Empty, not null.
    /// </summary>
    public Color HeaderBackgroundColor { get; set; }

    public Font Font { get; set; }

    public Color RowColor { get; set; }

    public Color AlternateRowColor { get; set; }

    public bool ShowBorders { get; set; }

    public bool UnderlineHeader { get; set; }

    public Font HeaderFont { get; set; }

    /// <summary>
    /// Set height in mm.
    /// </summary>
    public int HeaderRowHeight { get; set; }

    /// <summary>
    /// A shown title takes one more row of header height: HeaderRowHeight 8 gives 16 with a title
    /// and 8 without.
    /// </summary>
    public int TotalHeaderHeight => HeaderRowHeight + (ShowTableTitle ? HeaderRowHeight : 0);

    /// <summary>
    /// Check this to prevent truncating long header text.
    /// Not guaranteed to work in all cases (depends on renderer)
    /// </summary>
    public bool AllowHeaderWrapping { get; set; }

    /// <summary>
    /// Only valid for renderers that support auto page breaks.
    /// </summary>
    public bool RepeatHeaders { get; set; }
    #endregion

    #region Data Settings
    /// <summary>
    /// Set height in mm.
    /// </summary>
    public int DataRowHeight { get; set; }

    /// <summary>
    /// Check this to prevent truncating long text.
    /// Not guaranteed to work in all cases (depends on renderer)
    /// </summary>
    public bool AllowTextWrapping { get; set; }

    /// <summary>
    /// Width of empty space between columns.
    /// </summary>
    public int ColumnSpacerWidth { get; set; }

    #endregion
}
