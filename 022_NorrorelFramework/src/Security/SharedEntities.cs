using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Newtonsoft.Json;

namespace Norrorel.Framework.Security
{
    /// <summary>
    /// The term 'Shared Entities' is a unified term used for both entities that have the IsSharedByAdminRole flag on the DomainType
    /// and user defined DomainTypes that have a 'Shared By Data' type DomainPropertyDefinition are linked to a DomainType that have HasDataSharing set to true.
    /// In the case of domain types with IsSharedByAdminRole, a shared value of 1 is inserted into a 'Shared By' user field that matches the domain types name.
    /// For user defined DomainTypes, a custom DomainObject is chosen to be the 'SharedEntity'.
    /// This id is then used like the shared value of 1 for domain types with IsSharedByAdminRole.
    /// A cached data structure for quick access to a SharedEntity's user's permissions.
    /// </summary>
    public class SharedEntities
    {
        /// <summary>
        /// Keyed by domain type name, then shared entity id, then user id. JsonProperty lets the
        /// private fields round-trip through serialization.
        /// </summary>
        [JsonProperty]
        private readonly Dictionary<
            string,
            Dictionary<int, Dictionary<int, EntityPermission>>
        > _dictionary;

        [JsonProperty]
        private readonly Dictionary<string, HashSet<int>> _entitiesSharedByAdminRole;

        public SharedEntities()
        {
            _dictionary = [];
            _entitiesSharedByAdminRole = [];
        }

        public void AddEntityPermissionsToDomainType(
            string domainTypeName,
            int sharedEntityId,
            List<PermissionSet.UserEntityPermission> userEntityPermissions
        )
        {
            // An empty permission list is rejected rather than creating an empty entry, which
            // would make SharedPermissionsActiveForDomainType report true with no users.
            if (domainTypeName.IsNullOrEmpty() || userEntityPermissions.IsNullOrEmpty())
            {
                throw new ArgumentException();
            }

            var dictUserPermission = _dictionary
                .GetOrAddValueForKey(
                    domainTypeName,
                    () => new Dictionary<int, Dictionary<int, EntityPermission>>()
                )
                .GetOrAddValueForKey(
                    sharedEntityId,
                    () => new Dictionary<int, EntityPermission>()
                );
            foreach (var userEntityPermission in userEntityPermissions)
            {
                // Repeated user ids are OR-ed together, so adding permissions never removes a
                // right already held; Read then Update yields Read | Update.
                var permission = !dictUserPermission.ContainsKey(userEntityPermission.UserId)
                    ? userEntityPermission.EntityPermission
                    : (dictUserPermission[userEntityPermission.UserId] |=
                        userEntityPermission.EntityPermission);
                dictUserPermission[userEntityPermission.UserId] = permission;
            }
        }

        public EntityPermission GetEntityPermission(string domainTypeName, int sharedEntityId)
        {
            // Combines the permissions of every user on the entity, not one user's. A missing type
            // or entity gives None. The inner dictionary is never empty, because the add rejects
            // empty lists, so Aggregate does not throw here.
            return _dictionary
                .GetValueForKey(domainTypeName)
                ?.GetValueForKey(sharedEntityId)
                ?.Values?.Aggregate((p1, p2) => p1 | p2)
                ?? default;
        }

        /// <summary>
        /// When evaluating the top nav, we want to exclude only the entities the user can't see, rather than all shared entities.
        /// </summary>
        public bool SharedPermissionsActiveForDomainType(NorrorelDomainType domainType)
        {
            // True as soon as any entity of the type has permissions added, whatever their value.
            return _dictionary.ContainsKey(domainType.Name);
        }
    }
}
