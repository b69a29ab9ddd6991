/*
 * Holds one user's effective permissions in a domain and answers every access question against
 * them. Function permissions and features are kept as name sets. Data permissions are a nested map
 * from role id to domain type, permission version, security property and property value. Create
 * builds that map from the user's security roles, possibly swapping in a read-only role, and
 * derives the flag properties from the collected function permission names. Data checks AND the
 * results of one role's security properties and OR the roles together, after shortcuts for full
 * data permission, ignored types, subscription models, private objects and shared entities.
 * Results for saved objects are memoized per typed id, a cache FillSecurity also writes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Enums;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;

namespace Norrorel.Framework.Security
{
    public sealed class PermissionSet : IPermissionSet
    {
        /// <summary>
        /// Map of dataTypes to update/create/delete/read permission for a given role
        /// </summary>
        public Dictionary<int, DataPermissionTypeCollection> NonDefaultDomainTypePermissionModesByRoleId { get; set; } = new();

        /// <summary>
        /// Map of securityProperties to update/create/delete/read permission for a given role
        /// </summary>
        public Dictionary<int, SecurityPropertyModeValueCollection> NonDefaultPropertyModesByRoleId { get; set; } = new();

        /// <summary>
        /// Memoized data permission per saved object, shared by the domain-object and list-object
        /// GetDataPermission overloads and written by FillSecurity. Objects with Id &lt;= 0 are
        /// never stored, since an unsaved id does not identify one object. Under contention
        /// ConcurrentDictionary.GetOrAdd may run the factory more than once for a key, but only one
        /// result is kept.
        /// </summary>
        private readonly ConcurrentDictionary<NorrorelTypedId, EntityPermission> _dataPermissionCache = new();
        /// <summary>
        /// Lazily filled answer per domain category name for HasDomainCategoryAccess. It is a plain
        /// dictionary, written by CacheDomainCategory the first time a category is asked about and
        /// then reused for the life of this set.
        /// </summary>
        private readonly Dictionary<string, bool> _domainCategoryAccess = new();

        /// <summary>
        /// Set the SecurityPropertyPermission rows in a set so that it is easier to filter on it without injecting database-access.
        /// MULTIPLE ROLE SUPPORT : The key is the RoleId. 
        /// 
        /// NorrorelDomainType -> permissionVersion -> securityPropertyName -> securityPropertyValue -> EntityPermission
        /// </summary>                
        public Dictionary<int, Dictionary<string, Dictionary<string, Dictionary<string, SecurityPropertyValuePermissionMap>>>> SecurityPropertyPermissions { get; }

        /// <summary>
        /// One leaf of SecurityPropertyPermissions: the mode of one security property within one
        /// role, type and version, plus the permission stored per value. Create keeps the mode
        /// equal for all rows that land in one leaf and throws otherwise, because every lookup
        /// reads a single mode per leaf.
        /// </summary>
        public class SecurityPropertyValuePermissionMap
        {
            /// <summary>
            /// Forall-instances, per entity id, per enum value or foreign key id, it depends on the properties.
            /// </summary>
            public SecurityPropertyMode Mode { get; set; }

            /// <summary>
            /// values can be : ForAllInstances, EntityId (For PerInstanceForeignKeyId), EnumValue (for PerEnumValue or DependsOnForeignObject).
            /// To determine whether we filter on ids or on enum-values, we refer back to the SecurityPropertyMode 
            /// (should be all instances of the same securityPropertyMode, or all the same type)
            /// </summary>
            public Dictionary<string, EntityPermission> ValueToPermissionMap { get; set; } = new();
        }

        /// <summary>
        /// Pairs a user id with an entity permission; both are fixed by the constructor and cannot
        /// change afterwards.
        /// </summary>
        public class UserEntityPermission
        {
            public UserEntityPermission(int userId, EntityPermission entityPermission)
            {
                UserId = userId;
                EntityPermission = entityPermission;
            }

            public int UserId { get; }
            public EntityPermission EntityPermission { get; }
        }


        /// <summary>
        /// Precomputed permissions for domain types whose data permission can be inherited.
        /// DomainTypePermissions holds one permission per type name, DomainTypePermissionsPerEntity
        /// one per entity id within a type. Nothing in PermissionSet fills it; its Add methods are
        /// public. The foreign-object checks consult it before they compute a foreign object's
        /// permission themselves.
        /// </summary>
        public class InheritedPermissionsSmartCache
        {
            public Dictionary<string, Dictionary<int, EntityPermission>> DomainTypePermissionsPerEntity { get; set; }
            public Dictionary<string, EntityPermission> DomainTypePermissions { get; set; }

            public InheritedPermissionsSmartCache()
            {
                DomainTypePermissionsPerEntity = new Dictionary<string, Dictionary<int, EntityPermission>>();
                DomainTypePermissions = new Dictionary<string, EntityPermission>();
            }

            /// <summary>
            /// Overwrites any earlier permission stored for the same type name.
            /// </summary>
            public void AddDomainTypePermission(string domainTypeName, EntityPermission permission)
            {
                DomainTypePermissions[domainTypeName] = permission;
            }

            /// <summary>
            /// Replaces the whole per-entity map of the type rather than merging it with an earlier
            /// one.
            /// </summary>
            public void AddDomainTypePermissionsPerEntity(string domainTypeName, Dictionary<int, EntityPermission> permissionsPerEntity)
            {
                DomainTypePermissionsPerEntity[domainTypeName] = permissionsPerEntity;
            }

            /// <summary>
            /// Type-level answer: true when the stored permission for the type contains every flag
            /// of requiredPermission. Only a type added through AddDomainTypePermission has a
            /// stored permission to test.
            /// </summary>
            public bool HasDomainTypePermission(string domainTypeName, EntityPermission requiredPermission)
            {
                return DomainTypePermissions.GetValueForKey(domainTypeName).HasFlag(requiredPermission);
            }

            /// <summary>
            /// Two-level lookup that reports a hit only when both the type name and the entity id
            /// are present. On a miss the out value is None and the caller falls back to computing
            /// the permission.
            /// </summary>
            public bool TryGetEntityPermission(string domainTypeName, int entityId, out EntityPermission permission)
            {
                permission = EntityPermission.None;
                if (DomainTypePermissionsPerEntity.ContainsKey(domainTypeName) && DomainTypePermissionsPerEntity[domainTypeName].ContainsKey(entityId))
                {
                    permission = DomainTypePermissionsPerEntity.GetValueForKey(domainTypeName).GetValueForKey(entityId);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The permission set of the ambient NorrorelContext, so static callers can test the
        /// current user without passing the set around.
        /// </summary>
        public static PermissionSet Current => NorrorelContext.Current.Permissions;

        /// <summary>
        /// A public static field holding one shared instance built by the private constructor. It
        /// has no roles, no function permissions and no permitted subscription models. Data checks
        /// on it therefore yield None, except for types that ignore data permission, and even then
        /// only for objects not bound to a subscription model.
        /// </summary>
        public static PermissionSet Unauthorized = new();
        public string ValidForDomain { get; set; }
        public bool CanLoginAs { get; set; }
        /// <summary>
        /// Create sets these two flags from the collected function permission names; together they
        /// make IsAdmin true. Full data permission short-circuits the data checks, but in
        /// GetDataPermission only after the subscription check.
        /// </summary>
        public bool HasFullFunctionPermission { get; set; }
        public bool HasFullDataPermission { get; set; }

        /// <summary>
        /// Derived from the two flags, so it is kept out of JSON and follows them after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public bool IsAdmin => HasFullDataPermission && HasFullFunctionPermission;

        /// <summary>
        /// Set by Create from the subscription plan's read-only flag. While true, Create caps
        /// stored data permissions at Read and forces HasFullDataPermission to false.
        /// </summary>
        public bool IsReadOnlyUser { get; set; }
        public bool HasAccessApplicationManagement { get; set; }
        public bool AllowChangingCodesOfItems { get; set; }
        public bool ShowPrices { get; set; }
        /// <summary>
        /// The user id compared against IHasIsPrivate.UserId, ResponsibleId and the self-assignment
        /// checks. It stays 0 for a FullyAuthorized set.
        /// </summary>
        public int CurrentUserid { get; set; }

        /// <summary>
        /// Derived from the keys of SecurityPropertyPermissions, so a role appears once Create has
        /// added its map, even an empty one. A new list is built on each read.
        /// </summary>
        [JsonIgnore]
        public List<int> RoleIds => this.SecurityPropertyPermissions.Keys.ToList();

        /// <summary>
        /// Role id to role code, filled by Create for each role it is given.
        /// </summary>
        public Dictionary<int, string> RoleNames { get; set; }
        /// <summary>
        /// Names of the allowed function permissions of all roles together. The flag properties are
        /// derived from it, and RemoveAllPermissionsForGivenFeature can take names out again.
        /// </summary>
        public HashSet<string> FunctionPermissions { get; set; }
        public HashSet<string> Features { get; set; }
        public HashSet<string> ValidOptions { get; set; }
        public HashSet<string> InvalidOptions { get; set; }

        /// <summary>
        /// Model names whose objects pass IsPermittedBySubscription. When it is empty, every object
        /// tied to a model name is denied. Objects without a model are not affected.
        /// </summary>
        public HashSet<string> ModelsPermittedBySubscription { get; private set; }

        /// <summary>
        /// Read by the foreign-object paths before they compute a foreign object's permission; it
        /// starts empty.
        /// </summary>
        public InheritedPermissionsSmartCache InheritedPermissionsCache { get; set; }
        /// <summary>
        /// Per-entity permissions granted by sharing, read by GetSharedPermission and
        /// AllowGroupingOnSecurityKey. It is null when Create got none, and sharing then grants
        /// nothing.
        /// </summary>
        public SharedEntities SharedEntities { get; set; }

        /// <summary>
        /// Map of FolderIds to which have securityproperty read on given roleIds
        /// </summary>     
        public HashSet<string> AccessibleFolderIds { get; set; }

        /// <summary>
        /// Map of FolderType to which have securityproperty read on given roleIds
        /// </summary>
        public HashSet<string> AccessibleFolderTypes { get; set; }

        /// <summary>
        /// Here so that Newtonsoft will set it this way when serializing,
        /// after Deserialization it will set new values.
        /// </summary>
        [JsonConstructor]
        private PermissionSet()
        {
            // Every collection starts empty, so a set built here can be queried without null
            // checks. SecurityPropertyPermissions is get-only, so this is its only assignment.
            this.FunctionPermissions = new HashSet<string>();
            this.SecurityPropertyPermissions = new Dictionary<int, Dictionary<string, Dictionary<string, Dictionary<string, SecurityPropertyValuePermissionMap>>>>();
            this.InheritedPermissionsCache = new InheritedPermissionsSmartCache();
            this.RoleNames = new Dictionary<int, string>();
            this.AccessibleFolderIds = new HashSet<string>();
            this.AccessibleFolderTypes = new HashSet<string>();
            this.Features = new HashSet<string>();
            this.ValidOptions = new HashSet<string>();
            this.InvalidOptions = new HashSet<string>();
            this.ModelsPermittedBySubscription = new HashSet<string>();

        }

        /// <summary>
        /// Builds a set for the given domain with every flag true and the matching function
        /// permission names. It has no roles, so RoleIds is empty, but HasFullDataPermission ends
        /// the data checks before any role loop. ModelsPermittedBySubscription stays empty, so
        /// objects bound to a subscription model still get None from GetDataPermission.
        /// </summary>
        public static PermissionSet FullyAuthorized(NorrorelDomain domain)
        {
            var permissionSet = new PermissionSet();
            permissionSet.ValidForDomain = domain.Name;
            permissionSet.HasFullDataPermission = true;
            permissionSet.HasFullFunctionPermission = true;
            permissionSet.HasAccessApplicationManagement = true;
            permissionSet.CanLoginAs = true;
            permissionSet.AllowChangingCodesOfItems = true;
            permissionSet.ShowPrices = true;


            // Replaces the constructor's empty set. HasFunctionPermission and
            // HasApiFunctionPermission look up these names, while the boolean flags above serve
            // the full-permission shortcuts.
            permissionSet.FunctionPermissions = new HashSet<string>
            {
                NorrorelFunctionPermission.FullDataPermission.Name,
                NorrorelFunctionPermission.FullFunctionPermission.Name,
                NorrorelFunctionPermission.ApplicationManagement.Name,
                NorrorelFunctionPermission.LoginAs.Name,
                NorrorelFunctionPermission.AllowChangingCodesOfItems.Name,
                NorrorelFunctionPermission.ShowPrices.Name
            };
            return permissionSet;
        }

        /// <summary>
        /// Convenience overload with no user options, no shared entities, no subscription models
        /// and no read-only plan. Because ModelsPermittedBySubscription ends up empty, this set
        /// denies objects bound to a subscription model.
        /// </summary>
        public static PermissionSet CreateWithoutSharedEntitiesAndSubscriptionInfo(NorrorelDomain domain, int currentUserId,
                                                                                   List<NorrorelFeature> features,
                                                                                   IEnumerable<ISecurityRole> roles)
        {
            return Create(domain, currentUserId, features, new List<NorrorelUserOptions>(), new List<NorrorelUserOptions>(), roles, null, new List<NorrorelModel>(), false, null);
        }

        /// <summary>
        /// Builds a set from the user's roles. Function permissions are the union of the allowed
        /// ones across roles, and each role's data rows are copied row by row into
        /// SecurityPropertyPermissions under that role's id. With a read-only plan, a role with
        /// full data permission contributes readOnlyRole's rows and mode overrides instead, and any
        /// stored permission from Update upwards is lowered to Read. The flag properties are
        /// derived at the end from all roles together.
        /// </summary>
        public static PermissionSet Create(NorrorelDomain domain, int currentUserId,
                                           List<NorrorelFeature> features, List<NorrorelUserOptions> validOptions, List<NorrorelUserOptions> invalidOptions, IEnumerable<ISecurityRole> roles,
                                           SharedEntities sharedEntities, List<NorrorelModel> modelsPermittedBySubscription,
                                           bool subscriptionPlanReadonly, ISecurityRole readOnlyRole)
        {
            var permissionSet = new PermissionSet { ValidForDomain = domain.Name, CurrentUserid = currentUserId };

            // With no roles the set keeps only the domain and the user id. Features, options,
            // subscription models, shared entities and all flags stay at their empty or false
            // defaults.
            if (roles.IsNullOrEmpty())
            {
                return permissionSet;
            }

            // Only rows marked Allowed count, and a name granted by several roles is stored once.
            foreach (var functionPermission in roles.SelectMany(x => x.FunctionalPermissions).Where(x => x.Allowed))
            {
                permissionSet.FunctionPermissions.Add(functionPermission.PermissionName);
            }

            // Features and options are taken as given, independent of the roles, and only their
            // names are kept, so later checks compare by name.
            permissionSet.Features = new HashSet<string>(features.Select(x => x.Name));
            permissionSet.ValidOptions = new HashSet<string>(validOptions.Select(x => x.Name));
            permissionSet.InvalidOptions = new HashSet<string>(invalidOptions.Select(x => x.Name));
            permissionSet.ModelsPermittedBySubscription = new HashSet<string>(modelsPermittedBySubscription.Select(x => x.Name));

            permissionSet.IsReadOnlyUser = subscriptionPlanReadonly;

            foreach (var role in roles)
            {
                // The mode overrides are stored per role. Later checks look up a role's override
                // for a type, or for a 'type.version.property' key, and fall back to the meta
                // model's default when none is set.
                permissionSet.NonDefaultDomainTypePermissionModesByRoleId[role.Id] = role.NonDefaultDomainTypePermissionModes;
                permissionSet.NonDefaultPropertyModesByRoleId[role.Id] = role.NonDefaultPropertyModes;
                permissionSet.RoleNames[role.Id] = role.Code;

                // The role's map is added before any rows are read, so the role appears in RoleIds
                // even when it has no security property rows.
                var domainTypePermissions = permissionSet.SecurityPropertyPermissions.GetOrAddValueForKey(role.Id, () => new Dictionary<string, Dictionary<string, Dictionary<string, SecurityPropertyValuePermissionMap>>>());

                var effectiveSecurityPropertyPermissions = role.SecurityPropertyPermissions;

                // A full-data role cannot be narrowed row by row. Its rows and mode overrides are
                // replaced wholesale by those of readOnlyRole, and the replacement is still stored
                // under the original role's id.
                if (subscriptionPlanReadonly && role.HasFullDataPermission)
                {
                    //if full data permission - we can take all rows and override it with ReadOnly permission
                    if (readOnlyRole == null)
                    {
                        // Under a read-only plan a full-data role cannot be used without the
                        // substitute role, so the build fails here rather than leaving that role
                        // unrestricted.
                        throw new ArgumentNullException(nameof(readOnlyRole));
                    }

                    permissionSet.NonDefaultDomainTypePermissionModesByRoleId[role.Id] = readOnlyRole.NonDefaultDomainTypePermissionModes;
                    permissionSet.NonDefaultPropertyModesByRoleId[role.Id] = readOnlyRole.NonDefaultPropertyModes;
                    effectiveSecurityPropertyPermissions = readOnlyRole.SecurityPropertyPermissions;
                }

                foreach (var row in effectiveSecurityPropertyPermissions)
                {
                    // Walks or creates the three inner levels (type, version, property field) and
                    // returns the leaf that collects this row's value.
                    var securityPropertiesInVersion = domainTypePermissions.GetOrAddValueForKey(row.DomainTypeName, () => new Dictionary<string, Dictionary<string, SecurityPropertyValuePermissionMap>>()).GetOrAddValueForKey(row.PermissionVersionName, () => new Dictionary<string, SecurityPropertyValuePermissionMap>()).GetOrAddValueForKey(row.SecurityPropertyFieldName, () => new SecurityPropertyValuePermissionMap());

                    // A new leaf starts with the default mode and an empty map, so the first row
                    // always sets the mode. A later row for the same role, type, version and field
                    // with a different mode throws.
                    if (securityPropertiesInVersion.Mode != row.Mode && !securityPropertiesInVersion.ValueToPermissionMap.IsNullOrEmpty())
                    {
                        throw new NorrorelException(NorrorelExceptionCode.Security, $"Within one role, all securityPropertyPermission rows must have the same mode for a given domaintypefield ('{row.DomainTypeName}.{row.SecurityPropertyFieldName}') ");
                    }

                    securityPropertiesInVersion.Mode = row.Mode;
                    // Under a read-only plan, any row permission whose value is at least Update is
                    // stored as Read; lower values are kept as they are.
                    if (subscriptionPlanReadonly)
                    {
                        var entityPermission = row.Permission >= EntityPermission.Update ? EntityPermission.Read : row.Permission;
                        securityPropertiesInVersion.ValueToPermissionMap[row.SecurityPropertyValue] = entityPermission;
                    }
                    else
                    {
                        // A second row with the same value in the same leaf replaces the first
                        // permission; the two are not ORed.
                        securityPropertiesInVersion.ValueToPermissionMap[row.SecurityPropertyValue] = row.Permission;
                    }

                    // Readable FolderId rows are also collected as flat sets for the folder checks
                    // in the filters. A per-instance row adds its folder id to
                    // AccessibleFolderIds. A for-all-instances row adds its domain type name to
                    // AccessibleFolderTypes.
                    if (row.SecurityPropertyFieldName == "FolderId" && row.Mode == SecurityPropertyMode.PerInstanceForeignKeyId && row.CanRead)
                    {
                        permissionSet.AccessibleFolderIds.Add(row.SecurityPropertyValue);
                    }

                    if (row.SecurityPropertyFieldName == "FolderId" && row.Mode == SecurityPropertyMode.ForAllInstances && row.CanRead)
                    {
                        permissionSet.AccessibleFolderTypes.Add(row.DomainTypeName);
                    }
                }
            }
            
            permissionSet.SharedEntities = sharedEntities;

            // The flags are recomputed from the union of names, so FullFunctionPermission granted
            // by any one role applies to the whole set.
            permissionSet.HasFullFunctionPermission = permissionSet.FunctionPermissions.Contains(NorrorelFunctionPermission.FullFunctionPermission.Name);
            // Full data permission is refused under a read-only plan even when a role grants it,
            // so the per-row Read caps above take effect.
            permissionSet.HasFullDataPermission = !subscriptionPlanReadonly && permissionSet.FunctionPermissions.Contains(NorrorelFunctionPermission.FullDataPermission.Name);
            permissionSet.CanLoginAs = permissionSet.FunctionPermissions.Contains(NorrorelFunctionPermission.LoginAs.Name);
            permissionSet.HasAccessApplicationManagement = permissionSet.FunctionPermissions.Contains(NorrorelFunctionPermission.ApplicationManagement.Name);
            permissionSet.AllowChangingCodesOfItems = permissionSet.FunctionPermissions.Contains(NorrorelFunctionPermission.AllowChangingCodesOfItems.Name);
            permissionSet.ShowPrices = permissionSet.FunctionPermissions.Contains(NorrorelFunctionPermission.ShowPrices.Name);
            return permissionSet;
        }

        /// <summary>
        /// Checks a list object against a minimum permission, using the cached GetDataPermission
        /// result. Types that ignore data permission pass before any lookup. A null list object
        /// gets None and so fails any real requirement.
        /// </summary>
        public bool HasDataPermission(IListObject listObject, EntityPermission minimumRequiredPermission, bool throwExceptionIfNoPermission = false)
        {
            if (listObject?.GetMappedDomainType()?.IgnoreDataPermission == true)
            {
                return true;
            }

            var permissionToCheck = this.GetDataPermission(listObject);
            var hasAccess = permissionToCheck.HasFlag(minimumRequiredPermission);

            // A None requirement is treated as an exact match: it passes only when the computed
            // permission equals None. This lets callers test for an object the user cannot see at
            // all.
            if (minimumRequiredPermission == EntityPermission.None)
            {
                hasAccess = permissionToCheck == EntityPermission.None;
            }

            // When asked for, the exception replaces the false result; its message carries the
            // object's DebugValue.
            if (!hasAccess & throwExceptionIfNoPermission) throw new NorrorelException(NorrorelExceptionCode.Security, $"No access rights '{minimumRequiredPermission}' for '{listObject?.DebugValue}' ");
            return hasAccess;
        }

        /// <summary>
        /// Checks a domain object, optionally for a given permission version. This path always
        /// recomputes through the uncached overload. With filterIHasIsPrivate false, private
        /// objects of other users are judged on their security properties instead of being refused
        /// outright.
        /// </summary>
        public bool HasDataPermission(IDomainObject domainObject, EntityPermission minimumRequiredPermission, bool throwExceptionIfNoPermission = false, string permissionVersionName = null, bool filterIHasIsPrivate = true, bool onlyExplicitPermissions = false)
        {
            // With onlyExplicitPermissions a type that ignores data permission is not passed
            // unchecked: only the permission held on the object counts.
            if (!onlyExplicitPermissions && domainObject?.GetMappedDomainType()?.IgnoreDataPermission == true)
            {
                return true;
            }

            var permissionToCheck = this.GetDataPermission(domainObject, permissionVersionName, filterIHasIsPrivate);

            var hasAccess = permissionToCheck.HasFlag(minimumRequiredPermission);
            // The same exact-match rule for a None requirement as in the list-object overload.
            if (minimumRequiredPermission == EntityPermission.None)
            {
                hasAccess = permissionToCheck == EntityPermission.None;
            }

            if (!hasAccess & throwExceptionIfNoPermission) throw new NorrorelException(NorrorelExceptionCode.Security, $"No access rights '{minimumRequiredPermission}' for '{domainObject?.DebugValue}' ");
            return hasAccess;
        }

        /// <summary>
        /// Answers whether every object reaches the minimum permission. A null or empty sequence
        /// passes. With full data permission only the subscription models are checked. The
        /// ignore-data-permission shortcut reads only the first object's type, so the sequence is
        /// taken to hold one domain type.
        /// </summary>
        public bool HasDataPermissionForAll(IEnumerable<IDomainObject> domainObjects, EntityPermission minimumRequiredPermission, bool throwExceptionIfNoPermission = false)
        {
            // None cannot be checked over a list, because its exact-match meaning would ask for
            // objects without any access; the call is rejected.
            if (minimumRequiredPermission == EntityPermission.None)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, $"Cannot use HasDataPermission on a list of domainobjects to check the 'None' permission");
            }

            var internalDomainObjectList = domainObjects?.ToList();
            if (internalDomainObjectList.IsNullOrEmpty())
            {
                return true;
            }

            if (this.HasFullDataPermission)
            {
                return AllObjectsPermittedBySubscription(domainObjects);
            }

            if (internalDomainObjectList.First().GetMappedDomainType().IgnoreDataPermission)
            {
                return true;
            }

            // All stops at the first object that fails; each object goes through the cached
            // single-object check.
            var result = domainObjects.All(x => this.HasDataPermission(x, minimumRequiredPermission));

            if (!result & throwExceptionIfNoPermission)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, $"No access rights '{minimumRequiredPermission}' for given list of DomainObjects ");
            }

            return result;
        }

        /// <summary>
        /// The list-object twin of the method above, with the same empty, full-permission,
        /// first-item and None rules.
        /// </summary>
        public bool HasDataPermissionForAll(IEnumerable<IListObject> listObjects, EntityPermission minimumRequiredPermission, bool throwExceptionIfNoPermission = false)
        {
            if (minimumRequiredPermission == EntityPermission.None)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, $"Cannot use HasDataPermission on a list of listObjects to check the 'None' permission");
            }

            var internalListObjectList = listObjects?.ToList();
            if (internalListObjectList.IsNullOrEmpty())
            {
                return true;
            }

            if (this.HasFullDataPermission)
            {
                return AllObjectsPermittedBySubscription(listObjects);
            }

            if (internalListObjectList.First().GetMappedDomainType().IgnoreDataPermission)
            {
                return true;
            }

            var result = listObjects.All(x => this.HasDataPermission(x, minimumRequiredPermission));

            if (!result & throwExceptionIfNoPermission)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, $"No access rights '{minimumRequiredPermission}' for given list of listObjects ");
            }

            return result;
        }


        /// <summary>
        /// Type-level check: can the user hold the permission on at least some objects of the type,
        /// without a particular object in hand? A type without security properties needs its
        /// for-all-instances row to grant the permission. A type with security properties needs at
        /// least one examined version in which every relevant property has some value granting it.
        /// The first role that qualifies ends the search with true.
        /// </summary>
        public bool HasPermissionForGivenDomainType(NorrorelDomainType domainType, EntityPermission minimumRequiredPermission, bool throwExceptionIfNoPermission = false, HashSet<string> specificVersionsToCheck = null)
        {
            Ensure.NotNull(domainType, "DomainType != null");

            // Types that ignore data permission, and full data permission, pass at once without
            // examining any role.
            if (domainType.IgnoreDataPermission || this.HasFullDataPermission)
            {
                return true;
            }

            var securityProperties = NorrorelMetaModel.GetClassInfo(domainType).GetSecurityProperties().ToList();

            // Starts false, so a set without roles returns false. Each role resets it to true and
            // clears it again when that role fails.
            bool permissionFound = false;
            foreach (var roleId in this.RoleIds)
            {
                permissionFound = true;
                var domainTypeSecurityPropertyPermsForGivenRole = this.SecurityPropertyPermissions.GetValueForKey(roleId).GetValueForKey(domainType.Name);

                // A role without rows for this type cannot grant anything on it, so the next role
                // is tried.
                if (domainTypeSecurityPropertyPermsForGivenRole.IsNullOrEmpty())
                {
                    //no securityPropertyPermission for given domainType:
                    //no permission found for domain type
                    permissionFound = false;
                    continue;
                }

                if (securityProperties.IsNullOrEmpty())
                {
                    //No securityProperties
                    //no securityPropertyPermission: check if there is an 'all instances'-securityPropertyPermission...
                    var result = this.GetDataPermissionInRole(roleId, domainType.Name, SecurityPropertyPermission.NoVersion, SecurityPropertyPermission.ForAllInstancesIdFieldName, SecurityPropertyPermission.ForAllInstances, null, null);

                    if (!result.HasFlag(minimumRequiredPermission))
                    {
                        //no permission found for securityproperty per version
                        permissionFound = false;
                        continue;
                    }
                }
                else
                {
                    //SecurityProperties            
                    Dictionary<string, bool> versionFound = new Dictionary<string, bool>();

                    // Each stored version is tested on its own. When specificVersionsToCheck is
                    // given, only those version names are examined.
                    foreach(var secPropVersion in domainTypeSecurityPropertyPermsForGivenRole)
                    {
                        if (specificVersionsToCheck.IsNullOrEmpty() || specificVersionsToCheck.Contains(secPropVersion.Key))
                        {
                            // Only the meta model's security properties that belong to this
                            // version are required.
                            var relevantSecurityProperties = securityProperties.Where(p => p.IsSecurityPropertyForVersion(secPropVersion.Key)).Select(x => x.FieldName).ToList();

                            // EntityId rows are used when the type allows them and the role's
                            // override for the type, or else the type's default mode, includes
                            // EntityId. The check then looks only at the EntityId rows instead of
                            // the ordinary properties.
                            var hasEntityIdPermissionsOnSecurityProperty = domainType.PossibleDataPermissionModes.HasFlag(SecurityDataPermissionMode.EntityId)
                                && (this.NonDefaultDomainTypePermissionModesByRoleId[roleId][domainType.Name]?.Value.HasFlag(SecurityDataPermissionMode.EntityId) ?? domainType.DefaultDataPermissionMode.HasFlag(SecurityDataPermissionMode.EntityId));
                            if (hasEntityIdPermissionsOnSecurityProperty)
                            {
                                relevantSecurityProperties = new List<string> { SecurityDataPermissionMode.EntityId.ToString() };
                            }

                            // The version counts as found until one of its required properties
                            // fails.
                            versionFound[secPropVersion.Key] = true;

                            foreach (var secpropName in relevantSecurityProperties)
                            {
                                var securityPropertyFieldInfo = hasEntityIdPermissionsOnSecurityProperty ? null : securityProperties.First(x => x.FieldName == secpropName);

                                var nonDefaultPropertyMode = this.NonDefaultPropertyModesByRoleId[roleId][$"{domainType.Name}.{secPropVersion.Key}.{secpropName}"];
                                // The mode is resolved in this order. EntityId rows are always
                                // per-instance. Otherwise the role's override for
                                // 'type.version.property' applies, else the field's default mode
                                // from the meta model.
                                var securityPropertyMode = hasEntityIdPermissionsOnSecurityProperty ? SecurityPropertyMode.PerInstanceForeignKeyId : nonDefaultPropertyMode?.Value ?? NorrorelMetaModel.GetClassInfo(domainType).GetFieldInfo(secpropName).SecurityPropertyDefaultMode;

                                //The responsible user can always assign himself
                                if (!hasEntityIdPermissionsOnSecurityProperty && secpropName == nameof(IHasResponsible.ResponsibleId) && securityPropertyFieldInfo.ForeignObjectType.Is<IUser>() && securityPropertyMode == SecurityPropertyMode.PerInstanceForeignKeyId)
                                {
                                    continue;
                                }

                                // A required property without any row in this version makes the
                                // version fail.
                                var securityPropValPermsForGivenPropertyAndVersion = secPropVersion.Value?.GetValueForKey(secpropName);
                                if (securityPropValPermsForGivenPropertyAndVersion == null)
                                {
                                    //no securityPropertyPermission on security property for given version
                                    versionFound[secPropVersion.Key] = false;
                                    continue;
                                }

                                // At type level the object's value is unknown, so one value of the
                                // property granting the permission is enough.
                                if (!securityPropValPermsForGivenPropertyAndVersion.ValueToPermissionMap.Any(x => x.Value.HasFlag(minimumRequiredPermission)))
                                {
                                    versionFound[secPropVersion.Key] = false;
                                    continue;
                                }

                                if (securityPropertyMode == SecurityPropertyMode.DependsOnForeignObjectPermissions)
                                {
                                    // In this mode the map's keys are permission values, and its
                                    // entries say what each key unlocks. The smallest key whose
                                    // entry grants the requirement is the least permission needed
                                    // on the foreign type. Example: asking Read, with entries
                                    // under both the Read key and the Update key granting Read,
                                    // requires the smaller of those two key values on the foreign
                                    // type.
                                    var minPermNeededOnForeignDomainType = (EntityPermission)securityPropValPermsForGivenPropertyAndVersion.ValueToPermissionMap.Where(x => x.Value.HasFlag(minimumRequiredPermission))
                                        .Select(x => (int)Enum.Parse(typeof(EntityPermission), x.Key)).Min();

                                    bool hasPermissionOnForeignType = false;
                                    // Inheritable foreign types are answered from
                                    // InheritedPermissionsCache. Others recurse into this method
                                    // for the foreign type, which can chain across several types.
                                    if (securityPropertyFieldInfo.ForeignObjectDomainType.DataPermissionCanBeInherited)
                                    {
                                        hasPermissionOnForeignType = this.InheritedPermissionsCache.HasDomainTypePermission(securityPropertyFieldInfo.ForeignObjectDomainType.Name, minPermNeededOnForeignDomainType);
                                    }
                                    else
                                    {
                                        hasPermissionOnForeignType = HasPermissionForGivenDomainType(securityPropertyFieldInfo.ForeignObjectDomainType, minPermNeededOnForeignDomainType);
                                    }

                                    if (!hasPermissionOnForeignType)
                                    {
                                        versionFound[secPropVersion.Key] = false;
                                    }
                                }
                            }
                        }
                    }

                    // A role passes only if at least one examined version stayed found. When no
                    // version was examined, for example because specificVersionsToCheck matched
                    // none, All over the empty map is true and the role fails.
                    if (versionFound.All(r=>r.Value==false))
                    {
                        permissionFound = false;
                    }
                }

                if (permissionFound)
                {
                    return true;//No need to search further..
                }
            }

            if (!permissionFound & throwExceptionIfNoPermission)
                throw new NorrorelException(NorrorelExceptionCode.Security, $"No '{minimumRequiredPermission}' rights for '{domainType.Name}' ");

            return permissionFound;
        }

        /// <summary>
        /// Checks whether one specific value of one security property is allowed, for example a
        /// value about to be assigned, without a whole object. Roles and their versions are scanned
        /// in turn, and the first grant returns true; otherwise the result is false or an
        /// exception. The property must exist on the type's meta model, or the call throws.
        /// </summary>
        public bool HasDataPermissionForGivenDomainTypeAndSecurityProperty(NorrorelDomainType domainType, string securityPropertyName, string securityPropertyValue, EntityPermission minimumRequiredPermission, bool throwExceptionIfNoPermission = false, HashSet<string> specificVersionsToCheck = null)
        {
            Ensure.NotNull(domainType, "DomainType != null");

            //Check DomainType has master permissions
            if (this.HasFullDataPermission)
            {
                return true;
            }

            var securityProperty = NorrorelMetaModel.GetClassInfo(domainType).GetSecurityProperties().SingleOrDefault(x => x.FieldName == securityPropertyName);
            if (securityProperty == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, $"No securityProperty '{domainType.Name}.{securityPropertyName}' found in 'PermissionSet.HasDataPermissionForGivenDomainTypeAndSecurityProperty()' ");
            }

            foreach (var roleId in this.RoleIds)
            {
                var domainTypeSecurityPropertyPermsForGivenRole = this.SecurityPropertyPermissions.GetValueForKey(roleId)?.GetValueForKey(domainType.Name);

                if (!domainTypeSecurityPropertyPermsForGivenRole.IsNullOrEmpty())
                {
                    foreach (var secPropVersion in domainTypeSecurityPropertyPermsForGivenRole)
                    {
                        if (specificVersionsToCheck.IsNullOrEmpty() || specificVersionsToCheck.Contains(secPropVersion.Key))
                        {
                            // The same leaf as the loop's entry, looked up again by name. Null
                            // means this role has no rows for the property in this version.
                            var securityPropValPermsForGivenPropertyAndVersion = this.SecurityPropertyPermissions.GetValueForKey(roleId)?.GetValueForKey(domainType.Name)?.GetValueForKey(secPropVersion.Key)?.GetValueForKey(securityPropertyName);

                            //SECNOT: 
                            if (securityPropValPermsForGivenPropertyAndVersion == null)
                            {
                                //Not found:                        
                                if (!securityProperty.IsSecurityPropertyForVersion(secPropVersion.Key) && securityProperty.AuthorizedValueForVersionExcludes.Any())
                                {
                                    // A version in which the property is not a security property
                                    // can still authorize fixed values. An exclude entry whose key
                                    // is contained in the version name and whose value equals the
                                    // given value allows it.
                                    foreach (var valueForVersionExclude in securityProperty.AuthorizedValueForVersionExcludes)
                                    {
                                        if (secPropVersion.Key.Contains(valueForVersionExclude.Key) && valueForVersionExclude.Value == securityPropertyValue) return true;
                                    }
                                }

                                //SECNOT4
                                //Hoofd-object: wanneer het object het veld responsible heeft moet de user zichzelf altijd kunnen toekennen
                                if (domainType.DomainObjectType.Is<IHasResponsible>() && securityPropertyName == nameof(IHasResponsible.ResponsibleId) && securityProperty.ForeignObjectType.Is<IUser>())
                                {
                                    // The own-id exception applies only when the property
                                    // resolves, through the role override or the field default, to
                                    // per-instance foreign key mode.
                                    if ((this.NonDefaultPropertyModesByRoleId[roleId][$"{domainType.Name}.{secPropVersion.Key}.{securityPropertyName}"]?.Value ?? NorrorelMetaModel.GetClassInfo(domainType).GetFieldInfo(securityPropertyName).SecurityPropertyDefaultMode) == SecurityPropertyMode.PerInstanceForeignKeyId)
                                    {
                                        // The current user's own id is accepted at once. Other
                                        // values go on to the remaining versions and roles.
                                        if (securityPropertyValue == this.CurrentUserid.ToString())
                                            return true;
                                    }
                                }

                                continue;
                            }


                            var valuesWithPermissions = securityPropValPermsForGivenPropertyAndVersion.ValueToPermissionMap;
                            var mode = securityPropValPermsForGivenPropertyAndVersion.Mode;

                            // For all instances, the single stored entry decides, whatever the
                            // value is.
                            if (mode == SecurityPropertyMode.ForAllInstances)
                            {
                                /*Simple: gelijk aan perInstanceForeignKey, maar we kijken niet naar de FK*/
                                if (valuesWithPermissions.GetValueForKey(SecurityPropertyPermission.ForAllInstances).HasFlag(minimumRequiredPermission))
                                {
                                    return true;
                                }

                                continue;
                            }

                            // Per instance, the given value must be stored with a permission that
                            // covers the requirement. The current user's own id is accepted first
                            // when the property is a user-typed ResponsibleId.
                            if (mode == SecurityPropertyMode.PerInstanceForeignKeyId)
                            {
                                //SECNOT4
                                //Hoofd-object: wanneer het object het veld responsible heeft moet de user zichzelf altijd kunnen toekennen
                                if (domainType.DomainObjectType.Is<IHasResponsible>() && securityPropertyName == nameof(IHasResponsible.ResponsibleId) && securityProperty.ForeignObjectType.Is<IUser>())
                                {
                                    if (securityPropertyValue == this.CurrentUserid.ToString())
                                        return true;
                                }

                                foreach (var valueType in valuesWithPermissions)
                                {
                                    if (valueType.Key == securityPropertyValue && valueType.Value.HasFlag(minimumRequiredPermission))
                                    {
                                        return true;
                                    }
                                }

                                continue;
                            }

                            if (mode == SecurityPropertyMode.PerEnumValue)
                            {
                                // Per enum value, the entry for the exact value must grant the
                                // permission; otherwise another version or role may still allow
                                // it.
                                var hasPermissionForEnumValue = valuesWithPermissions.GetValueForKey(securityPropertyValue).HasFlag(minimumRequiredPermission);
                                //SECNOT 1: geen securityPropertyPermission voor deze waarde
                                if (!hasPermissionForEnumValue) continue;
                                return true;
                            }

                            if (mode == SecurityPropertyMode.DependsOnForeignObjectPermissions)
                            {
                                // This method has only the value, not the foreign object, so it
                                // cannot evaluate this mode; the foreign-key overload below
                                // handles it.
                                throw new NorrorelException(NorrorelExceptionCode.Security, $"SecurityPropertyMode '{mode}' in PermissionSet.HasDataPermissionForGivenDomainTypeAndSecurityProperty for domain type is not supported");
                            }
                        }
                    }
                }
            }

            if (throwExceptionIfNoPermission)
                throw new NorrorelException(NorrorelExceptionCode.Security, $"No minimum required permission '{minimumRequiredPermission}' for '{domainType.Name}' ");

            return false;
        }

        /// <summary>
        /// Computes, for one list object, the permission a single security property allows in each
        /// role, and ORs the roles together; the type's other security properties are not
        /// consulted. A null object gets false, and so does a private object of another user. Any
        /// role that brings the result to Full returns true at once.
        /// </summary>
        public bool HasDataPermissionForListObjectSecurityProperty<T>(T listObject, string securityPropertyName, EntityPermission requiredEntityPermission, string permissionVersionName = null) where T : IListObject
        {
            if (listObject == null) return false;

            if (HasFullDataPermission)
            {
                //Permission is given: full permission for any given domain type
                return true;
            }

            var domainType = listObject.GetMappedDomainType();
            //Check privacy barriers
            if (listObject is IHasIsPrivate privateListObject)
            {
                //Private: only to their user, can't be shared with anyone
                if (privateListObject.IsPrivate && privateListObject.UserId != this.CurrentUserid) return false;
            }

            var entityPermission = EntityPermission.None;

            var fieldInfo = NorrorelMetaModel.GetClassInfo(domainType).GetSecurityProperties().FirstOrDefault(fi => fi.FieldName == securityPropertyName);

            // The property must be enum-typed or a [ForeignKeyId] field. A name missing from the
            // meta model also ends here, since a null field info fails both tests.
            if (fieldInfo?.SecurityPropertyEnumType == null)
            {
                if (fieldInfo?.ForeignKeyType != NorrorelForeignKeyType.ForeignKeyId)
                {
                    throw new NorrorelException(NorrorelExceptionCode.Security, $"Internal security error. SecurityProperty '{fieldInfo}' should have been found on '{domainType.Name}' (EnumType or [ForeignKeyId] applied ?");
                }
            }

            var fkType = fieldInfo.ForeignObjectDomainType;
            foreach (var roleId in this.SecurityPropertyPermissions.Keys)
            {
                var entityPermissionInRole = EntityPermission.Full;

                // The value is read through the list-object property info and compared as a
                // string.
                var fieldValueStr = fieldInfo.FieldPropInfoListObject.GetValue(listObject)?.ToString();
                Func<IListObject> getForeignListObject = null;
                if (fieldInfo.SecurityPropertyDefaultMode == SecurityPropertyMode.DependsOnForeignObjectPermissions)
                {
                    getForeignListObject = () => fieldInfo.ForeignPropInfoListObject.GetValue(listObject) as IListObject;
                }

                // Without a version name, the rows of all versions are ORed.
                var entityPermissionForSecurityProperty = this.GetDataPermissionInRole(roleId, domainType.Name, permissionVersionName ?? SecurityPropertyPermission.AllVersions, fieldInfo.FieldName, fieldValueStr, getForeignListObject, fkType);
                entityPermissionInRole &= entityPermissionForSecurityProperty;

                entityPermission |= entityPermissionInRole;

                //Shortcut: once we have full permission... We will never find anything more restrictive...
                if (entityPermission == EntityPermission.Full)
                {
                    return true;
                }
            }

            return entityPermission.HasFlag(requiredEntityPermission);
        }

        /// <summary>
        /// Works like HasDataPermissionForGivenDomainTypeAndSecurityProperty, but it also handles
        /// DependsOnForeignObjectPermissions using the given foreign object. It has no
        /// responsible-user exception.
        /// </summary>
        public bool HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey<TForeign>(TForeign foreignObject, NorrorelDomainType domainType, string securityPropertyName, string securityPropertyValue, EntityPermission minimumRequiredPermission, bool takePermissionFromForeignObject = false, bool throwExceptionIfNoPermission = false, HashSet<string> specificVersionsToCheck = null) where TForeign : IListObject
        {
            Ensure.NotNull(domainType, "DomainType != null");

            //Check DomainType has master permissions
            if (this.HasFullDataPermission)
            {
                return true;
            }

            var securityProperty = NorrorelMetaModel.GetClassInfo(domainType).GetSecurityProperties().SingleOrDefault(x => x.FieldName == securityPropertyName);
            if (securityProperty == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, $"No securityProperty '{domainType.Name}.{securityPropertyName}' found in 'PermissionSet.HasDataPermissionForGivenDomainTypeAndSecurityProperty()' ");
            }

            foreach (var roleId in this.RoleIds)
            {
                var securityPropertyPermsForGivenRole = this.SecurityPropertyPermissions.GetValueForKey(roleId)?.GetValueForKey(domainType.Name);

                if (!securityPropertyPermsForGivenRole.IsNullOrEmpty())
                {
                    foreach (var secPropVersion in securityPropertyPermsForGivenRole)
                    {
                        if (specificVersionsToCheck.IsNullOrEmpty() || specificVersionsToCheck.Contains(secPropVersion.Key))
                        {
                            var securityPropValPermsForGivenPropertyAndVersion = this.SecurityPropertyPermissions.GetValueForKey(roleId)?.GetValueForKey(domainType.Name)?.GetValueForKey(secPropVersion.Key)?.GetValueForKey(securityPropertyName);

                            if (securityPropValPermsForGivenPropertyAndVersion == null)
                            {
                                //Not found:
                                if (!securityProperty.IsSecurityPropertyForVersion(secPropVersion.Key) && securityProperty.AuthorizedValueForVersionExcludes.Any())
                                {
                                    foreach (var valueForVersionExclude in securityProperty.AuthorizedValueForVersionExcludes)
                                    {
                                        if (secPropVersion.Key.Contains(valueForVersionExclude.Key) && valueForVersionExclude.Value == securityPropertyValue) return true;
                                    }
                                }

                                continue;
                            }

                            var valuesWithPermissions = securityPropValPermsForGivenPropertyAndVersion.ValueToPermissionMap;
                            var mode = securityPropValPermsForGivenPropertyAndVersion.Mode;

                            if (mode == SecurityPropertyMode.ForAllInstances)
                            {
                                /*Simple: gelijk aan perInstanceForeignKey, maar we kijken niet naar de FK*/
                                if (valuesWithPermissions.GetValueForKey(SecurityPropertyPermission.ForAllInstances).HasFlag(minimumRequiredPermission))
                                {
                                    return true;
                                }

                                continue;
                            }

                            if (mode == SecurityPropertyMode.PerInstanceForeignKeyId)
                            {
                                foreach (var valueType in valuesWithPermissions)
                                {
                                    if (valueType.Value.HasFlag(minimumRequiredPermission))
                                    {
                                        if (valueType.Key == securityPropertyValue)
                                        {
                                            return true;
                                        }
                                    }
                                }

                                continue;
                            }

                            if (mode == SecurityPropertyMode.PerEnumValue)
                            {
                                var hasPermissionForEnumValue = valuesWithPermissions.GetValueForKey(securityPropertyValue).HasFlag(minimumRequiredPermission);
                                //SECNOT 1: geen securityPropertyPermission voor deze waarde
                                if (!hasPermissionForEnumValue) continue;
                                return true;
                            }

                            if (mode == SecurityPropertyMode.DependsOnForeignObjectPermissions)
                            {

                                var perm = EntityPermission.None;
                                var permissionsOnForeignObject = EntityPermission.None;
                                // The foreign object's permission comes from its own Permission
                                // field when the caller says that field is filled. Otherwise it
                                // comes from the inherited cache for inheritable types, else from
                                // the cached GetDataPermission.
                                if (takePermissionFromForeignObject)
                                {
                                    permissionsOnForeignObject = foreignObject.Permission;
                                }
                                else
                                {
                                    var foreignObjectDomainType = foreignObject.GetMappedDomainType();

                                    if (foreignObjectDomainType.DataPermissionCanBeInherited && this.InheritedPermissionsCache.TryGetEntityPermission(foreignObjectDomainType.Name, foreignObject.Id, out var permissionOnInheritedObject))
                                    {
                                        permissionsOnForeignObject = permissionOnInheritedObject;
                                    }
                                    else
                                    {
                                        permissionsOnForeignObject = GetDataPermission(foreignObject);
                                    }
                                }

                                // Each flag held on the foreign object unlocks the entry stored
                                // under that flag's integer key, and the unlocked entries are
                                // ORed. Example: holding Read and Update, with the Read key mapped
                                // to Read and the Update key mapped to Read|Update|Create, gives
                                // Read|Update|Create, so a Create requirement passes.
                                if (permissionsOnForeignObject.HasFlag(EntityPermission.Read))
                                {
                                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Read}");
                                }

                                if (permissionsOnForeignObject.HasFlag(EntityPermission.Update))
                                {
                                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Update}");
                                }

                                if (permissionsOnForeignObject.HasFlag(EntityPermission.Create))
                                {
                                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Create}");
                                }

                                if (permissionsOnForeignObject.HasFlag(EntityPermission.Delete))
                                {
                                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Delete}");
                                }

                                // When this mode does not grant the permission, the loop moves on
                                // to the next version and role.
                                if (perm.HasFlag(minimumRequiredPermission))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            if (throwExceptionIfNoPermission)
                throw new NorrorelException(NorrorelExceptionCode.Security, $"No minimum required permission '{minimumRequiredPermission}' for '{domainType.Name}' ");

            return false;

        }

        /// <summary>
        /// True when the filter keeps every list object. An empty list yields true, since both
        /// counts are 0.
        /// </summary>
        public bool CheckForGivenDomainTypeSecurityProperty<TList>(IList<TList> listObjects, NorrorelDomainType domainType, string securityPropertyName, EntityPermission minimumRequiredPermission = EntityPermission.Read, HashSet<string> specificVersionsToCheck = null, bool takePermissionFromList = false) where TList : IListObject
        {
            return this.FilterForGivenDomainTypeSecurityProperty<TList>(listObjects, domainType, securityPropertyName, minimumRequiredPermission, specificVersionsToCheck, takePermissionFromList).Count == listObjects.Count;

        }

        /// <summary>
        /// Cached data permission of a domain object; null gives None.
        /// </summary>
        public EntityPermission GetDataPermission(IDomainObject domainObject)
        {
            if (domainObject == null)
            {
                return EntityPermission.None;
            }

            // Unsaved objects have no stable id, so their permission is computed every time and
            // never cached.
            if (domainObject.Id <= 0)
            {
                return this.GetDataPermission(domainObject, domainObject.GetMappedDomainType(), false, null);
            }

            // Keyed by typed id, so later calls for the same saved object return the stored value
            // without recomputing. FillSecurity can overwrite that value.
            return _dataPermissionCache.GetOrAdd(domainObject.GetTypedId(), _ => this.GetDataPermission(domainObject, domainObject?.GetMappedDomainType(), false, null));
        }

        /// <summary>
        /// Version-specific or privacy-relaxed questions bypass the cache, because the cache holds
        /// only the default answer per object.
        /// </summary>
        public EntityPermission GetDataPermission(IDomainObject domainObject, string permissionVersionName, bool filterIHasIsPrivate = true)
        {
            if (domainObject == null)
            {
                return EntityPermission.None;
            }

            //Don't use cache
            return this.GetDataPermission(domainObject, domainObject.GetMappedDomainType(), false, permissionVersionName, filterIHasIsPrivate);
        }

        /// <summary>
        /// List-object counterpart. It reads property values through the list-object property infos
        /// and shares its cache with the domain-object overload.
        /// </summary>
        public EntityPermission GetDataPermission(IListObject listObject)
        {
            if (listObject == null)
            {
                return EntityPermission.None;
            }

            if (listObject.Id <= 0)
            {
                return this.GetDataPermission(listObject, listObject.GetMappedDomainType(), true, null);
            }

            var permission = _dataPermissionCache.GetOrAdd(listObject.GetTypedId(), _ => this.GetDataPermission(listObject, listObject?.GetMappedDomainType(), true, null));
            return permission;
        }

        /// <summary>
        /// Maps each list object id to whether it reaches requiredPermission. Objects refused by
        /// their subscription model are recorded as false first and left out of the later steps.
        /// </summary>
        public Dictionary<int, bool> GetEntityPermissions(List<IListObject> listObjects, NorrorelDomainType domainType, EntityPermission requiredPermission)
        {
            var permissions = new Dictionary<int, bool>();

            var internalList = listObjects.ToList();
            var listObjectType = domainType.ListObjectType;
            internalList.Where(l => !IsPermittedBySubscription(l))
                .ToList()
                .ForEach(l =>
                {
                    internalList.Remove(l);
                    permissions[l.Id] = false;
                });

            // With full data permission, a fresh dictionary is returned that holds the remaining
            // ids, each mapped to true.
            if (HasFullDataPermission)
            {
                return internalList.Select(i => new {Id = i.Id, HasPermission = true}).ToDictionary(i => i.Id, i => i.HasPermission);
            }

            // Private objects of other users are dropped from the working list and get no entry in
            // the returned map.
            if (listObjectType.Is<IHasIsPrivate>())
            {
                internalList.Cast<IHasIsPrivate>()
                    .Where(x => x.IsPrivate && x.UserId != this.CurrentUserid)
                    .Cast<IListObject>()
                    .ToList()
                    .ForEach(pv =>
                                 {
                                     internalList.Remove(pv);
                                 });
            }

            // Objects with equal SecurityKey are treated as having equal permission, so one check
            // per group is enough. AllowGroupingOnSecurityKey refuses this when sharing or
            // EntityId permissions can make objects with the same key differ.
            if (this.AllowGroupingOnSecurityKey(domainType))
            {
                foreach (var grp in internalList.GroupBy(x => x.SecurityKey))
                {
                    var hasPermission = HasDataPermission(grp.First(), requiredPermission);
                    grp.ForEach(x => { permissions[x.Id] = hasPermission; });
                }
            }
            else
            {
                foreach (var list in internalList)
                {
                    permissions[list.Id] = HasDataPermission(list, requiredPermission);
                }
            }

            return permissions;
        }

        /// <summary>
        /// Domain-object twin. With filterIHasIsPrivate false, other users' private objects are
        /// kept, and the same flag is passed on to each check.
        /// </summary>
        public Dictionary<int, bool> GetEntityPermissions(List<IDomainObject> domainObjects, NorrorelDomainType domainType, EntityPermission requiredPermission, bool filterIHasIsPrivate = true)
        {
            var permissions = new Dictionary<int, bool>();

            var internalList = domainObjects.ToList();
            var listObjectType = domainType.ListObjectType;
            internalList.Where(d => !IsPermittedBySubscription(d))
                .ToList()
                .ForEach(d =>
                {
                    internalList.Remove(d);
                    permissions[d.Id] = false;
                });

            if (HasFullDataPermission)
            {
                return internalList.ToDictionary(i => i.Id, _ => true);
            }

            if (listObjectType.Is<IHasIsPrivate>() && filterIHasIsPrivate)
            {
                internalList.Cast<IHasIsPrivate>()
                    .Where(x => x.IsPrivate && x.UserId != this.CurrentUserid)
                    .Cast<IDomainObject>()
                    .ToList()
                    .ForEach(pv =>
                                 {
                                     internalList.Remove(pv);
                                 });
            }

            if (this.AllowGroupingOnSecurityKey(domainType))
            {
                foreach (var grp in internalList.GroupBy(x => x.SecurityKey))
                {
                    var hasPermission = HasDataPermission(grp.First(), requiredPermission, false, null, filterIHasIsPrivate);
                    grp.ForEach(x => { permissions[x.Id] = hasPermission; });
                }
            }
            else
            {
                foreach (var domainObject in internalList)
                {
                    permissions[domainObject.Id] = HasDataPermission(domainObject, requiredPermission, false, null, filterIHasIsPrivate);
                }
            }

            return permissions;
        }

        /// <summary>
        /// The uncached core that decides an object's permission. Objects with a version interface
        /// but no version name get None, and so do subscription refusals. Full data permission or
        /// an ignored type then gives Full, and other users' private objects get None. After that,
        /// shared permission and the customer check are ORed in. Each role contributes the AND of
        /// its per-property permissions, the roles are ORed, and reaching Full stops the loop.
        /// </summary>
        private EntityPermission GetDataPermission<T>(T domainOrListObject, NorrorelDomainType domainType, bool worksOnListObjects, string permissionVersionName, bool filterIHasIsPrivate = true) where T : IHasId
        {
            if(domainOrListObject is IHasPermissionVersion hasPermissionVersion)
            {
                // An object that carries a permission version must have one set, or the caller
                // must supply one; otherwise no version's rows could be chosen.
                if(string.IsNullOrEmpty(hasPermissionVersion.PermissionVersionName) && string.IsNullOrEmpty(permissionVersionName))
                {
                    return EntityPermission.None;
                }
            }

            if (!this.IsPermittedBySubscription(domainOrListObject))
            {
                return EntityPermission.None;
            }

            if (this.HasFullDataPermission || domainType.IgnoreDataPermission)
            {
                return EntityPermission.Full;
            }

            if (domainOrListObject is IHasIsPrivate privateListObject &&filterIHasIsPrivate)
            {
                if (privateListObject.IsPrivate && privateListObject.UserId != this.CurrentUserid)
                {
                    return EntityPermission.None;
                }
            }

            // Shared permission is the starting value of the OR over roles; Full from sharing
            // needs no further lookups.
            var entityPermission = this.GetSharedPermission(domainOrListObject, domainType);
            if (entityPermission == EntityPermission.Full)
            {
                return entityPermission;
            }

            var securityProperties = NorrorelMetaModel.GetClassInfo(domainType).GetSecurityProperties();

            //If the domain type has customerId : it will only have permission if the entity is valid for a single customer
            if (domainOrListObject is IHasCustomerId hasCustomerId)
            {
                if (securityProperties.SingleOrDefault(x => x.FieldName == "CustomerId") != null)
                {
                    entityPermission |= this.CheckEntityPermissionWhenCustomerIsSharedByAdmin(hasCustomerId, securityProperties, worksOnListObjects, permissionVersionName);
                    if (entityPermission == EntityPermission.Full)
                    {
                        return entityPermission;
                    }
                }
            }

            // Whether the type can use EntityId permissions at all; each role then decides through
            // its override or the type's default.
            var hasEntityIdPermissionsOnSecurityProperty = domainType.PossibleDataPermissionModes.HasFlag(SecurityDataPermissionMode.EntityId);

            //We don't know if we are a parent or a child (for example child dataschema)
            foreach(var roleId in this.SecurityPropertyPermissions.Keys)
            {
                // The AND accumulator for this role. Starting from Full means a property that adds
                // no restriction leaves it unchanged.
                var entityPermissionInRole = EntityPermission.Full;
                //If Datapermission on entityid is set, we only need to check that, nothing else matters.
                if (hasEntityIdPermissionsOnSecurityProperty && (this.NonDefaultDomainTypePermissionModesByRoleId[roleId][domainType.Name]?.Value.HasFlag(SecurityDataPermissionMode.EntityId) ?? domainType.DefaultDataPermissionMode.HasFlag(SecurityDataPermissionMode.EntityId)))
                {
                    // EntityId rows are stored under NoVersion with the object's id as the value,
                    // and for this role they replace all property checks.
                    var entityPermissionForSecPropIdPerm = this.GetDataPermissionInRole(roleId, domainType.Name, SecurityPropertyPermission.NoVersion, SecurityDataPermissionMode.EntityId.ToString(),domainOrListObject.Id.ToString(), null, null);
                    entityPermission |= entityPermissionForSecPropIdPerm;
                    continue;
                }

                if (securityProperties.IsNullOrEmpty())
                {
                    /*No security properties*/
                    var entityPermissionForSecProp = this.GetDataPermissionInRole(roleId, domainType.Name, SecurityPropertyPermission.NoVersion, SecurityPropertyPermission.ForAllInstancesIdFieldName, SecurityPropertyPermission.ForAllInstances, null, null);
                    entityPermission |= entityPermissionForSecProp;
                }
                else
                {
                    List<MetaModelFieldInfo> securityPropertiesInVersions = new List<MetaModelFieldInfo>();
                    if (domainOrListObject is IHasPermissionVersion permissionDomainObject)
                    {
                        // When choosing which properties count, the requested version takes
                        // precedence over the object's own version name.
                        securityPropertiesInVersions = securityProperties.Where(p => p.IsSecurityPropertyForVersion(permissionVersionName ?? permissionDomainObject.PermissionVersionName)).ToList();
                    }
                    else
                    {
                        securityPropertiesInVersions = securityProperties.ToList();
                    }
                    
                    foreach (var securityProperty in securityPropertiesInVersions)
                    {
                        // Looks the field up again by name in the full property list.
                        var metaProperty = securityProperties.SingleOrDefault(x => x.FieldName == securityProperty.FieldName);

                        if (securityProperty.FieldName == nameof(IHasStatusId.StatusId) && domainOrListObject is IHasStatusId hasStatusId)
                        {
                            if (hasStatusId.StatusId is -1)
                            {
                                //-1 : special status means 'OWN STATUS' when combined with hasIgnoreStatusPermissions
                                EntityPermission entityPermissionsFromStatus = EntityPermission.Full;
                                entityPermissionInRole &= entityPermissionsFromStatus;
                                continue;
                            }
                        }


                        // An object flagged IgnoreStatusPermissions skips the status property the
                        // same way a status of -1 does, contributing Full to the AND.
                        if (securityProperty.FieldName == nameof(IHasStatusId.StatusId) && domainOrListObject is IHasStatusId hasStatusIdIgnoreCheck && hasStatusIdIgnoreCheck.IgnoreStatusPermissions)
                        {
                            EntityPermission entityPermissionsFromStatus = EntityPermission.Full;
                            entityPermissionInRole &= entityPermissionsFromStatus;
                            continue;
                        }

                        
                        // A property that is neither enum-typed nor a [ForeignKeyId] field cannot
                        // be matched against rows, so the check stops with an exception.
                        if (metaProperty?.SecurityPropertyEnumType == null)
                        {
                            if (metaProperty?.ForeignKeyType != NorrorelForeignKeyType.ForeignKeyId)
                            {
                                throw new NorrorelException(NorrorelExceptionCode.Security, $"Internal security error. SecurityProperty '{securityProperty}' should have been found on '{domainType.Name}' (EnumType or [ForeignKeyId] applied ?");
                            }
                        }

                        // Domain objects and list objects expose the value through different
                        // property infos. The value is compared as a string, and a null value
                        // stays null.
                        var fieldValueStr = (worksOnListObjects ? metaProperty.FieldPropInfoListObject : metaProperty.FieldPropInfo).GetValue(domainOrListObject)?.ToString();
                        Func<IListObject> getForeignDomainObject = null;
                        var fkType = metaProperty.ForeignObjectDomainType;
                        // The version asked for, else the object's own; no version for an object without one.
                        var versionName = (domainOrListObject is IHasPermissionVersion objectWithVersion ? permissionVersionName ?? objectWithVersion.PermissionVersionName : null) ?? SecurityPropertyPermission.NoVersion;

                        // For properties that depend on the foreign object, a getter is prepared
                        // instead of a value. The foreign object is then read only when the
                        // inherited cache has no answer.
                        if (securityProperty.SecurityPropertyDefaultMode == SecurityPropertyMode.DependsOnForeignObjectPermissions)
                        {
                            if (worksOnListObjects)
                            {
                                getForeignDomainObject = () => metaProperty.ForeignPropInfoListObject.GetValue(domainOrListObject) as IListObject;
                            }
                            else
                            {
                                getForeignDomainObject = () => metaProperty.ForeignObjectPropInfo.GetValue(domainOrListObject) as IListObject;
                            }
                        }

                        if (domainOrListObject is IHasResponsible hasResponsible && metaProperty.ForeignObjectType.Is<IUser>() && hasResponsible.ResponsibleId == this.CurrentUserid
                            && (this.NonDefaultPropertyModesByRoleId[roleId][$"{domainType.Name}.{versionName}.{securityProperty.FieldName}"]?.Value ?? NorrorelMetaModel.GetClassInfo(domainType).GetFieldInfo(securityProperty.FieldName).SecurityPropertyDefaultMode) == SecurityPropertyMode.PerInstanceForeignKeyId)
                        {
                            entityPermissionInRole &= EntityPermission.Full;
                        }
                        else if (domainOrListObject is IHasOptionalSiteId && metaProperty.FieldName == nameof(IHasOptionalSiteId.SiteId) && fieldValueStr == null)
                        {
                            // Optional site ID.
                            var entityPermissionOptionalSiteId = this.GetDataPermissionsForOptionalSiteId(domainType.Name, versionName, roleId, securityProperty.SecurityPropertyDefaultMode, getForeignDomainObject, fkType);
                            entityPermissionInRole &= entityPermissionOptionalSiteId;
                        }
                        else
                        {
                            // Every other property is looked up in the role's rows for the
                            // resolved version, and the AND narrows to whatever that row gives.
                            var entityPermissionForSecurityProperty = this.GetDataPermissionInRole(roleId, domainType.Name, versionName, securityProperty.FieldName, fieldValueStr, getForeignDomainObject, fkType);
                            entityPermissionInRole &= entityPermissionForSecurityProperty;
                        }
                    }

                    // Roles are alternatives: a user holding two roles gets what either allows.
                    // Example: role A gives Read for its status value and Read|Update for its
                    // folder value, so A yields Read. Role B yields Update. The result is
                    // Read|Update.
                    entityPermission |= entityPermissionInRole;
                }

                //Shortcut: once we have full permission... We will never find anything more restrictive...
                if (entityPermission == EntityPermission.Full)
                {
                    return entityPermission;
                }
            }

            return entityPermission;
        }

        /// <summary>
        /// Decides a role's permission when an optional SiteId is null, a case no per-value row can
        /// match. For all instances the stored entry applies, per-instance and per-enum modes give
        /// None, and a foreign-object mode gives Full. Without a SiteId row, the field's default
        /// mode chooses between Full and None the same way. With AllVersions the per-version lookup
        /// runs with a null value.
        /// </summary>
        private EntityPermission GetDataPermissionsForOptionalSiteId(string domainTypeName, string permissionVersionName, int roleId, SecurityPropertyMode securityPropertyDefaultMode, Func<IListObject> fkGetter, NorrorelDomainType foreignDomainType)
        {
            // The indexer requires roleId to be a key of SecurityPropertyPermissions, which every
            // role id from Create is.
            if (this.SecurityPropertyPermissions[roleId].TryGetValue(domainTypeName, out var domainTypePermissions))
            {
                if (permissionVersionName == SecurityPropertyPermission.AllVersions)
                {
                    return this.GetDataPermissionInRoleForAllVersions(domainTypeName, nameof(IHasOptionalSiteId.SiteId), null, fkGetter, foreignDomainType, domainTypePermissions);
                }

                if (domainTypePermissions.TryGetValue(permissionVersionName, out var secPropVersion) && secPropVersion.TryGetValue(nameof(IHasOptionalSiteId.SiteId), out var securityPropValPermsForGivenPropertyAndVersion))
                {
                    var mode = securityPropValPermsForGivenPropertyAndVersion.Mode;
                    return mode switch
                    {
                        SecurityPropertyMode.ForAllInstances => securityPropValPermsForGivenPropertyAndVersion.ValueToPermissionMap[SecurityPropertyPermission.ForAllInstances],
                        SecurityPropertyMode.PerInstanceForeignKeyId or SecurityPropertyMode.PerEnumValue => EntityPermission.None,
                        SecurityPropertyMode.DependsOnForeignObjectPermissions => EntityPermission.Full,
                        _ => throw new NorrorelException(NorrorelExceptionCode.Security, $"Unknown security property mode '{mode}' when evaluating security for '{domainTypeName}:{nameof(IHasOptionalSiteId.SiteId)}:{null}'")
                    };
                }
            }

            return securityPropertyDefaultMode == SecurityPropertyMode.DependsOnForeignObjectPermissions ? EntityPermission.Full : EntityPermission.None;
        }
        private EntityPermission CheckEntityPermissionWhenCustomerIsSharedByAdmin<T>(T domainOrListObject, IList<MetaModelFieldInfo> securityProperties, bool worksOnListObjects, string permissionVersionName) where T : IHasCustomerId
        {
            var entityPermission = EntityPermission.None;
            // An object without a positive customer id gets nothing from this check.
            if (domainOrListObject.CustomerId <= 0)
            {
                return entityPermission;
            }


            var relevantSecurityProperties = securityProperties.ToList();

            if (domainOrListObject is IHasPermissionVersion permissionDomainObject)
            {
                relevantSecurityProperties = securityProperties.Where(p => p.IsSecurityPropertyForVersion(permissionVersionName ?? permissionDomainObject.PermissionVersionName)).ToList();
            }

            var customerFk = relevantSecurityProperties.SingleOrDefault(x => x.FieldName == nameof(IHasCustomerId.CustomerId))?.ForeignObjectDomainType?.Name;

            foreach (var securityProperty in relevantSecurityProperties)
            {
                var fieldValueStr = (worksOnListObjects ? securityProperty.FieldPropInfoListObject : securityProperty.FieldPropInfo).GetValue(domainOrListObject)?.ToString();
                if (string.IsNullOrEmpty(fieldValueStr) || (int.TryParse(fieldValueStr, out var value) && value == 0))
                {
                    return entityPermission;
                }
            }

            return entityPermission;
        }

        /// <summary>
        /// The permission granted through sharing for this type and id; None when no shared
        /// entities were supplied.
        /// </summary>
        private EntityPermission GetSharedPermission<T>(T obj, NorrorelDomainType domainType) where T : IHasId
        {
            return this.SharedEntities?.GetEntityPermission(domainType.Name, obj.Id) ?? EntityPermission.None;
        }

        /// <summary>
        /// A role's permission for one value of one property in a domain type. With AllVersions,
        /// the results of every version holding the property are ORed; otherwise the named version
        /// must hold the property. Anything not found gives None, and full data permission gives
        /// Full before any lookup. roleId must be one of RoleIds, since the indexer does not accept
        /// a missing key.
        /// </summary>
        public EntityPermission GetDataPermissionInRole(int roleId, string domainTypeName, string permissionVersionName, string securityPropertyName, string securityPropertyValue, Func<IListObject> fkGetter, NorrorelDomainType foreignDomainType = null)
        {
            if (this.HasFullDataPermission)
            {
                return EntityPermission.Full;
            }

            if (SecurityPropertyPermissions[roleId].TryGetValue(domainTypeName, out var versionsForDomainType))
            {
                if (permissionVersionName == SecurityPropertyPermission.AllVersions)
                {
                    return this.GetDataPermissionInRoleForAllVersions(domainTypeName, securityPropertyName, securityPropertyValue, fkGetter, foreignDomainType, versionsForDomainType);
                }

                if (versionsForDomainType.TryGetValue(permissionVersionName, out var securityPropVersion) && securityPropVersion.ContainsKey(securityPropertyName))
                {
                    return this.GetDataPermissionInRoleVersion(domainTypeName, securityPropertyName, securityPropertyValue, fkGetter, foreignDomainType, securityPropVersion);
                }
            }

            //no securityPropertyPermission
            return EntityPermission.None;
        }

        /// <summary>
        /// ORs the role's permission over every version that has the property, so a value allowed
        /// in any version counts.
        /// </summary>
        private EntityPermission GetDataPermissionInRoleForAllVersions(string domainTypeName, string securityPropertyName, string securityPropertyValue, Func<IListObject> fkGetter, NorrorelDomainType foreignDomainType, Dictionary<string, Dictionary<string, SecurityPropertyValuePermissionMap>> securityPropertyVersion)
        {
            var entityPermission = EntityPermission.None;
            foreach (var secPropVersion in securityPropertyVersion)
            {
                if (secPropVersion.Value.ContainsKey(securityPropertyName))
                {
                    entityPermission |= this.GetDataPermissionInRoleVersion(domainTypeName, securityPropertyName, securityPropertyValue, fkGetter, foreignDomainType, secPropVersion.Value);
                }
            }
            return entityPermission;
        }

        /// <summary>
        /// Evaluates one leaf by its mode. It returns the for-all-instances entry, or the entry for
        /// the value, or, when the mode depends on the foreign object, the entries unlocked by what
        /// the user holds on that object. Any other mode throws.
        /// </summary>
        private EntityPermission GetDataPermissionInRoleVersion(string domainTypeName, string securityPropertyName, string securityPropertyValue, Func<IListObject> fkGetter, NorrorelDomainType foreignDomainType, Dictionary<string, SecurityPropertyValuePermissionMap> securityPropertyVersion)
        {
            var valuesWithPermissions = securityPropertyVersion[securityPropertyName].ValueToPermissionMap;
            var mode = securityPropertyVersion[securityPropertyName].Mode;
            if (mode == SecurityPropertyMode.ForAllInstances)
            {
                return valuesWithPermissions.GetValueForKey(SecurityPropertyPermission.ForAllInstances);
            }
            if (mode == SecurityPropertyMode.PerInstanceForeignKeyId)
            {
                return valuesWithPermissions.GetValueForKey(securityPropertyValue);
            }
            if (mode == SecurityPropertyMode.PerEnumValue)
            {
                return valuesWithPermissions.GetValueForKey(securityPropertyValue);
            }

            if (mode == SecurityPropertyMode.DependsOnForeignObjectPermissions)
            {
                var perm = EntityPermission.None;
                var permissionsOnForeignObject = EntityPermission.None;

                // The value is the foreign key id, so it must be an integer string; a null value
                // converts to 0. An id of 0 or int.MinValue means no foreign object, which gives
                // None.
                var securityPropertyValueInt = Convert.ToInt32(securityPropertyValue);
                if (securityPropertyValueInt == 0 || securityPropertyValueInt == int.MinValue)
                {
                    return EntityPermission.None;
                }

                // Inheritable foreign types use the precomputed per-entity cache when the id is
                // found there, which avoids loading the foreign object.
                if (foreignDomainType.DataPermissionCanBeInherited && this.InheritedPermissionsCache.TryGetEntityPermission(foreignDomainType.Name, securityPropertyValueInt, out var permissionOnInheritedObject))
                {
                    permissionsOnForeignObject = permissionOnInheritedObject;
                }
                else
                {
                    // Otherwise the getter must deliver the foreign object, and a missing one
                    // throws instead of yielding None. Its permission is then taken from the
                    // cached GetDataPermission, which can recurse through further dependent
                    // properties.
                    var fkEntity = fkGetter?.Invoke();
                    if (fkEntity == null)
                    {
                        throw new NorrorelException(NorrorelExceptionCode.Security, $"Tried to fetch foreignkeyObject for '{domainTypeName}:{securityPropertyName}:{securityPropertyValue}', but this was null (Forgot to cache the FK object ?");
                    }
                    permissionsOnForeignObject = GetDataPermission(fkEntity);
                }

                // The same key scheme as elsewhere: each held flag selects the entry stored under
                // that flag's integer value, and the selected entries are ORed.
                if (permissionsOnForeignObject.HasFlag(EntityPermission.Read))
                {
                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Read}");
                }
                if (permissionsOnForeignObject.HasFlag(EntityPermission.Update))
                {
                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Update}");
                }
                if (permissionsOnForeignObject.HasFlag(EntityPermission.Create))
                {
                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Create}");
                }
                if (permissionsOnForeignObject.HasFlag(EntityPermission.Delete))
                {
                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Delete}");
                }
                return perm;
            }

            throw new NorrorelException(NorrorelExceptionCode.Security, $"Unknown security property mode '{mode}' when evaluating security for '{domainTypeName}:{securityPropertyName}:{securityPropertyValue}' ");
        }

        /// <summary>
        /// Filters folders by their domain type's FolderId security property. It collects allowed
        /// folder ids across roles and versions and returns the folders whose id was collected.
        /// Full data permission, or any for-all-instances grant, returns all folders.
        /// listObjectCache must also implement IListObjectRetriever for the EntityId branch.
        /// </summary>
        public List<TFolder> FilterFoldersForGivenDomainTypeFolderSecurityProperty<TFolder>(IList<TFolder> folders, NorrorelDomainType domainType, EntityPermission minimumRequiredPermission, IListObjectCache listObjectCache) where TFolder : IFolder
        {
            var securityPropertyName = nameof(IHasFolderId.FolderId);
            Ensure.NotNull(domainType, "DomainType != null");

            if (this.HasFullDataPermission)
            {
                return folders.ToList();
            }

            var allowedIds = new HashSet<int>();

            var securityProperty = NorrorelMetaModel.GetClassInfo(domainType).GetSecurityProperties().SingleOrDefault(x => x.FieldName == securityPropertyName);
            if (securityProperty == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, $"No securityProperty '{domainType.Name}.{securityPropertyName}' found in 'PermissionSet.FilterForGivenDomainTypeSecurityProperty()' ");
            }

            foreach (var roleId in this.SecurityPropertyPermissions.Keys)
            {
                var securityPropertyPerms = this.SecurityPropertyPermissions.GetValueForKey(roleId)?.GetValueForKey(domainType.Name);

                if (!securityPropertyPerms.IsNullOrEmpty())
                {
                    foreach (var secPropVersion in securityPropertyPerms)
                    {
                        var securityPropValPermsForGivenPropertyAndVersion = this.SecurityPropertyPermissions.GetValueForKey(roleId)?.GetValueForKey(domainType.Name)?.GetValueForKey(secPropVersion.Key)?.GetValueForKey(securityPropertyName);

                        if (securityPropValPermsForGivenPropertyAndVersion == null)
                        {
                            //Not found:                        
                            if (!securityProperty.IsSecurityPropertyForVersion(secPropVersion.Key) && securityProperty.AuthorizedValueForVersionExcludes.Any())
                            {
                                foreach (var valueForVersionExclude in securityProperty.AuthorizedValueForVersionExcludes)
                                {
                                    if (secPropVersion.Key.Contains(valueForVersionExclude.Key))
                                    {
                                        // The exclude value is compared with folder ids, so only a
                                        // folder whose id equals it is added.
                                        var entityId = folders.FirstOrDefault(l => l.Id.ToString() == valueForVersionExclude.Value)?.Id;
                                        if (entityId.HasValue)
                                        {
                                            allowedIds.Add(entityId.Value);
                                        }
                                    }
                                }

                                continue;
                            }

                            //No SecurityPropertyPermission on 'FolderId'...
                            //But there might be for example an 'EntityId'-securityPropertyPermission
                            if (secPropVersion.Key == SecurityPropertyPermission.NoVersion)
                            {
                                var securityPropValPermsForEntityId = this.SecurityPropertyPermissions.GetValueForKey(roleId)?.GetValueForKey(domainType.Name)?.GetValueForKey(secPropVersion.Key)?.GetValueForKey(SecurityDataPermissionMode.EntityId.ToString());
                                if (securityPropValPermsForEntityId != null)
                                {
                                    var entityIdsToCheck = securityPropValPermsForEntityId.ValueToPermissionMap.Where(kvp => kvp.Value.HasFlag(minimumRequiredPermission)).Select(kvp => Convert.ToInt32(kvp.Key)).ToList();
                                    //In most cases, systementities should be visible to everybody. This also assures a lot of lagacy code still works.
                                    if (domainType.ExcludeSystemEntitiesForPermissionPerId)
                                    {
                                        entityIdsToCheck = entityIdsToCheck.Where(l => l > 0).ToList();
                                    }

                                    // The records with the required permission are loaded to collect
                                    // their folder ids, and those folders are allowed.
                                    var directlyAllowedFolderIds = new HashSet<int>(((IListObjectRetriever)listObjectCache).Get(domainType.ListObjectType, entityIdsToCheck).Cast<IHasFolderId>().ToList().Select(l => l.FolderId));
                                    foreach (var entity in folders)
                                    {
                                        if (directlyAllowedFolderIds.Contains(entity.Id))
                                        {
                                            allowedIds.Add(entity.Id);
                                        }
                                    }
                                }
                            }

                            continue;
                        }

                        var valuesWithPermissions = securityPropValPermsForGivenPropertyAndVersion.ValueToPermissionMap;
                        var mode = securityPropValPermsForGivenPropertyAndVersion.Mode;

                        if (mode == SecurityPropertyMode.ForAllInstances)
                        {
                            /*Simple: gelijk aan perInstanceForeignKey, maar we kijken niet naar de FK*/
                            if (valuesWithPermissions.GetValueForKey(SecurityPropertyPermission.ForAllInstances).HasFlag(minimumRequiredPermission))
                            {
                                return folders.ToList();
                            }

                            continue;
                        }

                        if (mode == SecurityPropertyMode.PerInstanceForeignKeyId)
                        {
                            // Each stored folder id whose permission covers the requirement is
                            // allowed; the keys are parsed as integers.
                            foreach (var valueType in valuesWithPermissions)
                            {
                                if (valueType.Value.HasFlag(minimumRequiredPermission))
                                {
                                    allowedIds.Add(Convert.ToInt32(valueType.Key));
                                }
                            }

                            continue;
                        }

                        if (mode == SecurityPropertyMode.DependsOnForeignObjectPermissions)
                        {
                            // Folders are grouped by their own Permission field, which must
                            // already be filled. Each distinct permission is mapped once through
                            // the key scheme, and every folder of a passing group is allowed.
                            // Folders with None are skipped.
                            foreach (var folderPerms in folders.ToList().Cast<IListObject>().GroupBy(l => l.Permission))
                            {
                                var folderPermission = folderPerms.Key;

                                if (folderPermission == EntityPermission.None) continue;

                                var perm = EntityPermission.None;

                                if (folderPermission.HasFlag(EntityPermission.Read))
                                {
                                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Read}");
                                }

                                if (folderPermission.HasFlag(EntityPermission.Update))
                                {
                                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Update}");
                                }

                                if (folderPermission.HasFlag(EntityPermission.Create))
                                {
                                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Create}");
                                }

                                if (folderPermission.HasFlag(EntityPermission.Delete))
                                {
                                    perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Delete}");
                                }

                                if (perm.HasFlag(minimumRequiredPermission))
                                {
                                    allowedIds.AddRange(folderPerms.ToList().Select(l => l.Id));
                                }
                            }

                            continue;
                        }

                        // Per enum value mode is not supported for folders and throws.
                        throw new NorrorelException(NorrorelExceptionCode.Security, $"no support yet for SecurityPropertyMode '{mode}' in PermissionSet.FilterForGivenDomainTypeSecurityProperty");
                    }
                }
            }

            return folders.Where(x => allowedIds.Contains(x.Id)).ToList();
        }

        /// <summary>
        /// Filters candidate objects for a security property: the list holds possible values of the
        /// property, for example users for ResponsibleId. An object stays when some role and
        /// version allows its id as the property's value. Full data permission or a
        /// for-all-instances grant keeps the whole list. Otherwise ids are collected and the input
        /// is filtered by them, keeping its order.
        /// </summary>
        public List<TList> FilterForGivenDomainTypeSecurityProperty<TList>(IList<TList> listObjects, NorrorelDomainType domainType, string securityPropertyName, EntityPermission minimumRequiredPermission = EntityPermission.Read, HashSet<string> specificVersionsToCheck = null, bool takePermissionFromList = false) where TList : IListObject
        {
            Ensure.NotNull(domainType, "DomainType != null");

            if (this.HasFullDataPermission)
            {
                return listObjects.ToList();
            }

            var allowedIds = new HashSet<int>();

            var securityProperty = NorrorelMetaModel.GetClassInfo(domainType).GetSecurityProperties().SingleOrDefault(x => x.FieldName == securityPropertyName);
            if (securityProperty == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, $"No securityProperty '{domainType.Name}.{securityPropertyName}' found in 'PermissionSet.FilterForGivenDomainTypeSecurityProperty()' ");
            }

            foreach (var roleId in this.SecurityPropertyPermissions.Keys)
            {
                var securityPropertyPerms = this.SecurityPropertyPermissions.GetValueForKey(roleId)?.GetValueForKey(domainType.Name);

                if (!securityPropertyPerms.IsNullOrEmpty())
                {
                    foreach (var secPropVersion in securityPropertyPerms)
                    {

                        if (specificVersionsToCheck.IsNullOrEmpty() || specificVersionsToCheck.Contains(secPropVersion.Key))
                        {
                            var securityPropValPermsForGivenPropertyAndVersion = this.SecurityPropertyPermissions.GetValueForKey(roleId)?.GetValueForKey(domainType.Name)?.GetValueForKey(secPropVersion.Key)?.GetValueForKey(securityPropertyName);

                            if (securityPropValPermsForGivenPropertyAndVersion == null)
                            {
                                //Not found:                        
                                if (!securityProperty.IsSecurityPropertyForVersion(secPropVersion.Key) && securityProperty.AuthorizedValueForVersionExcludes.Any())
                                {
                                    // For a version in which the property is not a security
                                    // property, an exclude value whose key is contained in the
                                    // version name allows the candidate whose id equals that
                                    // value.
                                    foreach (var valueForVersionExclude in securityProperty.AuthorizedValueForVersionExcludes)
                                    {
                                        if (secPropVersion.Key.Contains(valueForVersionExclude.Key))
                                        {
                                            var entityId = listObjects.FirstOrDefault(l => l.Id.ToString() == valueForVersionExclude.Value)?.Id;
                                            if(entityId.HasValue)
                                            {
                                                allowedIds.Add(entityId.Value);
                                            }
                                        }
                                    }
                                }


                                //SECNOT4
                                //Hoofd-object: wanneer het object het veld responsible heeft moet de user zichzelf altijd kunnen toekennen
                                if (domainType.DomainObjectType.Is<IHasResponsible>() && securityPropertyName == nameof(IHasResponsible.ResponsibleId) && typeof(TList).Is<IUser>())
                                {
                                    // When the candidates are users and the property is a
                                    // per-instance ResponsibleId, the current user is added as a
                                    // candidate even without a row.
                                    if ((this.NonDefaultPropertyModesByRoleId[roleId][$"{domainType.Name}.{secPropVersion.Key}.{securityPropertyName}"]?.Value ?? NorrorelMetaModel.GetClassInfo(domainType).GetFieldInfo(securityPropertyName).SecurityPropertyDefaultMode) == SecurityPropertyMode.PerInstanceForeignKeyId)
                                    {
                                        allowedIds.Add(this.CurrentUserid);
                                    }
                                }

                                continue;
                            }


                            var valuesWithPermissions = securityPropValPermsForGivenPropertyAndVersion.ValueToPermissionMap;
                            var mode = securityPropValPermsForGivenPropertyAndVersion.Mode;

                            if (mode == SecurityPropertyMode.ForAllInstances)
                            {
                                /*Simple: gelijk aan perInstanceForeignKey, maar we kijken niet naar de FK*/
                                if (valuesWithPermissions.GetValueForKey(SecurityPropertyPermission.ForAllInstances).HasFlag(minimumRequiredPermission))
                                {
                                    return listObjects.ToList();
                                }

                                continue;
                            }

                            if (mode == SecurityPropertyMode.PerInstanceForeignKeyId)
                            {
                                //SECNOT4
                                //Hoofd-object: wanneer het object het veld responsible heeft moet de user zichzelf altijd kunnen toekennen
                                if (domainType.DomainObjectType.Is<IHasResponsible>() && securityPropertyName == nameof(IHasResponsible.ResponsibleId) && typeof(TList).Is<IUser>())
                                {
                                    allowedIds.Add(this.CurrentUserid);
                                }

                                foreach (var valueType in valuesWithPermissions)
                                {
                                    if (valueType.Value.HasFlag(minimumRequiredPermission))
                                    {
                                        // Keys of a per-instance leaf are foreign key ids, parsed
                                        // here as integers.
                                        allowedIds.Add(Convert.ToInt32(valueType.Key));
                                    }
                                }

                                continue;
                            }

                            if (mode == SecurityPropertyMode.DependsOnForeignObjectPermissions)
                            {
                                var listObjectCast = listObjects.ToList().Cast<IListObject>().ToList();

                                //If an IEnumerable<listObject> passed has a mix of IEnumerabe<listObject> and
                                //IEnumerable<listObject>.InheritedPermission, this will not give the
                                //correct result (will only have the results for a single entity).
                                if (!takePermissionFromList)
                                {
                                    // The candidates' own permissions are needed for the grouping
                                    // below. FillSecurity computes them and also writes the cache,
                                    // unless the caller states that the Permission fields are
                                    // already set.
                                    FillSecurity(listObjectCast);
                                }

                                foreach (var folderPerms in listObjectCast.GroupBy(l => l.Permission))
                                {
                                    var folderPermission = folderPerms.Key;

                                    if (folderPermission == EntityPermission.None) continue;

                                    var perm = EntityPermission.None;

                                    if (folderPermission.HasFlag(EntityPermission.Read))
                                    {
                                        perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Read}");
                                    }

                                    if (folderPermission.HasFlag(EntityPermission.Update))
                                    {
                                        perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Update}");
                                    }

                                    if (folderPermission.HasFlag(EntityPermission.Create))
                                    {
                                        perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Create}");
                                    }

                                    if (folderPermission.HasFlag(EntityPermission.Delete))
                                    {
                                        perm |= valuesWithPermissions.GetValueForKey($"{(int)EntityPermission.Delete}");
                                    }

                                    if (perm.HasFlag(minimumRequiredPermission))
                                    {
                                        allowedIds.AddRange(folderPerms.ToList().Select(l => l.Id));
                                    }
                                }

                                continue;
                            }

                            throw new NorrorelException(NorrorelExceptionCode.Security, $"no support yet for SecurityPropertyMode '{mode}' in PermissionSet.FilterForGivenDomainTypeSecurityProperty");
                        }
                    }
                }
            }

            return listObjects.Where(x => allowedIds.Contains(x.Id)).ToList();
        }

        /// <summary>
        /// Typed wrapper around the IDomainObject overload; a null input comes back as an empty
        /// list.
        /// </summary>
        public List<T> FilterAllowedDomainObjects<T>(IEnumerable<T> domainObjectList, EntityPermission minimumRequiredPermission)
            where T : IDomainObject
        {
            return this.FilterAllowedDomainObjects((IEnumerable<IDomainObject>)domainObjectList, minimumRequiredPermission)?.Cast<T>().ToList() ?? new List<T>();
        }

        /// <summary>
        /// Returns the objects that reach the minimum permission. The first object's type decides
        /// the ignore and private steps, subscription refusals are removed, and then each object or
        /// SecurityKey group is checked. With allowPermissionNone and a requirement below Update,
        /// refused objects stay in the result but are emptied through IPermissionNoneAllowed, so
        /// those objects must implement it.
        /// </summary>
        public List<IDomainObject> FilterAllowedDomainObjects(IEnumerable<IDomainObject> domainObjectList, EntityPermission minimumRequiredPermission, bool allowPermissionNone = false)
        {
            var list = domainObjectList?.ToList();

            if (list.IsNullOrEmpty())
            {
                // A null input is returned as null here, not as an empty list.
                return list;
            }

            var domainType = list.First().GetMappedDomainType();
            if (domainType.IgnoreDataPermission)
            {
                return list;
            }
            
            // The subscription filter regroups by model name, so after this step the list may be
            // in a different order.
            list = this.FilterNotPermittedBySubscription(list);

            if (this.HasFullDataPermission || list.Count == 0)
            {
                return list;
            }

            var sampleType = list.First().GetType();
            if (sampleType.Is<IHasIsPrivate>())
            {
                list.Cast<IHasIsPrivate>().Where(x => x.IsPrivate && x.UserId != this.CurrentUserid)
                    .Cast<IDomainObject>().ToList()
                    .ForEach(pv => list.Remove(pv));
            }

            //Used to set permission flag... not when we are actually filtering from IEnumerable
            var allowPermissionNoneInUse = allowPermissionNone && (int)minimumRequiredPermission < (int)EntityPermission.Update;
            // Keyed by id, so the list must not contain two objects with the same id; ToDictionary
            // throws on duplicates.
            var allowed = list.ToDictionary(x => x.Id, x => x);
            var listOfIdsToRemove = new List<int>();
            if (this.AllowGroupingOnSecurityKey(domainType))
            {
                //Using optimized grouping on SecurityKey property
                foreach (var grp in list.GroupBy(d => d.SecurityKey))
                {
                    // One object stands for its whole SecurityKey group, and its result is applied
                    // to every member.
                    var d = grp.First();
                    if (this.HasDataPermission(d, minimumRequiredPermission))
                    {
                        continue;
                    }

                    if (allowPermissionNoneInUse)
                    {
                        listOfIdsToRemove.AddRange(grp.Select(d => d.Id));
                    }
                    else
                    {
                        grp.ForEach(d => allowed.Remove(d.Id));
                    }
                }
            }
            else
            {
                foreach (var d in list)
                {
                    if (this.HasDataPermission(d, minimumRequiredPermission))
                    {
                        continue;
                    }

                    if (allowPermissionNoneInUse)
                    {
                        listOfIdsToRemove.Add(d.Id);
                    }
                    else
                    {
                        allowed.Remove(d.Id);
                    }
                }
            }


            // Folders must also be reachable through AccessibleFolderIds or AccessibleFolderTypes,
            // which Create filled from readable FolderId rows. A folder that already failed is
            // simply removed again.
            if (sampleType.Is<IFolder>() && !this.HasFullDataPermission)
            {
                foreach (var list1 in list)
                {
                    if (!this.AccessibleFolderIds.Contains(list1.Id.ToString()) && !this.AccessibleFolderTypes.Contains(((IFolder) list1).DomainTypeName))
                    {
                        {
                            if (allowPermissionNoneInUse)
                            {
                                listOfIdsToRemove.Add(list1.Id);
                            }
                            else
                            {
                                allowed.Remove(list1.Id);
                            }
                        }
                    }
                }
            }

            //NO PERMISSION: Convert to empty object (remove all properties, needed by web-api to return object but empty),
            foreach (var id in listOfIdsToRemove)
            {
                (allowed[id] as IPermissionNoneAllowed).ConvertToObjectWithoutPermissions(true);
            }

            // The result is read from the dictionary's values, whose enumeration order the .NET
            // contract does not specify.
            var result = allowed.Values.ToList();
            NorrorelTracker.Debug.Log(NorrorelTrackCategory.Security, $"PermissionSet.FilterAllowed of type '{sampleType.Name}' Custom : {list.Count}, Filtered: {result.Count}");

            return result;
        }

        /// <summary>
        /// Typed wrapper around the IListObject overload; a null input comes back as an empty list.
        /// </summary>
        public List<T> FilterAllowedListObjects<T>(IEnumerable<T> listObjects, EntityPermission minimumRequiredPermission)
            where T : IListObject
        {
            return this.FilterAllowedListObjects((IEnumerable<IListObject>)listObjects, minimumRequiredPermission)?.Cast<T>().ToList() ?? new List<T>();
        }

        /// <summary>
        /// List-object counterpart of FilterAllowedDomainObjects. Here the type decides whether
        /// refused objects stay as emptied placeholders: they do when the first object's type
        /// implements IPermissionNoneAllowed and the requirement is below Update.
        /// </summary>
        public List<IListObject> FilterAllowedListObjects(IEnumerable<IListObject> listObjects, EntityPermission minimumRequiredPermission)
        {
            var list = listObjects?.ToList();

            if (list.IsNullOrEmpty())
            {
                return list;
            }

            var domainType = list.First().GetMappedDomainType();
            if (domainType.IgnoreDataPermission)
            {
                return list;
            }

            list = this.FilterListObjectsNotPermittedBySubscription(list);

            if (this.HasFullDataPermission || list.Count == 0)
            {
                return list;
            }

            var sampleType = list.First().GetType();
            if (typeof(IHasIsPrivate).IsAssignableFrom(sampleType))
            {
                list.Cast<IHasIsPrivate>().Where(x => x.IsPrivate && x.UserId != this.CurrentUserid)
                    .Cast<IListObject>().ToList()
                    .ForEach(pv => list.Remove(pv));
            }

            var allowPermissionNone = sampleType.Is<IPermissionNoneAllowed>() && (int)minimumRequiredPermission < (int)EntityPermission.Update;
            var allowed = list.ToDictionary(x => x.Id, x => x);
            var listOfIdsToRemove = new List<int>();

            if (this.AllowGroupingOnSecurityKey(domainType))
            {
                //Using optimized grouping on SecurityKey property
                foreach (var grp in list.GroupBy(d => d.SecurityKey))
                {
                    var d = grp.First();
                    if (this.HasDataPermission(d, minimumRequiredPermission))
                    {
                        continue;
                    }

                    if (allowPermissionNone)
                    {
                        listOfIdsToRemove.AddRange(grp.Select(d => d.Id));
                    }
                    else
                    {
                        grp.ForEach(d => allowed.Remove(d.Id));
                    }
                }
            }
            else
            {
                foreach (var d in list)
                {
                    if (this.HasDataPermission(d, minimumRequiredPermission))
                    {
                        continue;
                    }

                    if (allowPermissionNone)
                    {
                        listOfIdsToRemove.Add(d.Id);
                    }
                    else
                    {
                        allowed.Remove(d.Id);
                    }
                }
            }

            if (sampleType.Is<IFolder>() && !this.HasFullDataPermission)
            {
                foreach (var list1 in list)
                {
                    if (!this.AccessibleFolderIds.Contains(list1.Id.ToString()) && !this.AccessibleFolderTypes.Contains(((IFolder) list1).DomainTypeName))
                    {
                        {
                            if (allowPermissionNone)
                            {
                                listOfIdsToRemove.Add(list1.Id);
                            }
                            else
                            {
                                allowed.Remove(list1.Id);
                            }
                        }
                    }
                }
            }

            //NO PERMISSION: Convert to empty object (remove all properties, needed by web-api to return object but empty),
            foreach (var id in listOfIdsToRemove)
            {
                (allowed[id] as IPermissionNoneAllowed).ConvertToObjectWithoutPermissions(true);
            }

            var result = allowed.Values.ToList();
            NorrorelTracker.Debug.Log(NorrorelTrackCategory.Security, $"PermissionSet.FilterAllowed of type '{sampleType.Name}' Custom : {list.Count}, Filtered: {result.Count}");

            return result;
        }

        /// <summary>
        /// Navigation is allowed by full function permission or by the navigate permission defined
        /// for the type. A type without such a permission needs full function permission.
        /// </summary>
        public bool HasNavigatePermission(NorrorelDomainType domainType, bool throwExceptionIfNoPermission = false)
        {
            Ensure.NotNull(domainType, "DomainType != null");

            var hasAccess = this.HasFullFunctionPermission;
            var requiredPermission = NorrorelFunctionPermission.GetNavigatePermission(domainType);
            if (requiredPermission != null && FunctionPermissions.Contains(requiredPermission.Name))
            {
                hasAccess = true;
            }

            if (!hasAccess & throwExceptionIfNoPermission) throw new NorrorelException(NorrorelExceptionCode.Security, "No access rights 'Navigate' for domaintype:" + domainType.Name + " ");

            return hasAccess;
        }

        /// <summary>
        /// A category is open when full function permission is held, or when a navigation
        /// permission of a type in that category is held. The second answer is cached per category
        /// name for the life of this set.
        /// </summary>
        public bool HasDomainCategoryAccess(string domainCategory, bool throwExceptionIfNoPermission = false)
        {
            Ensure.NotNull(domainCategory, "domainCategory != null");

            var hasAccess = this.HasFullFunctionPermission;

            if (hasAccess)
            {
                return true;
            }

            if (!_domainCategoryAccess.ContainsKey(domainCategory))
            {
                //Navigate permission ? : call cacheDomainCategory
                this.CacheDomainCategory(domainCategory);
            }

            hasAccess = _domainCategoryAccess[domainCategory];
            if (!hasAccess & throwExceptionIfNoPermission) throw new NorrorelException(NorrorelExceptionCode.Security, "No access rights for domainCategory:" + domainCategory + " ");

            return hasAccess;
        }

        /// <summary>
        /// Only navigation permissions count. The first match ends the search, and a false answer
        /// is cached as well.
        /// </summary>
        private void CacheDomainCategory(string categoryName)
        {
            var hasAccess = false;

            //Navigate permission ? - We only accesss navigate permission for now ?
            foreach (var permission in NorrorelFunctionPermission.GetAllPermissionForCategory(FunctionPermissionCategory.Navigation))
            {
                if (permission.PermissionCategory == FunctionPermissionCategory.Navigation && permission.DomainType.Category.Name == categoryName && FunctionPermissions.Contains(permission.Name))
                {
                    hasAccess = true;
                    break;
                }
            }

            _domainCategoryAccess[categoryName] = hasAccess;
        }

        /// <summary>
        /// Combines the function permission an API function needs on the object's type with a data
        /// check when that permission depends on one. New objects have no stored values yet, so
        /// they get the type-level check; saved ones get HasDataPermission. For
        /// ExplicitGrantedInSecurityRole, the function must also be granted by name or through full
        /// function permission. A null object returns false unless an exception was requested.
        /// </summary>
        public bool HasApiFunctionPermission(IDomainObject domainObject, NorrorelApiFunction function, bool throwExceptionIfNoPermission = false)
        {
            if (domainObject == null && !throwExceptionIfNoPermission)
            {
                return false;
            }

            var domainType = NorrorelDomainType.GetByType(domainObject.GetType());

            var requiredAuthorization = NorrorelFunctionPermission.GetFunctionPermission(domainType, function);


            bool hasPermissionOnEntity = true;
            if (requiredAuthorization.DependsOnEntityPermission != EntityPermission.None)
            {
                if (domainObject.IsNew)
                {
                    hasPermissionOnEntity = this.HasPermissionForGivenDomainType(domainObject.GetMappedDomainType(), requiredAuthorization.DependsOnEntityPermission, throwExceptionIfNoPermission);
                }
                else
                {
                    hasPermissionOnEntity = this.HasDataPermission(domainObject, requiredAuthorization.DependsOnEntityPermission, throwExceptionIfNoPermission);
                }

            }

            // For modes other than ExplicitGrantedInSecurityRole, the entity check alone decides.
            var hasAccess = hasPermissionOnEntity;
            if (requiredAuthorization.Mode == ApiFunctionPermissionMode.ExplicitGrantedInSecurityRole)
            {
                hasAccess = this.HasFullFunctionPermission || FunctionPermissions.Contains(requiredAuthorization.Name);
            }


            var hasPermission = hasAccess && hasPermissionOnEntity;
            if (!hasPermission & throwExceptionIfNoPermission) throw new NorrorelException(NorrorelExceptionCode.Security, $"No access rights '{function.Name}' for domainObjectType:{domainType.Name} ");

            // Refusals are logged to the security debug track.
            if (!hasPermission)
            {
                NorrorelTracker.Debug.Log(NorrorelTrackCategory.Security, $"PermissionSet.HasFunctionPermission : DomainObject:'{domainObject.GetType().Name}:{domainObject.Id}', ApiFunction:'{function.Name}', Result:{hasPermission}");
            }

            return hasPermission;
        }

        /// <summary>
        /// List-object variant. List objects always exist, so they are checked with
        /// HasDataPermission, never at type level.
        /// </summary>
        public bool HasApiFunctionPermission(IListObject listObject, NorrorelApiFunction function, bool throwExceptionIfNoPermission = false)
        {
            if (listObject == null && !throwExceptionIfNoPermission)
            {
                return false;
            }

            var domainType = NorrorelDomainType.GetByType(listObject.GetType());

            var requiredAuthorization = NorrorelFunctionPermission.GetFunctionPermission(domainType, function);


            bool hasPermissionOnEntity = true;
            if (requiredAuthorization.DependsOnEntityPermission != EntityPermission.None)
            {
                hasPermissionOnEntity = this.HasDataPermission(listObject, requiredAuthorization.DependsOnEntityPermission, throwExceptionIfNoPermission);

            }

            var hasAccess = hasPermissionOnEntity;
            if (requiredAuthorization.Mode == ApiFunctionPermissionMode.ExplicitGrantedInSecurityRole)
            {
                hasAccess = this.HasFullFunctionPermission || FunctionPermissions.Contains(requiredAuthorization.Name);
            }


            var hasPermission = hasAccess && hasPermissionOnEntity;
            if (!hasPermission & throwExceptionIfNoPermission) throw new NorrorelException(NorrorelExceptionCode.Security, $"No access rights '{function.Name}' for listObjectType:{domainType.Name} ");

            if (!hasPermission)
            {
                NorrorelTracker.Debug.Log(NorrorelTrackCategory.Security, $"PermissionSet.HasFunctionPermission : ListObject:'{listObject.GetType().Name}:{listObject.Id}', ApiFunction:'{function.Name}', Result:{hasPermission}");
            }

            return hasPermission;
        }

        /// <summary>
        /// Checks only the function name or full function permission; a null function gives false.
        /// </summary>
        public bool HasApiFunctionPermission(NorrorelApiFunction function, bool throwExceptionIfNoPermission = false)
        {
            //Without domainObject: only IDontCare, Navigate and Masterpermission are concerned.
            var hasAccess = function is not null && (this.FunctionPermissions.Contains(function.Name) || this.HasFullFunctionPermission);

            if (!hasAccess & throwExceptionIfNoPermission) throw new NorrorelException(NorrorelExceptionCode.Security, "No access rights '" + function.Name + "' (no domainObject) ");

            return hasAccess;
        }

        /// <summary>
        /// A function permission is held when granted by name or by full function permission, and
        /// not removed for a missing feature.
        /// </summary>
        public bool HasFunctionPermission(NorrorelFunctionPermission functionPermission, bool throwExceptionIfNoPermission = false)
        {
            var hasAccess = functionPermission is not null && (this.FunctionPermissions.Contains(functionPermission.Name) || this.HasFullFunctionPermission)
                            && !_permissionsRemovedForMissingFeature.Contains(functionPermission.Name);

            // A permission that requires another one needs that one too. It must be held by name
            // when the required permission has the default category or when full function
            // permission is absent; otherwise full function permission covers it. Example: without
            // full function permission, holding A, which requires B, but not B gives false.
            if (hasAccess && functionPermission.RequiresFunctionPermissionName.IsNotNullOrEmpty())
            {
                var requiredPermission = NorrorelFunctionPermission.GetByName(functionPermission.RequiresFunctionPermissionName);
                if ((requiredPermission.PermissionCategory == default(FunctionPermissionCategory) || !this.HasFullFunctionPermission))
                {
                    hasAccess = this.FunctionPermissions.Contains(requiredPermission.Name);
                }
            }
            
            if (!hasAccess && throwExceptionIfNoPermission)
            {
                throw new NorrorelException(NorrorelExceptionCode.Security, "No permission for '" + functionPermission.TranslateToken.TokenTranslatedValue + "'");
            }

            return hasAccess;
        }

        /// <summary>
        /// Function permissions dropped by RemoveAllPermissionsForGivenFeature; kept apart so that
        /// full function permission does not grant them again. Not serialized.
        /// </summary>
        private readonly HashSet<string> _permissionsRemovedForMissingFeature = new HashSet<string>();

        /// <summary>
        /// Removes every function permission whose RequiredFeature names the given feature (its
        /// SecurityLevel), for a client that learns the licence lacks that feature.
        /// </summary>
        public void RemoveAllPermissionsForGivenFeature(string securityLevel)
        {
            // The match is on FeatureNames, so a permission tied to several features is removed
            // when any one of them is passed. The names are also recorded, so
            // HasFunctionPermission keeps refusing them.
            foreach (var permission in NorrorelFunctionPermission.GetAll().Where(x => x.FeatureNames?.Contains(securityLevel) == true))
            {
                FunctionPermissions.Remove(permission.Name);
                _permissionsRemovedForMissingFeature.Add(permission.Name);
            }
        }

        public bool HasFeature(NorrorelFeature feature, bool throwExceptionIfNoPermission = false)
        {
            return HasFeature(feature.Name, throwExceptionIfNoPermission);
        }

        /// <summary>
        /// Feature names come from Create; a set built without roles has none.
        /// </summary>
        public bool HasFeature(string featureName, bool throwExceptionIfNoPermission = false)
        {
            var hasAccess = this.Features.Contains(featureName);

            if (!hasAccess & throwExceptionIfNoPermission) throw new NorrorelException(NorrorelExceptionCode.Security, "You are currently working with a license which does not support feature '" + featureName + "'. \nPlease contact your system administrator for help.");

            return hasAccess;
        }

        /// <summary>
        /// Objects not bound to a subscription model, or bound to a null model name, pass. Others
        /// need their model name in ModelsPermittedBySubscription.
        /// </summary>
        public bool IsPermittedBySubscription(IHasId domainOrListObject)
        {
            if(domainOrListObject is not IHasModelThatNeedsValidSubscription withModel || withModel.ModelName is null)
            {
                return true;
            }

            return this.ModelsPermittedBySubscription.Contains(withModel.ModelName);
        }

        /// <summary>
        /// Only the first object's type decides whether the per-object check runs; a null or empty
        /// sequence passes.
        /// </summary>
        public bool AllObjectsPermittedBySubscription(IEnumerable<IHasId> domainOrListObjects)
        {
            if(domainOrListObjects.IsNullOrEmpty())
            {
                return true;
            }

            var sampleType = domainOrListObjects.First().GetType();

            return !typeof(IHasModelThatNeedsValidSubscription).IsAssignableFrom(sampleType) || domainOrListObjects.All(this.IsPermittedBySubscription);
        }

        /// <summary>
        /// Calling this will allow skipping to filter over objects which are not relevant.
        /// Code must still work if this returns false, so this has no security value.
        /// </summary>
        /// <param name="domainType"></param>
        /// <returns></returns>
        public bool IsRestrictedBySubscription(NorrorelDomainType domainType)
        {
            //Model-object-restriction will be applied on all objects of this type. We use a rough check here: so this type has no permanent restriction
            if(typeof(IHasModelThatNeedsValidSubscription).IsAssignableFrom(domainType.DomainObjectType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps objects whose model is unset or permitted. Grouping reorders the list, because
        /// LINQ GroupBy yields groups in order of first occurrence. Example: [A1 in m1, B1 in m2,
        /// A2 in m1] with both models permitted comes back as [A1, A2, B1]; with only m1 permitted
        /// it is [A1, A2].
        /// </summary>
        public List<IDomainObject> FilterNotPermittedBySubscription(List<IDomainObject> domainObjects)
        {
            if(domainObjects.IsNullOrEmpty())
            {
                return domainObjects;
            }

            var sampleType = domainObjects.First().GetType();

            if(typeof(IHasModelThatNeedsValidSubscription).IsAssignableFrom(sampleType))
            {
                var groups = domainObjects.Cast<IHasModelThatNeedsValidSubscription>().GroupBy(d => d.ModelName);

                var filteredHasModelObjects = new List<IDomainObject>();

                foreach(var grp in groups)
                {
                    // One member stands for its whole group, since all members share the model
                    // name.
                    var sample = grp.First();

                    if(sample.ModelName == null || ModelsPermittedBySubscription.Contains(sample.ModelName))
                    {
                        filteredHasModelObjects.AddRange(grp.Cast<IDomainObject>().ToList());
                    }
                }

                return filteredHasModelObjects;
            }

            return domainObjects;
        }

        /// <summary>
        /// The same grouping filter for a typed list of domain objects, with the same reordering.
        /// </summary>
        public List<T> FilterDomainObjectsNotPermittedBySubscription<T>(List<T> domainObjects) where T : IDomainObject
        {
            if (domainObjects.IsNullOrEmpty())
            {
                return domainObjects;
            }

            var sampleType = domainObjects.First().GetType();

            if (typeof(IHasModelThatNeedsValidSubscription).IsAssignableFrom(sampleType))
            {
                var groups = domainObjects.Cast<IHasModelThatNeedsValidSubscription>().GroupBy(d => d.ModelName);

                var filteredHasModelObjects = new List<T>();

                foreach (var grp in groups)
                {
                    var sample = grp.First();

                    if (sample.ModelName == null || ModelsPermittedBySubscription.Contains(sample.ModelName))
                    {
                        filteredHasModelObjects.AddRange(grp.Cast<T>().ToList());
                    }
                }

                return filteredHasModelObjects;
            }

            return domainObjects;
        }

        /// <summary>
        /// The same grouping filter for list objects, with the same reordering.
        /// </summary>
        public List<T> FilterListObjectsNotPermittedBySubscription<T>(List<T> listObjects) where T : IListObject
        {
            if (listObjects.IsNullOrEmpty())
            {
                return listObjects;
            }

            var sampleType = listObjects.First().GetType();

            if (typeof(IHasModelThatNeedsValidSubscription).IsAssignableFrom(sampleType))
            {
                var groups = listObjects.Cast<IHasModelThatNeedsValidSubscription>().GroupBy(d => d.ModelName);

                var filteredHasModelObjects = new List<T>();

                foreach (var grp in groups)
                {
                    var sample = grp.First();

                    if (sample.ModelName == null || ModelsPermittedBySubscription.Contains(sample.ModelName))
                    {
                        filteredHasModelObjects.AddRange(grp.Cast<T>().ToList());
                    }
                }

                return filteredHasModelObjects;
            }

            return listObjects;
        }

        /// <summary>
        /// Navigation needs the features that guard Update access on the type.
        /// </summary>
        public bool HasNavigateFeature(NorrorelDomainType domainType, bool throwExceptionIfNoPermission = false)
        {
            return HasAccessCrudOrAccessFeature(domainType, EntityPermission.Update, throwExceptionIfNoPermission);
        }

        /// <summary>
        /// Without a level the whole CRUD access is asked for, as the select controls do before
        /// they show the hierarchical navigation.
        /// </summary>
        public bool HasAccessCrudOrAccessFeature(NorrorelDomainType domainType)
        {
            return HasAccessCrudOrAccessFeature(domainType, EntityPermission.Full);
        }

        /// <summary>
        /// domainType.Features maps a feature name to a permission. Each feature whose permission
        /// lacks the requested one must be held by the user. Example: with Features { X: Read },
        /// asking Update requires X and asking Read does not. A type without a feature map passes.
        /// </summary>
        public bool HasAccessCrudOrAccessFeature(NorrorelDomainType domainType, EntityPermission permission, bool throwExceptionIfNoPermission = false)
        {
            if (domainType.Features == null) return true;
            foreach (var feature in domainType.Features)
            {
                if (!feature.Value.HasFlag(permission))
                {
                    if (!this.HasFeature(feature.Key, throwExceptionIfNoPermission))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Computes each list object's permission and stores it both in the object's Permission
        /// field and, for saved ids, in the cache, overwriting earlier cached values. The run is
        /// timed under the security track. Null or empty input does nothing.
        /// </summary>
        public void FillSecurity(IEnumerable<IListObject> listObjects)
        {
            if (listObjects.IsNullOrEmpty())
            {
                return;
            }

            var list = listObjects.ToList();
            var sampleType = list.First().GetType();

            using (new StopWatchTimer($"Fill the EntityPermission of list of {list.Count} items ('{sampleType.Name}')", NorrorelTrackCategory.Security))
            {
                foreach (var entry in list)
                {
                    // worksOnListObjects is true, so property values are read through the
                    // list-object property infos.
                    entry.Permission = this.GetDataPermission(entry, entry.GetMappedDomainType(), true, null);
                    if (entry.Id > 0)
                    {
                        this._dataPermissionCache[entry.GetTypedId()] = entry.Permission;
                    }
                }
            }
        }

        /// <summary>
        /// In general, the list must be grouped on SecurityKey to get optimal sql performance.
        /// When we are using shared permissions or are filtering domain types having a security property having EntityId as Mode, the optimization cannot be used.
        /// In those cases, we return false.
        /// </summary>
        private bool AllowGroupingOnSecurityKey(NorrorelDomainType domainType)
        {
            var domainObjectType = domainType.DomainObjectType;

            // Active sharing for this type can give objects with the same SecurityKey different
            // permissions, so grouping is refused.
            if (domainObjectType.Is<IShareable>())
            {
                if (this.SharedEntities?.SharedPermissionsActiveForDomainType(domainType) == true)
                {
                    return false;
                }
            }

            if (domainType.PossibleDataPermissionModes.HasFlag(SecurityDataPermissionMode.EntityId))
            {
                // If any role resolves this type to a mode including EntityId, through its
                // override or else the type's default, permissions differ per id and grouping is
                // refused.
                if (this.NonDefaultDomainTypePermissionModesByRoleId.Any(r => (r.Value[domainType.Name] is {Value: {} defaultMode} ? defaultMode : domainType.DefaultDataPermissionMode).HasFlag(SecurityDataPermissionMode.EntityId)))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
