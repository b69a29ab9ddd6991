using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Startup;

/// <summary>
/// DashboardTileEditDialogView: the tile form of the home dashboard, with the column order grid
/// for query list tiles.
/// </summary>
public partial class DashboardTileEditDialogView : NorrorelUserControl
{
}
