/*
 * Keeps a local mirror of server-held working copies so that functions run on an entity send only
 * JSON diffs. Create, Open and GetWorkingCopy deserialize the server payload and register the
 * entity under its working copy id in the shared state. Each registered id gets an "original"
 * clone for change detection, a "latest" clone that is the baseline for request diffs, and a
 * one-slot semaphore. ExecuteFunction needs that registration: it diffs the caller's object
 * against the latest clone, sends the patch, and applies the server's response patch to both the
 * clone and the caller's object. Close removes all local state for the copy and its sub working
 * copies. Queued functions skip this path and are enqueued under a job id.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient.Cache;
using Norrorel.Framework.ApiClient.Proxies;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using System.Threading.Tasks;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.JsonDiffPatch;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Tracking;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Norrorel.Framework.WorkingCopies;
using Norrorel.Framework.Cloning;

namespace Norrorel.Framework.ApiClient.ApiClients
{
    /// <summary>
    /// Adds working-copy tracking on top of NorrorelRestApiClient. All per-copy dictionaries live
    /// in ApiClientSharedState, so every client built with the same state object sees the same
    /// clones, checkpoints and semaphores.
    /// </summary>
    public abstract class NorrorelRestApiClientWithWorkingCopy : NorrorelRestApiClient, INorrorelApiClient, ICanExecuteTypedApiFunction, ICanExecuteApiFunction, ICanExecuteQueuedFunction
    {
        /// <summary>
        /// Holds OriginalWorkingCopies, LatestWorkingCopies, PendingChangesCheckpoints and
        /// Semaphores, all keyed by working copy id.
        /// </summary>
        private readonly ApiClientSharedState _apiClientSharedState;
        /// <summary>
        /// The same instance is also handed to the base constructor; it may be null, in which case
        /// handlers cannot be attached later.
        /// </summary>
        private NorrorelApiSessionExpirationData _sessionExpirationData;

        protected NorrorelRestApiClientWithWorkingCopy(INorrorelClientContext norrorelClientContext,
            ApiClientSharedState apiClientSharedState, ClientCacheSharedState clientCacheSharedState, IUiThreadInvoker uiThreadInvoker,
            INorrorelEventAggregator eventAggregator,
            NorrorelApiSessionExpirationData sessionExpirationData, EnvironmentTarget environmentTargetOverride = null) : base(norrorelClientContext,
            eventAggregator, clientCacheSharedState, sessionExpirationData, environmentTargetOverride)
        {
            _apiClientSharedState = apiClientSharedState;
            // When set, ExecuteFunction applies response patches to the caller's object through
            // this invoker instead of directly.
            UiThreadInvoker = uiThreadInvoker;
            _sessionExpirationData = sessionExpirationData;
        }

        /// <summary>
        /// Mutates the shared expiration data object rather than keeping the callbacks here; with
        /// no expiration data the call does nothing.
        /// </summary>
        public void SetSessionExpireCheckHandlers(Func<bool?> showSessionExpiredMsgBox, Func<Task> forceExit)
        {
            if (_sessionExpirationData != null)
            {
                _sessionExpirationData.ShowSessionExpiredMsgBox = showSessionExpiredMsgBox;
                _sessionExpirationData.ForceExit = forceExit;
            }
        }

        /// <summary>
        /// The response goes through the same processing as Open, so the new entity comes back with
        /// its WorkingCopyId set and already registered locally.
        /// </summary>
        public virtual async Task<T> Create<T>(FunctionArgument chainedFunctionArguments)
            where T : class, IDomainObject
        {
            using (new StopWatchTimer("ApiClient: Create " + typeof(T).Name, NorrorelTrackCategory.ServiceclientExecute))
            {
                var domainType = NorrorelDomainType.GetByType<T>();

                var apiPayload = new NorrorelApiPayload
                {
                    FunctionArgument = chainedFunctionArguments
                };

                // Entity id 0 is sent because the entity has no id before creation.
                var result = await EntityServiceProxy.ExecuteFunction(domainType, 0, NorrorelApiFunction.Create, apiPayload);
                return await ProcessResponse<T>(result);
            }
        }

        public async Task<T> Open<T>(int id, string entityPassword = null) 
            where T : class, IDomainObject
        {
            return (T)await Open(NorrorelDomainType.GetByType<T>(), id, entityPassword);
        }
       
        /// <summary>
        /// The domainobject argument is not used; only T and id decide what is opened.
        /// </summary>
        public async Task<T> Open<T>(T domainobject, int id, string entityPassword=null)  where T : class, IDomainObject
        {
            return await Open<T>(id, entityPassword);
        }       
        
        public async Task<IDomainObject> Open(IDomainObject domainobject, int id, string entityPassword=null)
        {
            return await Open(domainobject.GetMappedDomainType(), id, entityPassword);
        }
        
        /// <summary>
        /// The server answers with a payload that carries a working copy id. ProcessResponse
        /// registers the entity under that id before ApiClientProcessor.OnAfterGet runs, so the
        /// hook sees a registered entity.
        /// </summary>
        public virtual async Task<IDomainObject> Open(NorrorelDomainType domainType, int id, string entityPassword=null)
        {
            Ensure.NotNull(domainType, "domainType != null");
            using (new StopWatchTimer($"ApiClient: Open {domainType.Name}:{id}", NorrorelTrackCategory.ServiceclientExecute))
            {
                // An empty payload is sent; the optional password travels as a separate argument
                // to the proxy.
                var entityJson = await EntityServiceProxy.ExecuteFunction(domainType, id, NorrorelApiFunction.Open, new NorrorelApiPayload(), null, entityPassword);
                var result = await ProcessResponse(domainType.DomainObjectType, entityJson);
                
                if(ApiClientProcessor != null)
                {
                    await ApiClientProcessor.OnAfterGet(result);
                }

                return result;
            }
        }
        
        /// <summary>
        /// Fetches an existing working copy by its id rather than by entity id, so entity id 0 is
        /// sent. Registering the result overwrites both local clones and drops any pending-changes
        /// checkpoint for that id.
        /// </summary>
        public async Task<T> GetWorkingCopy<T>(int workingCopyId, string entityPassword=null, bool throwExceptionIfNoAccess=true)
            where T : class, IDomainObject
        {
            using (new StopWatchTimer($"ApiClient: GetWorkingCopy {typeof(T).Name}:{workingCopyId}", NorrorelTrackCategory.ServiceclientExecute))
            {
                var domainType = NorrorelDomainType.GetByType<T>();

                var apiPayload = new NorrorelApiPayload
                {
                    WorkingCopyId = workingCopyId,
                };

                // The Bool flag is sent only in the no-throw case; otherwise FunctionArgument
                // stays unset.
                if (throwExceptionIfNoAccess == false)
                {
                    apiPayload.FunctionArgument = new FunctionArgument { Bool = true };
                }
                
                var result = await EntityServiceProxy.ExecuteFunction(domainType, 0, NorrorelApiFunction.GetWorkingCopy, apiPayload, null, entityPassword);
                return await ProcessResponse<T>(result);
            }
        }

        private async Task<T> ProcessResponse<T>(string jsonResponse) where T:IDomainObject
        {
            return (T)await ProcessResponse(typeof(T), jsonResponse);
        }

        /// <summary>
        /// Parsing runs on a thread-pool task. If the deserialized entity is not an IDomainObject,
        /// `as` yields null and the next assignment throws a NullReferenceException.
        /// </summary>
        private async Task<IDomainObject> ProcessResponse(Type domainType, string jsonResponse)
        {
            return await Task.Run<IDomainObject>( () =>
            {
                var x = jsonResponse.FromJson<NorrorelApiPayload>();
                var result = x.JsonEntity.FromJson(domainType) as IDomainObject;
                // Copies the id from the envelope onto the entity. Later ExecuteFunction, Close
                // and HasChanges calls look up the shared state by this id.
                result.WorkingCopyId = x.WorkingCopyId;
                RegisterOrUpdateLocalWorkingCopy(x.WorkingCopyId, result);

                return result;

            });
        }

        /// <summary>
        /// Stores two separate clones so they can diverge. The latest clone is patched on every
        /// executed function, while the original is replaced only by a successful Save or by
        /// re-registering. The semaphore is created only once per id, so re-registering keeps the
        /// lock object that an in-flight call may hold.
        /// </summary>
        public void RegisterOrUpdateLocalWorkingCopy(int workingCopyId, IDomainObject entity)
        {
            _apiClientSharedState.OriginalWorkingCopies[workingCopyId] = entity.CloneWithoutRelatedData();
            _apiClientSharedState.LatestWorkingCopies[workingCopyId] = entity.CloneWithoutRelatedData();
            if (!_apiClientSharedState.Semaphores.ContainsKey(workingCopyId))
                _apiClientSharedState.Semaphores.Add(workingCopyId, new SemaphoreSlim(1));

            // Reset pending changes checkpoint. 
            if (_apiClientSharedState.PendingChangesCheckpoints.ContainsKey(workingCopyId))
                _apiClientSharedState.PendingChangesCheckpoints.Remove(workingCopyId);
        }

        /// <summary>
        /// Registers only sub entities whose WorkingCopyId appears in the main entity's
        /// SubWorkingCopies; any others are ignored. ToDictionary throws ArgumentException if two
        /// sub entities share a WorkingCopyId.
        /// </summary>
        public void RegisterSubWorkingCopies(IHasSubWorkingCopies mainEntity, IEnumerable<IDomainObject> subworkingcopyEntities)
        {
            if (mainEntity.SubWorkingCopies.IsNullOrEmpty() || subworkingcopyEntities.IsNullOrEmpty())
                return;

            var teamDictionary = subworkingcopyEntities.ToDictionary(x => x.WorkingCopyId);
            foreach (SubWorkingCopy workingcopy in mainEntity.SubWorkingCopies)
            {
                if (teamDictionary.ContainsKey(workingcopy.WorkingCopyId))
                {
                    int workingCopyId = workingcopy.WorkingCopyId;
                    IDomainObject team = teamDictionary.GetValueForKey(workingCopyId);
                    RegisterOrUpdateLocalWorkingCopy(workingCopyId, team);
                }
            }
        }

        /// <summary>
        /// Waits for any running ExecuteFunction on the same working copy before closing it on the
        /// server. Afterwards the copy, its sub working copies and the semaphore are all gone
        /// locally.
        /// </summary>
        public virtual async Task Close(IDomainObject domainObject)
        {
            Ensure.NotNull(domainObject, "The entity cannot be null");

            using var sw = new StopWatchTimer("ApiClient: Close " + domainObject.DebugValue, NorrorelTrackCategory.None);
            // No semaphore means the id was never registered or was already closed, so no server
            // call is made. A trace is written only for nonzero ids.
            if (!_apiClientSharedState.Semaphores.TryGetValue(domainObject.WorkingCopyId, out SemaphoreSlim semaphore))
            {
                // A Save call after a Close call, for instance. Nothing to release anyway. 
                if (domainObject.WorkingCopyId != 0)
                    NorrorelTracker.TrackTrace(NorrorelTrackCategory.None,
                        $"WorkingCopyId: {domainObject.WorkingCopyId} of DomainObject {domainObject.GetMappedDomainType().Name} : {domainObject.Id} wasn't available in the Semaphore Dictionary anymore.");
                return;
            }

            sw.IntermediateResult($"Awaiting semaphore before attempting close of {domainObject.GetType().Name}:{domainObject.Id} workingcopy : {domainObject.WorkingCopyId}");
            await semaphore.WaitAsync();
            try
            {
                var apiPayload = new NorrorelApiPayload
                {
                    WorkingCopyId = domainObject.WorkingCopyId
                };

                var result = await EntityServiceProxy.ExecuteFunction(domainObject.GetMappedDomainType(), domainObject.Id, NorrorelApiFunction.Close, apiPayload);
                // The parsed payload is discarded. A malformed reply still throws here, and the
                // exception reaches the caller after the finally block has run.
                result.FromJson<NorrorelApiPayload>();
            }
            finally
            {
                // This runs in finally, so local state is dropped even when the server call fails.
                _apiClientSharedState.RemoveWorkingCopy(domainObject.WorkingCopyId);
                sw.IntermediateResult($"Release sempahore after close of {domainObject.GetType().Name}:{domainObject.Id} workingcopy : {domainObject.WorkingCopyId}");

                // Sub working copies are removed only locally; no Close call is sent for them.
                if (domainObject is IHasSubWorkingCopies x)
                {
                    foreach (var workingcopy in x.SubWorkingCopies)
                    {
                        _apiClientSharedState.RemoveWorkingCopy(workingcopy.WorkingCopyId);
                    }
                }

                // Zero marks the object as unregistered. After this, ExecuteFunction throws,
                // GetChangesFromLastCheckpoint returns an empty patch, and a second Close returns
                // early.
                domainObject.WorkingCopyId = 0;

                // The entry was already removed from Semaphores, so no later lookup for this id
                // can reach the disposed semaphore.
                semaphore.Release();
                semaphore.Dispose();
            }
        }

        /// <summary>
        /// Save is simply ExecuteFunction with the Save function; the Save-specific baseline update
        /// happens there.
        /// </summary>
        public override async Task<FunctionResponse> Save<T>(T domainObject)
        {
            Ensure.NotNull(domainObject, "The entity cannot be null");

            using var sw = new StopWatchTimer("ApiClient: Save (working copy) '" + domainObject.DebugValue + "'", NorrorelTrackCategory.ServiceclientExecute);

            return await ExecuteFunction(NorrorelApiFunction.Save, domainObject);
        }

        /// <summary>
        /// Snapshots the current state so that HasChanges reports only edits made after this call.
        /// The checkpoint is cleared by a successful Save, by re-registration and by Close.
        /// </summary>
        public virtual void ResetPendingChangesCheckpoint<T>(T domainObject)
            where T : class, IDomainObject
        {
            _apiClientSharedState.PendingChangesCheckpoints[domainObject.WorkingCopyId] = (IDomainObject)domainObject.CloneWithoutRelatedData<T>();
        }

        public virtual JsonDiffPatch.NorrorelJsonDiffPatch GetChangesFromLastCheckpoint<T>(T domainObject) 
            where T : class, IDomainObject
        {
            Ensure.NotNull(domainObject, "The entity cannot be null");

            using (new StopWatchTimer("ApiClient: HasChanges '" + domainObject.DebugValue + "'", NorrorelTrackCategory.ServiceclientExecute))
            {
                if (domainObject.WorkingCopyId == 0)
                {
                    // this object does not have a workingcopy yet, or was not opened through NorrorelClient and properly registered, so return no changes
                    return new JsonDiffPatch.NorrorelJsonDiffPatch();
                }

                // A checkpoint takes precedence over the original. For example, if the copy opened
                // with Name "A" and a checkpoint was taken at "B", an object still at "B" shows no
                // changes. If neither entry exists, original is null.
                var original = (T)(_apiClientSharedState.PendingChangesCheckpoints.GetValueForKey(domainObject.WorkingCopyId) ??
                                   _apiClientSharedState.OriginalWorkingCopies.GetValueForKey(domainObject.WorkingCopyId));

                // Uses SkipDefaultValues mode, unlike the Default mode that ExecuteFunction uses
                // when building request patches.
                var diffpatcher = new NorrorelJsonDiffPatcher(NorrorelJsonMode.SkipDefaultValues, false, true);
                var patch = diffpatcher.GetChanges(original, domainObject);

                return patch;
            }
        }

        public virtual bool HasChanges<T>(T domainObject)
            where T : class, IDomainObject
        {
            // True when the patch from the checkpoint (or the original) holds at least one entry.
            return GetChangesFromLastCheckpoint(domainObject).Count > 0;
        }

        /// <summary>
        /// Builds a request from the caller's edits, sends it under the working copy's semaphore,
        /// and then brings both the local latest clone and the caller's object up to the server's
        /// state.
        /// </summary>
        public virtual async Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler handler=null)
        {
            var sw = new StopWatchTimer(() => $"{nameof(NorrorelRestApiClientWithWorkingCopy)}.{nameof(ExecuteFunction)}({apiFunction.Name})",
                NorrorelTrackCategory.ServiceclientExecute, new NorrorelTrackProperties { { "ApiFunction", apiFunction.Name } });
            
            try
            {
                // Nothing returns before the null check, so a null domainObject is accepted for
                // it.
                if (apiFunction == NorrorelApiFunction.Nothing)
                {
                    return FunctionResponse.Ok();
                }
                
                Ensure.NotNull(domainObject, "The entity cannot be null");
                await NotificationHandler.ReconnectIfNeeded();

                using (new StopWatchTimer($"ApiClient: ExecuteFunction.{apiFunction} for '{domainObject.DebugValue}'", NorrorelTrackCategory.ServiceclientExecute))
                {
                    if (apiFunction == NorrorelApiFunction.Close || apiFunction == NorrorelApiFunction.Open)
                        throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Do not call Open & Close directly as ExecuteFunction. Use the Open & Close methods instead.");

                    if (apiFunction.IsQueuedFunction)
                        throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Do not use ExecuteFunction() for ApiFunctions attributed with the QueuedFunctionAttribute. Use ExecuteQueuedFunction() instead.");

                    // NoWorkingCopy functions go straight to the base client, with no semaphore,
                    // diff or working copy state involved.
                    if (apiFunction.NoWorkingCopy)
                    {
                        // don't serialize entity into apipayload - if this static function needs a domain object, it will be passed as part of the functionargument
                        return await base.ExecuteFunction(apiFunction, domainObject.GetMappedDomainType(), domainObject.Id, functionArgument, handler);                       
                    }

                    var workingCopyId = domainObject.WorkingCopyId;
                    // Unregistered or closed objects have id 0 and are rejected here.
                    if (workingCopyId == 0)
                    {
                        throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Cannot execute {apiFunction} because that function requires a WorkingCopy and WorkingCopyId==0. Only call functions with [NoWorkingCopy] applied");
                    }

                    // The indexer throws KeyNotFoundException for a nonzero id that is not
                    // registered in this shared state. The semaphore serializes calls per copy, so
                    // no two calls diff against or patch the same latest clone at once.
                    var semaphore = _apiClientSharedState.Semaphores[workingCopyId];
                    await semaphore.WaitAsync();
                    try
                    {
                        var requestPayload = new NorrorelApiPayload
                        {
                            WorkingCopyId = workingCopyId,
                            FunctionArgument = functionArgument ?? new FunctionArgument()
                        };

                        var latestWorkingCopy = _apiClientSharedState.LatestWorkingCopies.GetValueForKey(workingCopyId);
                        if(latestWorkingCopy == null)
                        {
                            throw new NorrorelException(NorrorelExceptionCode.ToRefactor,
                                $"The entity '{domainObject.DisplayValue}' had no WorkingCopy when trying to {nameof(ExecuteFunction)}.{apiFunction}.");
                        }

                        var diffpatcher = new NorrorelJsonDiffPatcher(NorrorelJsonMode.Default, false, true);

                        // The patch holds only the caller's edits since the last sync. For
                        // example, if latest has Name "A" and the caller set "B", only Name is
                        // sent.
                        var requestPatch = diffpatcher.GetChanges(latestWorkingCopy, domainObject);
                        requestPayload.JsonPatch = requestPatch.ToJson();

                        var rawResponse = await EntityServiceProxy.ExecuteFunction(domainObject.GetMappedDomainType(), domainObject.Id, apiFunction, requestPayload, handler);
                        // Applied only after the proxy call returns without throwing, so latest
                        // then mirrors what the server received. If the call throws, latest is
                        // unchanged and the same edits are sent again next time.
                        diffpatcher.ApplyPatch(latestWorkingCopy, requestPatch);

                        var responsePayload = rawResponse.FromJson<NorrorelApiPayload>();

                        var responsePatch = responsePayload.JsonPatch.FromJson<JsonDiffPatch.NorrorelJsonDiffPatch>();
                        var response = responsePayload.FunctionResponse;

                        // The response patch carries changes made on the server. It is applied to
                        // latest first and then to the caller's object, keeping both in line with
                        // the server.
                        diffpatcher.ApplyPatch(latestWorkingCopy, responsePatch);

                        if (UiThreadInvoker != null)
                        {
                            UiThreadInvoker.Invoke(() => { diffpatcher.ApplyPatch(domainObject, responsePatch); });
                        }
                        else
                        {
                            diffpatcher.ApplyPatch(domainObject, responsePatch);
                        }

                        _apiClientSharedState.LatestWorkingCopies[workingCopyId] = latestWorkingCopy;
                        // After a successful Save, latest becomes the new original, so HasChanges
                        // is false until the next edit. A failed Save leaves the old original in
                        // place.
                        if (apiFunction == NorrorelApiFunction.Save && response.Success)
                        {
                            _apiClientSharedState.OriginalWorkingCopies[workingCopyId] = latestWorkingCopy.CloneWithoutRelatedData();
                            
                            // Clear out previous "setpoint checkpoint" used for HasChanges diffpatch: after Save, it should be empty (or at least the same as original)
                            if (_apiClientSharedState.PendingChangesCheckpoints.ContainsKey(workingCopyId))
                                _apiClientSharedState.PendingChangesCheckpoints.Remove(workingCopyId);
                        }
                        
                        // Notifications are handled while the semaphore is still held, and the
                        // response is returned whether or not it succeeded.
                        await HandleNotifications(response.Notifications);
                        return response;
                    }
                    finally
                    {
                        // Released on every path, including exceptions, so a failed call does not
                        // block later calls or Close.
                        semaphore?.Release();
                    }
                }
            }
            finally
            {
                // The outer timer is disposed in finally, so it covers the early Nothing return as
                // well as exceptions.
                sw?.Dispose();
            }
        }

        /// <summary>
        /// Serializes the typed argument as JSON inside a FunctionArgument. A failed response
        /// becomes an exception carrying the server's failure title and reason.
        /// </summary>
        public async Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument)
        {
            using var sw = new StopWatchTimer(() => $"{nameof(NorrorelRestApiClientWithWorkingCopy)}.{nameof(ExecuteTypedFunction)}<{nameof(TArgs)}>({apiFunction.Name})",
                    NorrorelTrackCategory.ServiceclientExecute, new NorrorelTrackProperties { { "ApiFunction", apiFunction.Name } });
            
            var response = await ExecuteFunction(apiFunction, domainObject, new FunctionArgument().WithJsonObject(functionArgument));
            if (response.Success)
                 return;

            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, response.ReasonFailureTitle, response.ReasonFailure);
        }

        public async Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument)
        {
            using var sw = new StopWatchTimer(() => $"{nameof(NorrorelRestApiClientWithWorkingCopy)}.{nameof(ExecuteTypedFunction)}<{nameof(TArgs)}, {nameof(TResult)}>({apiFunction.Name})",
                NorrorelTrackCategory.ServiceclientExecute, new NorrorelTrackProperties { { "ApiFunction", apiFunction.Name } });

            var response = await ExecuteFunction(apiFunction, domainObject, new FunctionArgument().WithJsonObject(functionArgument));
            if (response.Success)
            {
                // The result's Json is deserialized into TResult; this happens only when Success
                // is true.
                return response.Result.Json.FromJson<TResult>();
            }

            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, response.ReasonFailureTitle, response.ReasonFailure);
        }

        /// <summary>
        /// Generates a fresh job id and returns it once the function is enqueued. Callers poll
        /// GetQueuedFunctionResult with that id.
        /// </summary>
        public virtual async Task<Guid> ExecuteQueuedFunction(NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument = null)
        {
            using var sw = new StopWatchTimer(() => $"{nameof(NorrorelRestApiClientWithWorkingCopy)}.{nameof(ExecuteQueuedFunction)}({apiFunction.Name})",
                NorrorelTrackCategory.ServiceclientExecute, new NorrorelTrackProperties { { "ApiFunction", apiFunction.Name } });

            using (new StopWatchTimer($"{nameof(ApiClient)}.{nameof(ExecuteQueuedFunction)}({apiFunction.Name}:{domainType.Name}:{entityId})", NorrorelTrackCategory.ServiceclientExecute))
            {
                var jobId = Guid.NewGuid();
                await this.EnqueueFunction(jobId, domainType, entityId, workingCopyId, apiFunction, functionArgument);
                return jobId;
            }
        }

        /// <summary>
        /// Same as the overload above, but with a caller-supplied job id.
        /// </summary>
        public virtual async Task<Guid> ExecuteQueuedFunction(Guid jobId, NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument = null)
        {
            using var sw = new StopWatchTimer(() => $"{nameof(NorrorelRestApiClientWithWorkingCopy)}.{nameof(ExecuteQueuedFunction)}({apiFunction.Name})",
                NorrorelTrackCategory.ServiceclientExecute, new NorrorelTrackProperties { { "ApiFunction", apiFunction.Name } });

            using (new StopWatchTimer($"{nameof(ApiClient)}.{nameof(ExecuteQueuedFunction)}({apiFunction.Name}:{domainType.Name}:{entityId})", NorrorelTrackCategory.ServiceclientExecute))
            {
                await this.EnqueueFunction(jobId, domainType, entityId, workingCopyId, apiFunction, functionArgument);
                return jobId;
            }
        }

        public async Task<EnqueueResponse> EnqueueFunction(Guid jobId, NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            // The reverse of ExecuteFunction's guard: only functions marked as queued may be
            // enqueued.
            if (!apiFunction.IsQueuedFunction)
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Do not use ExecuteQueuedFunction() for ApiFunctions that are not attributed with the QueuedFunctionAttribute. Use ExecuteFunction() instead.");

            return await EntityServiceProxy.EnqueueFunction(jobId, domainType, entityId, workingCopyId, apiFunction, functionArgument);
        }

        /// <summary>
        /// Passes straight through to the proxy with the job id returned by ExecuteQueuedFunction.
        /// </summary>
        public Task<QueuedFunctionResult> GetQueuedFunctionResult(Guid jobId)
        {
            return EntityServiceProxy.GetQueuedFunctionResult(jobId);
        }

        public Task DeleteQueuedFunction(Guid jobId)
        {
            return EntityServiceProxy.DeleteQueuedFunction(jobId);
        }
    }
}
