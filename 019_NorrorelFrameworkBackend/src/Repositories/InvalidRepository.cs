/*
 * Provides IEntityRepository implementations that answer every method call by throwing one
 * exception, built once in the non-generic constructor with a message naming the domain object
 * type. The generic class passes typeof(T) to that constructor and adds the typed members of
 * IEntityRepository<T>, each of which throws the inherited Ex. Only the constructors and the
 * ForDomainObjectType and DbSettings properties complete without throwing, so a caller can read
 * which type the object was made for before any call fails.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Factories;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.RepositoryHooks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Backend.Repositories;

/// <summary>
/// Supplies the T-typed members, and base(typeof(T)) fixes the type named in the exception message;
/// for a T named Order, the message ends in "Order".
/// </summary>
public class InvalidRepository<T> : InvalidRepository, IEntityRepository<T> where T : class, IDomainObject
{
    public InvalidRepository() : base(typeof(T))
    {
    }

    #region IEntityRepository<T> Implementations

    public Task<List<IListObject>> GetListObjects(IEnumerable<int>? onlyIds = null, IApiFilter? filter = null, EntityFieldMode fetchmode = EntityFieldMode.OnlyAlwaysAvailableFields)
    {
        // Throws the instance held by the base class rather than a new one, so every call on one
        // object raises the same exception object with the same code and message.
        throw Ex;
    }

    public Task<List<T>> GetList(IApiFilter filter, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    public Task<T> GetByDomainKey(NorrorelDomainKey domainKey, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    public Task<T?> GetByDomainKey(T domainObject, EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields)
    {
        throw Ex;
    }

    /// <summary>
    /// new hides the base member with the same parameters and returns List&lt;T&gt; instead of
    /// List&lt;IDomainObject&gt;; a call through a base-class reference reaches the base version,
    /// which throws the same exception.
    /// </summary>
    public new Task<List<T>> GetByDomainKey(List<NorrorelDomainKey> domainKeys, EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields)
    {
        throw Ex;
    }

    public new Task<List<T>> GetByIds(IEnumerable<int> ids, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    public Task<List<T>> GetAll(EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields)
    {
        throw Ex;
    }

    public Task<List<T>> GetByIdsParallel(IEnumerable<int> ids, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    public new Task<List<T>> GetByDynamicQuery(string predicatestring, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    /// <summary>
    /// Explicit implementation, reachable only through an IEntityRepository&lt;T&gt; reference,
    /// because the public GetById inherited from the base class has the same parameters but returns
    /// IDomainObject?.
    /// </summary>
    Task<T?> IEntityRepository<T>.GetById(int id, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    /// <summary>
    /// Virtual, so a subclass can override Save or Delete; without an override it throws like every
    /// other member.
    /// </summary>
    public virtual Task Save(T domainobject, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false)
    {
        throw Ex;
    }

    public Task AddForSave(T domainObject, INorrorelUnitOfWork unitOfWork, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false)
    {
        throw Ex;
    }

    public Task Save(IEnumerable<T> domainObject, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields)
    {
        throw Ex;
    }

    public Task AddForSave(IEnumerable<T> domainObject, INorrorelUnitOfWork unitOfWork, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields)
    {
        throw Ex;
    }

    public virtual Task Delete(T domainObject)
    {
        throw Ex;
    }

    public Task Delete(T domainObject, INorrorelUnitOfWork unitOfWork)
    {
        throw Ex;
    }

    /// <summary>
    /// Throws before any unit of work is created or returned, so existingUnitOfWork is left as
    /// passed in.
    /// </summary>
    public Task<INorrorelUnitOfWork> SaveList(IEnumerable<T> domainObject, INorrorelUnitOfWork? existingUnitOfWork = null, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false, EntityFieldMode fieldMode = EntityFieldMode.AllFields, params string[] fields)
    {
        throw Ex;
    }

    #endregion
}

/// <summary>
/// Non-generic base that holds the type and the exception; it can be created directly for a Type
/// known only at run time.
/// </summary>
public class InvalidRepository : IEntityRepository
{
    public Type ForDomainObjectType { get; }
    public DbSettings DbSettings { get; }
    /// <summary>
    /// Created once per instance and thrown by every method of both classes, so for one object the
    /// NorrorelExceptionCode.DomainException code and the message never vary.
    /// </summary>
    protected NorrorelException Ex { get; }

    public InvalidRepository(Type type)
    {
        ForDomainObjectType = type;
        // ForDomainObjectType must be assigned first because the message reads its Name; for
        // example, new InvalidRepository(typeof(Order)) builds "No methods should be called on a
        // InvalidRepository of type Order".
        Ex = new NorrorelException(NorrorelExceptionCode.DomainException, $"No methods should be called on a {nameof(InvalidRepository)} of type " + ForDomainObjectType.Name);
    }

    #region IEntityRepository Implementations

    /// <summary>
    /// Virtual like GetCount, GetMinId, GetMaxId and DeleteById, so a subclass may replace the
    /// throw with its own behaviour.
    /// </summary>
    public virtual void SetConnection(string connectionstring, string dbName, string username)
    {
        throw Ex;
    }

    public virtual void SetFactory(IEntityRepositoryFactory factory)
    {
        throw Ex;
    }

    public Task DeleteById(int id, INorrorelUnitOfWork unitOfWork)
    {
        throw Ex;
    }

    public virtual Task<int> GetCount(IApiFilter? filter = null)
    {
        throw Ex;
    }

    public virtual Task<int> GetMinId(IApiFilter? filter = null)
    {
        throw Ex;
    }

    public virtual Task<int> GetMaxId(IApiFilter? filter = null)
    {
        throw Ex;
    }

    public Task Save(IDomainObject domainObject, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false)
    {
        throw Ex;
    }

    public Task AddForSave(IDomainObject domainObject, INorrorelUnitOfWork unitOfWork, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false)
    {
        throw Ex;
    }

    public Task Save(IEnumerable<IDomainObject> domainObject, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields)
    {
        throw Ex;
    }

    public Task SaveSingleField(IDomainObject domainObject, string fieldName, bool updateAuditFields)
    {
        throw Ex;
    }

    public Task DeleteFromAllReadTables(int id)
    {
        throw Ex;
    }

    public Task Save(IEnumerable<IDomainObject> domainObjects, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false)
    {
        throw Ex;
    }

    public Task Delete(IDomainObject domainObject)
    {
        throw Ex;
    }

    public Task Delete(IDomainObject domainObject, INorrorelUnitOfWork unitOfWork)
    {
        throw Ex;
    }

    public virtual Task DeleteById(int id)
    {
        throw Ex;
    }

    /// <summary>
    /// Init throws as well, so setting this repository up with a factory, settings and hook fails
    /// at once rather than at the first query.
    /// </summary>
    public void Init(IEntityRepositoryFactory parentFactory, DbSettings settings, IRepositoryHook repositoryHook)
    {
        throw Ex;
    }

    public Task<List<IListObject>> GetListObjects(IEnumerable<int>? onlyIds = null, IApiFilter? filter = null, EntityFieldMode fetchmode = EntityFieldMode.OnlyAlwaysAvailableFields)
    {
        throw Ex;
    }

    public Task<List<IDomainObject>> GetList(IApiFilter filter, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    public Task<IEnumerable<(NorrorelDomainKey DomainKey, DateTime ModifiedOn)>> GetDomainKeysAndModifiedOn(List<string> codes, bool useCollate = false)
    {
        throw Ex;
    }

    public Task<IEnumerable<(NorrorelDomainKey DomainKey, int domainObjectId)>> GetAllDomainKeysAndIds()
    {
        throw Ex;
    }

    public Task<int?> GetIdByDomainKey(NorrorelDomainKey domainKey)
    {
        throw Ex;
    }

    public Task<List<int>> GetIdsByPartialDescription(string description)
    {
        throw Ex;
    }

    /// <summary>
    /// The expression-bodied members throw exactly as the block-bodied ones do.
    /// </summary>
    public Task<IEnumerable<NorrorelDomainKey>> GetDomainKeysByDomainKeyFilter(List<int> excludeIds, IApiFilter? filter = null) => throw Ex;

    public Task<List<IDomainObject>> GetByIds(IEnumerable<int> ids, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    public Task<List<IDomainObject>> GetByDynamicQuery(string predicatestring, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    public Task<IDomainObject?> GetById(int id, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    public Task<IDomainObject?> GetByDomainKey(NorrorelDomainKey domainKey, EntityFieldMode mode, params string[] fields)
    {
        throw Ex;
    }

    public Task<IDomainObject?> GetByDomainKey(IDomainObject domainObject, EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields)
    {
        throw Ex;
    }

    public Task<List<IDomainObject>> GetByDomainKey(List<NorrorelDomainKey> domainKeys, EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields)
    {
        throw Ex;
    }

    public Task ProcessReferentialMappings(int entityId)
    {
        throw Ex;
    }

    public Task MoveToFolder(IEnumerable<int> entityIds, int targetFolderId)
    {
        throw Ex;
    }

    /// <summary>
    /// No unit of work can be obtained here, so the unit-of-work overloads can only be fed from
    /// another repository.
    /// </summary>
    public INorrorelUnitOfWork CreateUnitOfWork()
    {
        throw Ex;
    }

    public void DeleteParentsChildEntities(int parentId, INorrorelUnitOfWork unitOfWork)
    {
        throw Ex;
    }

    public Task<List<int>> GetIds(IApiFilter? filter = null) => throw Ex;
    public Task<List<(int Id, DateTime ModifiedOn)>> GetModifiedOns() => throw Ex;
    #endregion
}
