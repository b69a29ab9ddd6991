/*
 * Gathers every reference that points at one target entity from three places and returns them as
 * DTOs: ref maps stored in the ref-map repository, foreign-key fields found through the meta model
 * and queried in each source type's repository, and an existing working copy of the target. The
 * foreign-key and working-copy references are built as RefMap objects in memory and are not saved
 * here. ProcessBlockedBySecurityForRefMaps is a separate step that flags ref maps whose source
 * entity the current user may not change, based on each map's delete action. Both public methods
 * use repositories from the backend services' repository factory.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Backend.Helpers;

public class RefMapService
{
   private readonly IBackendServices _services;
   private readonly IWorkingCopyRepository _workingCopyRepo;
   private readonly IRefMapRepository _refMapRepository;

   public RefMapService(IBackendServices services)
   {
      _services = services;
      // The working-copy repository is looked up by domain type and the ref-map repository by
      // generic type; both are cast, so a factory returning another repository type throws here.
      _workingCopyRepo = (IWorkingCopyRepository)_services.RepoFactory.GetRepository(NorrorelDomainType.WorkingCopy);
      _refMapRepository = (IRefMapRepository)_services.RepoFactory.GetRepository<RefMap>();
   }

   /// <summary>
   /// A null sourceEntityTypeName means references from every source type; otherwise all three
   /// lookups are narrowed to that type. Results come in order: stored maps, foreign keys, then the
   /// working copy.
   /// </summary>
   public async Task<List<RefMapDto>> FindAllReferences(NorrorelDomainType targetEntityType, int targetEntityId, string? sourceEntityTypeName = null)
   {
      List<IRefMap> result = [];

      var blobReferences = await _refMapRepository.GetRefMapsForTargetEntity(targetEntityType.Name, targetEntityId, sourceEntityTypeName);
      result.AddRange(blobReferences);
      var foreignKeyReferences = await GetForeignKeyReferences(targetEntityType, targetEntityId, sourceEntityTypeName);
      result.AddRange(foreignKeyReferences);
      // A working copy counts as a reference whose source type is WorkingCopy, so it is added only
      // when no source type is given or that type is requested.
      if (sourceEntityTypeName == null || sourceEntityTypeName == NorrorelDomainType.WorkingCopy.Name)
      {
         var workingCopyReferences = await GetWorkingCopyReferences(targetEntityType, targetEntityId);
         result.AddRange(workingCopyReferences);
      }

      return result.Select(x => new RefMapDto(x)).ToList();

   }

   /// <summary>
   /// When fieldNames is empty, every matching foreign-key field is kept; otherwise only fields
   /// with those names.
   /// </summary>
   private async Task<List<RefMap>> GetForeignKeyReferences(NorrorelDomainType targetEntityType, int targetEntityId, string? sourceEntityTypeName, params string[] fieldNames)
   {
      List<RefMap> referentialMappings = [];

      // With no source type, the fields of every class in the meta model are scanned; otherwise
      // only the fields of the named class.
      var fks = (sourceEntityTypeName == null ? NorrorelMetaModel.GetAllClassInfos().SelectMany(x => x.GetAllFieldInfos()).ToList() : NorrorelMetaModel.GetClassInfo(NorrorelDomainType.GetByName(sourceEntityTypeName)).GetAllFieldInfos().ToList());

      // Fixed-type keys match when their foreign object type equals the target's list object type;
      // variable-type keys match when the target's type is among their possible types.
      var foreignKeys = fks.Where(x => x.IsForeignKey && x.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyId &&
                                         x is { IsDomainObjectField: true } && x.ForeignObjectType == targetEntityType.ListObjectType).ToList();

      
      var variableForeignKeys = fks.Where(x => x.IsForeignKey && x.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType &&
                                               x is { IsDomainObjectField: true } && x.ForeignObjectPossibleVariableTypes?.Contains(targetEntityType.ListObjectType) == true).ToList();

      // Union drops field infos that appear in both lists, so one field gives one query.
      var filteredItems = foreignKeys.Union(variableForeignKeys).ToList();
     
      if (!fieldNames.IsNullOrEmpty())
      {
         var hash = new HashSet<string>(fieldNames);
         filteredItems = filteredItems.Where(info => hash.Contains(info.FieldName)).ToList();
      }

      foreach (var info in filteredItems)
      {
         if (info.ForeignKeyDeleteAction == NorrorelForeignKeyDeleteAction.Ignore)
            continue;
         // The filter matches rows whose key field holds the target id. For a variable-type key,
         // the type-name property must also equal the target type's name, so an equal id belonging
         // to another type is not counted.
         var filter = new ApiFilter { { info.FieldName, targetEntityId.ToString() } };
         if (info.ForeignKeyType == NorrorelForeignKeyType.ForeignKeyIdVariableType)
         {
            filter.Add(info.ForeignTypeNamePropertyName, targetEntityType.Name);
         }

         var repo = _services.RepoFactory.GetRepository(NorrorelDomainType.GetByName(info.ClassName));
         var sourceIds = (await repo.GetIds(filter)).ToList();

         // Each matching source row gives one RefMap, carrying the field's delete action as a
         // byte.
         referentialMappings.AddRange(sourceIds.Select(sourceId => new RefMap
         {
            TargetDomainType = targetEntityType.RefMapId,
            TargetId = targetEntityId,
            SourceDomainType = info.DomainType.RefMapId,
            FkFieldName  = info.FieldName,
            SourceId = sourceId,
            IsDatabaseForeignKey = true,
            IsBlockedBySecurity = false,
            DeleteAction = (byte)info.ForeignKeyDeleteAction
         }));
      }

      return referentialMappings;
   }

   private async Task<List<RefMap>> GetWorkingCopyReferences(NorrorelDomainType targetEntityType, int targetEntityId)
   {
      List<RefMap> referentialMappings = [];
      // A working copy is recorded as a self-reference, with source and target both set to the
      // target entity, and it always blocks deletion.
      var hasWorkingCopy = await _workingCopyRepo.HasWorkingCopy(targetEntityId, targetEntityType.Name);
      if(hasWorkingCopy)
         referentialMappings.Add(new RefMap
         {
            TargetDomainType = targetEntityType.RefMapId,
            TargetId = targetEntityId,
            SourceDomainType = targetEntityType.RefMapId,
            SourceBlob = 0,
            SourceId = targetEntityId,
            IsDatabaseForeignKey = true,
            IsBlockedBySecurity = false,
            DeleteAction = (byte)NorrorelForeignKeyDeleteAction.Blocking
         });
      return referentialMappings;
   }

   public async Task ProcessBlockedBySecurityForRefMaps(NorrorelDomainType sourceDomainType, IEnumerable<IRefMap> refmaps, NorrorelDomainType targetDomainType)
   {
      // Users with full data permission skip all checks, and every IsBlockedBySecurity flag keeps
      // its current value.
      if(_services.SecurityManager.HasFullDataPermission)
         return;

      var repo = _services.RepoFactory.GetRepository(sourceDomainType);

      // The loop below enumerates refmaps again and sets flags on its items in place, so it should
      // be a materialized collection.
      var entityIds = refmaps.Select(x => x.SourceId);
      var entities = await repo.GetByIds(entityIds, EntityFieldMode.SpecifiedFieldsOld);

      var allowUpdatePermissionDict = await _services.SecurityManager.GetEntityPermissions(entities, sourceDomainType, EntityPermission.Update, !targetDomainType.AllowDeleteEntityReferenceInPrivateEntities);
      var allowDeletePermissionDict = await _services.SecurityManager.GetEntityPermissions(entities, sourceDomainType, EntityPermission.Delete, true);
      // Only types not marked RefMapIgnore are indexed by RefMapId, so the nullable cases below
      // need the source type to be one of them.
      var domainTypes = NorrorelDomainType.GetAll().Where(x => x.RefMapIgnore == false).ToDictionary(x => x.RefMapId, x => x);
      foreach (var refmap in refmaps)
      {
         // Nullable and set-null references depend on update permission for the source row, and
         // cascade deletes depend on delete permission. Ignore cases and any other action, such as
         // Blocking, leave the flag unchanged.
         switch (refmap.DeleteAction)
         {
            case (byte)NorrorelForeignKeyDeleteAction.SetNullVariable:
            case (byte)NorrorelForeignKeyDeleteAction.Nullable:
               
                  if (domainTypes[refmap.SourceDomainType].Category != NorrorelDomainCategory.Hidden)         //we want to suppress security check for extension tables
                     refmap.IsBlockedBySecurity = !allowUpdatePermissionDict.GetValueForKey(refmap.SourceId);
               break;
            case (byte)NorrorelForeignKeyDeleteAction.CascadeDeleteFullEntity:
               refmap.IsBlockedBySecurity = !allowDeletePermissionDict.GetValueForKey(refmap.SourceId);
               break;
            case (byte)NorrorelForeignKeyDeleteAction.Ignorevariable:
            case (byte)NorrorelForeignKeyDeleteAction.Ignore:
               //do nothing
               break;
         }
      }
   }
}
