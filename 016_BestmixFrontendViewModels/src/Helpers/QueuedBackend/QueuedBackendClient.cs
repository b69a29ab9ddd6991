/*
 * Tracks backend functions that run in a queue. It enqueues them through the REST API client,
 * keeps a QueuedFunctionJob per job id, and resolves each job once the server reports a finished
 * result. Completion is detected in two ways: event-aggregator notifications, unless the client is
 * polling-only, and a repeating timer that builds completed notifications for jobs that have been
 * quiet longer than a minimum interval. Both paths run through the completed-notification handler.
 * A semaphore serializes that handler; it fetches the result, calls any registered handler,
 * deletes the queued function on the server, removes the job and then resolves the job's task. The
 * jobs dictionary is accessed under a lock on itself.
 */
using System.Timers;
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.ApiFunctions;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Timer = System.Timers.Timer;

namespace Bestmix.Frontend.ViewModels.Helpers.QueuedBackend
{
    public class QueuedBackendClient : IHandle<QueuedBackendProgressNotification>, IHandle<QueuedBackendCompletedNotification>,
        IQueuedBackendClient, ICanExecuteQueuedFunction
    {
        private readonly NorrorelRestApiClientWithWorkingCopy _apiClient;

        /// <summary>
        /// Keys are the Guid's ToString form, so a notification's LongRunningTaskId has to match
        /// that form for the job to be found.
        /// </summary>
        private readonly Dictionary<string, QueuedFunctionJob> _jobsById = new();
        private readonly Dictionary<string, IProgressCompletionNotificationHandler> _handlersById = new();
        /// <summary>
        /// Lets a timer tick return at once while the previous tick's loop is still running.
        /// </summary>
        private bool _isPollingBusy;
        /// <summary>
        /// How long a job must go without a notification or poll before the timer polls it.
        /// </summary>
        private readonly TimeSpan _minTimeBetweenPolls;
        /// <summary>
        /// A single-slot semaphore, so only one completed notification is processed at a time.
        /// </summary>
        private readonly SemaphoreSlim _gate = new(1, 1);
        private readonly Timer _pollingTimer;

        public QueuedBackendClient(IEventAggregator eventAggregator, INorrorelApiClient apiClient, bool pollingOnly = false)
        {
            // The cast throws if a different INorrorelApiClient implementation is passed in.
            _apiClient = (NorrorelRestApiClientWithWorkingCopy) apiClient;
            // In polling-only mode the client does not subscribe to notifications and polls more
            // often (2 s ticks, 3 s gap). Otherwise it uses 5 s ticks and a 30 s gap.
            if (pollingOnly)
            {
                _minTimeBetweenPolls = TimeSpan.FromSeconds(3);
                _pollingTimer = new Timer(2000);
            }
            else
            {
                eventAggregator.SubscribeOnPublishedThread(this);
                _minTimeBetweenPolls = TimeSpan.FromSeconds(30);
                _pollingTimer = new Timer(5000);
            }
            _pollingTimer.Elapsed += PollingTimerOnElapsed;
            // The timer starts here, and by default it fires repeatedly for the client's lifetime.
            _pollingTimer.Enabled = true;
        }


        public Task<IQueuedFunctionJob> EnqueueFunction(NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            var jobId = Guid.NewGuid();
            return EnqueueFunction(jobId, domainType, entityId, workingCopyId, apiFunction, functionArgument);
        }

        public async Task<IQueuedFunctionJob> EnqueueFunction(Guid jobId, NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            // The job is recorded only after the server call returns; if the call throws, nothing
            // is tracked.
            await _apiClient.EnqueueFunction(jobId, domainType, entityId, workingCopyId, apiFunction, functionArgument);
            // Jobs for EnsurePeriodicJobsAreScheduled are marked perpetual, and the polling loop
            // skips them.
            var isPerpetual = apiFunction == ApiFunction.EnsurePeriodicJobsAreScheduled;
            var job = new QueuedFunctionJob(jobId, apiFunction.Name, isPerpetual);
            // Dictionary.Add throws ArgumentException when the same jobId is enqueued twice.
            lock (_jobsById) _jobsById.Add(jobId.ToString(), job);
            return job;
        }

        public Task<IQueuedFunctionJob> EnqueueFunction(NorrorelDomainType domainType, NorrorelApiFunction apiFunction,
            FunctionArgument functionArgument = null)
        {
            // Entity id and working copy id are both 0 for domain-level functions.
            return EnqueueFunction(domainType, 0, 0, apiFunction, functionArgument);
        }

        public void RegisterProgressNotificationHandler(IProgressCompletionNotificationHandler queuedFunctionProgressNotificationHandler, string jobId)
        {
            // The indexer replaces any handler already registered for this jobId; the id must use
            // the same string form as the job keys to be found.
            _handlersById[jobId] = queuedFunctionProgressNotificationHandler;
        }


        public async Task<Guid> ExecuteQueuedFunction(NorrorelDomainType domainType, int entityId, int workingCopyId,
            NorrorelApiFunction apiFunction,
            FunctionArgument functionArgument)
        {
            var queuedFunctionJob = await EnqueueFunction(domainType, entityId, workingCopyId, apiFunction, functionArgument);
            return queuedFunctionJob.Id;
        }

        public async Task<Guid> ExecuteQueuedFunction(Guid jobId, NorrorelDomainType domainType, int entityId, int workingCopyId,
            NorrorelApiFunction apiFunction,
            FunctionArgument functionArgument)
        {
            var queuedFunctionJob = await EnqueueFunction(jobId, domainType, entityId, workingCopyId, apiFunction, functionArgument);
            return queuedFunctionJob.Id;
        }

        async Task IHandle<QueuedBackendProgressNotification>.HandleAsync(QueuedBackendProgressNotification notification, CancellationToken cancellationToken)
        {
            // Notifications without an id, or for a job this client does not track, are ignored.
            if (notification.LongRunningTaskId == null) return;
            if (TryGetJob(notification.LongRunningTaskId, out var job))
            {
                await ProcessNotificationForQueuedFunctionJob(job, notification);
            }
        }

        async Task IHandle<QueuedBackendCompletedNotification>.HandleAsync(QueuedBackendCompletedNotification notification, CancellationToken cancellationToken)
        {
            if (notification.LongRunningTaskId == null) return;
            if (TryGetJob(notification.LongRunningTaskId, out var job))
            {
                await ProcessNotificationForQueuedFunctionJob(job, notification);
            }
        }

        /// <summary>
        /// Returns null for an unknown job or one already removed after completion.
        /// </summary>
        public IQueuedFunctionJob GetJob(Guid jobId)
        {
            var id = jobId.ToString();
            lock (_jobsById) return _jobsById.GetValueOrDefault(id);
        }

        private bool TryGetJob(string jobId, out QueuedFunctionJob job)
        {
            lock (_jobsById) return _jobsById.TryGetValue(jobId, out job);
        }

        /// <summary>
        /// Progress path: it is skipped while a completion for the job is being processed, and it
        /// refreshes LastTimeNotifiedOrPolled so the timer waits before polling this job.
        /// </summary>
        private async Task ProcessNotificationForQueuedFunctionJob(QueuedFunctionJob job, QueuedBackendProgressNotification notification,
            bool onlyCallHandlerWhenCompleted = false)
        {
            if (job.IsCurrentlyProcessing100Percent) return;
            job.LastTimeNotifiedOrPolled = DateTime.UtcNow;
            var shouldCallHandler = onlyCallHandlerWhenCompleted is false;
            var progressNotificationHandler = _handlersById.GetValueForKey(notification.LongRunningTaskId);
            if(shouldCallHandler && progressNotificationHandler != null) await progressNotificationHandler.Handle(notification);
        }

        //Because progress notification is not completed (percentage < 100%), but function is in fact completed
        private async Task ProcessNotificationForQueuedFunctionJob(QueuedFunctionJob job, QueuedBackendCompletedNotification notification,
            bool onlyCallHandlerWhenCompleted = false)
        {
            // Serializes completion handling between notifications and the polling timer.
            await _gate.WaitAsync(); 
            try
            {
                if (job.IsCurrentlyProcessing100Percent) return;
                job.LastTimeNotifiedOrPolled = DateTime.UtcNow;
                // While this flag is set, progress notifications for the job are dropped.
                job.IsCurrentlyProcessing100Percent = true;
                // False when the server has not finished the job yet or the fetch failed.
                var completedAndResultFetched = await FillQueuedFunctionResultInNotification(notification);
                // A job whose task is already resolved is left alone; the finally block still
                // clears the flag and releases the gate.
                if(job.Task.IsCompleted) return;
                // Polling passes true, so the handler is called only when the result was actually
                // fetched; a real notification always reaches the handler.
                var shouldCallHandler = onlyCallHandlerWhenCompleted is false || completedAndResultFetched;
                var progressNotificationHandler = _handlersById.GetValueForKey(notification.LongRunningTaskId);
                if (shouldCallHandler && progressNotificationHandler != null)
                {
                    await progressNotificationHandler.Handle(notification);
                }
                // The server entry is deleted and the job removed before its task is resolved, so
                // GetJob returns null to code that continues after the job.
                if (completedAndResultFetched)
                {
                    await FinalizeAndRemoveQueuedFunction(notification);
                    job.OnJobCompleted(notification.QueuedFunctionResult);
                }
            }
            
            finally
            {
                // Runs on the early returns as well, so the flag and the gate are never left held.
                job.IsCurrentlyProcessing100Percent = false;
                _gate.Release();
            }
        }

        private async Task<bool> FillQueuedFunctionResultInNotification(QueuedBackendCompletedNotification notification)
        {
            var jobId = notification.LongRunningTaskId;
            
            try
            {
                // A non-Guid id throws FormatException; the exception is tracked below and the
                // method returns false.
                var guid = Guid.Parse(jobId);
                var queuedFunctionResult = await _apiClient.GetQueuedFunctionResult(guid);

                
                // A null result or an unset FinishedOn means the job is still running, so it stays
                // tracked and is polled again later.
                if (queuedFunctionResult?.FinishedOn != null)
                {
                    // The notification's message is replaced with the result serialized as JSON
                    // before handlers see it.
                    notification.Message = queuedFunctionResult.ToJson();
                    notification.QueuedFunctionResult = queuedFunctionResult;
                    return true;
                } 
            }
            catch (Exception exception) //Exceptions are results.... not perfect
            {
                NorrorelTracker.TrackException(exception);
            }

            return false;
        }

        private async Task FinalizeAndRemoveQueuedFunction(QueuedBackendNotification notification)
        {
            var jobId = notification.LongRunningTaskId;
            try
            {
                var guid = Guid.Parse(jobId);
                // If the delete throws, the handler and job stay in the dictionaries and the
                // exception is only tracked.
                await _apiClient.DeleteQueuedFunction(guid);
                _handlersById.Remove(jobId);
                lock (_jobsById) _jobsById.Remove(jobId);
            }
            catch (Exception exception) //Exceptions are results.... not perfect
            {
                NorrorelTracker.TrackException(exception);
            }
        }
        
        /// <summary>
        /// Timer callbacks can overlap on pool threads, so the busy flag is checked first; all
        /// exceptions are caught because this is async void.
        /// </summary>
        private async void PollingTimerOnElapsed(object? sender, ElapsedEventArgs e)
        {
            if (_isPollingBusy) return;
            _isPollingBusy = true;
            try
            {
                List<string> jobIds;
                // Iterates over a snapshot of the keys, because the dictionary changes during the
                // awaits below.
                lock (_jobsById) jobIds = _jobsById.Keys.ToList();
                foreach (var jobId in jobIds)
                {
                    // Example in polling-only mode: a job last heard from 2 s ago is under the 3 s
                    // gap and is skipped; on a tick about 4 s after that it is polled.
                    if(!TryGetJob(jobId, out var job) || job.IsPerpetual 
                       || DateTime.UtcNow - job.LastTimeNotifiedOrPolled < _minTimeBetweenPolls) continue;

                    // A faulted job is dropped from tracking and traced as an error with its
                    // exception message.
                    if (job.Task.IsFaulted)
                    {
                        lock (_jobsById) _jobsById.Remove(jobId);
                        NorrorelTracker.TrackTrace(NorrorelTrackCategory.QueuedBackendClient, "Queued function failed. Job id: {JobId}. Exception message: {ExceptionWithStackTrace}.", 
                            NorrorelTrackSeverity.Error, new NorrorelTrackProperties
                        {
                            { "JobId", jobId },
                            { "ExceptionWithStackTrace", job.Task.Exception.Message }
                        });
                    }
                    if (!job.Task.IsCompleted)
                    {
                        // The synthetic notification carries the seconds elapsed since the job was
                        // created and no message.
                        var completedNotification =
                            new QueuedBackendCompletedNotification(job.QueuedFunctionName, job.Id.ToString(),
                                null, (DateTime.UtcNow - job.TimeCreated).TotalSeconds, null);
                        // Passing true means the handler is called only if this poll actually
                        // fetches a finished result.
                        await ProcessNotificationForQueuedFunctionJob(job, completedNotification, true);
                    }
                }
            }
            catch (Exception exception)
            {
                NorrorelTracker.TrackException(exception);
            }
            finally
            {
                _isPollingBusy = false;
            }
        }
    }
}
