/*
 * Clones domain objects and stages the clones for saving. The public CreateCopy and SaveCopy
 * overloads use reflection to close private generic methods over the entity's runtime type, so
 * callers that hold only a Type or an IDomainObject still reach the typed entity processor hooks.
 * A copy is first created: it is cloned, passed through processor hooks, optionally overlaid with
 * identity data from an existing target, and registered as a working copy. It is then saved into a
 * unit of work between before and after hooks. The SaveCopy overload without a unit of work also
 * commits, sends an entity notification batch and deletes working copies of the other inserted
 * entities.
 */
#region usings

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;

#endregion

namespace Norrorel.Framework.Backend.Helpers;

public class CopyService
{
    /// <summary>
    /// Supplies repositories, processor factory, session context, notification proxy, working copy
    /// manager and list object cache.
    /// </summary>
    private readonly IBackendServices _services;

    public CopyService(IBackendServices services)
    {
        _services = services;
    }

    public Task<IDomainObject> CreateCopy(int sourceEntityId, Type sourceEntityType, bool exactCopy = true, bool isMainEntity = true, bool needsVisualization = true, int copyToId = 0, bool createWorkingCopy = true, bool isSelectiveCopy = false)
    {
        // The method is found by name among non-public instance members, and sourceEntityType must
        // meet T's DomainObject, new() constraint or MakeGenericMethod throws. Reflection applies
        // no optional defaults, so every argument is passed, in the generic method's parameter
        // order.
        var genericMethod = GetType().GetMethod("GenericCreateCopyById", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).MakeGenericMethod(sourceEntityType);

        return (Task<IDomainObject>)genericMethod.Invoke(this, [sourceEntityId, exactCopy, isMainEntity, needsVisualization, copyToId, createWorkingCopy, isSelectiveCopy]);
    }

    public Task<IDomainObject> CreateCopy(IDomainObject sourceEntity, bool exactCopy = true, bool isMainEntity = true, bool needsVisualization = true, int copyToId = 0, bool createWorkingCopy = true, bool isSelectiveCopy = false)
    {
        var genericMethodCreateCopyCoreSync = GetType().GetMethod("GenericCreateCopyByObject", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).MakeGenericMethod(sourceEntity.GetType());

        // The trailing null fills copyToEntity, so a nonzero copyToId makes the generic method
        // fetch the target from its repository.
        return (Task<IDomainObject>)genericMethodCreateCopyCoreSync.Invoke(this, [sourceEntity, exactCopy, isMainEntity, needsVisualization, copyToId, createWorkingCopy, isSelectiveCopy, null]);
    }

    public Task<IDomainObject> CreateCopy(IDomainObject sourceEntity, IDomainObject copyToEntity, bool exactCopy = true, bool isMainEntity = true, bool needsVisualization = true, bool createWorkingCopy = true, bool isSelectiveCopy = false)
    {
        // The target's Id becomes copyToId, and the entity itself is passed along, so no
        // repository fetch is made for it.
        Ensure.NotNull(copyToEntity.Id, "When using this method always give the Entity with an Id!");

        var genericMethodCreateCopyCoreSync = GetType().GetMethod("GenericCreateCopyByObject", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).MakeGenericMethod(sourceEntity.GetType());

        return (Task<IDomainObject>)genericMethodCreateCopyCoreSync.Invoke(this, [sourceEntity, exactCopy, isMainEntity, needsVisualization, copyToEntity.Id, createWorkingCopy, isSelectiveCopy, copyToEntity]);
    }

