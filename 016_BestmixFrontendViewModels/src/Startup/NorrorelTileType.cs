/*
 * Kinds of startup tile: overview shortcut, import, export and task definition.
 */
namespace Bestmix.Frontend.ViewModels.Startup
{
    public enum NorrorelTileType
    {
        OverviewShortCut,

        Import,

        Export,

        TaskDefinition,
    }
}
