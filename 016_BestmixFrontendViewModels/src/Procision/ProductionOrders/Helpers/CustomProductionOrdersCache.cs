/*
 * Keeps production-order list objects in memory, grouped by folder, with one dictionary for all
 * orders and one for unarchived orders; key -1 in each holds the orders of every folder. The
 * public getters serve data from these dictionaries when they can and otherwise fetch it from the
 * API, filter it through the current context's permissions and store it. The full load is shared
 * through a single task guarded by a lock, so callers asking at the same time wait on one fetch.
 * Entity notifications from the event aggregator add, move, overwrite or remove cached entries in
 * place and then publish a cache-updated event on the UI thread. A user-session change clears
 * everything, so the next call loads the data again.
 */
using ApiClients = Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.HasQuantity;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Helpers;

public class CustomProductionOrdersCache : IHandle<List<EntityNotification>>, IHandle<UserSessionChangedEvent>
{
    private readonly INorrorelApiClient _apiClient;
    private readonly IEventAggregator _eventAggregator;
    private readonly INorrorelContext _norrorelContext;
    private readonly IBestmixSharedBusinessServices _sharedServices;
    /// <summary>
    /// Set once the full list has been stored under key -1 of _productionOrdersByFolderId;
    /// unarchived requests then derive their data from it instead of calling the API.
    /// </summary>
    private bool _allProductionOrdersCached;
    private bool _allUnarchivedProductionOrdersCached;
    /// <summary>
    /// HashSet.Add returns true only the first time a folder is seen, so linked products and
    /// production lines are requested at most once per folder per session.
    /// </summary>
    private HashSet<int> _foldersAlreadyFetchedForProductionOrders = [];
    private HashSet<int> _foldersAlreadyFetchedForUnarchivedProductionOrders = [];

    /// <summary>
    /// Key -1 holds every order, and the other keys are folder ids; a folder key is present only
    /// once that folder, or the full list, has been loaded.
    /// </summary>
    private ConcurrentDictionary<int, List<ListProductionOrder>> _productionOrdersByFolderId = new();
    private ConcurrentDictionary<int, List<ListProductionOrder>> _unarchivedProductionOrdersByFolderId = new();

    /// <summary>
    /// Starts as a completed task so the first EnsureAllProductionOrdersCached call sees nothing
    /// running and starts a refresh.
    /// </summary>
    private Task _allProductionOrdersTask = Task.CompletedTask;
    private readonly object _allProductionOrdersTaskLock = new();

    public CustomProductionOrdersCache(INorrorelApiClient apiClient, IEventAggregator eventAggregator, INorrorelContext norrorelContext, ISharedBusinessServices sharedServices)
    {
        _apiClient = apiClient;
        _eventAggregator = eventAggregator;
        _norrorelContext = norrorelContext;
        _sharedServices = new BestmixSharedBusinessServices(sharedServices);
        // Subscribes this instance for the entity-notification and session-change messages handled
        // below.
        _eventAggregator.SubscribeOnPublishedThread(this);
    }

    public async Task<IList<ListProductionOrder>> GetAllProductionOrdersForFolder(int? folderId, bool cacheLinkedEntities)
    {
        // Null and -1 both mean "all folders", which are stored under key -1.
        if (folderId is null or -1)
        {
            // Concurrent callers all await the same task, so a single API fetch serves them; once
            // the cache is filled the stored task is already complete and the await returns at
            // once.
            EnsureAllProductionOrdersCached(cacheLinkedEntities);
            await _allProductionOrdersTask;
            return _productionOrdersByFolderId.GetValueForKey(-1);
        }

        if (_productionOrdersByFolderId.TryGetValue(folderId.Value, out List<ListProductionOrder>? productionOrders))
            return productionOrders;

        // On a miss, only this folder is fetched through the folder-filtered API function, and the
        // result is filtered by permissions.
        List<ListProductionOrder> securedProductionOrders = await GetSecuredListProductionOrders(folderId.Value);
        // The cache keeps a copy sorted by Id, while this call returns the list in the order it
        // was fetched; TryAdd keeps whichever list another caller stored first.
        _productionOrdersByFolderId.TryAdd(folderId.Value, securedProductionOrders.OrderBy(x => x.Id).ToList());

        if (_foldersAlreadyFetchedForProductionOrders.Add(folderId.Value) && cacheLinkedEntities)
            CacheLinkedEntities(securedProductionOrders);

        return securedProductionOrders;
    }

