/*
 * Exposes an IDomainObjectServerCache through ISharedDomainObjectCache by forwarding each call to
 * it. List results are copied into List<T>, and the Cache overload that takes no ids passes a null
 * id sequence to the server cache.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.SharedFunctions;

namespace Norrorel.Framework.Backend.ServerCache;

public class SharedDomainObjectCacheServer : ISharedDomainObjectCache
{
    private readonly IDomainObjectServerCache _serverCache;

    public SharedDomainObjectCacheServer(IDomainObjectServerCache serverCache)
    {
        _serverCache = serverCache;
    }
    
    public void AddToCache<T>(T domainObject) where T : IDomainObject
    {
        _serverCache.AddToCache(domainObject);
    }

    public void AddToCache<T>(IEnumerable<T> domainObjects, bool fullList) where T : IDomainObject
    {
        // fullList is not passed on; the server cache receives only the objects.
        _serverCache.AddToCache(domainObjects);
    }

    public void AddToCache<T>(IEnumerable<T> domainObjects) where T : IDomainObject
    {
        // Delegates to the two-argument overload with fullList false.
        AddToCache(domainObjects, false);
    }

    public async Task<T?> Cache<T>(int id, bool shouldFetchLatestVersion) where T : class, IDomainObject, new()
        => await _serverCache.Cache<T>(id, shouldFetchLatestVersion);

    public async Task<List<T>> Cache<T>(IEnumerable<int> ids, bool shouldFetchLatestVersion) where T : class, IDomainObject, new()
        => (await _serverCache.Cache<T>(ids, shouldFetchLatestVersion)).ToList();

    /// <summary>
    /// The cast gives null the type IEnumerable&lt;int&gt;, the parameter type of the id-list
    /// overload.
    /// </summary>
    public async Task<List<T>> Cache<T>(bool shouldFetchLatestVersion) where T : class, IDomainObject, new()
        => (await _serverCache.Cache<T>((IEnumerable<int>)null, shouldFetchLatestVersion)).ToList();

    /// <summary>
    /// Reports false for every type, since no fullList flag is stored.
    /// </summary>
    public bool ContainsFullList(Type type) => false;
}
