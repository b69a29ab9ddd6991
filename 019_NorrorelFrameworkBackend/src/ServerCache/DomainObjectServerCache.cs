/*
 * Caches domain objects per domain type, holding each type's objects in an id dictionary and, once
 * an unfiltered full fetch has happened, a snapshot list of all of them. The Cache overloads all
 * funnel into the Type-based Cache. That method answers from memory when it can; otherwise it
 * fetches missing or forced ids, or the full or filtered list, through the repository factory and
 * writes the results back into both structures. AddToCache pushes objects in from outside. Get
 * reads only the dictionary and throws on a miss, so an object must be cached before Get is
 * called. ClearCache drops every type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Backend.ServerCache;

/// <summary>
/// FieldMode is fixed at construction; GetCachedDomainObjects always passes AllFields.
/// </summary>
internal class CachedObjects<T>(Repositories.EntityFieldMode fieldMode)
{
    /// <summary>
    /// dictionary of cached objects by id
    /// </summary>
    public ConcurrentDictionary<int, T> ExistingDictionary { get; } = new();

    /// <summary>
    /// list of all objects, only set when the complete list was fetched
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<T> ExistingList { get; set; }
    public Repositories.EntityFieldMode FieldMode { get; } = fieldMode;
}

public class DomainObjectServerCache : IDomainObjectServerCache
{
    public DomainObjectServerCache(IEntityRepositoryFactory repoFactory)
    {
        _repoFactory = repoFactory;
    }

    private readonly IEntityRepositoryFactory _repoFactory;
    /// <summary>
    /// Keyed by the exact Type passed in. AddToCache uses typeof(T), so adding through a base or
    /// interface T fills a different bucket than Cache(concreteType).
    /// </summary>
    private readonly ConcurrentDictionary<Type, CachedObjects<IDomainObject>> _cachedDomainObjectsByType = new ConcurrentDictionary<Type, CachedObjects<IDomainObject>>();

    public void AddToCache<T>(T domainObject) where T : IDomainObject
    {
        AddToCache([domainObject]);
    }
    public void AddToCache<T>(IEnumerable<T> domainObjects) where T : IDomainObject
    {
        var cachedEntities = GetCachedDomainObjects(typeof(T));

        // ToDictionary throws ArgumentException on duplicate ids in the input, before any cache
        // write happens.
        var domainObjectsById = domainObjects.ToDictionary(x => x.Id);

        var existingDictionary = cachedEntities.ExistingDictionary;
        foreach (var domainObject in domainObjectsById.Values)
        {
            existingDictionary[domainObject.Id] = domainObject;
        }

        //Replace list item
        var existingList = cachedEntities.ExistingList;
        if (existingList != null)
        {
            // The read-only snapshot is rebuilt, not mutated. Only items already in it are
            // replaced; new ids reach the dictionary alone, e.g. list [1,2] plus added 2' and 5
            // gives list [1,2'] and dictionary {1,2',5}.
            cachedEntities.ExistingList = existingList.Select(listItem =>
                domainObjectsById.TryGetValue(listItem.Id, out var domainObject) ? domainObject : listItem).ToReadOnlyCollection();
        }
    }

    /// <summary>
    /// Caches a specific entity by type and ID.
    /// </summary>
    /// <typeparam name="T">The type of the domain object.</typeparam>
    /// <param name="id">The ID of the entity to cache.</param>
    /// <param name="forceRefetch">Whether to force a refetch of the entity.</param>
    /// <returns>The cached entity.</returns>

    public async Task<T> Cache<T>(int id, bool forceRefetch = false) where T : class, IDomainObject
    {
        var result = await Cache(typeof(T), [ id ], null, forceRefetch);
        // FirstOrDefault yields null when the repository did not return the id.
        return result?.Cast<T>().FirstOrDefault();
    }

    /// <summary>
    /// Caches a specific entity by ID and retrieves it from the server cache.
    /// </summary>
    /// <param name="domainObjectType">The entity type.</param>
    /// <param name="id">The ID of the entity to cache.</param>
    /// <param name="forceRefetch">Whether to force a refetch of the entity.</param>
    /// <returns>The cached entity.</returns>
    public async Task<IDomainObject> Cache(Type domainObjectType, int id, bool forceRefetch = false)
    {
        var result = await Cache(domainObjectType, [ id ], null, forceRefetch);
        return result?.FirstOrDefault();
    }

    public async Task<IDomainObject> Cache(NorrorelTypedId typedId, bool forceRefetch = false)
    {
        // A null typedId returns null without touching the cache or the repository.
        if (typedId == null) return null;
        var result = await Cache(typedId.DomainType.DomainObjectType, [typedId.Id], null, forceRefetch);
        return result?.FirstOrDefault();
    }

    public async Task<IEnumerable<T>> Cache<T>(IEnumerable<int> ids = null, bool forceRefetch = false) where T : class, IDomainObject
    {
        return (await Cache(typeof(T), ids, null, forceRefetch)).Cast<T>();
    }

    public async Task<IEnumerable<T>> Cache<T>(ApiFilter filter, bool forceRefetch = false) where T : class, IDomainObject
    {
        // A filter with null ids takes the full-list path. Filtered results go into the dictionary
        // but never become the snapshot.
        return (await Cache(typeof(T), null, filter, forceRefetch)).Cast<T>();
    }

    private CachedObjects<IDomainObject> GetCachedDomainObjects(Type domainObjectType)
    {
        var cachedEntities = _cachedDomainObjectsByType.GetValueForKey(domainObjectType);
        if (cachedEntities == null)
        {
            cachedEntities = new CachedObjects<IDomainObject>(Repositories.EntityFieldMode.AllFields);
            _cachedDomainObjectsByType[domainObjectType] = cachedEntities;
        }

        return cachedEntities;
    }

    public async Task<IEnumerable<IDomainObject>> Cache(Type domainObjectType, IEnumerable<int> ids = null, ApiFilter filter = null, bool forceRefetch = false)
    {
        var cachedEntities = GetCachedDomainObjects(domainObjectType);
        var existingList = cachedEntities.ExistingList;
        var existingDictionary = cachedEntities.ExistingDictionary;

        //Fetch all and Cache
        if (ids == null)
        {
            // The snapshot is cast to the concrete type so the Dynamic LINQ filter string can name
            // its members. With no filter, the predicate "true" keeps every item.
            if (existingList != null && !forceRefetch)
                return existingList.AsQueryable().Cast(domainObjectType).Where(filter?.ToDynamicLinqString(domainObjectType) ?? "true").Cast<IDomainObject>();

            var repo = _repoFactory.GetRepository(NorrorelDomainType.GetByType(domainObjectType));

            var newlist = await repo.GetList(filter, Repositories.EntityFieldMode.AllFields);
            // Only an unfiltered result is complete enough to serve later full-list requests.
            if (filter == null) cachedEntities.ExistingList = new System.Collections.ObjectModel.ReadOnlyCollection<IDomainObject>(newlist);
            foreach (var domainobject in newlist)
                existingDictionary[domainobject.Id] = domainobject;

            return newlist;
        }

        //Fetch ids not already cached
        var idsToFetch = new List<int>();
        // Deduplicates while keeping first-occurrence order, so ids [3,1,3] produce results for 3
        // then 1.
        ids = ids.Distinct();

        //Always refetch all if requested
        if (forceRefetch)
        {
            // Refetch reloads the requested ids; matching items in ExistingList are replaced below.
            idsToFetch.AddRange(ids);
        }
        else
        {
            foreach (var id in ids)
                if (!existingDictionary.ContainsKey(id))
                    idsToFetch.Add(id);
        }

        // Skips the repository entirely when every requested id was already cached.
        if (!idsToFetch.IsNullOrEmpty())
        {
            var repo = _repoFactory.GetRepository(NorrorelDomainType.GetByType(domainObjectType));
            var newlist = await repo.GetByIds(idsToFetch, Repositories.EntityFieldMode.AllFields);
            var fetchedById = new Dictionary<int, IDomainObject>();
            foreach (var domainobject in newlist)
            {
                existingDictionary[domainobject.Id] = domainobject;
                fetchedById[domainobject.Id] = domainobject;
            }

            var currentList = cachedEntities.ExistingList;
            // Keeps the snapshot consistent with refreshed objects; fetched ids not already in the
            // snapshot are not appended to it.
            if (currentList != null && fetchedById.Count > 0)
            {
                cachedEntities.ExistingList = currentList.Select(listItem =>
                    fetchedById.TryGetValue(listItem.Id, out var fetched) ? fetched : listItem).ToReadOnlyCollection();
            }
        }

        //Compose result from cache
        var listType = typeof(List<>).MakeGenericType(domainObjectType);
        // A List of the concrete type lets callers Cast to T. Ids the repository did not return
        // are silently left out of the result.
        var result = (System.Collections.IList)Activator.CreateInstance(listType);
        foreach (var id in ids)
        {
            if (existingDictionary.TryGetValue(id, out var domainObject))
                result.Add(domainObject);
        }

        // The cast holds because IEnumerable<T> is covariant and T is a reference type
        // implementing IDomainObject.
        return (IEnumerable<IDomainObject>)result;
    }

    public T Get<T>(int id) where T : class, IDomainObject 
        => Get(typeof(T), id) as T;

    public IDomainObject Get(Type domainObjectType, int id)
    {
        // Never falls back to the repository, and the snapshot list is not consulted.
        var entity = _cachedDomainObjectsByType.GetValueForKey(domainObjectType)?.ExistingDictionary?.GetValueForKey(id);

        if (entity == null)
            throw new NorrorelException(NorrorelExceptionCode.Database, $"Tried to get entity '{domainObjectType.Name}:{id}' from the DomainObjectServerCache but was null. Did you forget to cache the entity ?");

        return entity;
    }

    public void ClearCache()
    {
        // Every type is dropped, so the next Cache call for any type goes back to the repository.
        _cachedDomainObjectsByType.Clear();
    }
}