    public async Task<IList<ListProductionOrder>> GetUnarchivedProductionOrdersForFolder(int? folderId, bool cacheLinkedEntities)
    {
        if (folderId is null or -1)
        {
            if (_allUnarchivedProductionOrdersCached)
                return _unarchivedProductionOrdersByFolderId.GetValueForKey(-1);
            // With the full list cached, no API call is needed: every folder list is filtered to
            // unarchived orders, for example folder 5 holding orders 1 (archived) and 2 gives [2],
            // and the same instances are shared with the full cache.
            if (_allProductionOrdersCached)
            {
                _unarchivedProductionOrdersByFolderId = _productionOrdersByFolderId.ToConcurrentDictionary(x => x.Key, x => x.Value.Where(a => !a.IsArchived).ToList());
                _allUnarchivedProductionOrdersCached = true;

                return _unarchivedProductionOrdersByFolderId.GetValueForKey(-1);
            }

            // The call passes no folder id, so the API function receives a null argument and is
            // not filtered by folder.
            List<ListProductionOrder> securedProductionOrders = await GetUnarchivedSecuredListProductionOrders();

            // Builds one list per folder sorted by Id, and below adds key -1 with every unarchived
            // order, also sorted by Id; this replaces the whole dictionary, including folder lists
            // loaded earlier.
            _unarchivedProductionOrdersByFolderId = securedProductionOrders.GroupBy(x => x.FolderId).ToConcurrentDictionary(x => x.Key, x => x.OrderBy(a => a.Id).ToList());
            _unarchivedProductionOrdersByFolderId.TryAdd(-1, securedProductionOrders.OrderBy(x => x.Id).ToList());
            _allUnarchivedProductionOrdersCached = true;

            await VisualizeQuantity(securedProductionOrders);

            // Linked entities are requested only when the full list has not already done so for
            // key -1 and this is the first unarchived load of all folders.
            if (!_foldersAlreadyFetchedForProductionOrders.Contains(-1) && _foldersAlreadyFetchedForUnarchivedProductionOrders.Add(-1) && cacheLinkedEntities)
                CacheLinkedEntities(securedProductionOrders);

            return _unarchivedProductionOrdersByFolderId.GetValueForKey(-1);
        }

        if (_unarchivedProductionOrdersByFolderId.TryGetValue(folderId.Value, out List<ListProductionOrder>? productionOrders))
            return productionOrders;
        // A folder already loaded in the full cache is filtered to unarchived orders on each call,
        // and that filtered list is not stored.
        if (_productionOrdersByFolderId.TryGetValue(folderId.Value, out List<ListProductionOrder>? allProductionOrders))
            return allProductionOrders.Where(x => !x.IsArchived).ToList();

        List<ListProductionOrder> securedProductionOrdersForFolder = await GetUnarchivedSecuredListProductionOrders(folderId);
        _unarchivedProductionOrdersByFolderId.TryAdd(folderId.Value, securedProductionOrdersForFolder.OrderBy(x => x.Id).ToList());

        await VisualizeQuantity(securedProductionOrdersForFolder);

        // Skips the linked-entity request when the full-list path already made it for this folder.
        if (!_foldersAlreadyFetchedForProductionOrders.Contains(folderId.Value) && _foldersAlreadyFetchedForUnarchivedProductionOrders.Add(folderId.Value) && cacheLinkedEntities)
            CacheLinkedEntities(securedProductionOrdersForFolder);

        return securedProductionOrdersForFolder;
    }

