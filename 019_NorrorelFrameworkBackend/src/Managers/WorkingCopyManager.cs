/*
 * Keeps editable working copies of domain objects, either in process memory or through a
 * repository. The factory methods pick the mode: memory mode sets only the tenant, and database
 * mode sets only the repository. Memory mode uses a static cache shared by every instance in the
 * process. It is keyed by tenant, then by working-copy id, and the ids come from one counter
 * shared across tenants. Objects are cloned on the way in and on the way out, so callers never
 * hold the cached instance. Database mode stores JSON snapshots and rebuilds objects from the
 * latest JSON on read.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Norrorel.Framework.Backend.ManagerInterfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Cloning;

namespace Norrorel.Framework.Backend.Managers;

public class WorkingCopyManager : IWorkingCopyManager
{
    private string _tenant;
    private IWorkingCopyRepository _repo;

    private static readonly Dictionary<string, Dictionary<int, WorkingCopy>> MemoryWorkingCopyCache = new Dictionary<string, Dictionary<int, WorkingCopy>>();
    /// <summary>
    /// Incremented only under the cache lock in Create, so ids are unique across all tenants in the
    /// process, not per tenant.
    /// </summary>
    private static int NextWorkingCopyId = 1;

    public static IWorkingCopyManager CreateMemoryWorkingCopyManager(int loggedOnUserId, string tenant)
    {
        var workingCopyManager = new WorkingCopyManager(useMemoryCache: true, loggedInUserId: loggedOnUserId);
        workingCopyManager._tenant = tenant;
        return workingCopyManager;
    }

    public static IWorkingCopyManager CreateDatabaseWorkingCopyManager(int loggedOnUserId, IWorkingCopyRepository repo)
    {
        var workingCopyManager = new WorkingCopyManager(useMemoryCache: false, loggedInUserId: loggedOnUserId);
        workingCopyManager._repo = repo;
        return workingCopyManager;
    }

    public static string GetDebugMemoryInfo()
    {
	    var sb = new StringBuilder();
	    var stopwatch = Stopwatch.StartNew();

	    //Sizing
		var totalSize = 0;
	    var numberOfPrimaryKeys = 0;
	    var i = 0;
	    sb.AppendLine($"Number of tenants present in MemoryWorkingCopyCache : {MemoryWorkingCopyCache.Keys.Count}</br>");
	    foreach (var cachedTenant in MemoryWorkingCopyCache)
	    {
	        var size = 0;
	        var numberOfLoopsForThisTenant = cachedTenant.Value.Count;
	        foreach (var wc in cachedTenant.Value.Values)
	        {
	            // Size is measured as the length in characters of each object's JSON, not as bytes
	            // in memory.
	            size += wc.DomainObject.ToJson().Length;
	        }

	        // Integer division by 1024, so a tenant whose JSON totals 3000 characters is reported
	        // as 2 kb. Lines end with an HTML break for display in a page.
	        sb.AppendLine($"{i:00}:{cachedTenant.Key} : {numberOfLoopsForThisTenant} working copies for a total of {size / 1024} kb</br>");
	        i++;
	        totalSize += size;
	        numberOfPrimaryKeys += numberOfLoopsForThisTenant;
	    }

	    sb.AppendLine($"Summary : Total {numberOfPrimaryKeys} working copies for a total of {totalSize/1024} kb</br>");

		//Timing info
		sb.AppendLine($"Total time to calculate MemoryWorkingCopyCache debug info : {stopwatch.ElapsedMilliseconds} ms</br>");

	    return sb.ToString();
    }

    private WorkingCopyManager(bool useMemoryCache, int loggedInUserId)
    {
        UsesMemoryCache = useMemoryCache;
        LoggedInUserId = loggedInUserId;
    }

    public bool UsesMemoryCache { get; }
    public int LoggedInUserId { get; }

    #region Create

    /// <summary>
    /// Sets WorkingCopyId on the caller's object, so callers read the new id from the object they
    /// passed in.
    /// </summary>
    public void Create(IDomainObject domainObject, bool includeFullJson)
    {
        Ensure.NotNull(domainObject);
        int workingCopyId = 0;
        if (UsesMemoryCache)
        {
            var workingCopy = WorkingCopy.CreateMemoryWorkingCopy(LoggedInUserId, domainObject);
            // The lock covers both taking the next id and adding to the tenant's dictionary, which
            // is created the first time that tenant stores a copy.
            lock (MemoryWorkingCopyCache)
            {
                workingCopyId = NextWorkingCopyId++;
                workingCopy.Id = workingCopyId;

                var referenceCacheForCurrentTenant = MemoryWorkingCopyCache.GetOrAddValueForKey(_tenant, () => new Dictionary<int, WorkingCopy>());

                referenceCacheForCurrentTenant.Add(workingCopyId, workingCopy);
            }
        }
        else
        {
            var workingCopy = WorkingCopy.CreateJsonWorkingCopy(LoggedInUserId, domainObject);

            // Memory mode ignores includeFullJson. In database mode, the stored original and
            // latest JSON are replaced by an empty object.
            if (!includeFullJson)
            {
                workingCopy.OriginalJson = workingCopy.LatestJson = "{}";
            }

            _repo.Set(workingCopy, false);
            // The id is read back from the working copy after the repository's Set call.
            workingCopyId = workingCopy.Id;
        }

        domainObject.WorkingCopyId = workingCopyId;
    }

    public void Create(IEnumerable<IDomainObject> domainObjects, bool includeFullJson)
    {
        foreach (var wc in domainObjects)
        {
            Create(wc, includeFullJson);
        }
    }
    #endregion

    #region Retrieve

    public T Get<T>(int workingCopyId, bool throwExceptionIfNotFound = true) where T : IDomainObject
    {
        var domainObject = Get(workingCopyId, throwExceptionIfNotFound);
        return (T)domainObject;
    }

    public IDomainObject Get(int workingCopyId, bool throwExceptionIfNotFound = true)
    {
        IDomainObject result = null;
        if (UsesMemoryCache)
        {
            var referenceCacheForCurrentTenant = MemoryWorkingCopyCache.GetValueForKey(_tenant);
            var workingCopy = referenceCacheForCurrentTenant.GetValueForKey(workingCopyId);

            if (throwExceptionIfNotFound && workingCopy == null)
            {
                throw new NorrorelException(NorrorelEnums.NorrorelExceptionCode.WorkingCopy, $"Should have found working copy with id:{workingCopyId}, for tenant:{_tenant}");
            }

            if (workingCopy == null)
            {
                return null;
            }

            workingCopy.LastAccessed = NorrorelDateTime.UtcNow;

            // A clone is returned, so edits by the caller reach the cache only through Update.
            result = workingCopy.DomainObject.Clone();
        }
        else
        {
            // The repository's second argument is onlyLatest. It throws for a missing id, which
            // is passed on only when throwExceptionIfNotFound asks for it.
            WorkingCopy workingCopy;
            try
            {
                workingCopy = _repo.Get(workingCopyId, true);
            }
            catch (NorrorelException) when (!throwExceptionIfNotFound)
            {
                return null;
            }
            var domainObject = workingCopy.CreateObject(true);
            result = domainObject;
        }

        // Runs for both modes, stamping the requested id onto the returned object.
        result.WorkingCopyId = workingCopyId;

        return result;
    }


    /// <summary>
    /// No defensive coding ; if this method cannot retrieve exactly the correct number of working copy objects, exceptions are thrown
    /// </summary>
    public List<T> Get<T>(IEnumerable<int> workingCopyIds, bool throwExceptionIfNotFound = true)
    {
        var result = new List<T>();

        if (UsesMemoryCache)
        {
	        // Ids are looked up in the order given. A missing id either throws or, when
	        // throwExceptionIfNotFound is false, is skipped, so the list can be shorter than the
	        // ids passed.
	        var referenceCacheForCurrentTenant = MemoryWorkingCopyCache.GetValueForKey(_tenant);

	        foreach (var wcid in workingCopyIds)
	        {
		        var workingCopy = referenceCacheForCurrentTenant.GetValueForKey(wcid);

		        if (throwExceptionIfNotFound && workingCopy == null)
		        {
			        throw new NorrorelException(NorrorelEnums.NorrorelExceptionCode.WorkingCopy, $"Should have found working copy with id:{wcid}, for tenant:{_tenant} of type:{typeof(T).Name}");
		        }

		        if (workingCopy == null)
		        {
			        continue;
		        }

		        workingCopy.LastAccessed = NorrorelDateTime.UtcNow;

		        var domainObject = workingCopy.DomainObject.Clone();
                domainObject.WorkingCopyId = wcid;
                result.Add((T)domainObject);
	        }
        }
        else
        {
            // Database mode passes no flag for missing ids; each object is stamped with the id the
            // repository returns.
            var workingCopies = _repo.Get(workingCopyIds, true);
            foreach (var workingCopy in workingCopies)
            {
                var domainObject = workingCopy.CreateObject(true);
                domainObject.WorkingCopyId = workingCopy.Id;
                result.Add((T)domainObject);
            }
        }

        return result;
    }

    #endregion

    public void Update(IDomainObject domainObject)
    {
        Ensure.NotNull(domainObject);
        if (UsesMemoryCache)
        {
            var referenceCacheForCurrentTenant = MemoryWorkingCopyCache.GetValueForKey(_tenant);
            var workingCopy = referenceCacheForCurrentTenant.GetValueForKey(domainObject.WorkingCopyId);

            if (workingCopy == null)
            {
                throw new NorrorelException(NorrorelEnums.NorrorelExceptionCode.WorkingCopy, $"Should have found working copy with id:{domainObject.WorkingCopyId}, for tenant {_tenant} of type {domainObject.GetType().Name} ");
            }

            workingCopy.LastAccessed = NorrorelDateTime.UtcNow;

            // A clone is stored, so later edits to the caller's object do not change the cached
            // copy.
            workingCopy.DomainObject = domainObject.Clone();
        }
        else
        {
            // Only the latest JSON and the domain object id change; the original JSON stays as it
            // was written at creation.
            var workingCopy = _repo.Get(domainObject.WorkingCopyId, true);

            workingCopy.LatestJson = domainObject.ToJson();
            workingCopy.DomainObjectId = domainObject.Id;

            _repo.Set(workingCopy, true);
        }
    }

    public void Update(IEnumerable<IDomainObject> domainObjects)
    {
        foreach (var wc in domainObjects)
        {
            Update(wc);
        }
    }

    public void Delete(int workingCopyId)
    {
        if (UsesMemoryCache)
        {
            bool success;
            // Removal takes the same lock that Create takes on the shared cache.
            lock (MemoryWorkingCopyCache)
            {
                var referenceCacheForCurrentTenant = MemoryWorkingCopyCache.GetValueForKey(_tenant);
                success = referenceCacheForCurrentTenant.Remove(workingCopyId);
            }
            // The not-found check runs after the lock is released.
            if (!success)
            {
                throw new NorrorelException(NorrorelEnums.NorrorelExceptionCode.WorkingCopy, $"Should have found working copy (to remove) with id:{workingCopyId}, for tenant {_tenant}");
            }
        }
        else
        {
            _repo.Remove(workingCopyId);
        }
    }

    public void Delete(IEnumerable<int> workingCopyIds)
    {
	    if (UsesMemoryCache)
	    {
            // Removal takes the same lock that Create takes on the shared cache.
            lock (MemoryWorkingCopyCache)
            {
                var referenceCacheForCurrentTenant = MemoryWorkingCopyCache.GetValueForKey(_tenant);

                // Ids are removed one by one, so an exception on a missing id leaves the earlier
                // ids already removed.
                foreach (var workingCopyId in workingCopyIds)
                {
                    var success = referenceCacheForCurrentTenant.Remove(workingCopyId);
                    if (!success)
                    {
                        throw new NorrorelException(NorrorelEnums.NorrorelExceptionCode.WorkingCopy, $"Should have found working copy (to remove) with id:{workingCopyId}, for tenant {_tenant}");
                    }
                }
            }
	    }
	    else
        {
            _repo.Remove(workingCopyIds);
        }
    }
}
