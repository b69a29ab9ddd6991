/*
 * Adds entity get, save, delete, server functions and cached list objects on top of the import
 * client. List objects go through a ListObjectClientCache built in the constructor. The cache
 * calls back into GetListFromApi to fetch, into ExecuteFunction, and into SecureListObjects to
 * filter by the context's permissions. When caching is off, the API is queried directly. Delete
 * and ExecuteFunction pass returned entity notifications to HandleNotifications, which updates the
 * cache and then publishes through the optional event aggregator. Save merges the server's patch
 * into the caller's object, on the UI thread when an invoker is set.
 */
using Newtonsoft.Json;
using Norrorel.Framework.ApiClient.Cache;
using Norrorel.Framework.ApiClient.Proxies;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.JsonDiffPatch;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Delete;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.ApiClient.ProxyInterfaces;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Serialization;

namespace Norrorel.Framework.ApiClient.ApiClients;

public abstract class NorrorelRestApiClient : NorrorelImportApiClient
{
    protected IUiThreadInvoker UiThreadInvoker;
    readonly INorrorelEventAggregator _eventAggregator;
    
    public INorrorelApiEntityProxy EntityServiceProxy { get; }
    protected IListObjectClientCache ApiCache { get; set; }
    public IListObjectClientCache ListObjectCache => ApiCache;
    public IHandleEntityNotifications NotificationHandler => ApiCache;
    public IApiClientProcessor ApiClientProcessor { get; set; }

    /// <summary>
    /// Used only on the cached path in GetListObjects. When unset, cached lists come back whole
    /// regardless of the filter argument.
    /// </summary>
    public Func<Type, IEnumerable<IListObject>, IApiFilter, IEnumerable<IListObject>> ApplyListObjectFilter { get; set; }

    /// <summary>
    /// No event aggregator is set, so HandleNotifications only updates the cache. The cache state
    /// and session expiration data are new instances that this constructor shares with no other
    /// client.
    /// </summary>
    protected NorrorelRestApiClient(INorrorelClientContext norrorelClientContext) : this(norrorelClientContext, null, new ClientCacheSharedState(), new NorrorelApiSessionExpirationData(), null)
    {
    }

    public bool IsClientCachingEnabled { get; set; } = true;

    protected NorrorelRestApiClient(INorrorelClientContext norrorelClientContext, INorrorelEventAggregator eventAggregator,
        ClientCacheSharedState sharedState, NorrorelApiSessionExpirationData sessionExpirationData,
        EnvironmentTarget environmentTargetOverride = null) 
        : base(norrorelClientContext, sessionExpirationData, environmentTargetOverride)
    {
        _eventAggregator = eventAggregator;
        EntityServiceProxy = new NorrorelApiEntityProxy(CreateEntityRequestVars, sessionExpirationData);
        // The cache's callbacks reach EntityServiceProxy, which is assigned on the line above.
        ApiCache = CreateApiListObjectCache(sharedState);
    }

    NorrorelApiRequestVars CreateEntityRequestVars()
    {
        var environmentTarget = EnvironmentTargetOverride ?? EnvironmentTargets.ForCurrentApplication(Domain, NorrorelClientContext);
        return new NorrorelApiRequestVars(Domain, NorrorelClientContext, environmentTarget);
    }

    IListObjectClientCache CreateApiListObjectCache(ClientCacheSharedState sharedState)
    {
        // Adapts the cache's (type, optional id) fetch to an API filter. A null id passes no
        // filter, and an id of 42 becomes ApiFilter.ForId(42).
        Func<Type, int?, Task<IEnumerable<IListObject>>> getListFromApi = async (type, id) => await GetListFromApi(type, id is null ? null : ApiFilter.ForId(id.Value));
        return new ListObjectClientCache(sharedState, ExecuteFunction, getListFromApi, SecureListObjects);
    }

    IEnumerable<IListObject> SecureListObjects(Type listObjectType, IEnumerable<IListObject> listObjects)
    {
        // Permissions are read from the client context at each call, so the current permissions
        // apply whenever the cache secures a list.
        return ListObjectPermissions.SecureListObjects(listObjectType, listObjects, NorrorelClientContext.Permissions);
    }

