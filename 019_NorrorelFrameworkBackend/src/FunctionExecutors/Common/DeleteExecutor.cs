/*
 * Deletes a domain entity after clearing everything that references it, within a budget of about
 * 30 seconds per backend call. Execute takes a DeleteProgressInfo, runs Delete, and returns the
 * updated progress as JSON. Delete loads all reference maps for the entity and handles them in a
 * fixed order: it drops cascade-relation refs, deletes cascade entities through nested Delete
 * calls, nulls database foreign keys, then strips blob references. Each step removes what it
 * handled from one shared list and checks the shared stopwatch; when time runs out it returns
 * success with IsFinished still false, and a later call looks the remaining references up again.
 * Only when the list is empty and time remains is the entity itself removed, inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Delete;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common;

[ExecutesFunction(nameof(NorrorelApiFunction.Delete))]
public class DeleteExecutor : FunctionExecutor<IDomainObject>
{
    /// <summary>
    /// Per-call progress state, shared by all helpers; it is returned in the response JSON so a
    /// later call can send it back as its argument.
    /// </summary>
    private DeleteProgressInfo _deleteProgressInfo = null;
    /// <summary>
    /// Set only inside Delete's using block, and read by the cascade, foreign key and blob steps to
    /// stop after 30000 ms, so those steps must run inside that block.
    /// </summary>
    private StopWatchTimer _sw = null;

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RequireCondition(Entity.Id > 0, "Cannot delete new or system entities");
        
        // A pass-through object takes precedence over the JSON argument; either source must yield
        // a DeleteProgressInfo.
        _deleteProgressInfo = args.PassThroughObject as DeleteProgressInfo ?? args.Json.FromJson<DeleteProgressInfo>();
        Ensure.NotNull(_deleteProgressInfo, "The DeleteExecutor can only be called with a DeleteProgressInfo");
        
        // An entity that overrules its delete relations is never deleted here; the failure carries
        // its own message.
        if (Entity is ICanOverruleDeleteRelation { DeleteRelationsAreOverruled: true } cant)
            return FunctionResponse.Fail(cant.CustomDeleteMessage);
    
        var result = await Delete();
        // Incremented after Delete, so the first call sees zero there and records the total
        // reference count.
        _deleteProgressInfo.NumberOfBackendCalls++;
        
        return result.WithJsonObject(_deleteProgressInfo);
    }

    private async Task<FunctionResponse> Delete()
    {
        var refMapRepo = GetRepository<RefMap>() as IRefMapRepository;
        // Recomputed on every call, so references handled by earlier calls no longer appear and
        // only the rest are processed.
        var refs = await new RefMapService(BackendServices).FindAllReferences(Entity.GetMappedDomainType(), Entity.Id);
        var refMaps = refs.Select(x => new RefMapDto(x)).ToList();
        // A single blocking reference fails the whole delete before anything is changed.
        if (refMaps.Any(x => x.DeleteAction == DeleteActions.BlockRelation))
            return FunctionResponse.Fail(NorrorelTranslateToken.ErrMsg_CannotDelete_BlockingRelation);

        // The total is fixed on the first call only, so progress percentages stay relative to the
        // original count across repeated calls.
        if (_deleteProgressInfo.NumberOfBackendCalls==0)_deleteProgressInfo.TotalNumberOfReferences = refMaps.Count;
        _deleteProgressInfo.RemainingNumberOfReferences = refMaps.Count;
        
        using (_sw = new StopWatchTimer($"[REFMAP] Delete : {_deleteProgressInfo.DomainTypeName}:{_deleteProgressInfo.EntityId} (BackendCall n° {_deleteProgressInfo.NumberOfBackendCalls})"))
        {
            var targetDomainType = Entity.GetMappedDomainType();
            
            // Cascade-relation refs need no work here and are just dropped from the list.
            DeleteCascadeRelatedChilds(refMaps);

            var cascadeResponse = await DeleteCascadeFullEntities(refMaps);
            if (!cascadeResponse.Success)
                return cascadeResponse;

            // Any cascade-entity refmap left means the time budget ran out in the previous step,
            // so this call ends and the entity is kept for a later call.
            if (refMaps.Any(x => x.DeleteAction == DeleteActions.CascadeDeleteEntity))
                return FunctionResponse.Ok();

            // A false result from either step means time ran out; success is returned without
            // IsFinished so the work can resume.
            if (!await DeleteDbForeignKeys(refMaps))
                return FunctionResponse.Ok();

            if (!await DeleteBlobReferences(refMaps, targetDomainType))
                return FunctionResponse.Ok();

            // Time may have run out after the last step's check; the final delete then waits for a
            // later call, whose reference list will be empty.
            if (_sw.ElapsedMilliseconds < 30000)
            {
                // Every earlier step removes the refmaps it handled, so an empty list confirms
                // that all references were cleared.
                Ensure.That(refMaps.Count == 0, $"There should be no more refmaps left to process ! But yet, there were still {refMaps.Count}. Please investigate");
                using var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled); // Need this here else you will run out of database connections
                var repo = GetRepository(targetDomainType);

                await repo.DeleteFromAllReadTables(Entity.Id);

                // Reloaded inside the transaction; if the entity is already gone, the delete and
                // refmap cleanup are skipped but the call still finishes.
                Entity = await repo.GetById(Entity.Id, EntityFieldMode.SpecifiedFieldsOld);
                
                if (Entity != null)
                {
                    await repo.Delete(Entity);
                    await refMapRepo.DeleteRefMaps(Entity);
                }

                scope.Complete();

                _deleteProgressInfo.RemainingNumberOfReferences = 0;
                _deleteProgressInfo.IsFinished = true;
            }
        }

        return FunctionResponse.Ok();
    }

    private void DeleteCascadeRelatedChilds(List<RefMapDto> refMaps)
    {
        // Removes every CascadeDeleteRelation entry without touching stored data.
        refMaps.RemoveAll(x => x.DeleteAction == DeleteActions.CascadeDeleteRelation);
    }

    /// <summary>
    /// Full Entities Cascade Delete !!
    /// </summary>
    private async Task<FunctionResponse> DeleteCascadeFullEntities(List<RefMapDto> refMaps)
    {
        var deleteEntityNotifications = new List<EntityNotification>();
        // Copied with ToList so that removing entries from refMaps inside the loop leaves the
        // grouping intact.
        var allCascadeDeleteRefMaps = refMaps.Where(x => x.DeleteAction == DeleteActions.CascadeDeleteEntity).ToList();
        var cascadeDeleteRefMapsByDomainType = allCascadeDeleteRefMaps.GroupBy(x => x.SourceDomainType);

        foreach (var cascadeDeleteRefMaps in cascadeDeleteRefMapsByDomainType)
        {
            foreach (var refMap in cascadeDeleteRefMaps)
            {
                //Check execution time and escape for a next backend call
                if (_sw.ElapsedMilliseconds > 30000)
                {
                    break;
                }
                
                //construct the entity that needs to be deleted
                var entityToDelete = (IDomainObject) Activator.CreateInstance(refMap.GetSourceDomainType().DomainObjectType)!;
                entityToDelete.Id = refMap.SourceId;

                //call another DeleteExecutor

                var deleteResponse = await ExecuteFunction(NorrorelApiFunction.Delete, entityToDelete, new FunctionArgument()
                    .WithJsonObject(new DeleteProgressInfo(entityToDelete.GetMappedDomainType(), entityToDelete.Id)));
            
                // On failure, notifications collected for children already deleted are still sent
                // before the failure is returned.
                if (!deleteResponse.Success)
                {
                    BackendServices.NotificationApiProxy.SendEntityNotificationBatch(ServerContext, deleteEntityNotifications);
                    return deleteResponse;
                }

                //also add a message to the signalR queue
                deleteEntityNotifications.Add(new EntityNotification(EntityAction.Delete, entityToDelete.ConvertToListObject(), ServerContext.Session.Username, ServerContext.Session.SessionToken, ServerContext.Session.Tenant));
                
                // Only a successful child delete removes its refmap and lowers the remaining
                // count.
                refMaps.Remove(refMap);
                _deleteProgressInfo.RemainingNumberOfReferences = refMaps.Count;
            }
        }

        BackendServices.NotificationApiProxy.SendEntityNotificationBatch(ServerContext, deleteEntityNotifications);
        
        return FunctionResponse.Ok();
    }


    /// <summary>
    /// Handle db foreign keys set everything to empty
    /// </summary>
    private async Task<bool> DeleteDbForeignKeys(List<RefMapDto> refMaps)
    {
        // Copied with ToList so the removals at the end of each chunk do not disturb the grouping.
        var dbForeignKeyRefMaps = refMaps.Where(x => x.IsDatabaseForeignKey).ToList();
        foreach (var refMapsPerDomainType in dbForeignKeyRefMaps.GroupBy(x => x.SourceDomainType))
        {
            var domainType = NorrorelDomainType.GetByRefMapId(refMapsPerDomainType.Key);
            var sourceRepo = GetRepository(domainType);
            foreach (var refMapsPerFkField in refMapsPerDomainType.GroupBy(x => x.FkFieldName))
            {
                var fkFieldName = refMapsPerFkField.Key;
                // Work goes in chunks of up to 50, so each chunk needs one GetByIds query and the
                // time check runs between chunks.
                foreach (var refmapChunk in refMapsPerFkField.ChunkList(50))
                {
                    _deleteProgressInfo.RemainingNumberOfReferences = refMaps.Count;
                    // Integer percentage of handled references, e.g. total 200 and remaining 150
                    // gives 150*100/200 = 75, reported as 25.
                    NotifyProgress(_deleteProgressInfo.ToJson(), 100 - _deleteProgressInfo.RemainingNumberOfReferences * 100 / _deleteProgressInfo.TotalNumberOfReferences);

                    if (_sw.ElapsedMilliseconds > 30000)
                    {
                        return false;
                    }

                    // Loads only the foreign key field, keyed by Id; a source entity that no
                    // longer exists is skipped but its refmap is still removed.
                    var sourceEntities = (await sourceRepo.GetByIds(refmapChunk.Select(x => x.SourceId), EntityFieldMode.OnlyAlwaysAvailableFields | EntityFieldMode.SpecifiedFieldsOld, fkFieldName)).ToDictionary(x => x.Id);
                    foreach (var refmap in refmapChunk)
                    {
                        var sourceEntity = sourceEntities.GetValueForKey(refmap.SourceId);
                        if (sourceEntity != null)
                        {
                            await RequireEntityPermission(sourceEntity, EntityPermission.Update);
                            RequireCondition(refmap.DeleteAction != DeleteActions.BlockRelation, "Internal error trying to delete entity - blocking reference detected");
                            // The stored foreign key must still point at this entity before it is
                            // cleared.
                            var oldValue = (int?) sourceEntity.GetNestedPropValue(fkFieldName);
                            RequireCondition(oldValue == Entity.Id, "The oldvalue of the reference that needs to be removed should match the Id of the entity to Delete");
                            // Only refmaps whose DeleteAction is 2 may have their foreign key set
                            // to null here.
                            RequireCondition(refmap.DeleteAction == 2, "Real FK's should be nullable when trying to RemoveBlobReference");
                            sourceEntity.SetNestedPropValue(fkFieldName, null);
                            // Saves only the foreign key field, leaving the rest of the source
                            // entity untouched.
                            await sourceRepo.Save(new[] { sourceEntity }, false, false, EntityFieldSaveMode.SpecifiedFields, new[] { fkFieldName });
                        }

                        refMaps.Remove(refmap);
                    }

                    var entityNotifications = new List<EntityNotification>();
                    // One update notification goes out per loaded source entity in the chunk.
                    sourceEntities.Select(x => x.Value).ToList().ForEach(entity => entityNotifications.Add(new EntityNotification(EntityAction.Update, entity.ConvertToListObject(), ServerContext.Session.Username, ServerContext.Session.SessionToken, ServerContext.Session.Tenant)));
                    BackendServices.NotificationApiProxy.SendEntityNotificationBatch(ServerContext, entityNotifications);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Remove the blob references
    /// </summary>
    private async Task<bool> DeleteBlobReferences(List<RefMapDto> refMaps, NorrorelDomainType targetDomainType)
    {
        var refMapRepo = GetRepository<RefMap>() as IRefMapRepository;
        // GroupBy reads the whole list on first enumeration, so removing entries inside the loop
        // does not change the groups.
        foreach (var refMapsPerDomainType in refMaps.GroupBy(x => x.SourceDomainType))
        {
            var domainType = NorrorelDomainType.GetByRefMapId(refMapsPerDomainType.Key);
            await new RefMapService(BackendServices).ProcessBlockedBySecurityForRefMaps(domainType, refMapsPerDomainType, targetDomainType);
            // After the security check, no refmap in the group may be marked IsBlocked; otherwise
            // the delete stops here.
            Ensure.That(refMapsPerDomainType.All(x => !x.IsBlocked), "Error during delete - did not have update permissions on all referencing entities");
            var classinfo = NorrorelMetaModel.GetClassInfo(domainType);
            var sourceRepo = GetRepository(domainType);
            foreach (var refMapsPerBlobProperty in refMapsPerDomainType.GroupBy(x => x.SourceBlob))
            {
                var isApplicationSetting = domainType.DomainObjectType.Is<IApplicationSetting>();
                // Application settings keep their blob in the Value property; other types look the
                // field up by the refmap's blob id.
                var blobfieldname = isApplicationSetting ? "Value" : classinfo.GetByRefMapId(refMapsPerBlobProperty.Key).FieldName;
                foreach (var refmapChunk in refMapsPerBlobProperty.ChunkList(50))
                {
                    _deleteProgressInfo.RemainingNumberOfReferences = refMaps.Count;
                    NotifyProgress(_deleteProgressInfo.ToJson(), 100 - _deleteProgressInfo.RemainingNumberOfReferences * 100 / _deleteProgressInfo.TotalNumberOfReferences);

                    if (_sw.ElapsedMilliseconds > 30000)
                    {
                        return false;
                    }

                    // Loads only the blob field for up to 50 source entities at a time, keyed by
                    // Id.
                    var sourceEntities = (await sourceRepo.GetByIds(refmapChunk.Select(x => x.SourceId), EntityFieldMode.OnlyAlwaysAvailableFields | EntityFieldMode.SpecifiedFieldsOld, blobfieldname)).ToDictionary(x => x.Id);
                    foreach (var refmap in refmapChunk)
                    {
                        var sourceEntity = sourceEntities.GetValueForKey(refmap.SourceId);
                        if (sourceEntity != null)
                        {
                            RequireCondition(refmap.DeleteAction != DeleteActions.BlockRelation, "Internal error trying to delete entity - blocking reference detected");
                            var usedField = RemoveBlobReference(refmap, sourceEntity);
                            // A null field means nothing changed, so no save and no refmap delete
                            // happen, though the refmap still leaves the list.
                            if (usedField != null)
                            {
                                await sourceRepo.SaveSingleField(sourceEntity, usedField);
                                await refMapRepo.DeleteRefMap(refmap);                            
                            }
                        }

                        refMaps.Remove(refmap);
                    }
                }
            }
        }

        return true;
    }

    
#region RefMapHelpers

        
        #region CleanupBlobReferences
        private string RemoveBlobReference(RefMapDto refToRemove, IDomainObject sourceEntity)
        {
            // Refmaps with DeleteAction 1 need no blob change; returning null makes the caller
            // skip the save.
            if (refToRemove.DeleteAction == 1)
                return null;

            var classinfo = NorrorelMetaModel.GetClassInfo(sourceEntity.GetMappedDomainType());
            // Application settings are matched by target domain type and target id, and "Value" is
            // returned even when it holds no blob.
            if (sourceEntity is IApplicationSetting setting)
            {
                //ApplicationSetting
                if (setting.Value is IBlob blob)
                    BlobReferenceHelper.RemoveBlobReference(blob, refToRemove.GetTargetDomainType(), refToRemove.TargetId);

                return "Value";
            }
            else
            {
                //Normal Entities
                var usedField = classinfo.GetByRefMapId(refToRemove.SourceBlob).FieldName;
                var usedBlob = sourceEntity.GetNestedPropValue(usedField) as IBlob;
                Ensure.NotNull(usedBlob, "At this point, the blob where to remove references should not be null");

                // For normal entities the reference is removed by passing the entity being deleted
                // rather than the refmap's target fields.
                BlobReferenceHelper.RemoveBlobReference(usedBlob, Entity);
                return usedField;
            }
        }

        #endregion
#endregion
}
