/*
 * Declares a backend client that enqueues functions and returns job objects to follow them. A job
 * targets either a specific entity and working copy or a domain type as a whole, and it can later
 * be looked up by Guid. Each IQueuedFunctionJob exposes its id, an underlying Task, the raw
 * FunctionResponse and a typed result that accepts optional Newtonsoft JsonSerializerSettings.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Newtonsoft.Json;

namespace Norrorel.Framework.ApiInterfaces
{
    public interface IQueuedBackendClient : ICanExecuteQueuedFunction
    {
        /// <summary>
        ///     Enqueue a queued backend function for a specific entity and working copy
        /// </summary>
        Task<IQueuedFunctionJob> EnqueueFunction(
            NorrorelDomainType domainType,
          int entityId,
          int workingCopyId,
          NorrorelApiFunction apiFunction,
          FunctionArgument functionArgument);

        /// <summary>
        ///     Enqueue a queued backend function for global processing
        /// </summary>
        Task<IQueuedFunctionJob> EnqueueFunction(
            NorrorelDomainType domainType,
          NorrorelApiFunction apiFunction,
          FunctionArgument functionArgument = null);

        /// <summary>
        /// The job id is passed here as a string, whereas GetJob and IQueuedFunctionJob.Id use
        /// Guid.
        /// </summary>
        void RegisterProgressNotificationHandler(IProgressCompletionNotificationHandler queuedFunctionProgressNotificationHandler,
            string jobId);

        IQueuedFunctionJob GetJob(Guid jobId);
    }

    public interface IQueuedFunctionJob
    {
        Guid Id { get; }

        Task Task { get; }

        Task<FunctionResponse> GetFunctionResponse();

        Task<T> GetResult<T>(JsonSerializerSettings settings = null);
    }
}
