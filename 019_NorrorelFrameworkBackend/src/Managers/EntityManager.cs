/*
 * Serves API requests for one domain object type T by combining a repository for reads and writes,
 * an entity processor whose hooks run around fetch, create, open, save, close and delete, and a
 * working-copy manager that keeps server-side copies keyed by working copy id. Create and Open
 * register a working copy. Later ExecuteApiFunction or SaveEntity calls send a JSON diff patch
 * that is applied to that copy, then a function executor runs, and the changes it made come back
 * as a patch. Saving goes through PersistEntity, which checks create or update rights, saves, runs
 * the save hooks and sends an entity notification. CloseEntity removes the working copy and any
 * sub working copies.
 */
namespace Norrorel.Framework.Backend.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Backend.EntityProcessors;
    using Norrorel.Framework.Backend.FunctionExecutors;
    using Norrorel.Framework.Backend.Interfaces;
    using Norrorel.Framework.Backend.ManagerInterfaces;
    using Norrorel.Framework.Backend.Repositories;
    using Norrorel.Framework.Cloning;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Delete;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.DomainObjects;
    using Norrorel.Framework.DomainObjects.System;
    using Norrorel.Framework.Enums;
    using Norrorel.Framework.Exceptions;
    using Norrorel.Framework.Extensions;
    using Norrorel.Framework.Helpers;
    using Norrorel.Framework.JsonDiffPatch;
    using Norrorel.Framework.ListObjects;
    using Norrorel.Framework.Security;
    using Norrorel.Framework.Tracking;
    using Norrorel.Framework.WorkingCopies;

    /// <summary>
    /// EntityManager handles all RestApi request for the domainobject it is managing.
    /// </summary>
    /// <typeparam name="T">The DomainObject itself.</typeparam>
    public class EntityManager<T> : ManagerBase, IEntityManager<T>
        where T : DomainObject, new()
    {
        /// <summary>
        /// Keeps reference to the repository for the domain object.
        /// </summary>
        private readonly IEntityRepository<T> _entityRepository;

        /// <summary>
        /// Keeps reference to the processor for the domain object.
        /// </summary>
        private readonly IEntityProcessor<T> _entityProcessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityManager{T}"/> class.
        /// </summary>
        /// <param name="backendServices">The frameworkservices.</param>
        public EntityManager(IBackendServices backendServices)
            : base(backendServices)
        {
            // Both are resolved once per manager instance from the factories for T, and every
            // method below shares these two instances.
            _entityRepository = backendServices.RepoFactory.GetRepository<T>();
            _entityProcessor = backendServices.ProcessorFactory.CreateEntityProcessor<T>(backendServices);
        }

        /// <summary>
        /// Centralized method for servicing api requests, for all domainobjects.
        /// </summary>
        /// <param name="entityid">The entity id.</param>
        /// <param name="workingcopyid">The workingcopyid.</param>
        /// <param name="apiFunction">The api function to execute.</param>
        /// <param name="functionArgument">The arguments for the function.</param>
        /// <param name="clientpatch">The patch which the client has applied to the object.</param>
        /// <param name="functionresponse">An instance of the functionresponse object.</param>
        /// <returns>A task with the result being the diffpatch.</returns>
        public async Task<NorrorelJsonDiffPatch> ExecuteApiFunction(int entityid, int workingcopyid, NorrorelApiFunction apiFunction, FunctionArgument functionArgument, NorrorelJsonDiffPatch clientpatch, FunctionResponse functionresponse)
        {
            // The using declaration disposes the timer when the method returns or throws, while
            // the START text is recorded at once, so both ends of the call are tracked.
            using var sw = new StopWatchTimer($"EntityManager.ExecuteApiFunction END for '{apiFunction}' on entity '{typeof(T).Name}:{entityid}'", NorrorelTrackCategory.Repository);
            sw.IntermediateResult($"EntityManager.ExecuteApiFunction START for '{apiFunction}' on entity '{typeof(T).Name}:{entityid}'");

            // These four functions manage the working-copy lifecycle and have their own methods
            // (CreateEntity, CloseEntity, OpenEntity, GetWorkingCopy), so routing them through
            // here throws. Save is not in this list and continues below with persisting switched
            // on.
            if (apiFunction == NorrorelApiFunction.Close || apiFunction == NorrorelApiFunction.Open || apiFunction == NorrorelApiFunction.GetWorkingCopy || apiFunction == NorrorelApiFunction.Create)
            {
                throw new NorrorelException(
                    NorrorelExceptionCode.ToRefactor,
                    "Do not call Close,Save,Open, GetWorkingcopy directly as ExecuteFunction. Use the Create, Close,Save or Open methods instead.");
            }

            // ServerContext is read further down for the session permission set and the session
            // user. Checking it here fails with a clear message before any executor or working
            // copy is touched.
            if (ServerContext == null)
            {
                throw new NorrorelException(
                    NorrorelExceptionCode.ToRefactor,
                    "The Bestmixservercontext must be initalized before calling ExecuteApiFunction !");
            }

            // Only Save persists the working copy to the repository after the executor runs. Every
            // other function only updates the cached working copy.
            var persistDuringFunction = apiFunction == NorrorelApiFunction.Save;

            // The remaining flags come from the function value itself. NoWorkingCopy skips loading
            // and patching a working copy, RequiresValidEntity validates before the executor runs,
            // and FeatureNames are checked against the session permission set.
            return await ExecuteApiFunctionCore(entityid, workingcopyid, clientpatch, persistDuringFunction, apiFunction, functionArgument, functionresponse, apiFunction.NoWorkingCopy, apiFunction.RequiresValidEntity, apiFunction.FeatureNames);
        }

        /// <summary>
        /// Persists an entity the traditional way with the response in a persistable way.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>A FunctionResponse object.</returns>
        public async Task<FunctionResponse> SaveEntityWithoutWorkingCopy(T entity)
        {
            using var sw = new StopWatchTimer($"SaveEntityWithoutWorkingCopy END on entity '{entity.GetType().Name}:{entity.Id}'", NorrorelTrackCategory.DiffProcessing);
            sw.IntermediateResult($"SaveEntityWithoutWorkingCopy START for entity '{typeof(T).Name}:{entity.Id}'");

            // Validation results are read from entity.FieldErrors afterwards. With any field error
            // the entity is not persisted, and the caller gets a failed response rather than an
            // exception.
            await BackendServices.ValidatorFacade.Validate(BackendServices, entity);
            sw.IntermediateResult("SaveEntityWithoutWorkingCopy - entity validated");

            if (entity.FieldErrors.HasErrors())
            {
                return FunctionResponse.Fail(NorrorelTranslateToken.Errors_ValidItemRequired);
            }

            var functionresponse = FunctionResponse.Ok();

            // PersistEntity throws for dummy entities, missing create or update rights and failing
            // saves, so those cases reach the caller as exceptions and not as a failed response.
            await PersistEntity(entity, functionresponse);
            sw.IntermediateResult("SaveEntityWithoutWorkingCopy - entity saved");

            // The processor can add data to the successful response only after the save and the
            // notification have completed.
            _entityProcessor.OnCreateOkResponseForSaveWithoutWorkingCopy(entity, functionresponse);

            return functionresponse;
        }

        /// <summary>
        /// Gets the count of all entities.
        /// </summary>
        /// <returns>The count of all entities.</returns>
        public async Task<int> GetCount()
        {
            // The count uses the same ServerContext.ApiFilter as GetListObjects, so both describe
            // the same filtered set.
            var result = await _entityRepository.GetCount(ServerContext.ApiFilter);
            return result;
        }

        /// <summary>
        /// Gets all entities.
        /// </summary>
        /// <returns>All entities.</returns>
        public async Task<List<IListObject>> GetListObjects()
        {
            // Only the always-available fields are fetched for list use. A null or empty result
            // returns a fresh empty list, so callers never get null, and the sorting and the list
            // hook are skipped.
            var result = await _entityRepository.GetListObjects(filter: ServerContext.ApiFilter, fetchmode: EntityFieldMode.OnlyAlwaysAvailableFields);
            if (result.IsNullOrEmpty())
            {
                return new List<IListObject>();
            }

            // Hierarchical types are sorted by parent id and then by sibling position, which
            // groups siblings under their parent in order. For example, items with (ParentId,
            // SiblingPosition) of (2,1), (1,2), (1,1) come out as (1,1), (1,2), (2,1). This branch
            // wins over display sequence when T implements both interfaces.
            if (typeof(IHierarchical).IsAssignableFrom(typeof(T)))
            {
                result = result.Cast<IHierarchical>().OrderBy(x => x.ParentId).ThenBy(x => x.SiblingPosition).Cast<IListObject>().ToList();
            }
            else if (typeof(T).Is<IHasDisplaySequence>())
            {
                result = result.OrderByDisplaySequence(false).ToList();
            }

            // The processor hook receives the already sorted list, and the same list instance is
            // returned afterwards.
            await _entityProcessor.OnAfterListFetchedCore(result);

            return result;
        }

        /// <summary>
        /// Gets an entity by id.
        /// </summary>
        /// <param name="id">The id of the entity.</param>
        /// <param name="entityPassword">The entity password.</param>
        /// <returns>The entity.</returns>
        public async Task<T> GetEntity(int id, string entityPassword)
        {
            // All fields are fetched because the whole entity is returned. The password check runs
            // before the read permission check, and the fetch hook runs only when the repository
            // found an entity.
            var entity = await _entityRepository.GetById(id, EntityFieldMode.AllFields);
            VerifyHasPassword(entity, entityPassword);

            await BackendServices.SecurityManager.RequireEntityPermission(entity, EntityPermission.Read, true, true);

            if (entity != null)
            {
                await _entityProcessor.OnAfterEntityFetchedCore(entity, false);
            }

            return entity;
        }

        /// <summary>
        /// Verifies whether a passwordprotected entity is correctly opened.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="entityPassword">The password to verify.</param>
        private void VerifyHasPassword(T entity, string entityPassword)
        {
            // An entity that does not implement IHasPassword, including null, passes without a
            // check. The header name goes into the message so the client knows where the password
            // is expected.
            if (entity is IHasPassword entityWithPassword && !entityWithPassword.VerifyPassword(entityPassword))
            {
                throw new NorrorelException(NorrorelExceptionCode.WrongItemPassword, "This entity is password protected. No or wrong password was set in the api call header '" + ApiHeader.EntityPassword + "'");
            }
        }

        /// <summary>
        /// Entity is inserted or updated.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>An awaitable task awaitable on the entity.</returns>
        public virtual async Task<NorrorelJsonDiffPatch> InsertOrUpdateEntity(T entity)
        {
            // Dummy entities are system generated and are rejected before any permission check,
            // validation or hook runs. PersistEntity uses the same guard.
            if (entity.IsDummy)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, "System generated entity " + entity.DisplayValue + " is not allowed to be persisted!");
            }

            // notNew holds the value of entity.IsNew. When it is true the branches below use
            // Create permission, the created hook and a Create notification, and when it is false
            // they use Update.
            var notNew = entity.IsNew;

            // The clone is taken before audit data, hooks and the save change the entity, so the
            // patch returned at the end contains everything those steps changed, such as values
            // the repository sets on save.
            var resultEntity = NorrorelCloner.Clone(entity);

            if (notNew)
            {
                await BackendServices.SecurityManager.RequireEntityPermission(entity, EntityPermission.Create, true, true);
            }
            else
            {
                await BackendServices.SecurityManager.RequireEntityPermission(entity, EntityPermission.Update, true, true);
            }

            // Unlike SaveEntityWithoutWorkingCopy, validation errors here throw a DomainException
            // instead of returning a failed response.
            await BackendServices.ValidatorFacade.Validate(BackendServices, entity);

            if (entity.FieldErrors.HasErrors())
            {
                throw new NorrorelException(NorrorelExceptionCode.DomainException, "Entity '" + entity.DomainKey + "' is not valid.");
            }

            // Audit data is stamped with the session username before any save hook runs, so the
            // hooks and the repository see it.
            entity.SetAuditData(ServerContext.Session.Username, false);

            if (notNew)
            {
                // New entities get the creation hook here as well. Entities built outside
                // CreateEntity are therefore initialized by the processor before they are saved.
                await _entityProcessor.OnAfterEntityCreatedCore(entity);
            }

            await _entityProcessor.OnBeforeEntitySaved(entity, false);

            await _entityRepository.Save(entity);

            // The second argument is notNew, so the after-save hook is told whether this save
            // created the entity.
            await _entityProcessor.OnAfterEntitySaved(entity, notNew);

            // The diff runs from the pre-save clone to the saved entity, with unknown properties
            // not ignored, which is the same patch setup used for the other result patches.
            var patch = new NorrorelJsonDiffPatcher(NorrorelJsonMode.ClientSide, false).GetChanges(resultEntity, entity);

            // Notify reloads the entity by its id, which is read after the save.
            if (notNew)
            {
                await Notify(entity.Id, EntityAction.Create);
            }
            else
            {
                await Notify(entity.Id, EntityAction.Update);
            }

            return patch;
        }

        /// <summary>
        /// Deletes an entity.
        /// </summary>
        /// <param name="id">The entity id.</param>
        /// <param name="info">Progress info for multiple deletes.</param>
        /// <returns>A task with the result being an awaitable DeleteProgressInfo.</returns>
        public virtual async Task<DeleteProgressInfo> DeleteEntity(int id, DeleteProgressInfo info)
        {
            // Only the always-available fields are loaded. The order is read permission for
            // delete, then the before-delete hook, and then the Delete executor does the actual
            // removal.
            var entityToDelete = await _entityRepository.GetById(id, EntityFieldMode.OnlyAlwaysAvailableFields);

            await BackendServices.SecurityManager.RequireEntityPermission(entityToDelete, EntityPermission.Delete, true, true);

            await _entityProcessor.OnBeforeEntityDeleted(entityToDelete);

            var function = BackendServices.ExecutorFactory.GetFunctionExecutor(NorrorelApiFunction.Delete, BackendServices);

            function.Entity = entityToDelete;

            // info travels to the executor as the pass-through object, and this same instance is
            // returned. Any progress the executor records on it therefore reaches the caller.
            var response = await function.Execute(new FunctionArgument().WithPassThroughObject(info));

            // A failed executor response becomes an exception carrying its ReasonFailure, so the
            // after-delete hook and the notification are skipped.
            if (!response.Success)
            {
                throw new NorrorelException(NorrorelExceptionCode.ApiFunction, response.ReasonFailure);
            }

            // In a multi-step delete, only the call where info reports finished runs the
            // after-delete hook and may send a notification. Earlier calls only return info.
            if (info.IsFinished)
            {
                // last delete so can be cleaned
                await _entityProcessor.OnAfterEntityDeleted(entityToDelete);
                if (!info.BlockNotification)
                {
                    // The notification is built from the entity loaded before the delete and is
                    // not reloaded by id, unlike the one sent by Notify.
                    BackendServices.NotificationApiProxy.SendEntityNotification(ServerContext, EntityAction.Delete, entityToDelete.ConvertToListObject());
                }
            }

            return info;
        }

        /// <summary>
        /// Saves a domain object. Resulting information is then returned in the functionResponse
        /// </summary>
        /// <param name="entityId">The domainobject id.</param>
        /// <param name="workingcopyid">The workingcopyid.</param>
        /// <param name="diffpatch">The patch the client made.</param>
        /// <returns>The response from applying the diff.</returns>
        public async Task<NorrorelJsonDiffPatch> SaveEntity(int entityId, int workingcopyid, NorrorelJsonDiffPatch diffpatch)
        {
            using var sw = new StopWatchTimer($"EntityManager.SaveEntity END on entity '{typeof(T).Name}:{entityId}'", NorrorelTrackCategory.DiffProcessing);
            sw.IntermediateResult($"EntityManager.SaveEntity START on entity '{typeof(T).Name}:{entityId}'");
            // Save runs through the shared core with persisting on and a working copy required.
            // There is no validation before execution and no feature check. The fresh
            // FunctionResponse is not returned, so this caller receives only the patch.
            var patch = await ExecuteApiFunctionCore(entityId, workingcopyid, diffpatch, true, NorrorelApiFunction.Save, new FunctionArgument(), new FunctionResponse(), false, false);

            return patch;
        }

        /// <summary>
        /// Closes the entity as far as the server is concerned. It removes the wc from the cache.
        /// </summary>
        /// <param name="entityId">The entity id.</param>
        /// <param name="workingcopyid">The working copy id.</param>
        /// <param name="throwExceptionIfNoAccess">Defines if an exception should be thrown if no access.</param>
        /// <returns>An awaitable task.</returns>
        public async Task CloseEntity(int entityId, int workingcopyid, bool throwExceptionIfNoAccess = true)
        {
            using var sw = new StopWatchTimer($"EntityManager.CloseEntity END on entity '{typeof(T).Name}:{entityId}'", NorrorelTrackCategory.DiffProcessing);
            sw.IntermediateResult($"EntityManager.CloseEntity START on entity '{typeof(T).Name}:{entityId}'");
            // The working copy is looked up by working copy id alone. entityId is used only in the
            // timing messages.
            var entity = BackendServices.WorkingCopyManager.Get<T>(workingcopyid);

            // Read permission is checked only for non-dummy, already persisted entities, and
            // throwExceptionIfNoAccess is passed through as the last argument of the check.
            if (!entity.IsDummy && entity.IsNotNew)
            {
                await BackendServices.SecurityManager.RequireEntityPermission(entity, EntityPermission.Read, true, throwExceptionIfNoAccess);

                sw.IntermediateResult("EntityManager.CloseEntity - Read security checked");
            }

            await _entityProcessor.OnBeforeEntityClosed(entity);
            sw.IntermediateResult("EntityManager.CloseEntity - OnBeforeEntityClosed executed");

            // Sub working copies are deleted together with the parent so that none stays in the
            // working-copy store after the entity closes. A null list is skipped.
            if (entity is IHasSubWorkingCopies entityWithSubs)
            {
                if (entityWithSubs.SubWorkingCopies != null)
                {
                    BackendServices.WorkingCopyManager.Delete(entityWithSubs.SubWorkingCopies.Select(x => x.WorkingCopyId));
                }
            }

            // The working copy is removed before OnAfterEntityClosed, but the hook still receives
            // the entity object fetched at the start.
            BackendServices.WorkingCopyManager.Delete(workingcopyid);
            sw.IntermediateResult("EntityManager.CloseEntity - WorkingCopyStore.Remove done");

            await _entityProcessor.OnAfterEntityClosed(entity);

            sw.IntermediateResult("EntityManager.CloseEntity - OnAfterEntityClosed executed");
        }

        /// <summary>
        /// Creates a new instance of an entity.
        /// </summary>
        /// <param name="args">The function argument containing optional argurments like params, otherEntity and flags.</param>
        /// <param name="initializedEntity">An optional instance to create as the entity. If not given, the new instance will be created.</param>
        /// <returns>A new entity of type T.</returns>
        public async Task<T> CreateEntity(FunctionArgument args, T initializedEntity = null)
        {
            using var sw = new StopWatchTimer($"EntityManager.CreateEntity END on entity '{typeof(T).Name}'", NorrorelTrackCategory.DiffProcessing);
            sw.IntermediateResult($"EntityManager.CreateEntity START on entity '{typeof(T).Name}'");
            // A caller can pass a prepared instance. Otherwise the new() constraint on T supplies
            // a blank one.
            var entity = initializedEntity ?? new T();
            if (args != null)
            {
                // run an a chaining function executor to execute possible function decorator chain
                var function = BackendServices.ExecutorFactory.GetFunctionExecutor(NorrorelApiFunction.ChainFunctionExecutors, BackendServices);
                // The chained executors work on this same instance, so whatever they set stays on
                // the entity that is returned.
                function.Entity = entity;
                await function.Execute(args);
            }

            // default call that should be in any processor. Each processor should be able to initialize a new instance.
            await _entityProcessor.OnAfterEntityCreatedCore(entity);
            sw.IntermediateResult("EntityManager.CreateEntity - OnAfterEntityCreatedCore executed");

            // Dummy entities skip the create permission lookup.
            if (!entity.IsDummy)
            {
                ServerContext.Permissions.HasPermissionForGivenDomainType(entity.GetMappedDomainType(), EntityPermission.Create);
            }

            // RelatedData is detached only while WorkingCopyManager.Create runs and is put back
            // immediately. Create therefore sees the entity without related data, and the caller
            // still gets it with related data.
            var related = entity.RelatedData;

            // relationships will invalidate clone.
            entity.RelatedData = null;
            // OpenEntity passes the same true flag for an entity that already exists.
            const bool isNew = true;
            BackendServices.WorkingCopyManager.Create(entity, isNew);
            entity.RelatedData = related;

            return entity;
        }

        /// <summary>
        /// Create an entity as function chain argument instead.
        /// </summary>
        /// <param name="args">The arguments that can determine if the function needs a seperate argument include an existing entity.</param>
        /// <param name="initializedEntity">Optional entity instance.</param>
        /// <returns>A new instance of the entity.</returns>
        public async Task<T> CreateEntityWithoutWorkingCopy(FunctionArgument args, T initializedEntity = null)
        {
            using var sw = new StopWatchTimer($"EntityManager.CreateEntityWithoutWorkingCopy END on entity '{typeof(T).Name}'", NorrorelTrackCategory.DiffProcessing);
            sw.IntermediateResult($"EntityManager.CreateEntityWithoutWorkingCopy START on entity '{typeof(T).Name}'");
            // The steps match CreateEntity, but no working copy is registered and RelatedData is
            // left alone. The result therefore has no working copy id for later ExecuteApiFunction
            // or SaveEntity calls.
            var entity = initializedEntity ?? new T();
            if (args != null)
            {
                // run an a chaining function executor to execute possible function decorator chain
                var function = BackendServices.ExecutorFactory.GetFunctionExecutor(NorrorelApiFunction.ChainFunctionExecutors, BackendServices);
                function.Entity = entity;
                await function.Execute(args);
            }

            // default call that should be in any processor. Each processor should be able to initialize a new instance.
            await _entityProcessor.OnAfterEntityCreatedCore(entity);
            sw.IntermediateResult("EntityManager.CreateEntityWithoutWorkingCopy - OnAfterEntityCreatedCore executed");

            if (!entity.IsDummy)
            {
                ServerContext.Permissions.HasPermissionForGivenDomainType(entity.GetMappedDomainType(), EntityPermission.Create);
            }

            return entity;
        }

        /// <summary>
        /// Opens an instance of an entity.
        /// </summary>
        /// <param name="entityId">The id of the entity to open.</param>
        /// <param name="entityPassword">The entity password.</param>
        /// <returns>A new instance of an entity.</returns>
        public async Task<T> OpenEntity(int entityId, string entityPassword)
        {
            using var sw = new StopWatchTimer($"EntityManager.OpenEntity END on entity '{typeof(T).Name}:{entityId}'", NorrorelTrackCategory.DiffProcessing);
            sw.IntermediateResult($"EntityManager.OpenEntity START on entity '{typeof(T).Name}:{entityId}'");

            // Id 0 marks an unsaved entity (PersistEntity treats Id 0 as a create), so new
            // entities must come from CreateEntity.
            if (entityId == 0)
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Do not call Open on entityid 0. Instead, call create");
            }

            var entity = await _entityRepository.GetById(entityId, EntityFieldMode.AllFields);
            sw.IntermediateResult($"EntityManager.OpenEntity - Entity '{entity?.DomainKey}' for id {entityId} retrieved");

            // A missing entity returns null instead of throwing, and no working copy is created
            // for it.
            if (entity == null)
            {
                return null;
            }

            // The password, read permission, fetch hook and opened hook all run before the working
            // copy is registered, so a rejected open leaves nothing in the working-copy store.
            VerifyHasPassword(entity, entityPassword);

            await BackendServices.SecurityManager.RequireEntityPermission(entity, EntityPermission.Read, true, true);
            sw.IntermediateResult("EntityManager.OpenEntity - Read security checked");

            await _entityProcessor.OnAfterEntityFetchedCore(entity, false);
            sw.IntermediateResult("EntityManager.OpenEntity - OnAfterEntityFetched executed");

            await _entityProcessor.OnAfterEntityOpened(entity, false);
            sw.IntermediateResult("EntityManager.OpenEntity - OnAfterEntityOpened executed");

            var related = entity.RelatedData;

            // relationships will invalidate clone.
            entity.RelatedData = null;

            const bool isNew = true;
            BackendServices.WorkingCopyManager.Create(entity, isNew);
            entity.RelatedData = related;
            return entity;
        }

        /// <summary>
        /// Get the working copy by id.
        /// </summary>
        /// <param name="workingcopyid">The workingcopyid.</param>
        /// <param name="entityPassword">The password if needed to acces the entity.</param>
        /// <param name="throwExceptionIfNoAccess">Determines whether to throw an exception if no access.</param>
        /// <returns>A working copy.</returns>
        public async Task<T> GetWorkingCopy(int workingcopyid, string entityPassword, bool throwExceptionIfNoAccess = true)
        {
            // The working copy is returned as it is, with no patch applied. The password check and
            // the read check run against it, and throwExceptionIfNoAccess is passed through to the
            // check.
            var entity = BackendServices.WorkingCopyManager.Get<T>(workingcopyid);

            VerifyHasPassword(entity, entityPassword);

            await BackendServices.SecurityManager.RequireEntityPermission(entity, EntityPermission.Read, true, throwExceptionIfNoAccess);

            return entity;
        }

        /// <summary>
        /// A positive DomainObjectId on the working copy must equal the requested id, while 0 or
        /// below skips that comparison, and the domain type must match T. For example, a copy for
        /// entity 12 requested as 13 throws, and a copy with DomainObjectId 0 requested as 13
        /// passes.
        /// </summary>
        private void PerformSanityCheckOnWorkingCopy(int entityid, WorkingCopy workingCopy)
        {
            NorrorelTracker.Debug.Log(NorrorelTrackCategory.None, $"Performing SanityCheck on workingcopy(id:{workingCopy.Id}) for entity {typeof(T).GetType().Name}:{entityid}");
            if (workingCopy.DomainObjectId > 0 && workingCopy.DomainObjectId != entityid)
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "The entityId of the workingcopy should match the entity id of the API request");
            }

            if (workingCopy.DomainType != NorrorelDomainType.GetByType(typeof(T)))
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "The entityType of the workingcopy should match the entityType of the API request");
            }
        }

        /// <summary>
        /// This is the shared path behind ExecuteApiFunction and SaveEntity: resolve the executor,
        /// check the working copy id and the features, load and patch the working copy, optionally
        /// validate, run the executor, then optionally persist, update the cached copy and return
        /// what the executor and the save changed.
        /// </summary>
        private async Task<NorrorelJsonDiffPatch> ExecuteApiFunctionCore(int entityId, int? workingcopyid, NorrorelJsonDiffPatch diffpatch, bool persistDuringFunction, NorrorelApiFunction apiFunction, FunctionArgument functionArgument, FunctionResponse functionresponse, bool noWorkingCopy, bool requiresValidEntity, List<string> featureNames = null)
        {
            using var sw = new StopWatchTimer($"EntityManager.ExecuteApiFunctionCore END for '{apiFunction}' on entity '{typeof(T).Name}:{entityId}'", NorrorelTrackCategory.DiffProcessing);
            sw.IntermediateResult($"EntityManager.ExecuteApiFunctionCore START for '{apiFunction}' on entity '{typeof(T).Name}:{entityId}'");

            // The executor is resolved per call from the function value, and null means none is
            // registered for it.
            var function = BackendServices.ExecutorFactory.GetFunctionExecutor(apiFunction, BackendServices);

            if (function == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"There is no FunctionExecutor found for NorrorelApiFunction.{apiFunction} !");
            }

            // A missing working copy id is allowed only for functions that do not need one.
            if (!workingcopyid.HasValue && !noWorkingCopy)
            {
                throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "The workingCopyId cannot be null when attempting ExecutionFunction. First Open the entity.");
            }

            // Every required feature name is checked against the session permission set before any
            // working copy is loaded or changed.
            if (featureNames is not null && featureNames.Any())
            {
                var permissionSet = ServerContext.Session.PermissionSet;
                foreach (var feature in featureNames)
                {
                    permissionSet.HasFeature(feature, true);
                }
            }

            T workingcopy;
            // Without a working copy the executor gets a blank T that carries only the requested
            // id. No patch is applied and no function permission is checked.
            if (noWorkingCopy)
            {
                workingcopy = new T();
                workingcopy.Id = entityId;
            }
            else
            {
                workingcopy = BackendServices.WorkingCopyManager.Get<T>(workingcopyid.Value);

                // Dummy working copies skip the function permission check.
                if (!workingcopy.IsDummy)
                {
                    await BackendServices.SecurityManager.RequireFunctionPermission(workingcopy, apiFunction);
                    sw.IntermediateResult("EntityManager.ExecuteApiFunctionCore - FunctionPermission checked");
                }

                // Entities with client-side business logic do not ignore unknown properties in the
                // incoming patch, and all other entities do.
                var ignoreUnknownProperties = !(workingcopy is IUsesClientSideBusinessLogic);

                // The client patch is applied in place on the cached working copy before
                // validation and execution, so the executor sees the client's edits.
                new NorrorelJsonDiffPatcher(NorrorelJsonMode.ClientSide, ignoreUnknownProperties).ApplyPatch(workingcopy, diffpatch);
                sw.IntermediateResult("EntityManager.ExecuteApiFunctionCore - diffpatch applied to object");
            }

            if (requiresValidEntity)
            {
                // This clone is the baseline for the patch returned when validation fails, so that
                // patch holds whatever validation changed on the copy.
                var resultEntity = NorrorelCloner.Clone(workingcopy);

                await BackendServices.ValidatorFacade.Validate(BackendServices, workingcopy);
                sw.IntermediateResult("EntityManager.ExecuteApiFunctionCore - entity validated");

                if (workingcopy.FieldErrors.HasErrors())
                {
                    // dirty trick to make sure client has new working copy
                    BackendServices.WorkingCopyManager.Update(workingcopy);
                    // The caller's response object is filled with the failure instead of being
                    // replaced, because the method's return value is the patch. The executor does
                    // not run in this case.
                    functionresponse.CopyValuesFrom(FunctionResponse.Fail(NorrorelTranslateToken.Errors_ValidItemRequired));
                    var patch = new NorrorelJsonDiffPatcher(NorrorelJsonMode.ClientSide, false).GetChanges(resultEntity, workingcopy);

                    return patch;
                }
            }

            // The baseline is taken after the client patch was applied, so the returned patch
            // carries only what the executor, the save and later steps changed, not the client's
            // own edits.
            var originalFunctionEntity = NorrorelCloner.Clone(workingcopy);
            function.Entity = workingcopy;

            FunctionResponse response;
            using (var functionTiming = new StopWatchTimer($"EntityManager.ExecuteApiFunctionCore - Actual Execute function executor {apiFunction.Name} on entity id {entityId}", NorrorelTrackCategory.DiffProcessing))
            {
                // A null argument is replaced by an empty FunctionArgument, so executors always
                // receive an instance.
                response = await function.Execute(functionArgument ?? new FunctionArgument());
            }

            // The executor's result is copied into the caller's response object, which is how
            // callers of ExecuteApiFunction see success or failure next to the returned patch.
            functionresponse.CopyValuesFrom(response);

            // Without a working copy, persisting and the working-copy update are skipped and an
            // empty patch is returned.
            if (noWorkingCopy)
            {
                return new NorrorelJsonDiffPatch();
            }

            if (persistDuringFunction)
            {
                // Persisting happens before the working-copy update, so the cached copy includes
                // whatever the save changed on the entity.
                await PersistEntity(workingcopy, functionresponse);
            }

            BackendServices.WorkingCopyManager.Update(workingcopy);

            sw.IntermediateResult($"EntityManager.ExecuteApiFunctionCore - workingcopy saved");

            // The diff runs from the post-client-patch clone to the final working copy, in
            // client-side mode with unknown properties not ignored.
            var patchResult = new NorrorelJsonDiffPatcher(NorrorelJsonMode.ClientSide, false).GetChanges(originalFunctionEntity, workingcopy);

            sw.IntermediateResult($"EntityManager.ExecuteApiFunctionCore - diffpatch for function determined");

            return patchResult;
        }

        /// <summary>
        /// Unlike InsertOrUpdateEntity, rights here are checked with HasEntityPermission, and a
        /// refusal throws a Security exception with a translate token. The repository save and the
        /// after-save hook share one try block, and the notification is sent only when both
        /// succeed.
        /// </summary>
        private async Task PersistEntity(T entityToSave, FunctionResponse functionresponse)
        {
            if (entityToSave.IsDummy)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, "System generated entity " + entityToSave.DisplayValue + " is not allowed to be persisted!");
            }

            using var sw = new StopWatchTimer($"EntityManager.PersistEntity END on entity '{typeof(T).Name}:{entityToSave.Id}'", NorrorelTrackCategory.DiffProcessing);
            sw.IntermediateResult($"EntityManager.PersistEntity START on entity '{entityToSave.DomainKey}' for id {entityToSave.Id}");

            // isNew chooses which right is checked. isCreate (Id equal to 0) is read before the
            // repository save, so it still describes the entity as it was before saving, and it
            // drives the after-save hook flag and the notification action.
            var isNew = entityToSave.IsNew;
            if (isNew)
            {
                var hasPermission = await BackendServices.SecurityManager.HasEntityPermission(entityToSave, EntityPermission.Create);
                if (!hasPermission)
                {
                    throw new NorrorelException(NorrorelExceptionCode.Security, NorrorelTranslateToken.SaveNoCreateRights);
                }
            }
            else
            {
                var hasPermission = await BackendServices.SecurityManager.HasEntityPermission(entityToSave, EntityPermission.Update);
                if (!hasPermission)
                {
                    throw new NorrorelException(NorrorelExceptionCode.Security, NorrorelTranslateToken.SaveNoUpdateRights);
                }
            }

            sw.IntermediateResult("EntityManager.PersistEntity - Update security checked");

            await _entityProcessor.OnBeforeEntitySaved(entityToSave, false);
            sw.IntermediateResult("EntityManager.PersistEntity - OnBeforeEntitySaved executed");

            var isCreate = entityToSave.Id == 0;
            try
            {
                await _entityRepository.Save(entityToSave);
                sw.IntermediateResult("EntityManager.PersistEntity - Save executed");

                await _entityProcessor.OnAfterEntitySaved(entityToSave, isCreate);
                sw.IntermediateResult("EntityManager.PersistEntity - OnAfterEntitySaved executed");
            }
            catch (Exception e)
            {
                // Any failure from the save or the after-save hook surfaces as a Concurrency
                // exception that keeps the original message and holds the original exception as
                // its inner exception.
                throw new NorrorelException(NorrorelExceptionCode.Concurrency, e.Message, null, e);
            }

            sw.IntermediateResult("EntityManager.PersistEntity - UpdateBothOriginalAndLatestToSavedObject done");

            // The id is read after the save, so a newly created entity is notified under the id
            // the repository gave it.
            await Notify(entityToSave.Id, isCreate ? EntityAction.Create : EntityAction.Update);
        }

        private async Task Notify(int entityid, EntityAction action)
        {
            // The entity is reloaded by id with only the always-available fields, so the
            // notification reflects the stored state and not the in-memory object.
            var notifyEntity = await _entityRepository.GetById(entityid, EntityFieldMode.OnlyAlwaysAvailableFields);

            // The processor can adjust the reloaded entity before it is converted to a list object
            // and sent.
            await _entityProcessor.OnBeforeEntityNotification(notifyEntity);

            BackendServices.NotificationApiProxy.SendEntityNotification(ServerContext, action, notifyEntity.ConvertToListObject());
        }
    }
}
