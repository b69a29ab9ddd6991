using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.EntityProcessors
{
    // life cycle management...
    public interface IEntityProcessor<T> where T : class, IDomainObject
    {
        /// <summary>
        /// Called with the shared backend services before any lifecycle hook runs.
        /// </summary>
        void Init(IBackendServices backendServices);
        Task OnAfterEntityCreatedCore(T entity); // ved første entity edit... kaldes ikke ved precreates...
        Task OnAfterListFetchedCore<TList>(IEnumerable<TList> entities) where TList : IListObject;
        /// <summary>
        /// fromCopy marks entities fetched as part of a copy operation.
        /// </summary>
        Task OnAfterEntityFetchedCore(T entity, bool fromCopy = false);
        Task OnAfterEntitiesFetchedCore(IEnumerable<T> entities); // til batchloads af mange medtages ingen linkede...
        Task OnAfterCopyCreated(T source, T copy); //Denne metode kaldes efter at et copyTarget er dannet, men inden enten kopiering til eksisterende eller opret ny commit...
        Task OnBeforeCopyMultiple(IEnumerable<T> entities); // hvis implementert kaldes denne inden loopet af COPYMULTIPLE, som ikke er softlocked.
        Task OnAfterCopyToExistingTargetFetched(T copy, T targetEntity);
        /// <summary>
        /// Runs before the copy is added to the unit of work; the After variant runs after it is
        /// added but before commit.
        /// </summary>
        Task OnBeforeCopyAddForSave(int sourceId, T copy, INorrorelUnitOfWork unitOfWork, ICopyArgument copyArgument);
        Task OnAfterCopyAddForSave(int sourceId, T copy, INorrorelUnitOfWork unitOfWork, ICopyArgument copyArgument);
        Task OnAfterCopySaved(int copySourceId, T entity, ICopyArgument copyArgument, bool isCopyToExistingEntity); //  If Norrorel copy failed, try to destroy entity
        Task OnAfterEntityOpened(T entity, bool fromCopy = false);
        Task OnAfterEntitiesOpened(IEnumerable<T> entities);
        Task OnBeforeEntityClosed(T entity);
        Task OnAfterEntityClosed(T entity);
        Task OnBeforeEntitySaved(T entity, bool fromCopy = false);
        /// <summary>
        /// newlyCreated is true when the save inserted the entity rather than updating it.
        /// </summary>
        Task OnAfterEntitySaved(T entity, bool newlyCreated = false);
        Task OnBeforeEntityDeleted(T entity);
        Task OnAfterEntityDeleted(T entity);
        Task OnBeforeDataMigration(IEnumerable<T> entities, string migrationTypeName = null);
        Task OnAfterDataMigration(IEnumerable<T> entities, IEnumerable<T> newEntities, string migrationTypeName = null);
        Task OnBeforeEntityNotification(T entity);
        /// <summary>
        /// Lets the processor adjust the response when a save bypasses a working copy.
        /// </summary>
        void OnCreateOkResponseForSaveWithoutWorkingCopy(T entity, FunctionResponse okResponse);
    }
}