    public async Task<List<EntityNotification>> SaveCopy(int copySourceId, IDomainObject copyTarget, ICopyArgument copyArgument = null, bool isMainEntity = true)
    {
        // This unit of work collects every change staged by the nested SaveCopy until the commit
        // below.
        var uow = _services.RepoFactory.GetRepository<RefMap>().CreateUnitOfWork();

        await SaveCopy(copySourceId, copyTarget, uow, copyArgument, isMainEntity);

        var entityNotifications = new List<EntityNotification>();

        var result = await uow.CommitAsync();
        var insertedList = result.InsertedDomainObjects;
        var updatedList = result.UpdatedDomainObjects;
        var deletedList = result.DeletedDomainObjects;

        // Inserted and updated entities are grouped by mapped domain type so each repository is
        // queried once. For example, two inserted and one updated entity of type A give a single
        // GetListObjects call with three ids.
        var updatedEntitiesGroup = insertedList.Union(updatedList).GroupBy(x => x.GetMappedDomainType());

        var allListEntities = new List<IListObject>();

        foreach (var group in updatedEntitiesGroup)
        {
            var ids = group.Select(x => x.Id);
            var repo = _services.RepoFactory.GetRepository(@group.Key);

            // Only always-available fields are loaded, which is all the notifications need.
            var listEntities = await repo.GetListObjects(ids, null, EntityFieldMode.OnlyAlwaysAvailableFields);
            allListEntities.AddRange(listEntities);
        }

        // Single throws if no list object, or more than one, matches an entity's typed id. Deleted
        // entities are converted directly instead of being looked up.
        insertedList.ForEach(entity => entityNotifications.Add(new EntityNotification(EntityAction.Add, allListEntities.Single(x => x.GetTypedId().Equals(entity.GetTypedId())), _services.ServerContext.Session.Username, _services.ServerContext.Session.SessionToken, _services.ServerContext.Session.Tenant)));
        updatedList.ForEach(entity => entityNotifications.Add(new EntityNotification(EntityAction.Update, allListEntities.Single(x => x.GetTypedId().Equals(entity.GetTypedId())), _services.ServerContext.Session.Username, _services.ServerContext.Session.SessionToken, _services.ServerContext.Session.Tenant)));
        deletedList.ForEach(entity => entityNotifications.Add(new EntityNotification(EntityAction.Remove, entity.ConvertToListObject(), _services.ServerContext.Session.Username, _services.ServerContext.Session.SessionToken, _services.ServerContext.Session.Tenant)));

        _services.NotificationApiProxy.SendEntityNotificationBatch(_services.ServerContext, entityNotifications);

        // The target's own working copy is kept. Working copies of other inserted entities, such
        // as children staged by hooks, are deleted.
        var insertedWorkingCopyIds = insertedList.Where(x => x.Id != copyTarget.Id).Select(x => x.WorkingCopyId);
        _services.WorkingCopyManager.Delete(insertedWorkingCopyIds);

        return entityNotifications;
    }

    public Task SaveCopy(int copySourceId, IDomainObject copyTarget, INorrorelUnitOfWork unitOfWork, ICopyArgument copyArgument, bool isMainEntity = true)
    {
        // Closes GenericSaveCopy over copyTarget's runtime type, and the argument array follows
        // that method's parameter order.
        var genericMethodSaveCopy = GetType().GetMethod("GenericSaveCopy", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).MakeGenericMethod(copyTarget.GetType());

        return (Task)genericMethodSaveCopy.Invoke(this, [unitOfWork, copySourceId, copyTarget, copyArgument, isMainEntity]);
    }

    #region PrivateCreateCopy

    /// <summary>
    /// Loads the source through T's repository and delegates. A missing entity reaches the clone
    /// step as returned by GetById.
    /// </summary>
    private async Task<IDomainObject> GenericCreateCopyById<T>(int sourceEntityId, bool exactCopy = true, bool isMainEntity = true, bool needsVisualization = true, int copyToId = 0, bool createWorkingCopy = true, bool isSelectiveCopy = false) where T : DomainObject, new()
    {
        var repo = _services.RepoFactory.GetRepository<T>();
        T sourceEntity = await repo.GetById(sourceEntityId);

        return await GenericCreateCopyByObject(sourceEntity, exactCopy, isMainEntity, needsVisualization, copyToId, createWorkingCopy, isSelectiveCopy);
    }

