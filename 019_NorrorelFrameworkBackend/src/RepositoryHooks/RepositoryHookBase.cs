/*
 * Base class for typed repository hooks. Init must run first: it stores the backend services and
 * captures the session username, which AddForSave later writes as audit data before handing the
 * objects to a unit of work. The three On... hooks are virtual no-ops for subclasses to override.
 */
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Backend.RepositoryHooks;

public class RepositoryHookBase<T> : IRepositoryHook<T> where T : class, IDomainObject
{
    /// <summary>
    /// null! until Init runs; reading ServerContext before then dereferences null and throws.
    /// </summary>
    protected IBackendServices BackendServices { get; private set; } = null!;
    protected INorrorelServerContext ServerContext => BackendServices.ServerContext;
    private string? _auditFieldUserName;

    public void Init(IBackendServices backendServices)
    {
        Ensure.NotNull(backendServices, "BackendServices != null");
        BackendServices = backendServices;
        // The username is copied once here, so later changes to the session do not reach the audit
        // data this hook writes.
        _auditFieldUserName = ServerContext.Session.Username;
    }

    protected void AddForSave<TDomainObject>(INorrorelUnitOfWork unitOfWork, IEnumerable<TDomainObject> domainObjects, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false) where TDomainObject : IDomainObject
    {
        var domainObjectsList = domainObjects.ToList();
        // An empty sequence returns before any stamping or unit-of-work call.
        if (!domainObjectsList.Any()) return;

        // One timestamp for the whole batch, so every IHasRowModifiedOn object gets the same
        // RowModifiedOn.
        var now = NorrorelDateTime.UtcNow;

        foreach (var obj in domainObjectsList.OfType<IHasRowModifiedOn>())
        {
            obj.RowModifiedOn = now;
        }

        if (!saveAuditFieldsAsIs)
            domainObjectsList.ForEach(x => x.SetAuditData(_auditFieldUserName));

        unitOfWork.AddForSave<TDomainObject>(domainObjectsList, refetchAfterSave, true);
    }

    /// <summary>
    /// The default reports true without looking at its arguments.
    /// </summary>
    public virtual Task<bool> OnBeforeAddForSave(IEntityRepository<T> repository, IEnumerable<T> domainObjects, INorrorelUnitOfWork unitOfWork, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields) => Task.FromResult(true);
    public virtual Task OnAfterAddForSave(IEntityRepository<T> repository, IEnumerable<T> domainObjects, INorrorelUnitOfWork unitOfWork, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields) => Task.CompletedTask;
    public virtual Task OnAfterAddForDelete(IEntityRepository<T> repository, IEnumerable<T> domainObjects, INorrorelUnitOfWork unitOfWork) => Task.CompletedTask;
}