    public async Task HandleAsync(List<EntityNotification> entityNotifications, CancellationToken cancellationToken)
    {
        // Messages for other domain types are ignored, and a batch with no production-order
        // entries returns without publishing anything.
        EntityNotification[] productionOrderNotifications = entityNotifications.Where(x => x.DomainObjectType == BestmixDomainType.ProductionOrder.Name).ToArray();

        if (!productionOrderNotifications.Any())
            return;

        IEnumerable<EntityNotification> addNotifications = productionOrderNotifications.Where(x => x.Action == EntityAction.Added);
        // Copied is handled the same way as Saved, as an update of an order that is already
        // cached.
        IEnumerable<EntityNotification> updateNotifications = productionOrderNotifications.Where(x => x.Action == EntityAction.Saved || x.Action == EntityAction.Copied);
        IEnumerable<EntityNotification> deleteNotifications = productionOrderNotifications.Where(x => x.Action == EntityAction.Deleted);

        // When the full list is cached, added orders are taken from a fresh API fetch, matched by
        // entity id; an id missing from that fetch is skipped.
        if (_allProductionOrdersCached)
        {
            IList<ListProductionOrder> allProductionOrders = await _apiClient.GetListObjects<ListProductionOrder>();

            foreach (EntityNotification addNotification in addNotifications)
            {
                ListProductionOrder? addedProductionOrder = allProductionOrders.SingleOrDefault(x => x.Id == addNotification.EntityId);
                if (addedProductionOrder != null)
                    Add(addedProductionOrder);
            }
        }
        else
        {
            foreach (EntityNotification addNotification in addNotifications)
            {
                // Without a full cache, the added order is read from the zipped JSON carried in
                // the notification and filtered by the same permission check as fetched data.
                ListProductionOrder addedProductionOrder = addNotification.EntityJson.Unzip().FromJson<ListProductionOrder>()!;
                ApiClients.ListObjectPermissions.SecureListObjects(typeof(ListProductionOrder), [addedProductionOrder], _norrorelContext.Permissions);
                if (addedProductionOrder != null)
                    Add(addedProductionOrder);
            }
        }

        foreach (EntityNotification updateNotification in updateNotifications)
        {
            ListProductionOrder updatedProductionOrder = updateNotification.EntityJson.Unzip().FromJson<ListProductionOrder>()!;
            ApiClients.ListObjectPermissions.SecureListObjects(typeof(ListProductionOrder), [updatedProductionOrder], _norrorelContext.Permissions);

            // Both dictionaries are updated, because unarchived lists fetched on their own hold
            // different instances from the full cache.
            Update(_productionOrdersByFolderId, updatedProductionOrder);
            Update(_unarchivedProductionOrdersByFolderId, updatedProductionOrder);
        }

        foreach (EntityNotification deleteNotification in deleteNotifications)
        {
            // The deserialized object is a new instance, so Remove matches cached entries by Id
            // and uses this object's FolderId and IsArchived to pick the lists.
            ListProductionOrder deletedProductionOrder = deleteNotification.EntityJson.Unzip().FromJson<ListProductionOrder>()!;
            ApiClients.ListObjectPermissions.SecureListObjects(typeof(ListProductionOrder), [deletedProductionOrder], _norrorelContext.Permissions);

            Remove(deletedProductionOrder);
        }

        // Published only after every add, update and delete in the batch has been applied, so
        // subscribers read a consistent cache.
        await _eventAggregator.PublishOnUIThreadAsync(new ProductionOrderCacheUpdatedEvent { ProductionOrderNotifications = productionOrderNotifications });
    }

    public Task HandleAsync(UserSessionChangedEvent message, CancellationToken cancellationToken)
    {
        // Every cached list was filtered by the permissions of the context at fetch time, so a
        // session change drops them all.
        Clear();
        return Task.CompletedTask;
    }

    private void EnsureAllProductionOrdersCached(bool cacheLinkedEntities)
    {
        // Synchronous lock — only protects the check-and-assign
        lock (_allProductionOrdersTaskLock)
        {
            if (_allProductionOrdersCached)
                return;

            // A new refresh starts only when no refresh is in progress; a canceled or faulted task
            // also counts as completed, so a failed load can be retried on the next call.
            if (_allProductionOrdersTask.IsCompleted || _allProductionOrdersTask.IsCanceled || _allProductionOrdersTask.IsFaulted)
                _allProductionOrdersTask = RefreshAllListProductionOrders(cacheLinkedEntities);
        }
    }

