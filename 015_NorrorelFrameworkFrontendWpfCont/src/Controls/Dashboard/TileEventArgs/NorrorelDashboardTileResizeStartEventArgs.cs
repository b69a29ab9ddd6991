using System;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard.TileEventArgs;

/// <summary>
/// Carries the tile's position and spans at the moment a resize begins.
/// </summary>
public class NorrorelDashboardTileResizeStartEventArgs : EventArgs
{
    /// <summary>
    /// Proposed starting column for the cursor
    /// </summary>
    public int StartColumn { get; set; }

    /// <summary>
    /// proposed starting row for the cursor
    /// </summary>
    public int StartRow { get; set; }

    /// <summary>
    /// Proposed column span for the cursor
    /// </summary>
    public int StartColumnSpan { get; set; }

    /// <summary>
    /// Proposed row span for the cursor
    /// </summary>
    public int StartRowSpan { get; set; }
}
