/*
 * Keeps an in-memory cache of list objects for each type, loaded from repositories on demand and
 * keyed by id, with an optional case-insensitive index from domain key to id for each type. The
 * async Cache overloads fetch from the repository supplied by the factory. They load either the
 * whole type, which is stored as the full list, or only the ids not already held. Results are
 * merged into the id dictionary and, if it has been built, the domain key index. The synchronous
 * Get overloads trigger these loads lazily by blocking on them, then read the dictionaries and
 * throw when an entry is missing. CacheDomainObject(s) and AddToCache write objects in directly;
 * the first two refresh a type's full list only if it has already been loaded, while AddToCache
 * loads it first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Tracking;

namespace Norrorel.Framework.Backend.ServerCache;

public class ListObjectServerCache : IListObjectServerCache
{
    /// <summary>
    /// For each list object type, ExistingList stays null until the whole type has been loaded
    /// without a filter, and the code uses that as its "fully loaded" flag; ExistingDictionary
    /// holds every object seen so far by id, including ones fetched one at a time.
    /// </summary>
    private readonly ConcurrentDictionary<Type, CachedObjects<IListObject>> _cachedListObjectsByType = new();
    /// <summary>
    /// For each type, a map from domain key to id. An entry exists only after
    /// EnsureIdByDomainKeysAreCached has built it with a case-insensitive comparer; until then the
    /// loading paths skip keeping the index up to date.
    /// </summary>
    private readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, int>> _cachedIdByDomainKeysByType = new();
    private readonly IEntityRepositoryFactory _repoFactory;

    public ListObjectServerCache(IEntityRepositoryFactory repoFactory)
    {
        _repoFactory = repoFactory;
    }

    /// <summary>
    /// Returns the type's entry, creating an empty one on first use, so callers can always write
    /// into its dictionary.
    /// </summary>
    private CachedObjects<IListObject> GetCachedListObjects(Type listObjectType)
    {
        var cachedObjects = _cachedListObjectsByType.GetValueForKey(listObjectType);
        if (cachedObjects == null)
        {
            cachedObjects = new CachedObjects<IListObject>(EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);
            _cachedListObjectsByType[listObjectType] = cachedObjects;
        }
        return cachedObjects;
    }

    /// <summary>
    /// Unlike GetCachedListObjects this never creates an entry; callers treat a null result as
    /// meaning no index has been built for the type.
    /// </summary>
    private ConcurrentDictionary<string, int> GetCachedIdByDomainKeys(Type listObjectType)
    {
        return _cachedIdByDomainKeysByType.GetValueForKey(listObjectType);
    }

    public async Task<List<T>> Cache<T>(IEnumerable<int>? onlyIds = null, bool forceRefetch = false) where T : class, IListObject
    {
        // Routes through the untyped overload and copies the result into a new typed list.
        return (await Cache(typeof(T), onlyIds, forceRefetch: forceRefetch)).Cast<T>().ToList();
    }

    public async Task<IListObject> Cache(NorrorelTypedId typedId)
    {
        return await Cache(typedId.DomainType.ListObjectType, typedId.Id);
    }

    public async Task<T?> Cache<T>(int id) where T : class, IListObject
    {
        return await Cache(typeof(T), id) as T;
    }

    /// <summary>
    /// Fetches only this id if it is not yet in the dictionary, then reads it back; the result is
    /// null when the repository returned nothing for the id.
    /// </summary>
    public async Task<IListObject?> Cache(Type listobjectType, int id)
    {
        await Cache(listobjectType, new List<int>() { id });
        return _cachedListObjectsByType.GetValueForKey(listobjectType)?.ExistingDictionary?.GetValueForKey(id);
    }

    public async Task<IEnumerable<IListObject>?> Cache(Type type, IEnumerable<int>? ids = null, ApiFilter? filter = null,
        bool forceRefetch = false, EntityFieldMode entityFieldMode = EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions)
    {
        // Storage is keyed by the resolved domain type's ListObjectType rather than by the type
        // passed in.
        var domainType = NorrorelDomainType.GetByType(type);
        var cachedEntities = GetCachedListObjects(domainType.ListObjectType);
        var cachedIdByDomainKeys = GetCachedIdByDomainKeys(domainType.ListObjectType);
        var existingList = cachedEntities.ExistingList;
        var dict = cachedEntities.ExistingDictionary;

        // Without ids the request is for the whole type, optionally narrowed by the filter.
        if (ids == null)
        {
            if (existingList != null && !forceRefetch)
            {
                if (filter == null)
                {
                    return existingList.AsQueryable();
                }

                // The filter becomes a dynamic LINQ string over members of the concrete list
                // object type, so the cached items are copied into a List of that type before
                // Where is applied; the interface-typed list would expose only IListObject
                // members.
                var genericType = typeof(List<>).MakeGenericType(domainType.ListObjectType);
                var actualList = Activator.CreateInstance(genericType) as IList;
                existingList.ForEach(x => actualList?.Add(x));
                var actualQueryable = actualList?.AsQueryable();
                actualQueryable = actualQueryable?.Where(filter.ToDynamicLinqString(domainType.ListObjectType));
                return actualQueryable as IEnumerable<IListObject>;
            }

            var repo = _repoFactory.GetRepository(domainType);
            // Full loads always use OnlyAlwaysAvailableFields, whatever entityFieldMode was
            // passed.
            var newlist = (await repo.GetListObjects(null, filter, EntityFieldMode.OnlyAlwaysAvailableFields))
                .ToReadOnlyCollection();
            // A filtered result is only a subset, so it must not become the full list; its items
            // still go into the dictionary below.
            if (filter == null)
            {
                cachedEntities.ExistingList = newlist;
            }

            foreach (IListObject listObject in newlist)
            {
                dict[listObject.Id] = listObject;
            }

            // The index is only updated if it exists; building it from scratch happens in
            // EnsureIdByDomainKeysAreCached.
            if (cachedIdByDomainKeys != null)
            {
                foreach (IListObject listObject in newlist)
                {
                    cachedIdByDomainKeys[listObject.DomainKey] = listObject.Id;
                }
            }

            return newlist;
        }
        // Create subset of ids we don't have cached yet
        var idsToFetch = new List<int>();
        // forceRefetch reloads every requested id even when cached; otherwise only misses are
        // fetched. For example, ids [5, 7] with 5 cached fetches just [7].
        if (forceRefetch)
        {
            idsToFetch.AddRange(ids);
        }
        else
        {
            foreach (var id in ids)
            {
                if (!dict.ContainsKey(id))
                {
                    idsToFetch.Add(id);
                }
            }
        }

        if (!idsToFetch.IsNullOrEmpty())
        {
            var repo = _repoFactory.GetRepository(domainType);
            var newlist = await repo.GetListObjects(idsToFetch, null, entityFieldMode);
            foreach (var listObject in newlist)
            {
                dict[listObject.Id] = listObject;
            }
            // If the whole type was already loaded, the full list is rebuilt from the dictionary
            // so it includes the new objects; otherwise it stays null so the type is not taken as
            // fully loaded.
            if (existingList != null)
            {
                cachedEntities.ExistingList = dict.Values.ToReadOnlyCollection();
            }

            if (cachedIdByDomainKeys != null)
            {
                foreach (IListObject listObject in newlist)
                {
                    cachedIdByDomainKeys[listObject.DomainKey] = listObject.Id;
                }
            }
        }

        // The result follows the order of ids, keeps duplicates and skips ids the repository did
        // not return: for ids [5, 7, 5] with 7 unknown it holds object 5 twice. The list is
        // created with the concrete element type, which the covariant cast to
        // IEnumerable<IListObject> relies on.
        var listType = typeof(List<>).MakeGenericType(domainType.ListObjectType);
        var result = Activator.CreateInstance(listType) as IList;
        foreach (var id in ids)
        {
            var item = dict.GetValueForKey(id);
            if (item != null)
            {
                result.Add(item);
            }
        }

        return result as IEnumerable<IListObject>;
    }

    /// <summary>
    /// Stores the object under the runtime type of the converted list object; the full list is
    /// refreshed only if already loaded, and the domain key index only if built.
    /// </summary>
    public void CacheDomainObject(IDomainObject domainObject)
    {
        IListObject listObject = domainObject.ConvertToListObject();
        var entitiesByType = GetCachedListObjects(listObject.GetType());
        entitiesByType.ExistingDictionary[listObject.Id] = listObject;
        if (entitiesByType.ExistingList != null)
        {
            entitiesByType.ExistingList = entitiesByType.ExistingDictionary.Values.ToReadOnlyCollection();
        }

        var idByDomainKeysByType = GetCachedIdByDomainKeys(listObject.GetType());
        if (idByDomainKeysByType != null)
        {
            idByDomainKeysByType[listObject.DomainKey] = listObject.Id;
        }
    }

    /// <summary>
    /// Every object is stored under the type of the first converted object, so a batch with mixed
    /// types puts them all under that first type.
    /// </summary>
    public void CacheDomainObjects(IEnumerable<IDomainObject> domainObjects)
    {
        if (domainObjects.IsNullOrEmpty()) return;

        var listObjects = domainObjects.Select(domainObject => domainObject.ConvertToListObject()).ToList();
        var listObjectType = listObjects[0].GetType();
        var entitiesByType = GetCachedListObjects(listObjectType);
        foreach (var listObject in listObjects)
        {
            entitiesByType.ExistingDictionary[listObject.Id] = listObject;
        }
        if (entitiesByType.ExistingList != null)
        {
            entitiesByType.ExistingList = entitiesByType.ExistingDictionary.Values.ToReadOnlyCollection();
        }

        var idByDomainKeysByType = GetCachedIdByDomainKeys(listObjectType);
        if (idByDomainKeysByType != null)
        {
            foreach (var listObject in listObjects)
            {
                idByDomainKeysByType[listObject.DomainKey] = listObject.Id;
            }
        }
    }

    /// <summary>
    /// Reads ids only after the whole type is loaded, which blocks the caller on first use; any id
    /// that is absent or not a T throws instead of being skipped.
    /// </summary>
    public List<T> Get<T>(IEnumerable<int> ids) where T : class, IListObject
    {
        var type = typeof(T);
        var listobjects = new List<T>();
        EnsureListObjectsAreCached(type);
        var cachedEntities = _cachedListObjectsByType.GetValueForKey(type);

        foreach (var id in ids)
        {
            if (cachedEntities?.ExistingDictionary?.GetValueForKey(id) is not T listobject)
            {
                throw new NorrorelException(NorrorelExceptionCode.Database, $"Tried to get entity '{type.Name}:{id}' from the ListObjectServerCache but was null. Did you forget to cache the entities ?");
            }

            listobjects.Add(listobject);
        }

        return listobjects;
    }

    /// <summary>
    /// Same flow as the generic overload, with IListObject as the only type check.
    /// </summary>
    public IList<IListObject> Get(Type listObjectType, IEnumerable<int> ids)
    {
        var listobjects = new List<IListObject>();
        EnsureListObjectsAreCached(listObjectType);
        var cachedEntities = _cachedListObjectsByType.GetValueForKey(listObjectType);

        foreach (var id in ids)
        {
            if (cachedEntities?.ExistingDictionary?.GetValueForKey(id) is not IListObject listobject)
            {
                throw new NorrorelException(NorrorelExceptionCode.Database, $"Tried to get entity '{listObjectType.Name}:{id}' from the ListObjectServerCache but was null. Did you forget to cache the entities ?");
            }

            listobjects.Add(listobject);
        }

        return listobjects;
    }

    public T Get<T>(string domainKey) where T : class, IListObject => (T)Get(typeof(T), domainKey);

    public IListObject Get(Type listObjectType, string domainKey) =>
        Get(listObjectType, domainKey, true, true);

    /// <summary>
    /// Builds the domain key index if needed, ignoring case. An unknown key maps to id 0, which
    /// then goes through the id lookup and throws unless an object with id 0 is cached.
    /// </summary>
    private IListObject Get(Type listObjectType, string domainKey, bool createBlockBySecurityIfNotFound, bool allowCustomCaching)
    {
        EnsureIdByDomainKeysAreCached(listObjectType);
        var cachedIdByDomainKeys = GetCachedIdByDomainKeys(listObjectType);
        return Get(listObjectType, cachedIdByDomainKeys?.GetValueForKey(domainKey) ?? 0, true);
    }

    /// <summary>
    /// Thin wrappers that fill the cache and discard the returned objects.
    /// </summary>
    public Task CacheListObjects(Type type, IEnumerable<int> ids) => Cache(type, ids, null, false, EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);
    public Task CacheListObjects<T>(IEnumerable<int> ids) where T : class, IListObject => Cache<T>(ids, false);
    public Task CacheListObjects(Type type) => Cache(type, null, null, false, EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);
    public Task CacheListObjects<T>() where T : class, IListObject => Cache<T>();

    public async Task AddToCache<T>(T listObject) where T : IListObject => await AddToCache(new List<T> { listObject });

    public Task AddToCache(Type type, IListObject listObject) => AddToCache(type, new List<IListObject> { listObject });

    public async Task AddToCache<T>(IEnumerable<T> listObjects) where T : IListObject =>
        await AddToCache(typeof(T), listObjects.OfType<IListObject>());

    /// <summary>
    /// Writes objects straight into the cache with no repository fetch of those ids; domain-only
    /// types have no list objects and are ignored.
    /// </summary>
    public Task AddToCache(Type listObjectType, IEnumerable<IListObject>? listObjects)
    {
        var domainType = NorrorelDomainType.GetByType(listObjectType);
        if (domainType.Category == NorrorelDomainCategory.DomainOnly) return Task.CompletedTask;
        listObjectType.Is<IListObject>(true);

        // Loads the whole type first so the full list rebuilt at the end is complete.
        EnsureListObjectsAreCached(listObjectType);
        var cachedEntities = _cachedListObjectsByType.GetValueForKey(listObjectType);
        if (cachedEntities == null) throw new NorrorelException(NorrorelExceptionCode.Database, "Tried to get entities of type '" + listObjectType.Name + "' from the ListObjectServerCache but the type was not supported ?");
        var dict = cachedEntities.ExistingDictionary;

        // When the index exists, stale keys are cleared before writing, otherwise a renamed object
        // would stay findable under its old key.
        if (_cachedIdByDomainKeysByType.TryGetValue(listObjectType, out var dictIdByDomainKey))
        {
            // Materialised once so both passes see the same objects.
            var listObjectsList = listObjects!.ToList();
            listObjectsList.ForEach(listObject =>
            {
                // If id 3 is cached with key A and arrives with key B, key A is removed from the
                // index. If A already pointed to another id, say 9, TryRemove still takes it out,
                // so it is added back and only id 3's stale mapping is dropped.
                if (dict.TryGetValue(listObject.Id, out var existingListObject)
                    && existingListObject.DomainKey != listObject.DomainKey)
                {
                    if (dictIdByDomainKey.TryRemove(existingListObject.DomainKey, out var existingId)
                        && existingId != listObject.Id)
                    {
                        dictIdByDomainKey.TryAdd(existingListObject.DomainKey, existingId);
                    } 
                }
            });

            // Runs after all stale keys are cleared, so a key freed by one object and taken by
            // another in the same batch ends up pointing to its new owner.
            listObjectsList.ForEach(listObject =>
            {
                dict[listObject.Id] = listObject;
                dictIdByDomainKey[listObject.DomainKey] = listObject.Id;
            });
        }
        else
        {
            listObjects!.ForEach(listObject => dict[listObject.Id] = listObject);
        }

        // Always rebuilt, since the whole type was loaded above.
        cachedEntities.ExistingList = dict.Values.ToReadOnlyCollection();
        return Task.CompletedTask;
    }

    public T Get<T>(int id) where T : class, IListObject => Get(typeof(T), id) as T;

    public IListObject Get(Type listObjectType, int id, bool createBlockBySecurityIfNotFound = true)
    {
        // May block on a full load of the type; a missing id is only fetched as part of that load.
        EnsureListObjectByIdIsCached(listObjectType, id);
        var cachedEntities = _cachedListObjectsByType.GetValueForKey(listObjectType);

        if (cachedEntities?.ExistingDictionary?.GetValueForKey(id) is not { } listobject)
        {
            throw new NorrorelException(NorrorelExceptionCode.Database, $"Tried to get entity '{listObjectType.Name}:{id}' from the ListObjectServerCache but was null. Did you forget to cache the entities ?");
        }

        return listobject;
    }

    public IEnumerable<IListObject> Get(Type listObjectType)
    {
        EnsureListObjectsAreCached(listObjectType);
        var cachedEntities = _cachedListObjectsByType.GetValueForKey(listObjectType);
        // Triggers the lazy full load and returns the cached list instance itself, not a copy.
        return cachedEntities.ExistingList;
    }

    public IEnumerable<T> Get<T>() where T : class, IListObject
    {
        var type = typeof(T);
        EnsureListObjectsAreCached(type);
        var cachedEntities = _cachedListObjectsByType.GetValueForKey(type);
        var listobjects = new List<T>();
        // Each item is converted with as, so an item that is not a T is added as null.
        if (cachedEntities?.ExistingList != null && !cachedEntities.ExistingList.IsNullOrEmpty())
        {
            foreach (var listobject in cachedEntities.ExistingList)
            {
                listobjects.Add(listobject as T);
            }
        }

        return listobjects;
    }

    private void EnsureListObjectsAreCached(Type listObjectType)
    {
        if (_cachedListObjectsByType.GetValueForKey(listObjectType)?.ExistingList == null)
        {
            // The timer is disposed at the end of the if block, so it spans only the blocking load
            // and carries the current stack trace.
            using var timer = new StopWatchTimer("ServerCache Lazy loading listobjects of type " + listObjectType.Name, NorrorelTrackCategory.Performance, Environment.StackTrace);
            // This blocks the calling thread on the async load. It runs only when the type has no
            // full list yet; once the full list is loaded, even an empty one, it is never reloaded here.
            AsyncHelpers.RunSync(() => Cache(listObjectType));
        }
    }

    private void EnsureListObjectByIdIsCached(Type listObjectType, int id)
    {
        // Triggers the same whole-type load, not a fetch of this id. Once the full list exists,
        // Cache(listObjectType) returns it without querying, so an id absent from the cache stays
        // absent and Get throws.
        if (!_cachedListObjectsByType.ContainsKey(listObjectType) || _cachedListObjectsByType.GetValueForKey(listObjectType)?.ExistingDictionary?.GetValueForKey(id) == null)
        {
            using var timer = new StopWatchTimer("ServerCache Lazy loading listobjects of type " + listObjectType.Name, NorrorelTrackCategory.Performance, Environment.StackTrace);
            AsyncHelpers.RunSync(() => Cache(listObjectType));
        }
    }

    private void EnsureIdByDomainKeysAreCached(Type listObjectType)
    {
        // The full load runs first so the index covers the whole type.
        EnsureListObjectsAreCached(listObjectType);
        if (!_cachedIdByDomainKeysByType.ContainsKey(listObjectType))
        {
            // Built once from every cached object with a case-insensitive comparer; when keys
            // differ only by case, the id of the first object in dictionary enumeration wins.
            // Later writes use the same comparer, so they overwrite entries regardless of case.
            _cachedIdByDomainKeysByType[listObjectType] = _cachedListObjectsByType[listObjectType].ExistingDictionary.Values.GroupBy(p => p.DomainKey, StringComparer.OrdinalIgnoreCase).ToConcurrentDictionary(g => g.Key, g => g.First().Id, StringComparer.OrdinalIgnoreCase);
        }
    }
}