    private async Task<IList<ListProductionOrder>> RefreshAllListProductionOrders(bool cacheLinkedEntities)
    {
        IList<ListProductionOrder> securedProductionOrders = await _apiClient.GetListObjects<ListProductionOrder>();

        // Replaces the whole dictionary, including folder lists loaded one by one earlier; each
        // folder list is sorted by Id.
        _productionOrdersByFolderId = securedProductionOrders.GroupBy(x => x.FolderId).ToConcurrentDictionary(x => x.Key, x => x.OrderBy(a => a.Id).ToList());
        // Key -1 gets a copy of the fetched list in API order, holding the same instances as the
        // folder lists, so an in-place overwrite shows up under both keys.
        _productionOrdersByFolderId.TryAdd(-1, [.. securedProductionOrders]);
        // The flag is set after both assignments, so a reader that sees it true also finds key -1
        // filled.
        _allProductionOrdersCached = true;

        if (_foldersAlreadyFetchedForProductionOrders.Add(-1) && cacheLinkedEntities)
            CacheLinkedEntities(securedProductionOrders);

        return securedProductionOrders;
    }

    private async Task<List<ListProductionOrder>> GetSecuredListProductionOrders(int folderId)
    {
        CustomCacheListProductionOrdersArg arg = new() { FolderIdFilter = folderId };
        // A new ProductionOrder instance is passed along with the folder filter to the typed API
        // function.
        List<ListProductionOrder> securedProductionOrders = await _apiClient.ExecuteTypedFunction<CustomCacheListProductionOrdersArg, List<ListProductionOrder>>(ApiFunction.CustomCacheListProductionOrdersByArg, new ProductionOrder(), arg);
        return SecureListObjects(securedProductionOrders);
    }

    private async Task<List<ListProductionOrder>> GetUnarchivedSecuredListProductionOrders(int? folderId = null)
    {
        CustomCacheListProductionOrdersArg? arg = folderId is null ? null : new CustomCacheListProductionOrdersArg { FolderIdFilter = folderId.Value };
        List<ListProductionOrder> securedProductionOrders = await _apiClient.ExecuteTypedFunction<CustomCacheListProductionOrdersArg, List<ListProductionOrder>>(ApiFunction.CustomCacheUnarchivedListProductionOrdersByArg, new ProductionOrder(), arg);
        return SecureListObjects(securedProductionOrders);
    }

    /// <summary>
    /// Collects the product ids of all orders and the production-line ids of orders that have one,
    /// and asks the API client's list-object cache for those entities.
    /// </summary>
    private void CacheLinkedEntities(IList<ListProductionOrder> productionOrders)
    {
        IEnumerable<int> productIds = productionOrders.Select(x => x.ProductId);
        IEnumerable<int> productionLineIds = productionOrders.Where(x => x.ProductionLineId.HasValue).Select(x => x.ProductionLineId!.Value);

        _apiClient.ListObjectCache.Get<ListProduct>(productIds);
        _apiClient.ListObjectCache.Get<ListProductionLine>(productionLineIds);
    }

    private async Task VisualizeQuantity(IList<ListProductionOrder> productionOrders)
    {
        // Each order is cast to IHasBasalQuantity so the shared quantity helper can process the
        // whole list.
        List<IHasBasalQuantity> hasQuantityProductionOrders = productionOrders.Cast<IHasBasalQuantity>().ToList();

        await new HasQuantityHelper(_sharedServices).VisualizeQuantity(hasQuantityProductionOrders);
    }

    private void Add(ListProductionOrder addedProductionOrder)
    {
        // Appends only to lists that already exist; a folder that was never loaded gets the order
        // when it is fetched later.
        if (_productionOrdersByFolderId.TryGetValue(-1, out List<ListProductionOrder>? all))
            all.Add(addedProductionOrder);

        if (_productionOrdersByFolderId.TryGetValue(addedProductionOrder.FolderId, out List<ListProductionOrder>? forFolder))
            forFolder.Add(addedProductionOrder);

        // Archived orders go into the full cache only.
        if (!addedProductionOrder.IsArchived)
        {
            if (_unarchivedProductionOrdersByFolderId.TryGetValue(-1, out List<ListProductionOrder>? allUnarchived))
                allUnarchived.Add(addedProductionOrder);

            if (_unarchivedProductionOrdersByFolderId.TryGetValue(addedProductionOrder.FolderId, out List<ListProductionOrder>? unarchivedForFolder))
                unarchivedForFolder.Add(addedProductionOrder);
        }
    }

