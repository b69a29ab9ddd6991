/*
 * Collects saves, deletes and relations between domain objects and writes them through
 * CommitAsync, which returns the changed objects. Callbacks can be registered through
 * OnAfterCommitCallBack.
 */
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.Interfaces
{
    public interface INorrorelUnitOfWork
    {
        void AddForSave(IDomainObject domainObject, bool refetchAfterSave, bool recurse = true, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields);
        void AddForSave<TDomain>(List<TDomain> domainObjects, bool refetchAfterSave, bool recurse = true, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields) where TDomain : IDomainObject;
        void AddForDelete<TDomain>(List<TDomain> domainObjects) where TDomain : IDomainObject;
        void AddRelation(IDomainObject referencingObject, IDomainObject referencedObject, MetaModelFieldInfo foreignKeyFieldInfo);
        /// <summary>
        /// Unlike AddRelation, which takes foreign-key field metadata, a blob relation takes the
        /// blob property and a setter that receives the int foreign key.
        /// </summary>
        void AddBlobRelation(IDomainObject referencingObject, IDomainObject referencedObject, PropertyInfo blobPropertyInfo, Action<int> setForeignKey);

        Task<UowChangedDomainObjects> CommitAsync(bool updateReferentialMappings = true, int batchSize=0);
        Task CommitSubEntitiesAsync();


        void OnAfterCommitCallBack(Func<Task> callBack);
    }
}
