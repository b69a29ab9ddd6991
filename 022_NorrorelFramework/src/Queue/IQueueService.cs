/*
 * Background job queue: Start sits beside methods that enqueue a domain function, a tenant
 * migration job, or a migration function with JObject arguments, and beside two methods that
 * report on the queue.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Norrorel.Framework.Queue;
public interface IQueueService
{
    void Start();
    /// <summary>
    /// Here the domain type and the function are plain strings, the server context is passed in,
    /// and the reply is an EnqueueResponse.
    /// </summary>
    Task<EnqueueResponse> EnqueueFunction(System.Guid jobId, string domainTypeName, int entityId, int workingCopyId, string functionName, Core.FunctionArgument functionArgument, Core.INorrorelServerContext serverContext);

    Task EnqueueMigrationJob(string tenantGuid, string targetDatabaseName, string callbackPath);
    Task EnqueueQueuedMigrationFunctionJob(string applicationSettingConnectionString, string tenantDatabaseName, string userName, string migrationFunctionName, Nullable<long> migrationFunctionVersion, JObject arguments);

    Task<string> GetJobInfo();
    Task<int> GetCurrentlyExecutingJobsCount(CancellationToken cancellationToken);
}
