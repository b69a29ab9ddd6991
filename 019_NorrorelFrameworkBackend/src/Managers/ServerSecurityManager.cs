/*
 * Answers server-side permission questions for domain objects, list objects and entity ids, and
 * hands each decision to the PermissionSet held by the backend server context. Most data checks
 * first load, through the list-object server cache, the foreign records that security properties
 * depend on, following them recursively, so that the permission set can decide without further
 * lookups. When the caller has full data permission, most paths skip that loading and check only
 * subscription restrictions. The Filter, Has and Get methods return results. The Require methods
 * pass a throw flag to the permission set instead. Id-based overloads first load the entity from
 * the cache or a repository and then continue as the object-based overloads do.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.ManagerInterfaces;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.Managers;

public class ServerSecurityManager : ISecurityManager, IManager
{
	public ServerSecurityManager( IBackendServices backendServices )
	{
		BackendServices = backendServices;
	}

	public  IBackendServices BackendServices { get;  }

	/// <summary>
	/// Read from the server context on every access rather than stored, so each call uses whatever
	/// permission set the context holds at that moment.
	/// </summary>
	public PermissionSet Permissions => BackendServices.ServerContext.Permissions;

	
	/// <summary>
	/// Returns null for null input and an empty list for empty input. The first element's mapped
	/// domain type drives the foreign-object caching for the whole sequence, so elements of other
	/// types are cached using the first type's security properties.
	/// </summary>
	public async Task<List<T>> FilterAllowedListObjects<T>( IEnumerable<T> listObjects, EntityPermission requiredPermission ) where T : IListObject
	{
		if (listObjects.IsNullOrEmpty() )
			return listObjects?.ToList();
		// Full data permission skips foreign-object loading entirely; only subscription
		// restrictions can still remove items.
		if (Permissions.HasFullDataPermission )
			return Permissions.FilterListObjectsNotPermittedBySubscription(listObjects.ToList());
		
		await EnsureRequiredForeignObjectsAreCached(listObjects.First().GetMappedDomainType(), listObjects as IEnumerable<object>, true);
		return Permissions.FilterAllowedListObjects<T>(listObjects, requiredPermission);


	}
	
	/// <summary>
	/// Same flow as the list-object variant, but caching reads foreign keys through the
	/// domain-object property accessor, because the list-object flag is left false.
	/// </summary>
	public async Task<List<T>> FilterAllowedDomainObjects<T>( IEnumerable<T> domainObjects, EntityPermission requiredPermission )
		where T : IDomainObject
	{
		if (domainObjects.IsNullOrEmpty() )
			return domainObjects?.ToList();

		if (Permissions.HasFullDataPermission)
			return Permissions.FilterDomainObjectsNotPermittedBySubscription(domainObjects.ToList());
		
		await EnsureRequiredForeignObjectsAreCached(domainObjects.First().GetMappedDomainType(), domainObjects as IEnumerable<object>);
		return Permissions.FilterAllowedDomainObjects(domainObjects, requiredPermission);
	}

	public bool HasFullDataPermission => Permissions.HasFullDataPermission;
	/// <summary>
	/// Does nothing for null or empty input. Otherwise it caches the foreign objects for the first
	/// element's type before the permission set fills the security data into the list objects.
	/// </summary>
	public async Task FillSecurity( IEnumerable<IListObject> listobjects )
	{
		if( listobjects.IsNullOrEmpty() )
			return;
		await EnsureRequiredForeignObjectsAreCached(listobjects.First().GetMappedDomainType(), listobjects, true);
		Permissions.FillSecurity( listobjects );
	}

	/// <summary>
	/// Wraps the single object in a one-element array so that the batching overload can be reused,
	/// reading foreign keys through the domain-object accessor.
	/// </summary>
	private async Task EnsureRequiredForeignObjectsAreCached(IDomainObject domainObject)
	{
		
			await EnsureRequiredForeignObjectsAreCached(domainObject.GetMappedDomainType(), new IDomainObject[]{domainObject});

	}
	/// <summary>
	/// List-object counterpart of the wrapper above; it passes true so that the list-object
	/// property accessor is used.
	/// </summary>
	private async Task EnsureRequiredForeignObjectsAreCached(IListObject listObject)
	{
		
			await EnsureRequiredForeignObjectsAreCached(listObject.GetMappedDomainType(), new IListObject[]{listObject}, true);
		
	}
	/// <summary>
	/// Loads the foreign records that security properties with default mode DependsOnForeignObjectPermissions refer to, so
	/// the permission set can decide without further lookups. Properties in any other mode are
	/// skipped. Each property batches its distinct ids into one cache call, then recurses on the
	/// returned foreign list objects so their own security properties are cached as well. The
	/// recursion stops only when a type has no DependsOnForeignObjectPermissions security properties.
	/// </summary>
	private async Task EnsureRequiredForeignObjectsAreCached(NorrorelDomainType domaintype, IEnumerable<object> entitylist , bool worksOnListObjects = false)
	{
		var metaModelInfo = NorrorelMetaModel.GetClassInfo(domaintype);

		foreach (var secprop in metaModelInfo.GetSecurityProperties())
		{
			if (secprop.SecurityPropertyDefaultMode != SecurityPropertyMode.DependsOnForeignObjectPermissions)
				continue;

			// A set removes duplicate foreign ids, so each id is requested once per property; for
			// example, three entities pointing at foreign ids 5, 5 and 7 produce one cache call
			// for {5, 7}.
			var idList = new HashSet<int>();
			foreach (var entity in entitylist)
			{
				// List objects and domain objects expose the foreign key through different
				// property infos, so the accessor must match the kind of entity in the list.
				var propinfo = worksOnListObjects ? secprop.FieldPropInfoListObject : secprop.FieldPropInfo;
				
				var propValue = propinfo.GetValue(entity);
				// Entities without a foreign key are skipped. Non-null values go through
				// Convert.ToInt32, which throws for values it cannot convert to an int.
				if (propValue != null)
					idList.Add(Convert.ToInt32(propValue));
			}

			var foreignObjectType = secprop.ForeignObjectType;
			// Only always-available fields without descriptions are requested, which keeps the
			// cached foreign records light. The call happens even when no ids were collected.
			var cachedForeignObjects = await BackendServices.ListObjectServerCache.Cache(foreignObjectType, idList, null,false, EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);
			// The cache returns list objects, so the recursion always uses the list-object
			// accessor, whatever kind of entity started the chain.
			await EnsureRequiredForeignObjectsAreCached(NorrorelDomainType.GetByType(foreignObjectType), cachedForeignObjects, true);
		}

	}

	

	/// <summary>
	/// With full data permission the requested permission is never consulted. The result is true
	/// unless the type is subscription-restricted, in which case the entity is loaded and only its
	/// subscription is checked. Otherwise the entity is loaded as a list object, its foreign
	/// objects are cached, and data permission decides.
	/// </summary>
	public async Task<bool> HasEntityPermission( int entityId, NorrorelDomainType domainType, EntityPermission requiredPermission )
	{
		if (Permissions.HasFullDataPermission)
		{
			// for subscriptions we can't have full permission for all datasets..
			if (!Permissions.IsRestrictedBySubscription(domainType))
				return true;

			// if we have to check subscription then we need to retrieve the entity anyways.
			var restrictedEntity = await BackendServices.ListObjectServerCache.Cache(domainType.ListObjectType, entityId);
			return Permissions.IsPermittedBySubscription(restrictedEntity);
		}

		var entity = await BackendServices.ListObjectServerCache.Cache( domainType.ListObjectType, entityId);
		await EnsureRequiredForeignObjectsAreCached(entity);

		return Permissions.HasDataPermission(entity, requiredPermission);
	}

	/// <summary>
	/// Subscription is checked before full data permission, so even a full-permission caller gets
	/// false for an entity that falls outside the subscription.
	/// </summary>
	public async Task<bool> HasEntityPermission( IDomainObject entity, EntityPermission requiredPermission )
	{
		if (!Permissions.IsPermittedBySubscription(entity))
			return false;
		
		if (Permissions.HasFullDataPermission)
			return true;

		await EnsureRequiredForeignObjectsAreCached(entity);
		return Permissions.HasDataPermission(entity, requiredPermission);

	}
	
	public async Task<bool> HasEntityPermission( IListObject listEntity, EntityPermission requiredPermission )
	{
		if (!Permissions.IsPermittedBySubscription(listEntity))
			return false;

		if (Permissions.HasFullDataPermission)
			return true;

		await EnsureRequiredForeignObjectsAreCached(listEntity);
		return Permissions.HasDataPermission( listEntity, requiredPermission );

	}
	
	/// <summary>
	/// Decides with the supplied permission set instead of the context's. Foreign-object caching
	/// still depends only on the entity's metadata.
	/// </summary>
	public async Task<bool> HasEntityPermission( IListObject listEntity, EntityPermission requiredPermission, PermissionSet permissionSet )
	{
		if (!permissionSet.IsPermittedBySubscription(listEntity))
			return false;

		if (permissionSet.HasFullDataPermission)
			return true;

		await EnsureRequiredForeignObjectsAreCached(listEntity);
		return permissionSet.HasDataPermission( listEntity, requiredPermission );

	}
	
	
	/// <summary>
	/// Entities are grouped by mapped domain type so that each type's own security properties drive
	/// the caching. For example, two entities of type A and three of type B give two caching
	/// passes, one over two items and one over three.
	/// </summary>
	public async Task<bool> HasEntityPermissionForAll( IEnumerable<IListObject> entities, EntityPermission requiredPermission ) // need to fetch all datasets.
	{
		if (Permissions.HasFullDataPermission)
			return Permissions.AllObjectsPermittedBySubscription(entities);
		
		// we need to ensure ForeignObjects are in place. Do a grouping by Type on the entities.
		var domainTypeDictionary = entities.GroupBy(x => x.GetMappedDomainType()).ToDictionary(x => x.Key, y => y.ToList());
		foreach (var domainTypeItem in domainTypeDictionary)
		{
			await EnsureRequiredForeignObjectsAreCached(domainTypeItem.Key, domainTypeItem.Value, true);
		}
		return Permissions.HasDataPermissionForAll( entities, requiredPermission );
	}	
	/// <summary>
	/// Domain-object version of the check above. Caching reads foreign keys through the
	/// domain-object accessor.
	/// </summary>
	public async Task<bool> HasEntityPermissionForAll( IEnumerable<IDomainObject> entities, EntityPermission requiredPermission ) // need to fetch all datasets.
	{
		if (Permissions.HasFullDataPermission)
			return Permissions.AllObjectsPermittedBySubscription(entities);
		
		// we need to ensure ForeignObjects are in place. Do a grouping by Type on the entities.
		var domainTypeDictionary = entities.GroupBy(x => x.GetMappedDomainType()).ToDictionary(x => x.Key, y => y.ToList());
		foreach (var domainTypeItem in domainTypeDictionary)
		{
			await EnsureRequiredForeignObjectsAreCached(domainTypeItem.Key, domainTypeItem.Value );
		}
		return Permissions.HasDataPermissionForAll( entities, requiredPermission );
	}

	/// <summary>
	/// With full data permission and an unrestricted type, this returns true without loading any
	/// ids. A restricted type loads all ids and requires each of them to pass the subscription
	/// check.
	/// </summary>
	public async Task<bool> HasEntityPermissionForAllForDomainType( IEnumerable<int> ids, NorrorelDomainType domainType, EntityPermission requiredPermission, bool worksOnListObjects = false ) // need to fetch all datasets.
	{
		if (Permissions.HasFullDataPermission)
		{
			// for subscriptions we can't have full permission for all datasets..
			if (!Permissions.IsRestrictedBySubscription(domainType))
				return true;

			// if we have to check subscription then we need to retrieve the entities anyways.  
			var restrictedEntities = await BackendServices.ListObjectServerCache.Cache(domainType.ListObjectType, ids);
			return Permissions.AllObjectsPermittedBySubscription(restrictedEntities);

		}
		

		var entities = await BackendServices.ListObjectServerCache.Cache(domainType.ListObjectType, ids);
		
		// The cached entities are list objects, so the list-object property accessor reads the
		// foreign keys.
		await EnsureRequiredForeignObjectsAreCached(domainType, entities, true);
		return Permissions.HasDataPermissionForAll( entities, requiredPermission );
	}

	/// <summary>
	/// Passes straight through; whether a missing permission throws is decided by the flag given
	/// here.
	/// </summary>
	public bool HasFunctionPermission( NorrorelFunctionPermission functionPermission, bool throwExceptionIfNoPermission = false )
	{
		return Permissions.HasFunctionPermission(functionPermission, throwExceptionIfNoPermission);
	}


	/// <summary>
	/// Full data permission returns true at once, with no subscription check on this path.
	/// Otherwise the foreign objects are cached per domain type before the named security property
	/// is evaluated.
	/// </summary>
	public async Task<bool> CheckForGivenDomainTypeSecurityProperty<TList>( List<TList> listEntities, NorrorelDomainType domainType, string securityPropertyName,
		EntityPermission minimumRequiredPermission, HashSet<string> specificVersionsToCheck ) where TList : IListObject
	{
		if (Permissions.HasFullDataPermission)
			return true;

		// we need to ensure ForeignObjects are in place. Do a grouping by Type on the entities.
		var domainTypeDictionary = listEntities.GroupBy(x => x.GetMappedDomainType()).ToDictionary(x => x.Key, y => y.ToList());
		foreach (var domainTypeItem in domainTypeDictionary)
		{
			await EnsureRequiredForeignObjectsAreCached(domainTypeItem.Key, domainTypeItem.Value as IEnumerable<object>, true);
		}

		return Permissions.CheckForGivenDomainTypeSecurityProperty<TList>( listEntities,
			domainType, securityPropertyName, minimumRequiredPermission, specificVersionsToCheck, false );
	}

	/// <summary>
	/// Maps each id to its permission flag. In the unrestricted full-permission case every
	/// requested id maps to true without any loading, and duplicate ids make ToDictionary throw. In
	/// the other branches the keys come from the entities the cache returns rather than from the
	/// requested ids.
	/// </summary>
	public async Task<Dictionary<int, bool>> GetEntityPermissions( List<int> entityIds, NorrorelDomainType domainType, EntityPermission requiredPermission )
	{
		
		if (Permissions.HasFullDataPermission)
		{
			if (!Permissions.IsRestrictedBySubscription(domainType))
				return entityIds.Select(i => new {i, hasPermission = true}).ToDictionary(i => i.i, i => i.hasPermission);
			
			// if we have to check subscription then we need to retrieve the entities anyways.
			var listEntities = (await BackendServices.ListObjectServerCache.Cache(domainType.ListObjectType, entityIds)).ToList();
			return listEntities.Select(i=>new { i.Id, hasPermission = Permissions.IsPermittedBySubscription(i)}).ToDictionary(i => i.Id, i => i.hasPermission);

			
		}
		
		// retrieve all entities from cache.
		var entities = (await BackendServices.ListObjectServerCache.Cache(domainType.ListObjectType, entityIds)).ToList();
		
		await EnsureRequiredForeignObjectsAreCached(domainType, entities, true);
		return Permissions.GetEntityPermissions( entities, domainType, requiredPermission );
	}

	/// <summary>
	/// The objects are already in hand, so the full-permission branches need no loading. Duplicate
	/// Ids make ToDictionary throw. filterIHasIsPrivate reaches the permission set only on the
	/// non-full path.
	/// </summary>
	public async Task<Dictionary<int, bool>> GetEntityPermissions( List<IDomainObject> domainObjects, NorrorelDomainType domainType, EntityPermission requiredPermission, bool filterIHasIsPrivate = true )
	{
		if (Permissions.HasFullDataPermission)
		{
			if (!Permissions.IsRestrictedBySubscription(domainType))
				return domainObjects.Select(i => new {i, hasPermission = true}).ToDictionary(i => i.i.Id, i => i.hasPermission);
			
			return domainObjects.Select(i=> new { i.Id,  hasPermission = Permissions.IsPermittedBySubscription(i) }).ToDictionary(i => i.Id, i => i.hasPermission);
		}
			
		await EnsureRequiredForeignObjectsAreCached(domainType, domainObjects);
		
		return Permissions.GetEntityPermissions( domainObjects, domainType, requiredPermission, filterIHasIsPrivate );
	}


	/// <summary>
	/// Runs in this order: null guard, then an optional CRUD or feature access check on the type,
	/// then foreign-object caching, then the data check. Unlike HasEntityPermission, it does not
	/// short-circuit on full data permission. A denial shows up only through the permission set's
	/// exception when throwExceptionIfNoAccess is true.
	/// </summary>
	public async Task RequireEntityPermission(IDomainObject domainobject, EntityPermission requiredPermission, bool checkFeature = true, bool throwExceptionIfNoAccess = true )
	{
		Ensure.NotNull(domainobject, "domainobject != null");
		if( checkFeature )
			Permissions.HasAccessCrudOrAccessFeature(domainobject.GetMappedDomainType(), requiredPermission, throwExceptionIfNoAccess);
		
		
		await EnsureRequiredForeignObjectsAreCached(domainobject);
		Permissions.HasDataPermission(domainobject, requiredPermission, throwExceptionIfNoAccess);

	}

	/// <summary>
	/// The domain type comes from the static type T, not from each element's mapped type. A null
	/// sequence is rejected by the guard, while an empty one still reaches the permission set.
	/// </summary>
	public async Task RequireEntityPermissions<T>( IEnumerable<T> domainobjects, EntityPermission requiredPermission )
		where T: class, IDomainObject
	{
		Ensure.NotNull(domainobjects, "domainobject != null");

		await EnsureRequiredForeignObjectsAreCached(NorrorelDomainType.GetByType<T>(), domainobjects);
		Permissions.HasDataPermissionForAll(domainobjects, requiredPermission, true );

	}
	
	/// <summary>
	/// Null or empty input returns without any check. Otherwise the first element's type drives
	/// caching, and the permission set is asked to throw on denial.
	/// </summary>
	public async Task RequireEntityPermissions( IEnumerable<IListObject> listObjects, EntityPermission requiredPermission )
	{
		if (listObjects.IsNullOrEmpty() )
			return;
		
		await EnsureRequiredForeignObjectsAreCached(listObjects.First().GetMappedDomainType(), listObjects, true);
		Permissions.HasDataPermissionForAll( listObjects, requiredPermission, true );

	}
	
	public async Task RequireEntityPermission<T>( int entityId, EntityPermission requiredpermission )
	{
		await RequireEntityPermission(typeof(T), entityId, requiredpermission);
	}

	/// <summary>
	/// Loads the entity through its domain type's repository with only always-available fields,
	/// then runs the full object check with the feature check on and throwing enabled. A missing
	/// entity reaches the null guard of that overload.
	/// </summary>
	public async Task RequireEntityPermission( Type entityType, int entityId, EntityPermission requiredpermission )
	{
		var repo        = BackendServices.RepoFactory.GetRepository(NorrorelDomainType.GetByType(entityType));
		var entity      = await repo.GetById(entityId, EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);
		

		await RequireEntityPermission(entity, requiredpermission);
		
	}

	/// <summary>
	/// Functions flagged NoWorkingCopy are checked at function level only, so domainobject is not
	/// used and may be null.
	/// </summary>
	public async Task RequireFunctionPermission( IDomainObject domainobject, NorrorelApiFunction function)
	{
		if( function.NoWorkingCopy )
		{
			Permissions.HasApiFunctionPermission(function, true);
			return;
		}

		Ensure.NotNull(domainobject, "domainobject != null");
		await EnsureRequiredForeignObjectsAreCached(domainobject);
		// Saving a copy of an existing object is checked as Save permission on that object, while
		// new objects are checked against SaveCopy itself.
		if (function == NorrorelApiFunction.SaveCopy &&   domainobject.IsNotNew)
		{
			Permissions.HasApiFunctionPermission(domainobject, NorrorelApiFunction.Save, true);
			return;
			
		}
			
		Permissions.HasApiFunctionPermission(domainobject, function, true);

	}

	public async Task RequireFunctionPermission<T>( int entityId, NorrorelApiFunction function )
	{
		await RequireFunctionPermission(typeof(T), entityId, function);
	}

	/// <summary>
	/// Loads the entity the same way RequireEntityPermission does before the object-level function
	/// check.
	/// </summary>
	public async Task RequireFunctionPermission( Type entityType, int entityId, NorrorelApiFunction function )
	{
		var repo        = BackendServices.RepoFactory.GetRepository(NorrorelDomainType.GetByType(entityType));
		var entity      = await repo.GetById(entityId, EntityFieldMode.OnlyAlwaysAvailableFieldsWithoutDescriptions);

		await RequireFunctionPermission(entity, function); 
		
	}
	
}
