using Norrorel.Framework.Frontend.Classes.Dashboard;
using System;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard.TileEventArgs;

/// <summary>
/// Event arguments for the event raised when a new tile is proposed.
/// </summary>
public class AddNewDashboardTileEventArgs : EventArgs
{
    /// <summary>
    /// This is the grid position proposed for the new tile.
    /// </summary>
    public NorrorelDashboardPosition Position { get; set; }
}
