using System;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard.TileEventArgs;

/// <summary>
/// Carries the proposed final position and spans of a tile once a resize finishes.
/// </summary>
public class NorrorelDashboardTileResizeEventArgs : EventArgs
{
    /// <summary>
    /// proposed starting column
    /// </summary>
    public int NewColumn { get; set; }

    /// <summary>
    /// proposed starting row
    /// </summary>
    public int NewRow { get; set; }

    /// <summary>
    /// proposed column span
    /// </summary>
    public int NewColumnSpan { get; set; }

    /// <summary>
    /// proposed row span
    /// </summary>
    public int NewRowSpan { get; set; }
}
