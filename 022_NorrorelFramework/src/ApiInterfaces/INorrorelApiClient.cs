/*
 * Defines the main client surface for domain objects: fetching and opening them, saving, deleting,
 * importing, and running functions either directly or through the queue. List objects are reached
 * through the ListObjectCache property alongside the client's own invalidate and refetch members.
 * Session handling is exposed through Logon and Logoff, and SetSessionExpireCheckHandlers takes
 * callbacks tied to session expiry. Change tracking is exposed as a checkpoint reset plus two
 * queries, one returning a NorrorelJsonDiffPatch and one a boolean.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.JsonDiffPatch;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Session;
using Norrorel.Framework.WorkingCopies;
using Newtonsoft.Json;

namespace Norrorel.Framework.ApiInterfaces;

public interface INorrorelApiClient : ICanExecuteTypedApiFunction, Queue.ICanExecuteQueuedFunction
{
    /// <summary>
    /// Specifies whether the messages sent via this API are compressed
    /// </summary>
    bool CompressRequest { get; set; }


    /// <summary>
    /// Read-only here, so callers cannot replace the notification handler through this interface.
    /// </summary>
    Notifications.IHandleEntityNotifications NotificationHandler { get; }

    /// <summary>
    /// Settable, so an IApiClientProcessor can be attached to or replaced on an existing client.
    /// </summary>
    IApiClientProcessor ApiClientProcessor { get; set; }

    /// <summary>
    /// The filter defaults to null and forceRefetch to false, and the System.Type overload below
    /// takes the same options.
    /// </summary>
    Task<IList<T>> GetListObjects<T>(IApiFilter filter = null, bool forceRefetch = false)
        where T : class, IListObject;

    Task<IEnumerable<IListObject>> GetListObjects(Type listObjectType, IApiFilter filter = null, bool forceRefetch = false);


    /// <summary>
    /// onlyAlwaysAvailableFields defaults to false and entityPassword to null, and the Type-based
    /// overload takes the same options.
    /// </summary>
    Task<T> Get<T>(int id, bool onlyAlwaysAvailableFields = false, string entityPassword = null)
        where T : class, IDomainObject;
        
    
    Task<IDomainObject> Get(Type domainType, int id, bool onlyAlwaysAvailableFields = false, string entityPassword = null);

    Task<FunctionResponse> Save<T>(T domainObject)
        where T : class, IDomainObject;

    /// <summary>
    /// Takes a DeleteProgressInfo and also returns one from the task, so the caller supplies the
    /// progress object and receives one back.
    /// </summary>
    Task<Delete.DeleteProgressInfo> Delete(NorrorelDomainType domainType, int id, Delete.DeleteProgressInfo info);

    void InvalidateAllCache();
    
    void InvalidateCache(Type type);
    
    void InvalidateCache<T>()
        where T: IListObject;
    
    
    Task RefetchAllCache();
    
    IListObjectClientCache ListObjectCache { get; }

    /// <summary>
    /// This overload names the target by domain type and id rather than an IDomainObject instance,
    /// and its argument and progress handler default to null.
    /// </summary>
    Task<FunctionResponse> ExecuteFunction(
        NorrorelApiFunction apifunction,
        NorrorelDomainType domainType,
        int id,
        FunctionArgument argument = null,
        IProgressNotificationHandler progressHandler = null);

    /// <summary>
    /// Takes only a FunctionArgument; the type to create is chosen by the generic parameter T.
    /// </summary>
    Task<T> Create<T>(
        FunctionArgument chainedFunctionArgument)
        where T : class, IDomainObject;

    /// <summary>
    /// Open comes in four forms: generic or by NorrorelDomainType, and with or without an existing
    /// IDomainObject passed alongside the id. In each form entityPassword is optional.
    /// </summary>
    Task<T> Open<T>(int id, string entityPassword = null)
        where T : class, IDomainObject;

    Task<IDomainObject> Open(NorrorelDomainType domainType, int id, string entityPassword = null);

    Task<T> Open<T>(T domainObject, int id, string entityPassword = null)
        where T : class, IDomainObject;

    Task<IDomainObject> Open(IDomainObject domainObject, int id, string entityPassword = null);

    /// <summary>
    /// entityPassword defaults to null and throwExceptionIfNoAccess defaults to true.
    /// </summary>
    Task<T> GetWorkingCopy<T>(int workingCopyId, string entityPassword = null, bool throwExceptionIfNoAccess = true)
        where T : class, IDomainObject;

    Task Close(IDomainObject domainObject);

    /// <summary>
    /// The checkpoint reset and the two queries below all take the same domain object, constrained
    /// to a class implementing IDomainObject.
    /// </summary>
    void ResetPendingChangesCheckpoint<T>(T domainObject)
        where T : class, IDomainObject;

    NorrorelJsonDiffPatch GetChangesFromLastCheckpoint<T>(T domainObject)
        where T : class, IDomainObject;

    bool HasChanges<T>(T domainObject)
        where T : class, IDomainObject;

    Task Import<T>(IList<T> domainObjects, IProgressNotificationHandler progressHandler = null)
        where T : class, IDomainObject;

    Task<NorrorelSession> Logon(object loginContext);

    Task Logoff();


    /// <summary>
    /// The main entity must implement IHasSubWorkingCopies, and the sub-entities are passed as a
    /// sequence of domain objects.
    /// </summary>
    void RegisterSubWorkingCopies(IHasSubWorkingCopies mainEntity,
        IEnumerable<IDomainObject> subworkingcopyEntities);

    void RegisterOrUpdateLocalWorkingCopy(int workingCopyId,
        IDomainObject entity);

    /// <summary>
    /// Takes a Func&lt;bool?&gt;, whose null result is distinct from true or false, and an
    /// asynchronous Func&lt;Task&gt;.
    /// </summary>
    void SetSessionExpireCheckHandlers(Func<bool?> showSessionExpiredMsgBox,
        Func<Task> forceExit);



    /// <summary>
    /// Queued jobs are addressed by Guid both when reading a result and when deleting.
    /// </summary>
    Task<QueuedFunctionResult> GetQueuedFunctionResult(Guid jobId);
    Task DeleteQueuedFunction(Guid jobId);
}
