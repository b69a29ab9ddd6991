/*
 * Caches product lists per folder key after filtering them through the user's list permissions. A
 * list is fetched from the API only when neither that key nor the all-folders list under key -1 is
 * cached. A request for one folder can be served from a cached all-folders list by filtering it,
 * and that result is not stored. A user session change event or a call to Clear drops every entry,
 * so the next request fetches again under the current permissions.
 */
using ApiClients = Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Products;
using Bestmix.Domain.ListObjects.Formulas;
using Caliburn.Micro;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Products.Helpers;

/// <summary>
/// Products of every version, per folder, shared by the product overview and the price lists
/// (registered as a single instance in OverviewModule). Key -1 holds the products of all folders.
/// </summary>
public class AllProductsCache : IHandle<UserSessionChangedEvent>
{
    private readonly INorrorelApiClient _apiClient;
    private readonly INorrorelContext _norrorelContext;

    private ConcurrentDictionary<int, List<ListProduct>> _productsByFolderId = new();

    public AllProductsCache(INorrorelApiClient apiClient, IEventAggregator eventAggregator, INorrorelContext norrorelContext)
    {
        _apiClient = apiClient;
        _norrorelContext = norrorelContext;
        eventAggregator.SubscribeOnPublishedThread(this);
    }

    public async Task<List<ListProduct>> GetProductsForFolder(int? folderId = null)
    {
        // Null and -1 both mean all folders.
        var key = folderId ?? -1;
        // A hit returns the cached list itself, so a caller that changes the list changes what
        // later callers receive.
        if (_productsByFolderId.TryGetValue(key, out List<ListProduct>? products))
            return products;

        // Example: with key -1 cached and holding products from folders 3 and 5, a request for
        // folder 3 returns a new list of the folder-3 products and makes no API call.
        if (key != -1 && _productsByFolderId.TryGetValue(-1, out List<ListProduct>? all))
            return all.Where(x => x.FolderId == key).ToList();

        CustomCacheListProductsArg arg = new() { FolderIdFilter = key == -1 ? null : key };
        List<ListProduct> securedProducts = SecureListObjects(await _apiClient.ExecuteTypedFunction<CustomCacheListProductsArg, List<ListProduct>>(ApiFunction.CustomCacheListProductsByArg, new Product(), arg));
        // TryAdd keeps the first list stored for a key. If two requests fetch the same key at
        // once, the later request's list is dropped, and the read-back below returns the stored
        // list to both.
        _productsByFolderId.TryAdd(key, securedProducts.OrderBy(x => x.Id).ToList());

        return _productsByFolderId.GetValueForKey(key);
    }

    public Task HandleAsync(UserSessionChangedEvent message, CancellationToken cancellationToken)
    {
        // Products cached under the old session's permissions are dropped.
        Clear();
        return Task.CompletedTask;
    }

    public void Clear()
    {
        _productsByFolderId.Clear();
    }

    private List<ListProduct> SecureListObjects(IEnumerable<ListProduct> listObjects)
    {
        return [.. ApiClients.ListObjectPermissions.SecureListObjects(typeof(ListProduct), listObjects, _norrorelContext.Permissions).Cast<ListProduct>()];
    }
}
