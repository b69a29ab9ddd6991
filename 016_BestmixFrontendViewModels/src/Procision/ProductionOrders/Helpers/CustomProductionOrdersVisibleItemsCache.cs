/*
 * Picks the production orders to show for one folder from a shared CustomProductionOrdersCache,
 * using an archive filter name fixed at construction. "Active" yields only unarchived orders and
 * "All" yields every order in the folder. Each cache lookup runs in a Task.Run task so the caller
 * can await it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain.ListObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Helpers;

public sealed class CustomProductionOrdersVisibleItemsCache
{
    private readonly CustomProductionOrdersCache _customProductionOrdersCache;
    private readonly string _poArchiveFilterName;
    /// <summary>
    /// May be null; it is passed unchanged to the cache lookups.
    /// </summary>
    private readonly int? _currentFolderId;

    public CustomProductionOrdersVisibleItemsCache(CustomProductionOrdersCache customProductionOrdersCache, string poArchiveFilterName, int? folderId)
    {
        _customProductionOrdersCache = customProductionOrdersCache;
        _poArchiveFilterName = poArchiveFilterName;
        _currentFolderId = folderId;
    }

    public async Task<IList<ListProductionOrder>> GetProductionOrders()
    {
        IList<ListProductionOrder> visibleItems = null;
        // A filter name other than "Active" or "All", including null, matches no case, so the
        // method returns null rather than an empty list.
        switch (_poArchiveFilterName)
        {
            case "Active":
                visibleItems = await GetUnarchivedProductionOrdersForCurrentFolder();
                break;
            case "All":
                visibleItems = await GetAllProductionOrdersForCurrentFolder();
                break;
        }

        return visibleItems;
    }

    private Task<IList<ListProductionOrder>> GetAllProductionOrdersForCurrentFolder(bool cacheLinkedEntities = true)
    {
        // cacheLinkedEntities defaults to true and GetProductionOrders never overrides it;
        // Task.Run moves the synchronous cache call off the calling thread.
        return Task.Run(() => _customProductionOrdersCache.GetAllProductionOrdersForFolder(_currentFolderId, cacheLinkedEntities));
    }

    private Task<IList<ListProductionOrder>> GetUnarchivedProductionOrdersForCurrentFolder(bool cacheLinkedEntities = true)
    {
        return Task.Run(() => _customProductionOrdersCache.GetUnarchivedProductionOrdersForFolder(_currentFolderId, cacheLinkedEntities));
    }
}
