namespace Norrorel.Framework.Frontend.Classes.Dashboard;

/// <summary>
///     Convenience processor which always will say that processing shall not to be executed.
///     <example>Sometimes it is better to strictly always disable (or remove) all buttons.</example>
/// </summary>
public class AlwaysNoTileProcessor : INorrorelDashboardTileProcessor
{
    /// <inheritdoc />
    public bool ProcessTileAndCheckPermissions(NorrorelDashboardTile? tile) => false;
}
