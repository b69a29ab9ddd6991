/*
 * Declares typed hooks for domain type T. Each hook receives the calling repository, the affected
 * objects and the unit of work, and the save hooks take the same flags, field mode and fields as
 * AddForSave.
 */
#nullable enable
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.RepositoryHooks;

public interface IRepositoryHook<T> : IRepositoryHook where T : class, IDomainObject
{
	/// <summary>
	/// Only the before-save hook returns a bool, so it alone can report a result back to its
	/// caller; the other hooks return a plain Task.
	/// </summary>
	Task<bool> OnBeforeAddForSave(IEntityRepository<T> repository, IEnumerable<T> domainObjects, INorrorelUnitOfWork unitOfWork, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields);
		
	Task OnAfterAddForSave(IEntityRepository<T> repository, IEnumerable<T> domainObjects, INorrorelUnitOfWork unitOfWork, bool refetchAfterSave = true, bool saveAuditFieldsAsIs = false, EntityFieldSaveMode fieldMode = EntityFieldSaveMode.Default, params string[] fields);
		
	Task OnAfterAddForDelete(IEntityRepository<T> repository, IEnumerable<T> domainObjects, INorrorelUnitOfWork unitOfWork);
}
