namespace Norrorel.Framework.Frontend.Classes.Dashboard;

/// <summary>
///     Convenience processor which always will say that processing shall be executed.
///     <example>Sometimes it is better to strictly always show all buttons (used for testing purposes).</example>
/// </summary>
public class AlwaysYesTileProcessor : INorrorelDashboardTileProcessor
{
    /// <inheritdoc />
    public bool ProcessTileAndCheckPermissions(NorrorelDashboardTile? tile) => true;
}
