/*
 * Client-side cache of full domain objects, held per type and id and checked against a list-object
 * cache whose entries carry Id and ModifiedOn. Every read goes through FetchCache. It asks the
 * list-object cache which items exist and compares their ModifiedOn with the cached copies. It
 * then loads only the missing items, or outdated ones when asked, through the BatchGetByIds API
 * function and stores them in the shared per-type dictionary. AddToCache lets callers seed the
 * same dictionaries directly. A separate set records types whose complete list has been loaded.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;

namespace Norrorel.Framework.Frontend.ViewModels.Helpers
{
    public class SharedDomainObjectCacheClient : ISharedDomainObjectCache
    {
        private readonly IListObjectCache _listObjectCache;
        private readonly ICanExecuteApiFunction _canExecuteApiFunction;
        /// <summary>
        /// Objects are stored under the compile-time T, so objects added under one T are not seen
        /// by Cache&lt;U&gt; for a different type.
        /// </summary>
        private readonly ConcurrentDictionary<System.Type, ConcurrentDictionary<int, IDomainObject>> _cachedDomainObjects = new();
        /// <summary>
        /// This is used as a set: only key presence matters, and the stored byte is always 1.
        /// </summary>
        private readonly ConcurrentDictionary<System.Type, byte> _fullListCachedDomainObjects = new();

        public SharedDomainObjectCacheClient(ICanExecuteApiFunction canExecuteApiFunction, IListObjectCache listObjectCache)
        {
            _listObjectCache = listObjectCache;
            _canExecuteApiFunction = canExecuteApiFunction;
        }

        public async Task<T> Cache<T>(int id, bool shouldFetchLatestVersion) where T : class, IDomainObject, new()
        {
            return (T)(await FetchCache<T>([id], shouldFetchLatestVersion)).GetValueForKey(id);
        }

        public async Task<List<T>> Cache<T>(bool shouldFetchLatestVersion)
            where T : class, IDomainObject, new()
        {
            // Returns every cached object of T, including any added earlier through AddToCache
            // that the list-object cache does not list.
            return (await FetchCache<T>(null, shouldFetchLatestVersion)).Values.Cast<T>().ToList();
        }
        
        public async Task<List<T>> Cache<T>(IEnumerable<int> ids, bool shouldFetchLatestVersion)
            where T : class, IDomainObject, new()
        {
            if (ids.IsNullOrEmpty())
                return [];
            
            var idList = ids.ToList();
            var fetchCache = await FetchCache<T>(idList, shouldFetchLatestVersion);
            
            // The dictionary holds all cached objects of T, so it is filtered back to the
            // requested ids. Ids with nothing cached are left out, duplicate ids give one object,
            // and the order follows the dictionary rather than ids.
            var hash = new HashSet<int>(idList);
            return  fetchCache.Values.Where(x => hash.Contains(x.Id)).Cast<T>().ToList();
        }

        public void AddToCache<T>(T domainObject)
            where T : IDomainObject
        {
            // An existing entry with the same Id is overwritten.
            var dict = _cachedDomainObjects.GetOrAdd(typeof(T), _ => new ConcurrentDictionary<int, IDomainObject>());

            dict[domainObject.Id] = domainObject;
        }

        public void AddToCache<T>(IEnumerable<T> domainObjects, bool fullList)
            where T : IDomainObject
        {
            var dict = _cachedDomainObjects.GetOrAdd(typeof(T), _ => new ConcurrentDictionary<int, IDomainObject>());

            foreach (var domainObject in domainObjects)
                dict[domainObject.Id] = domainObject;

            // With fullList set, T counts as fully loaded for ContainsFullList.
            if (fullList)
                _fullListCachedDomainObjects[typeof(T)] = 1;
        }

        public void AddToCache<T>(IEnumerable<T> domainObjects)
            where T : IDomainObject => AddToCache(domainObjects, fullList: false);

        private async Task<ConcurrentDictionary<int, IDomainObject>> FetchCache<T>(
            List<int> idsToAddOrUpdate,
            bool shouldFetchLatestVersion)
            where T : IDomainObject, new()
        {
            var dict = _cachedDomainObjects.GetOrAdd(typeof(T), _ => new ConcurrentDictionary<int, IDomainObject>());
            var itemsToFetchIds = new List<int?>();
            var domainType = NorrorelDomainType.GetByType<T>();
            var type = domainType.ListObjectType;
            IEnumerable<IListObject> listObjects;
            // Null ids means "all items"; the loop below can clear this flag.
            var hasToFetchAllItems = idsToAddOrUpdate == null;
            
            if (hasToFetchAllItems)
            {
                listObjects = _listObjectCache.Get(type);
                // The type is marked as fully cached before the fetch below runs.
                _fullListCachedDomainObjects.TryAdd(typeof(T), 1);
            }
            else
            {
                listObjects = _listObjectCache.Get(type, idsToAddOrUpdate);
            }

            foreach (var listObject in listObjects)
            {
                var cached = dict.GetValueForKey(listObject.Id);
                var needsFetching = NeedsFetching(listObject, cached, shouldFetchLatestVersion);

                // Any item that is already up to date turns an all-items request into a by-id
                // request, so only missing or stale items are loaded. For example, three list
                // objects with one cached copy whose ModifiedOn matches send two ids. With none
                // cached, the flag stays true and no id list is sent.
                if (needsFetching) 
                    itemsToFetchIds.Add(listObject.Id);
                else 
                    hasToFetchAllItems = false;
            }

            if (itemsToFetchIds.Any() || (hasToFetchAllItems && listObjects.Any()))
            {
                // The check is made on the list-object type, not on T, and the result is passed as
                // the function's bool argument.
                var isPermissionNoneAllowed = typeof(IPermissionNoneAllowed).IsAssignableFrom(type);

                var functionArgument = new FunctionArgument()
                    .WithBool(isPermissionNoneAllowed);
                
                if (!hasToFetchAllItems)
                    functionArgument.IntList = itemsToFetchIds;
               
                var result = (await _canExecuteApiFunction.ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new T(),
                    functionArgument,null))
                    .Result.Json.FromJson<List<T>>();

                // Fetched objects replace any older cached copies with the same Id.
                foreach (var domainObject in result)
                    dict[domainObject.Id] = domainObject;
            }

            return dict;

        }

        private bool NeedsFetching(IListObject listobject, IDomainObject domainObject,
            bool shouldFetchLatestVersion)
        {
            // An item missing from the cache is always fetched. With the same ModifiedOn the copy
            // is current. With a different ModifiedOn it is refetched only when the caller asked
            // for the latest version; otherwise the older copy is kept.
            if (domainObject == null)
                return true;

            if (listobject.ModifiedOn == domainObject.ModifiedOn)
                return false;

            return shouldFetchLatestVersion;
        }

        public bool ContainsFullList(System.Type type)
        {
            // This becomes true once a full-list read or AddToCache with fullList has run for the
            // type, and this class never clears it.
            return _fullListCachedDomainObjects.ContainsKey(type);
        }
    }
}
