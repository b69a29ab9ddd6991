/*
 * Declares the permission checks on domain objects and list objects. It covers filtering sequences
 * down to allowed items, bool queries for one entity, an id, or all of a set, per-id permission
 * maps, and Require methods that return a bare Task. Entity checks are asynchronous and keyed by
 * an EntityPermission level. Function checks use NorrorelFunctionPermission or NorrorelApiFunction
 * instead.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.Security
{
    public interface ISecurityManager
    {
        /// <summary>
        /// Both filters return a List&lt;T&gt; of the caller's own T rather than a lazy sequence,
        /// so the result is materialised once awaited and needs no cast.
        /// </summary>
        Task<List<T>> FilterAllowedListObjects<T>(IEnumerable<T> listobjects, EntityPermission requiredPermission) where T : IListObject;
        Task<List<T>> FilterAllowedDomainObjects<T>(IEnumerable<T> domainobjects, EntityPermission requiredPermission) where T : IDomainObject;

        bool HasFullDataPermission { get; }

        Task FillSecurity(IEnumerable<IListObject> listobjectlist);
        Task<bool> HasEntityPermission(int entityId, NorrorelDomainType domainType, EntityPermission requiredPermission);
        Task<bool> HasEntityPermission(IDomainObject entity, EntityPermission requiredPermission);
        Task<bool> HasEntityPermission(IListObject listEntity, EntityPermission requiredPermission);
        Task<bool> HasEntityPermission(IListObject listEntity, EntityPermission requiredPermission, PermissionSet permissionSet);
        Task<bool> HasEntityPermissionForAll(IEnumerable<IListObject> entities, EntityPermission requiredPermission);
        Task<bool> HasEntityPermissionForAll(IEnumerable<IDomainObject> entities, EntityPermission requiredPermission);
        /// <summary>
        /// This check is synchronous, unlike the entity checks. The throw flag defaults to false,
        /// so callers must pass true to opt in to an exception.
        /// </summary>
        bool HasFunctionPermission(NorrorelFunctionPermission functionPermission, bool throwExceptionIfNoPermission = false);
        Task<bool> CheckForGivenDomainTypeSecurityProperty<TList>(List<TList> listEntities, NorrorelDomainType domainType, string securityPropertyName, EntityPermission minimumRequiredPermission, HashSet<string> specificVersionsToCheck) where TList : IListObject;
        /// <summary>
        /// This works on bare ids plus a domain type rather than on loaded objects;
        /// worksOnListObjects defaults to false.
        /// </summary>
        Task<bool> HasEntityPermissionForAllForDomainType(IEnumerable<int> ids, NorrorelDomainType domainType, EntityPermission requiredPermission, bool worksOnListObjects = false);
        /// <summary>
        /// Both GetEntityPermissions overloads return a dictionary keyed by entity id, giving one
        /// answer per item instead of the single bool of the ForAll methods. On the second overload
        /// filterIHasIsPrivate defaults to true.
        /// </summary>
        Task<Dictionary<int, bool>> GetEntityPermissions(List<int> entityIds, NorrorelDomainType domainType, EntityPermission requiredPermission);
        Task<Dictionary<int, bool>> GetEntityPermissions(List<IDomainObject> domainObjects, NorrorelDomainType domainType, EntityPermission requiredPermission, bool filterIHasIsPrivate = true);
        /// <summary>
        /// checkFeature and throwExceptionIfNoAccess both default to true, so a call with only two
        /// arguments has both switched on.
        /// </summary>
        Task RequireEntityPermission(IDomainObject domainobject, EntityPermission requiredPermission,bool checkFeature=true, bool throwExceptionIfNoAccess = true);
        Task RequireEntityPermissions<T>(IEnumerable<T> domainobjects, EntityPermission requiredPermission)
            where T : class, IDomainObject;
        Task RequireEntityPermissions(IEnumerable<IListObject> listObjects, EntityPermission requiredPermission);
        Task RequireEntityPermission<T>(int entityId, EntityPermission requiredPermission);
        Task RequireEntityPermission(Type entitytype, int entityId, EntityPermission requiredPermission);

        Task RequireFunctionPermission(IDomainObject domainObject, NorrorelApiFunction function);
        Task RequireFunctionPermission<T>(int entityId, NorrorelApiFunction function);
        Task RequireFunctionPermission(Type entityType, int entityId, NorrorelApiFunction function);
    }
}
