using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.ManagerInterfaces;

/// <summary>
/// Holds working copies of domain objects, addressed by integer working copy id.
/// </summary>
public interface IWorkingCopyManager
{
	bool UsesMemoryCache { get; }
	int LoggedInUserId { get; }
	/// <summary>
	/// A working copy of a new entity (the copy service's call) keeps its full JSON.
	/// </summary>
	void Create(IDomainObject domainObject, bool includeFullJson = true);
	void Create(IEnumerable<IDomainObject> domainObjects, bool includeFullJson);
	/// <summary>
	/// Throws by default when the id is unknown; pass false to skip the throw.
	/// </summary>
	T Get<T>(int workingCopyId, bool throwExceptionIfNotFound = true) where T : IDomainObject;
	IDomainObject Get(int workingCopyId, bool throwExceptionIfNotFound = true);
	/// <summary>
	/// Batch form of Get; the same throwExceptionIfNotFound default applies to the ids.
	/// </summary>
	List<T> Get<T>(IEnumerable<int> workingCopyIds, bool throwExceptionIfNotFound = true);
	void Update(IDomainObject domainObject);
	void Update(IEnumerable<IDomainObject> domainObjects);
	void Delete(int workingCopyId);
	void Delete(IEnumerable<int> workingCopyIds);
}