    private void Update(ConcurrentDictionary<int, List<ListProductionOrder>> productionOrdersByFolderId, ListProductionOrder updatedProductionOrder)
    {
        // Looks across every list in the given dictionary and takes the first instance with a
        // matching Id; when no list holds it, nothing changes.
        ListProductionOrder? existingProductionOrder = productionOrdersByFolderId.Values.SelectMany(x => x).FirstOrDefault(x => x.Id == updatedProductionOrder.Id);
        if (existingProductionOrder == null) return;

        // The move uses the cached FolderId before OverwriteFrom copies the new values over it;
        // reversing the two would make both folder ids equal and skip the move.
        MoveExistingProductionOrder(productionOrdersByFolderId, existingProductionOrder, existingProductionOrder.FolderId, updatedProductionOrder.FolderId);
        existingProductionOrder.OverwriteFrom(updatedProductionOrder, false);
    }

    private static void MoveExistingProductionOrder(ConcurrentDictionary<int, List<ListProductionOrder>> productionOrdersByFolderId, ListProductionOrder existingProductionOrder, int fromFolder, int toFolder)
    {
        // Key -1 is never one of the folders here, so the all-folders list keeps the instance, and
        // a missing destination folder list simply drops it from the folder lists.
        if (fromFolder != toFolder)
        {
            if (productionOrdersByFolderId.TryGetValue(fromFolder, out List<ListProductionOrder>? fromProductionOrders))
                fromProductionOrders.Remove(existingProductionOrder);

            if (productionOrdersByFolderId.TryGetValue(toFolder, out List<ListProductionOrder>? toProductionOrders))
                toProductionOrders.Add(existingProductionOrder);
        }
    }

    private void Remove(ListProductionOrder removedProductionOrder)
    {
        if (_productionOrdersByFolderId.TryGetValue(-1, out List<ListProductionOrder>? all))
        {
            ListProductionOrder? productionOrderToRemove = all.FirstOrDefault(x => x.Id == removedProductionOrder.Id);
            // When no match exists, null is passed and List.Remove leaves the list unchanged.
            all.Remove(productionOrderToRemove!);
        }

        if (_productionOrdersByFolderId.TryGetValue(removedProductionOrder.FolderId, out List<ListProductionOrder>? forFolder))
        {
            ListProductionOrder? productionOrderToRemove = forFolder.FirstOrDefault(x => x.Id == removedProductionOrder.Id);
            forFolder.Remove(productionOrderToRemove!);
        }

        if (!removedProductionOrder.IsArchived)
        {
            if (_unarchivedProductionOrdersByFolderId.TryGetValue(-1, out List<ListProductionOrder>? allUnarchived))
            {
                ListProductionOrder? productionOrderToRemove = allUnarchived.FirstOrDefault(x => x.Id == removedProductionOrder.Id);
                allUnarchived.Remove(productionOrderToRemove!);
            }

            if (_unarchivedProductionOrdersByFolderId.TryGetValue(removedProductionOrder.FolderId, out List<ListProductionOrder>? unarchivedForFolder))
            {
                ListProductionOrder? productionOrderToRemove = unarchivedForFolder.FirstOrDefault(x => x.Id == removedProductionOrder.Id);
                unarchivedForFolder.Remove(productionOrderToRemove!);
            }
        }
    }

    public void Clear()
    {
        // The dictionaries are emptied in place, and resetting the task to a completed one lets
        // the next all-folders request start a fresh load.
        _productionOrdersByFolderId.Clear();
        _unarchivedProductionOrdersByFolderId.Clear();

        _allProductionOrdersCached = false;
        _allUnarchivedProductionOrdersCached = false;
        _foldersAlreadyFetchedForProductionOrders.Clear();
        _foldersAlreadyFetchedForUnarchivedProductionOrders.Clear();
        _allProductionOrdersTask = Task.CompletedTask;
    }

    private List<ListProductionOrder> SecureListObjects(IEnumerable<ListProductionOrder> listObjects)
    {
        // Filters the given orders through the current context's permissions and casts the results
        // back to ListProductionOrder in a new list.
        return [.. ApiClients.ListObjectPermissions.SecureListObjects(typeof(ListProductionOrder), listObjects, _norrorelContext.Permissions).Cast<ListProductionOrder>()];
    }
}
