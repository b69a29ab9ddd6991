/*
 * Answers permission questions for the current client by delegating to the PermissionSet on the
 * client context. The Require methods signal denial through exceptions thrown by that
 * PermissionSet. Most checks branch first on HasFullDataPermission: with full data permission only
 * subscription restrictions are applied, and otherwise each list object's Permission flags or the
 * PermissionSet's data checks decide. When only ids are given, list objects are fetched from the
 * IListObjectCache under the domain type's ListObjectType. The async methods do no asynchronous
 * work: each awaits an already completed task and then runs synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;

namespace Norrorel.Framework.Core
{
    public class ClientSecurityManager : ISecurityManager
    {
        public ClientSecurityManager(INorrorelClientContext clientContext, IListObjectCache listObjectCache)
        {
            ClientContext = clientContext;
            ListObjectCache = listObjectCache;
        }

        public INorrorelClientContext ClientContext { get; }

        public IListObjectCache ListObjectCache { get; }

        /// <summary>
        /// Read from the context on every access, so each call sees whatever PermissionSet the
        /// context returns at that moment.
        /// </summary>
        public PermissionSet Permissions => ClientContext.Permissions;

        /// <summary>
        /// With full data permission only the subscription filter applies and requiredPermission is
        /// ignored. Otherwise an item is kept only if its Permission has every bit of
        /// requiredPermission set, so a combined flag needs all of its parts.
        /// </summary>
        public async Task<List<T>> FilterAllowedListObjects<T>(IEnumerable<T> listObjects, EntityPermission requiredPermission) where T : IListObject
        {
            await Task.CompletedTask;

            if (listObjects.IsNullOrEmpty())
            {
                // Through ?. a null sequence comes back as null rather than an empty list.
                return listObjects?.ToList();
            }

            if (Permissions.HasFullDataPermission)
            {
                return Permissions.FilterListObjectsNotPermittedBySubscription(listObjects.ToList());
            }

            return listObjects.Where(l => l.Permission.HasFlag(requiredPermission)).ToList();
        }

        /// <summary>
        /// Same shape as FilterAllowedListObjects, but without full data permission the decision is
        /// left entirely to PermissionSet.FilterAllowedDomainObjects.
        /// </summary>
        public async Task<List<T>> FilterAllowedDomainObjects<T>(IEnumerable<T> domainObjects, EntityPermission requiredPermission) where T : IDomainObject
        {
            await Task.CompletedTask;

            if (domainObjects.IsNullOrEmpty())
            {
                return domainObjects?.ToList();
            }

            if (Permissions.HasFullDataPermission)
            {
                return Permissions.FilterDomainObjectsNotPermittedBySubscription(domainObjects.ToList());
            }

            return Permissions.FilterAllowedDomainObjects(domainObjects, requiredPermission);
        }

        public bool HasFullDataPermission => Permissions.HasFullDataPermission;
        
        /// <summary>
        /// Does nothing for an empty or null sequence; otherwise the list objects are handed to the
        /// PermissionSet as they are.
        /// </summary>
        public async Task FillSecurity(IEnumerable<IListObject> listobjects)
        {
            await Task.CompletedTask;

            if (listobjects.IsNullOrEmpty())
            {
                return;
            }

            Permissions.FillSecurity(listobjects);
        }

        /// <summary>
        /// With full data permission the cache is consulted only when the domain type is restricted
        /// by subscription, and then only the subscription decides. Without it, the cached list
        /// object's Permission flags must contain requiredPermission, and no subscription check is
        /// made.
        /// </summary>
        public async Task<bool> HasEntityPermission(int entityId, NorrorelDomainType domainType, EntityPermission requiredPermission)
        {
            await Task.CompletedTask;

            var listObjectType = domainType.ListObjectType;

            if (Permissions.HasFullDataPermission)
            {
                if (!Permissions.IsRestrictedBySubscription(domainType))
                {
                    return true;
                }
                else
                {
                    var listObject = ListObjectCache.Get(listObjectType, entityId);

                    return Permissions.IsPermittedBySubscription(listObject);
                }
            }
            else
            {
                var listObject = ListObjectCache.Get(listObjectType, entityId);

                return listObject.Permission.HasFlag(requiredPermission);
            }
        }

        /// <summary>
        /// The subscription check comes first, so an entity excluded by subscription is refused
        /// even with full data permission.
        /// </summary>
        public async Task<bool> HasEntityPermission(IDomainObject entity, EntityPermission requiredPermission)
        {
            await Task.CompletedTask;

            if (!Permissions.IsPermittedBySubscription(entity))
            {
                return false;
            }

            if (Permissions.HasFullDataPermission)
            {
                return true;
            }

            return Permissions.HasDataPermission(entity, requiredPermission);
        }

        /// <summary>
        /// Like the domain-object overload, but the data check reads the list object's own
        /// Permission flags instead of asking the PermissionSet.
        /// </summary>
        public async Task<bool> HasEntityPermission(IListObject listEntity, EntityPermission requiredPermission)
        {
            await Task.CompletedTask;

            if (!Permissions.IsPermittedBySubscription(listEntity))
            {
                return false;
            }

            if (Permissions.HasFullDataPermission)
            {
                return true;
            }

            return listEntity.Permission.HasFlag(requiredPermission);
        }

        /// <summary>
        /// Same as the previous overload, except that every check runs against the given
        /// permissionSet rather than the client's.
        /// </summary>
        public async Task<bool> HasEntityPermission(IListObject listEntity, EntityPermission requiredPermission, PermissionSet permissionSet)
        {
            await Task.CompletedTask;

            if (!permissionSet.IsPermittedBySubscription(listEntity))
            {
                return false;
            }

            if (permissionSet.HasFullDataPermission)
            {
                return true;
            }

            return listEntity.Permission.HasFlag(requiredPermission);
        }

        /// <summary>
        /// Without full data permission every entity must carry the required flags. All returns
        /// true for an empty sequence.
        /// </summary>
        public async Task<bool> HasEntityPermissionForAll(IEnumerable<IListObject> entities, EntityPermission requiredPermission)
        {
            await Task.CompletedTask;

            if (Permissions.HasFullDataPermission)
            {
                return Permissions.AllObjectsPermittedBySubscription(entities);
            }

            return entities.All(l => l.Permission.HasFlag(requiredPermission));
        }

        public async Task<bool> HasEntityPermissionForAll(IEnumerable<IDomainObject> entities, EntityPermission requiredPermission)
        {
            await Task.CompletedTask;
            
            if (Permissions.HasFullDataPermission)
            {
                return Permissions.AllObjectsPermittedBySubscription(entities);
            }

            return Permissions.HasDataPermissionForAll(entities, requiredPermission);
        }

        /// <summary>
        /// With full data permission the ids are never looked at: the answer depends only on
        /// whether the domain type is restricted by subscription. Otherwise the ids are resolved
        /// through the cache and checked together.
        /// </summary>
        public async Task<bool> HasEntityPermissionForAllForDomainType(IEnumerable<int> ids, NorrorelDomainType domainType, EntityPermission requiredPermission, bool worksOnListObjects = false)
        {
            await Task.CompletedTask;

            if (Permissions.HasFullDataPermission)
            {
                return !Permissions.IsRestrictedBySubscription(domainType);
            }

            var entities = ListObjectCache.Get(domainType.ListObjectType, ids).ToList();

            return Permissions.HasDataPermissionForAll(entities, requiredPermission);
        }

        /// <summary>
        /// A pass-through; throwExceptionIfNoPermission is forwarded unchanged, so any throwing
        /// happens in the PermissionSet.
        /// </summary>
        public bool HasFunctionPermission(NorrorelFunctionPermission functionPermission, bool throwExceptionIfNoPermission = false)
        {
            return Permissions.HasFunctionPermission(functionPermission, throwExceptionIfNoPermission);
        }

        /// <summary>
        /// Not async; the result is wrapped with Task.FromResult. Full data permission returns true
        /// without inspecting the entities or the property name.
        /// </summary>
        public Task<bool> CheckForGivenDomainTypeSecurityProperty<TList>(List<TList> listEntities, NorrorelDomainType domainType, string securityPropertyName, EntityPermission minimumRequiredPermission, HashSet<string> specificVersionsToCheck) where TList : IListObject
        {
            if (Permissions.HasFullDataPermission)
            {
                return Task.FromResult(true);
            }

            return Task.FromResult(Permissions.CheckForGivenDomainTypeSecurityProperty(listEntities, domainType, securityPropertyName, minimumRequiredPermission, specificVersionsToCheck));
        }

        /// <summary>
        /// Builds an id-to-bool map. In the unrestricted full-permission case every id maps to true
        /// without a cache lookup, and ToDictionary throws on duplicate ids: for example, ids 3 and
        /// 3 raise an ArgumentException. In the restricted case the keys come from the Ids of the
        /// cached entries, not from entityIds.
        /// </summary>
        public async Task<Dictionary<int, bool>> GetEntityPermissions(List<int> entityIds, NorrorelDomainType domainType, EntityPermission requiredPermission)
        {
            await Task.CompletedTask;

            var listObjectType = domainType.ListObjectType;

            if (Permissions.HasFullDataPermission)
            {
                if (!Permissions.IsRestrictedBySubscription(domainType))
                {
                    return entityIds.Select(e => new { Id = e, HasPermission = true }).ToDictionary(e => e.Id, e => e.HasPermission);
                }
                else
                {
                    var entities = ListObjectCache.Get(listObjectType, entityIds).ToList();

                    return entities.Select(i => new { Id = i.Id, HasPermission = Permissions.IsPermittedBySubscription(i) }).ToDictionary(i => i.Id, i => i.HasPermission);
                }
            }
            else
            {
                var entities = ListObjectCache.Get(listObjectType, entityIds).ToList();

                return Permissions.GetEntityPermissions(entities, domainType, requiredPermission);
            }
        }

        /// <summary>
        /// Same branching as the id overload, but keyed by each domain object's Id.
        /// filterIHasIsPrivate reaches the PermissionSet only when full data permission is absent.
        /// </summary>
        public async Task<Dictionary<int, bool>> GetEntityPermissions(List<IDomainObject> domainObjects, NorrorelDomainType domainType, EntityPermission requiredPermission, bool filterIHasIsPrivate = true)
        {
            await Task.CompletedTask;

            if (Permissions.HasFullDataPermission)
            {
                if (!Permissions.IsRestrictedBySubscription(domainType))
                {
                    return domainObjects.Select(i => new { Id = i.Id, HasPermission = true }).ToDictionary(i => i.Id, i => i.HasPermission);
                }
                else
                {
                    return domainObjects.Select(i => new { Id = i.Id, HasPermission = Permissions.IsPermittedBySubscription(i) }).ToDictionary(i => i.Id, i => i.HasPermission);
                }
            }

            return Permissions.GetEntityPermissions(domainObjects, domainType, requiredPermission, filterIHasIsPrivate);
        }

        /// <summary>
        /// Nothing is returned, so denial surfaces only as an exception from the PermissionSet. The
        /// feature check runs only when checkFeature is set, and the data check is skipped with
        /// full data permission.
        /// </summary>
        public async Task RequireEntityPermission(IDomainObject domainobject, EntityPermission requiredPermission, bool checkFeature = true, bool throwExceptionIfNoAccess = true)
        {
            await Task.CompletedTask;

            Ensure.NotNull(domainobject, "domainobject != null");

            if (checkFeature)
            {
                Permissions.HasAccessCrudOrAccessFeature(domainobject.GetMappedDomainType(), requiredPermission, throwExceptionIfNoAccess);
            }

            if (!Permissions.HasFullDataPermission)
            {
                Permissions.HasDataPermission(domainobject, requiredPermission, throwExceptionIfNoAccess);
            }
        }

        public async Task RequireEntityPermissions<T>(IEnumerable<T> domainobjects, EntityPermission requiredPermission) where T : class, IDomainObject
        {
            await Task.CompletedTask;

            // The message is passed to Ensure.NotNull together with the value being checked.
            Ensure.NotNull(domainobjects, "domainobject != null");

            // The domain type is taken from the static type T, not from the runtime types of the
            // objects.
            var domainType = NorrorelDomainType.GetByType(typeof(T));

            // The feature check always throws on failure here, before any data check.
            Permissions.HasAccessCrudOrAccessFeature(domainType, requiredPermission, true);

            if (!Permissions.HasFullDataPermission)
            {
                Permissions.HasDataPermissionForAll(domainobjects.Cast<IDomainObject>(), requiredPermission, true);
            }
        }

        /// <summary>
        /// Unlike the other Require overloads, there is no feature check and no
        /// full-data-permission shortcut. Every list object goes straight to
        /// HasDataPermissionForAll, which throws on failure.
        /// </summary>
        public async Task RequireEntityPermissions(IEnumerable<IListObject> listObjects, EntityPermission requiredPermission)
        {
            await Task.CompletedTask;

            if (listObjects.IsNullOrEmpty())
            {
                return;
            }

            Permissions.HasDataPermissionForAll(listObjects, requiredPermission, true);
        }

        public async Task RequireEntityPermission<T>(int entityId, EntityPermission requiredPermission)
        {
            // Resolves T to a Type and forwards to the non-generic overload.
            await RequireEntityPermission(typeof(T), entityId, requiredPermission);
        }

        /// <summary>
        /// Maps the CLR type to its domain type and checks feature access first. The cache lookup
        /// and data check happen only without full data permission.
        /// </summary>
        public async Task RequireEntityPermission(Type entityType, int entityId, EntityPermission requiredPermission)
        {
            await Task.CompletedTask;

            var domainType = NorrorelDomainType.GetByType(entityType);

            Permissions.HasAccessCrudOrAccessFeature(domainType, requiredPermission, true);

            if (!Permissions.HasFullDataPermission)
            {
                var listObjectType = domainType.ListObjectType;
                var cacheValue = ListObjectCache.Get(listObjectType, entityId);

                Permissions.HasDataPermission(cacheValue, requiredPermission, true);
            }
        }

        /// <summary>
        /// This overload has no full-data-permission shortcut. A function with NoWorkingCopy is
        /// checked at function level alone; otherwise the domain object is included in the check.
        /// </summary>
        public async Task RequireFunctionPermission(IDomainObject domainObject, NorrorelApiFunction function)
        {
            await Task.CompletedTask;

            if (function.NoWorkingCopy)
            {
                Permissions.HasApiFunctionPermission(function, true);
            }
            else
            {
                Permissions.HasApiFunctionPermission(domainObject, function, true);
            }
        }

        public async Task RequireFunctionPermission<T>(int entityId, NorrorelApiFunction function)
        {
            await RequireFunctionPermission(typeof(T), entityId, function);
        }

        /// <summary>
        /// Unlike the domain-object overload, full data permission returns before any function
        /// check. Without it, a function that is not NoWorkingCopy is checked against the list
        /// object taken from the cache.
        /// </summary>
        public async Task RequireFunctionPermission(Type entityType, int entityId, NorrorelApiFunction function)
        {
            await Task.CompletedTask;

            if (Permissions.HasFullDataPermission)
            {
                return;
            }

            if (function.NoWorkingCopy)
            {
                Permissions.HasApiFunctionPermission(function, true);
            }
            else
            {
                var listObjectType = NorrorelDomainType.GetByType(entityType).ListObjectType;
                var listObject = ListObjectCache.Get(listObjectType, entityId);

                Permissions.HasApiFunctionPermission(listObject, function, true);
            }
        }
    }
}