    public void InvalidateAllCache()
    {
        ApiCache.InvalidateAllCache();
    }

    public void InvalidateCache<T>() where T : IListObject
    {
        InvalidateCache(typeof(T));
    }
    public void InvalidateCache(Type type)
    {
        ApiCache.InvalidateCache(type);
    }

    public async Task RefetchAllCache()
    {
        await ApiCache.RefetchAllCache();
    }

    public async Task<IList<T>> GetListObjects<T>(IApiFilter filter, bool forceRefetch) where T : class, IListObject
    {
        // The cast succeeds only if the returned object is an IList<T>. GetListFromApi builds a
        // List<T>, but on the cached path the object comes from the cache or
        // ApplyListObjectFilter.
        return (IList<T>)(await GetListObjects(typeof(T), filter, forceRefetch));
    }

    public virtual async Task<IEnumerable<IListObject>> GetListObjects(Type listType, IApiFilter filter = null, bool forceRefetch = false)
    {
        Ensure.NotNull(listType, $"{listType} != null");
        Ensure.That(typeof(IListObject).IsAssignableFrom(listType), listType.Name + " should implement IListObject");

        // The cache is asked only by type and forceRefetch, so the filter plays no part in what is
        // cached. With caching off, the filter goes to the server instead.
        if (IsClientCachingEnabled)
        {
            // invokes GetListFromApi, caches result and handles concurrency issues
            var list = await ApiCache.GetList(listType, forceRefetch);
            // If the hook returns null, the unfiltered cached list is returned.
            return ApplyListObjectFilter?.Invoke(listType, list, filter) ?? list;
        }
        return await GetListFromApi(listType, filter);
    }

    async Task<IEnumerable<IListObject>> GetListFromApi(Type listType, IApiFilter filter = null)
    {
        var domainType = NorrorelDomainType.GetByType(listType);
        Ensure.NotNull(domainType, "domainType != null");
        Ensure.That(typeof(IListObject).IsAssignableFrom(listType), "listType should implement IListObject");

        // The result type is built at runtime, for example List<Foo> for listType Foo. The JSON
        // then deserializes into a concretely typed list that the generic GetListObjects overload
        // can cast back.
        var returnType = typeof(List<>).MakeGenericType(listType);

        // For INeverCache types, no server call is made. An empty list of the right type is
        // returned both to the cache and to direct uncached calls.
        if (listType.Is<INeverCache>())
        {
            return (IEnumerable<IListObject>)Activator.CreateInstance(returnType);
        }

        using (new StopWatchTimer($"ApiCLient: GetListFromApi '{listType.Name}' ", NorrorelTrackCategory.ApiClient))
        {
            var ro = await EntityServiceProxy.GetListObjects(domainType, filter);
            return (IEnumerable<IListObject>)ro.FromJson(returnType);
        }
    }

    public async Task<T> Get<T>(int id, bool onlyAlwaysAvailableFields = false, string entityPassword = null) where T : class, IDomainObject
    {
        return (T)(await Get(typeof(T), id, onlyAlwaysAvailableFields, entityPassword));
    }

    public virtual async Task<IDomainObject> Get(Type entityType, int id, bool onlyAlwaysAvailableFields = false, string entityPassword = null)
    {
        Ensure.NotNull(entityType, "entityType != null");

        var domainType = NorrorelDomainType.GetByType(entityType);
        Ensure.NotNull(domainType, "domainType != null");

        using (new StopWatchTimer($"ApiClient: Get {entityType.Name}:{id}", NorrorelTrackCategory.ApiClient))
        {
            var resultJson = await EntityServiceProxy.GetEntity(domainType, id, entityPassword);
            // Because of the as cast, a result that is not an IDomainObject yields null, which is
            // still passed to OnAfterGet and returned.
            var entity = resultJson.FromJson(entityType) as IDomainObject;
            
            if (ApiClientProcessor != null)
            {
                await ApiClientProcessor.OnAfterGet(entity);
            }
            return entity;
        }
    }

