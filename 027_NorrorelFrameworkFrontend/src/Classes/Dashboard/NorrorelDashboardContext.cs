/*
 * Holds the state a dashboard view binds to: the tile collection, edit and animation flags, user
 * settings and a tile processor. ProcessTilesAndPermissions runs each given tile through the
 * processor and removes the tiles it rejects from Tiles, with change notification held off during
 * the batch. RefreshTiles lets each tile refresh itself through its own delegate. The click, edit,
 * delete and add callbacks default to completed no-op tasks, so they can be awaited without null
 * checks.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings.Controls;
using PropertyChanged;

namespace Norrorel.Framework.Frontend.Classes.Dashboard;

[AddINotifyPropertyChangedInterface]
public class NorrorelDashboardContext
{
    public NorrorelDashboardContext(INorrorelDashboardTileProcessor processor, NorrorelDashboardTileCollection tiles)
    {
        TileProcessor = processor;
        Tiles = tiles;
    }

    public NorrorelDashboardTileCollection? Tiles
    {
        get;
        set;
    }

    public bool IsInEditMode
    {
        get;
        set;
    }

    public bool UseTileAnimation
    {
        get;
        set;
    }

    public IControlUserSetting? UserSettings
    {
        get;
        set;
    }

    public INorrorelDashboardTileProcessor? TileProcessor
    {
        get;
        set;
    }
    
    public void ProcessTilesAndPermissions(IEnumerable<NorrorelDashboardTile>? newTiles)
    {
        // Returns before notification is disabled, so an absent processor or a null or empty input
        // leaves Tiles and its notification state untouched.
        if (TileProcessor is null || newTiles.IsNullOrEmpty())
        {
            return;
        }

        Tiles.DisableNotification();

        // Works on a copy, so removing from Tiles cannot break the loop even when newTiles is
        // Tiles itself.
        foreach (var tile in newTiles.ToList())
        {
            if (!TileProcessor.ProcessTileAndCheckPermissions(tile))
            {
                Tiles.Remove(tile);
            }
        }

        Tiles.EnableNotification(false);
    }
    
    public void RefreshTiles()
    {
        foreach (var tile in Tiles)
        {
            // A tile with no Refresh delegate is skipped.
            tile.Refresh?.Invoke(tile);
        }
    }
    
    public Func<NorrorelDashboardTile, int, Task> OnTileDoubleClicked
    {
        get;
        set;
    } = (_, _) => Task.CompletedTask;

    public Func<NorrorelDashboardTile, Task> OnTileClicked { get; set; } = _ => Task.CompletedTask;

    public Func<NorrorelDashboardTile, Task> OnTileEdited { get; set; } = _ => Task.CompletedTask;

    public Func<NorrorelDashboardTile, Task> OnTileDeleted { get; set; } = _ => Task.CompletedTask;
    
    public Func<NorrorelDashboardPosition, Task> OnTileNewAdded { get; set; } = _ => Task.CompletedTask;
}