    private async Task<IDomainObject> GenericCreateCopyByObject<T>(T sourceEntity, bool exactCopy = true, bool isMainEntity = true, bool needsVisualization = true, int copyToId = 0, bool createWorkingCopy = true, bool isSelectiveCopy = false, T copyToEntity = null) where T : DomainObject, new()
    {
        var processor = _services.ProcessorFactory.CreateEntityProcessor<T>(_services);

        // Fetch and open hooks run only for a visualized main entity, so the source is prepared as
        // it would be when opened, before cloning.
        if (isMainEntity && needsVisualization)
        {
            await processor.OnAfterEntityFetchedCore(sourceEntity);
            await processor.OnAfterEntityOpened(sourceEntity);
        }

        // The clone gets copyToId as its Id, and 0 marks it as a new entity.
        T copyTarget = sourceEntity.Clone();
        copyTarget.Id = copyToId;

        if (!exactCopy)
        {
            // A non-exact copy clears Code, which leaves the new entity without a duplicate code.
            var hasCode = copyTarget as IHasCode;
            if (hasCode != null) hasCode.Code = null;
        }

        copyTarget.SetAuditData<T>(_services.ServerContext.Session.Username, false);

        await processor.OnAfterCopyCreated(sourceEntity, copyTarget);

        // Child entities copied with isMainEntity false skip the target overlay and the working
        // copy, and are returned as they stand.
        if (isMainEntity)
        {
            T copyToExistingEntityFromDb;

            if (copyToId != 0)
            {
                if (copyToEntity == null)
                {
                    copyToExistingEntityFromDb = await _services.RepoFactory.GetRepository<T>().GetById(copyToId);
                }
                else
                {
                    copyToExistingEntityFromDb = copyToEntity;
                }

                // The hook runs before the overlay, so the key fields and other properties set
                // below override any changes it makes to those properties.
                await processor.OnAfterCopyToExistingTargetFetched(copyTarget, copyToExistingEntityFromDb);

                // The existing target's domain key fields are copied onto the clone so it keeps
                // that entity's identity instead of the source's.
                var keyFields = NorrorelMetaModel.GetClassInfo(copyToExistingEntityFromDb.GetType()).GetDomainKeyFields();

                foreach (var fieldInfo in keyFields)
                {
                    var value = copyToExistingEntityFromDb.GetPropertyValue(fieldInfo.FieldName);
                    copyTarget.SetPropertyValue(fieldInfo.FieldName, value);
                }

                // Folder, equation code (only when settable), name for users, formula master guid
                // and workflow id stay those of the existing target.
                if (copyToExistingEntityFromDb is IHasFolderId hasFolderId) copyTarget.SetPropertyValue("FolderId", hasFolderId.FolderId);

                var hasEquationCode = copyToExistingEntityFromDb as IHasEquationCode;
                if (hasEquationCode != null && hasEquationCode.CanSetProperty("EquationCode")) copyTarget.SetPropertyValue("EquationCode", hasEquationCode.EquationCode);

                var hasDescription = copyToExistingEntityFromDb as IHasDescription;
                // A selective copy takes the source's description and extended description, and
                // any other copy keeps the target's.
                if (hasDescription != null && !isSelectiveCopy) copyTarget.SetPropertyValue("Description", hasDescription.Description);

                var hasExtendedDescription = copyToExistingEntityFromDb as IHasExtendedDescription;
                if (hasExtendedDescription != null && !isSelectiveCopy) copyTarget.SetPropertyValue("ExtendedDescription", hasExtendedDescription.ExtendedDescription);

                var hasName = copyToExistingEntityFromDb as IUser;
                if (hasName != null) copyTarget.SetPropertyValue("Name", hasName.Name);

                var hasFormulaMasterGuid = copyToExistingEntityFromDb as IHasFormulaMasterGuid;
                if (hasFormulaMasterGuid != null) copyTarget.SetPropertyValue("FormulaMasterGuid", hasFormulaMasterGuid.FormulaMasterGuid);

                var hasWorkflowId = copyToExistingEntityFromDb as IHasWorkflowId;
                if (hasWorkflowId != null) copyTarget.SetPropertyValue("WorkflowId", hasWorkflowId.WorkflowId);

                //Load Creation Info from existing entity
                copyTarget.SetPropertyValue("Ts", copyToExistingEntityFromDb.Ts);
                copyTarget.SetPropertyValue("CreatedBy", copyToExistingEntityFromDb.CreatedBy);
                copyTarget.SetPropertyValue("CreatedOn", copyToExistingEntityFromDb.CreatedOn);
            }

            // Registered after all overlays, so the working copy holds the final state.
            if (createWorkingCopy) _services.WorkingCopyManager.Create(copyTarget);
        }

        return copyTarget;
    }

    private async Task GenericSaveCopy<T>(INorrorelUnitOfWork unitOfWork, int copySourceId, T copyTarget, ICopyArgument copyArgument, bool isMainEntity = true) where T : DomainObject, new()
    {
        var processor = _services.ProcessorFactory.CreateEntityProcessor<T>(_services);

        // OnBeforeEntitySaved runs only for the main entity, while both copy hooks always run.
        if (isMainEntity) await processor.OnBeforeEntitySaved(copyTarget);

        await processor.OnBeforeCopyAddForSave(copySourceId, copyTarget, unitOfWork, copyArgument);

        // The repository is resolved by mapped domain type, which may differ from T.
        var repo = _services.RepoFactory.GetRepository(copyTarget.GetMappedDomainType());
        await repo.AddForSave(copyTarget, unitOfWork);

        await processor.OnAfterCopyAddForSave(copySourceId, copyTarget, unitOfWork, copyArgument);

        // Captured at staging time and handed to OnAfterCopySaved, so the callback knows whether
        // an existing entity was overwritten.
        var isCopyToExistingEntity = copyTarget.IsNotNew;

        // Runs only after a commit. It caches the saved copy and then calls the after-save hook.
        unitOfWork.OnAfterCommitCallBack(async () =>
        {
            _services.ListObjectServerCache.CacheDomainObject(copyTarget);
            await processor.OnAfterCopySaved(copySourceId, copyTarget, copyArgument, isCopyToExistingEntity);
        });
    }
    #endregion
}
