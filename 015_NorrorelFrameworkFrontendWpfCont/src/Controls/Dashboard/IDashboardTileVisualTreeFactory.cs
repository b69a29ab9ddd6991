using System.Windows;
using Norrorel.Framework.Frontend.Classes.Dashboard;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard;

/// <summary>
/// Builds the content shown inside a dashboard tile; the application supplies it to the dashboard
/// panel.
/// </summary>
public interface IDashboardTileVisualTreeFactory
{
    UIElement CreateTileVisualTree(NorrorelDashboardTile tile);
}
