/*
 * Declares a server cache for list objects that is also an IListObjectCache and an
 * IListObjectRetriever. It loads list objects by type, typed id or ids, and it accepts domain
 * objects through the CacheDomainObject calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Backend.ServerCache;

public interface IListObjectServerCache : IListObjectCache, IListObjectRetriever
{
	Task<T?> Cache<T>(int id) where T : class, IListObject;
	Task<IListObject?> Cache(Type listobjectType, int id);
	Task<IListObject?> Cache(NorrorelTypedId typedId);
		
	Task<List<T>?> Cache<T>(IEnumerable<int> onlyIds=null, bool forceRefetch=false) where T : class, IListObject;
	/// <summary>
	/// This type-based overload adds a filter and an EntityFieldMode that defaults to
	/// OnlyAlwaysAvailableFieldsWithoutDescriptions.
	/// </summary>
	Task<IEnumerable<IListObject>?> Cache(Type type, IEnumerable<int> onlyIds = null, ApiFilter filter=null, bool forceRefetch = false, EntityFieldMode entityFieldMode = EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);
		
	void CacheDomainObject(IDomainObject domainObject);
	void CacheDomainObjects(IEnumerable<IDomainObject> domainObjects);
}
