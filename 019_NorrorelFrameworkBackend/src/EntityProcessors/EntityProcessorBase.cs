/*
 * Provides the default lifecycle hooks that the backend calls for an entity of type T when it is
 * created, fetched, opened, copied, saved, closed, migrated, deleted or notified. Init must run
 * first, because every helper reads BackendServices and the progress notifier that Init sets. Each
 * public Core method prepares multi-language fields through ProcessLocale and then calls a
 * protected virtual hook, so subclasses override the hook and not the Core method. Most hooks do
 * nothing by default. The two batch hooks throw until a subclass overrides them, and
 * OnBeforeCopyAddForSave removes the children of an existing copy target.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Common;
using Norrorel.Framework.Backend.FunctionExecutors;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Backend.EntityProcessors;

public class EntityProcessorBase<T> : IEntityProcessor<T> where T : class, IDomainObject
{
    protected IBackendServices BackendServices { get; private set; }
    /// <summary>
    /// Reads through BackendServices on every access, so using it before Init has run throws a
    /// NullReferenceException.
    /// </summary>
    protected INorrorelServerContext ServerContext { get => BackendServices.ServerContext; }

    /// <summary>
    /// Created in Init from the same services, and both NotifyProgress overloads forward to it.
    /// </summary>
    private ProgressNotifier _notifier;

    public void Init(IBackendServices backendServices)
    {
        this.BackendServices = backendServices;
        _notifier = new ProgressNotifier(backendServices);
    }

  

    protected IEntityRepository<TEntity> GetRepository<TEntity>() where TEntity : class, IDomainObject, new()
    {
        var repo = BackendServices.RepoFactory.GetRepository<TEntity>();
        return repo;
    }

    /// <summary>
    /// Looks up the executor registered for apifunction, gives it the entity and runs it with the
    /// optional argument. A missing executor, or a response whose Success is false, becomes a
    /// NorrorelException that carries the function name and ReasonFailure, so this method returns
    /// only successful responses.
    /// </summary>
    protected async Task<FunctionResponse> ExecuteFunction<TDomain>(NorrorelApiFunction apifunction, TDomain entity, FunctionArgument functionArgument = null)
    {
        var functionExecutor = BackendServices.ExecutorFactory.GetFunctionExecutor(apifunction, BackendServices);
        if (functionExecutor is null)
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"There is no FunctionExecutor found for BestmixApiFunction.{apifunction} !");

        // The cast is checked at run time, because TDomain itself has no constraint.
        functionExecutor.Entity = (IDomainObject)entity;
        var functionresponse = await functionExecutor.Execute(functionArgument);

        if (!functionresponse.Success)
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Error during FunctionExecute '{apifunction}' : '{functionresponse.ReasonFailure}' !");

        return functionresponse;
    }

    /// <summary>
    /// Locale processing runs before the subclass hook, so the hook sees entities whose
    /// multi-language fields have already been checked.
    /// </summary>
    public async Task OnAfterEntityCreatedCore(T entity)
    {
        await ProcessLocale(entity);
        await OnAfterEntityCreated(entity);
    }

    protected virtual async Task OnAfterEntityCreated(T entity)
    {
        await Task.FromResult(true);
    }

    protected virtual async Task OnAfterListFetched<TList>(IEnumerable<TList> entities)
        where TList : IListObject
    {
        await Task.FromResult(true);
    }

    public async Task OnAfterEntityFetchedCore(T entity, bool fromCopy = false)
    {
        await ProcessLocale(entity);
        await OnAfterEntityFetched(entity, fromCopy);
    }

    public virtual Task OnBeforeCopyMultiple(IEnumerable<T> entities) => Task.CompletedTask;

    public async Task OnAfterEntitiesFetchedCore(IEnumerable<T> entities)
    {
        await ProcessLocale(entities);
        await OnAfterEntitiesFetched(entities);
    }

    /// <summary>
    /// Unlike the other Core methods, list objects skip ProcessLocale and go straight to the hook.
    /// </summary>
    public async Task OnAfterListFetchedCore<TList>(IEnumerable<TList> entities)
        where TList : IListObject
    {
        await this.OnAfterListFetched<TList>(entities);
    }

    protected virtual async Task OnAfterEntityFetched(T entity, bool fromCopy)
    {
        await Task.FromResult(true);
    }

    /// <summary>
    /// The default throws, so any type that is fetched in batches through
    /// OnAfterEntitiesFetchedCore must override this method; the message names the domain type.
    /// </summary>
    protected virtual Task OnAfterEntitiesFetched(IEnumerable<T> entities)
    {
        throw new NorrorelException(NorrorelExceptionCode.DomainException, "Batch-opening of entities not supported : OnAfterEntitiesFetched not implemented for " + NorrorelDomainType.GetByType<T>().Name + "Processor");
    }
    public virtual Task OnAfterCopyCreated(T source, T copy) => Task.CompletedTask;
    public virtual Task OnAfterCopyToExistingTargetFetched(T copy, T targetEntity) => Task.CompletedTask;

    /// <summary>
    /// Only a copy target that already exists (IsNotNew) has children to delete. The delete is
    /// passed the same unit of work that receives the copy. The repository comes from the copy's
    /// mapped domain type, not from T.
    /// </summary>
    public virtual Task OnBeforeCopyAddForSave(int sourceId, T copy, INorrorelUnitOfWork unitOfWork, ICopyArgument copyArgument)
    {
        // Always delete the existing childs because copying always overwrites them
        var repo = BackendServices.RepoFactory.GetRepository(copy.GetMappedDomainType());
        if (copy.IsNotNew)
            repo.DeleteParentsChildEntities(copy.Id, unitOfWork);
        return Task.CompletedTask;
    }

    public virtual Task OnAfterCopyAddForSave(int sourceId, T copy, INorrorelUnitOfWork unitOfWork, ICopyArgument copyArgument) => Task.CompletedTask;
    public virtual Task OnAfterCopySaved(int copySourceId, T entity, ICopyArgument copyArgument, bool isCopyToExistingEntity) => Task.CompletedTask;

    public virtual async Task OnAfterEntityOpened(T entity, bool fromCopy = false)
    {
        await Task.FromResult(true);
    }

    /// <summary>
    /// Has the same default as OnAfterEntitiesFetched: batch opening throws until a subclass
    /// overrides it.
    /// </summary>
    public virtual Task OnAfterEntitiesOpened(IEnumerable<T> entities)
    {
        throw new NorrorelException(NorrorelExceptionCode.DomainException, "Batch-opening of entities not supported : OnAfterEntitiesOpened not implemented for " + NorrorelDomainType.GetByType<T>().Name + "Processor");
    }

    public virtual async Task OnBeforeEntityClosed(T entity)
    {
        await Task.FromResult(true);
    }

    public virtual async Task OnAfterEntityClosed(T entity)
    {
        await Task.FromResult(true);
    }

    public virtual async Task OnBeforeDataMigration(IEnumerable<T> entities, string migrationTypeName = null)
    {
        await Task.FromResult(true);
    }

    public virtual async Task OnAfterDataMigration(IEnumerable<T> entities, IEnumerable<T> newEntities, string migrationTypeName = null)
    {
        await Task.FromResult(true);
    }

    public virtual async Task OnBeforeEntitySaved(T entity, bool fromCopy = false)
    {
        await Task.FromResult(true);
    }

    public virtual async Task OnAfterEntitySaved(T entity, bool newlyCreated = false)
    {
        await Task.FromResult(true);
    }

    public virtual async Task OnBeforeEntityDeleted(T entity)
    {
        await Task.FromResult(true);
    }

    public virtual async Task OnAfterEntityDeleted(T entity)
    {
        await Task.FromResult(true);
    }

    /// <summary>
    /// Wraps the single entity in a one-item list, so both paths share one implementation.
    /// </summary>
    private async Task ProcessLocale(IDomainObject entity)
    {
        await ProcessLocale(new List<IDomainObject> { entity });
    }

    private async Task ProcessLocale(IEnumerable<IDomainObject> entities)
    {
        // Null or empty input returns before the cache call, so no data-language caching happens
        // when there is nothing to process.
        if (entities.IsNullOrEmpty()) return;

        // Optimalization: Cache Bestmix.DataLanguage (not Standard)!
        await BackendServices.DomainObjectServerCache.Cache(NorrorelDomainType.GetByName(Constants.DATALANGUAGEDOMAINTYPENAME).DomainObjectType);

        foreach (var entity in entities)
            entity.RecurseCheckMultiLanguageFields();
    }

    /// <summary>
    /// Returns whatever the notifier created in Init reports.
    /// </summary>
    protected bool NotifyProgress(int amount, int total)
    {
        return _notifier.NotifyProgress(amount, total);
    }

    protected bool NotifyProgress(string message, int progressPercentage)
    {
        return _notifier.NotifyProgress(message, progressPercentage);
    }

    public virtual async Task OnBeforeEntityNotification(T entity)
    {
        await Task.FromResult(true);
    }

    /// <summary>
    /// A synchronous no-op that lets a subclass adjust the OK response built for a save without a
    /// working copy.
    /// </summary>
    public virtual void OnCreateOkResponseForSaveWithoutWorkingCopy(T entity, FunctionResponse okResponse)
    {
    }
}
