/*
 * Declares a server-side cache of domain objects with add, fetch-and-cache, lookup-only and clear
 * operations. The Cache overloads are async, take a forceRefetch flag that defaults to false and
 * have nullable results. Get is synchronous and also returns a nullable result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.ServerCache;

public interface IDomainObjectServerCache
{
	void AddToCache<T>(T domainObject) where T : IDomainObject;
	void AddToCache<T>(IEnumerable<T> domainObjects) where T : IDomainObject;
	Task<T?> Cache<T>(int id, bool forceRefetch = false) where T : class, IDomainObject;
	Task<IDomainObject?> Cache(Type domainObjectType, int id, bool forceRefetch = false);
	Task<IDomainObject?> Cache(NorrorelTypedId typedId, bool forceRefetch = false);
		
	/// <summary>
	/// ids defaults to null; the ApiFilter overload below selects by filter instead.
	/// </summary>
	Task<IEnumerable<T>?> Cache<T>(IEnumerable<int>? ids=null, bool forceRefetch = false) where T : class, IDomainObject;
	Task<IEnumerable<T>?> Cache<T>(ApiFilter filter, bool forceRefetch = false) where T : class, IDomainObject;

	Task<IEnumerable<IDomainObject>?> Cache(Type domainObjectType, IEnumerable<int>? ids = null,ApiFilter filter=null, bool forceRefetch = false);
		
	T? Get<T>(int id ) where T : class, IDomainObject;
	IDomainObject? Get(Type domainObjectType ,int id );
	void ClearCache();
}
