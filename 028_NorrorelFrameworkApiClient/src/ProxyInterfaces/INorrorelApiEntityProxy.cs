/*
 * Contract for entity reads, saves, deletes and function calls that return raw JSON strings. It
 * also covers queued function jobs that share one job Guid across enqueue, result lookup and
 * deletion, and it reports responses whose app and server versions differ.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Delete;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;

namespace Norrorel.Framework.ApiClient.ProxyInterfaces;

public interface INorrorelApiEntityProxy
{
    /// <summary>
    /// Carries the app and server versions of a response whose versions do not match.
    /// </summary>
    event Action<(string AppVersion, string SrvVersion)>? ResponseWithMismatchingVersionReceived;

    (string AppVersion, string SrvVersion)? MismatchingVersions { get; }

    Task<string> GetListObjects(NorrorelDomainType domainType, IApiFilter filter);

    Task<string> GetEntity(NorrorelDomainType domainType, int id, string? entityPassword = null);

    Task<string> SaveEntity(IDomainObject entity);

    Task<string> DeleteEntity(NorrorelDomainType domainType, int id, DeleteProgressInfo deleteProgressInfo);

    Task<string> ExecuteFunction(NorrorelDomainType domainType, int id, NorrorelApiFunction functionOld, NorrorelApiPayload payload, IProgressNotificationHandler? handler = null, string? entityPassword = null);

    /// <summary>
    /// The jobId given here is the key later passed to GetQueuedFunctionResult and
    /// DeleteQueuedFunction.
    /// </summary>
    Task<EnqueueResponse> EnqueueFunction(Guid jobId, NorrorelDomainType domainType, int id, int workingCopyId, NorrorelApiFunction function, FunctionArgument functionArgument, string? entityPassword = null);

    Task<QueuedFunctionResult> GetQueuedFunctionResult(Guid jobId);

    Task DeleteQueuedFunction(Guid jobId);

    Task<string> GetJsonFromUrl(string url, IApiFilter? filter = null);
}
