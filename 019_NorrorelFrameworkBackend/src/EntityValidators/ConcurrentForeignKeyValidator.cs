/*
 * Checks that foreign-key ids on an entity, or on a blob nested in it, refer to rows that exist,
 * and adds InvalidForeignKey errors to the object that holds the field errors. For each foreign
 * type, the full id list is loaded once from its repository and kept as a HashSet, so entities
 * validated in parallel share one load per type. Regular keys take their type from the meta model,
 * variable keys read a type name from the entity, and an EntityIdBlobCollection has every listed
 * id checked. The cache lives as long as the validator instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Backend.EntityValidators
{
    public class ConcurrentForeignKeyValidator
    {
        private readonly IBackendServices _backendServices;
        /// <summary>
        /// The Lazy wrapper means concurrent callers on the same type start only one id query:
        /// GetOrAdd may build several Lazy objects, but only the stored one has its Value read.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Lazy<Task<HashSet<int>>>> _idsTaskByForeignKeyType
            = new ConcurrentDictionary<Type, Lazy<Task<HashSet<int>>>>();

        public ConcurrentForeignKeyValidator(IBackendServices backendServices)
        {
            _backendServices = backendServices;
        }

        public async Task Validate(IHasFieldErrors entityToValidate)
        {
            await Validate(entityToValidate, entityToValidate);
        }

        public async Task Validate(IHasFieldErrors entityWithFieldErrors, object entityToValidate)
        {
            var classInfo = NorrorelMetaModel.GetClassInfo(entityToValidate.GetType());
            if (classInfo is null) return;

            foreach (var fk in classInfo.GetRegularForeignKeys())
            {
                await ValidateField(entityWithFieldErrors, entityToValidate, fk, fk.ForeignObjectType);
            }

            // The foreign type name is read from the entity itself; if the lookup yields no domain
            // type, the null type makes ValidateField return without checking.
            foreach (var fk in classInfo.GetVariableForeignKeys())
            {
                var variableTypeName = fk.ForeignTypeNamePropInfo.GetValue(entityToValidate) as string;
                var domainType = NorrorelDomainType.GetByName(variableTypeName);
                await ValidateField(entityWithFieldErrors, entityToValidate, fk, domainType?.DomainObjectType);
            }

            if (entityToValidate is EntityIdBlobCollection entityIdBlobCollection)
            {
                await ValidateEntityIdBlobCollection(entityWithFieldErrors, entityIdBlobCollection);
            }
        }

        private async Task ValidateField(IHasFieldErrors entityWithFieldErrors, object entityToValidate,
                                         MetaModelFieldInfo fieldInfo,
                                         Type foreignKeyType)
        {
            if (foreignKeyType is null) return;

            var value = fieldInfo.FieldPropInfo.GetValue(entityToValidate);
            if (value is null) return;

            // -1 is accepted without a lookup, like null, and any other value must be in the id
            // set. For example, with cached ids {1, 42}, the value 42 passes and the value 7 adds
            // InvalidForeignKey under the field name.
            if ((int)value == -1) return;

            var foreignIds = await CacheIdsIfNecessary(foreignKeyType);

            if (foreignIds.Contains((int)value))
                return;

            entityWithFieldErrors.AddError(fieldInfo.FieldName, NorrorelTranslateToken.InvalidForeignKey);
        }

        private async Task ValidateEntityIdBlobCollection(IHasFieldErrors entityWithFieldErrors, EntityIdBlobCollection entityIdBlobCollection)
        {
            var foreignKeyType = entityIdBlobCollection?.DomainType?.DomainObjectType;

            if (foreignKeyType is null) return;

            var foreignIds = await CacheIdsIfNecessary(foreignKeyType);

            // Each missing id gets its own error keyed by type and id; for example, a collection
            // of type Unit that is missing id 5 reports "EntityIdBlobCollection<Unit>(id:5)".
            foreach (int id in entityIdBlobCollection.EntityIds)
            {
                if (!foreignIds.Contains(id))
                    entityWithFieldErrors.AddError($"EntityIdBlobCollection<{foreignKeyType.Name}>(id:{id})", NorrorelTranslateToken.InvalidForeignKey);
            }
        }

        /// <summary>
        /// Returns the id set for the type and starts the repository load on the first request; all
        /// callers share the same HashSet instance and only read it.
        /// </summary>
        private async Task<HashSet<int>> CacheIdsIfNecessary(Type foreignKeyType)
        {
            Lazy<Task<HashSet<int>>> lazyIdsTask = _idsTaskByForeignKeyType.GetOrAdd(
                                                       foreignKeyType,
                                                       _ => new Lazy<Task<HashSet<int>>>(async () =>
                                                       {
                                                           IEntityRepository repo = _backendServices.RepoFactory.GetRepository(NorrorelDomainType.GetByType(foreignKeyType));
                                                           var ids = await repo.GetIds();
                                                           var result = ids.ToHashSet();
                                                           return result;
                                                       }));

            try
            {
                // Every caller awaiting a failed load receives the same exception.
                return await lazyIdsTask.Value;
            }
            catch (Exception)
            {
                // Remove the failed task from the dictionary so that we can retry.
                _idsTaskByForeignKeyType.TryRemove(foreignKeyType, out _);
                // Re-throw the exception so the caller knows it failed.
                throw;
            }
        }
    }
}