    public virtual async Task<FunctionResponse> Save<T>(T domainObject) where T : class, IDomainObject
    {
        Ensure.NotNull(domainObject, "domainType != null");

        using (new StopWatchTimer($"ApiClient: Save (without working copy) {domainObject.DebugValue}", NorrorelTrackCategory.ApiClient))
        {
            var response = await EntityServiceProxy.SaveEntity(domainObject);
            // The server replies with a diff patch rather than a full entity. Applying it updates
            // the caller's instance in place, so references to it stay valid.
            var responsePatch = response.FromJson<NorrorelJsonDiffPatch>();
            var diffpatcher = new NorrorelJsonDiffPatcher();
            if (UiThreadInvoker != null)
            {
                // in Winforms this is needed because Propchanged must be fired on UI thread
                UiThreadInvoker.Invoke(() => diffpatcher.ApplyPatch(domainObject, responsePatch)); 
            }
            else
            {
                // With no invoker set, the patch is applied on whatever thread resumes after the
                // await.
                diffpatcher.ApplyPatch(domainObject, responsePatch);
            }

            // Reaching this point always returns Ok; this method builds no error response itself.
            return FunctionResponse.Ok();
        }
    }

    public virtual async Task<DeleteProgressInfo> Delete(NorrorelDomainType domainType, int id, DeleteProgressInfo deleteProgressInfo)
    {
        Ensure.NotNull(domainType, "domainType != null");

        using (new StopWatchTimer($"ApiClient: Delete {domainType.Name}:{id} - call n° {deleteProgressInfo.NumberOfBackendCalls}", NorrorelTrackCategory.ApiClient))
        {
            // The progress info passed in goes to the server, and the server's updated copy is
            // returned, so a caller can feed it into the next call.
            var result = await EntityServiceProxy.DeleteEntity(domainType, id, deleteProgressInfo);
            var progressInfo = result.FromJson<DeleteProgressInfo>();
            await HandleNotifications(progressInfo.Notifications);
            return progressInfo;
        }
    }

    public virtual async Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apifunction, NorrorelDomainType domainType, int id,
        FunctionArgument argument = null, IProgressNotificationHandler progressHandler = null)
    {
        Ensure.NotNull(domainType, nameof(domainType));

        using (new StopWatchTimer($"ApiClient: ExecuteFunction.{apifunction} for '{domainType.Name}'", NorrorelTrackCategory.ApiClient))
        {
            // Only functions flagged NoWorkingCopy are accepted. Any other function throws before
            // a payload is built or a request is sent.
            if (!apifunction.NoWorkingCopy)
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"ExecuteFunction.{apifunction} for '{domainType.Name}' should have [NoWorkingCopy] applied. (because Id==0, it can only work on NonWorkingCopies)");
            }
            // A missing argument becomes an empty FunctionArgument, so the payload always carries
            // one.
            var payload = new NorrorelApiPayload() { FunctionArgument = argument ?? new FunctionArgument() };
            
            var result = await EntityServiceProxy.ExecuteFunction(domainType, id, apifunction,  payload,  progressHandler);
            var resultPayload = result.FromJson<NorrorelApiPayload>();
            var response = resultPayload.FunctionResponse;

            // Notifications from the response are applied to the cache and published before the
            // response reaches the caller.
            await HandleNotifications(response.Notifications);
            return response;
        }
    }

    protected async Task HandleNotifications(List<EntityNotification> notifications)
    {
        // A null or empty list returns before any flag, cache or event change.
        if (notifications.IsNullOrEmpty()) return;
        // The chained assignment sets both IsBackup and IsSelfOriginated to true on every
        // notification before the cache or subscribers see them.
        notifications.ForEach(x => x.IsBackup = x.IsSelfOriginated = true);

        // The cache is updated before any event is published.
        await NotificationHandler.UpdateForNotification(notifications);

        if (_eventAggregator != null)
        {
            await _eventAggregator.PublishAsync(notifications, a => a(), CancellationToken.None); // to ensure bulk actions end up as a single opration such as storing in LocalStorage
            // After the whole list, each notification is published on its own, so three
            // notifications lead to four publishes.
            foreach (var notification in notifications)
            {
                await _eventAggregator.PublishAsync(notification, a => a(), CancellationToken.None);
            }
        }
    }
}
