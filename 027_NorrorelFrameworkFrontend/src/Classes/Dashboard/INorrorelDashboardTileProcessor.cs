/*
 * Processes a dashboard tile and returns a bool permission verdict.
 */
namespace Norrorel.Framework.Frontend.Classes.Dashboard;

public interface INorrorelDashboardTileProcessor
{
    bool ProcessTileAndCheckPermissions(NorrorelDashboardTile tile);
}
