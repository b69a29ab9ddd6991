/*
 * Adds strongly typed versions of the entity repository operations for domain type T, so reads
 * return T or List<T> and saves take T. Every read accepts an EntityFieldMode and a params list of
 * field names. Single-entity and key lookups default to AllFields, GetList defaults to
 * OnlyAlwaysAvailableFields and GetByDynamicQuery to SpecifiedFieldsOld. Each save and delete
 * comes in a direct form and in a form that takes an INorrorelUnitOfWork.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Norrorel.Framework.Backend.Repositories;

public interface IEntityRepository<T> : IEntityRepository where T : class, IDomainObject
{
	Task<List<T>> GetList(IApiFilter filter = null, EntityFieldMode fetchmode = EntityFieldMode.OnlyAlwaysAvailableFields, params string[] fields);
		
	Task<T> GetById(int id,EntityFieldMode fetchmode = EntityFieldMode.AllFields, params string[] fields);
	Task<T> GetByDomainKey(NorrorelDomainKey domainKey, EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields);
	Task<T> GetByDomainKey(T domainObject, EntityFieldMode mode=EntityFieldMode.AllFields, params string[] fields);
	Task<List<T>> GetByDomainKey(List<NorrorelDomainKey> domainKeys, EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields);
	Task<List<T>> GetByIds(IEnumerable<int> ids, EntityFieldMode fetchmode=EntityFieldMode.AllFields, params string[] fields);
	Task<List<T>> GetAll(EntityFieldMode mode = EntityFieldMode.AllFields, params string[] fields);
		
	Task<List<T>> GetByIdsParallel(IEnumerable<int> ids, EntityFieldMode fetchmode = EntityFieldMode.AllFields, params string[] fields);  
	Task<List<T>> GetByDynamicQuery(string predicatestring, EntityFieldMode fetchmode = EntityFieldMode.SpecifiedFieldsOld, params string[] fields);

	Task Save(T domainObject, bool refetchAfterSave=true, bool saveAuditFieldsAsIs = false );
	/// <summary>
	/// Takes the same flags as Save plus a unit of work from the caller, such as one from
	/// CreateUnitOfWork on the base interface.
	/// </summary>
	Task AddForSave(T domainObject, INorrorelUnitOfWork unitOfWork, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false);
		
	/// <summary>
	/// Only the list overloads carry an EntityFieldSaveMode and field names; the mode defaults to
	/// Default.
	/// </summary>
	Task Save(IEnumerable<T> domainObject, bool refetchAfterSave=true, bool saveAuditFieldsAsIs = false, EntityFieldSaveMode fieldMode=EntityFieldSaveMode.Default, params string[] fields );
	Task AddForSave(IEnumerable<T> domainObject, INorrorelUnitOfWork unitOfWork, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields);
		  
	Task Delete(T domainObject);

    Task Delete(T domainObject, INorrorelUnitOfWork unitOfWork);
}
