/*
 * Client-side record of one queued backend job. Its TaskCompletionSource is resolved by
 * OnJobCompleted, either with the function response or with an exception built from the result's
 * exception message and stack trace. QueuedBackendClient uses the timestamps, the perpetual flag
 * and the processing flag to decide when to poll. Callers await completion through Task,
 * GetFunctionResponse or GetResult.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Queue;

namespace Bestmix.Frontend.ViewModels.Helpers.QueuedBackend
{
    internal class QueuedFunctionJob : IQueuedFunctionJob
    {
        private readonly TaskCompletionSource<FunctionResponse> _functionResponseTaskSource;

        /// <summary>
        /// Set by the client while a completed notification is being processed, so progress
        /// notifications are ignored in the meantime.
        /// </summary>
        public bool IsCurrentlyProcessing100Percent { get; set; }
        public bool IsPerpetual { get; }
        public DateTime TimeCreated { get; } = DateTime.UtcNow;
        public DateTime LastTimeNotifiedOrPolled { get; set; } = DateTime.UtcNow;

        public QueuedFunctionJob(Guid jobId, string queuedFunction, bool isPerpetual)
        {
            Id = jobId;
            _functionResponseTaskSource = new TaskCompletionSource<FunctionResponse>();
            QueuedFunctionName = queuedFunction;
            IsPerpetual = isPerpetual;
        }

        public Guid Id { get; }
        public string? QueuedFunctionName { get; set; }

        /// <summary>
        /// SetResult and SetException throw InvalidOperationException if the job is completed a
        /// second time.
        /// </summary>
        public void OnJobCompleted(QueuedFunctionResult queuedFunctionResult)
        {
            if (queuedFunctionResult.IsFaulted)
            {
                _functionResponseTaskSource.SetException(
                    new Exception($"Queued function failed. Function: {QueuedFunctionName} ({Id}).\n {queuedFunctionResult.ExceptionMessage}\n{queuedFunctionResult.ExceptionStackTrace}"));
            }
            else
            {
                _functionResponseTaskSource.SetResult(queuedFunctionResult.FunctionResponse);
            }
        }

        /// <summary>
        /// Each access creates a new wrapping task that finishes or faults together with the
        /// completion source's task.
        /// </summary>
        public Task Task => GetTask();

        public async Task<FunctionResponse> GetFunctionResponse()
        {
            var functionResponse = await _functionResponseTaskSource.Task.ConfigureAwait(false);
            return functionResponse;
        }

        public async Task<T> GetResult<T>(JsonSerializerSettings? settings = null)
        {
            var functionResponse = await _functionResponseTaskSource.Task.ConfigureAwait(false);
            // The response JSON is unzipped and then deserialized to T, using the optional
            // serializer settings.
            var json = functionResponse.Result.Json.Unzip();
            var result = json.FromJson<T>(settings);
            return result;
        }

        private async Task GetTask()
        {
            await _functionResponseTaskSource.Task;
        }
    }
}
