using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Security;

public static class SecurityHelper
{
    /// <summary>
    /// Built once on first use of the class; domain types added to GetAll after that point are not
    /// picked up.
    /// </summary>
    public static HashSet<string> DomainTypesWithSystemGrantedCreateDeletePermissions { get; } =
        new(
            NorrorelDomainType.GetAll()
                .Where(dt => dt.HasSystemGrantedCreateDeletePermissions)
                .Select(dt => dt.Name)
        );

    /// <summary>
    ///     Some domain tables should not be restricted/editable by Admin users
    ///     since they are managed by the system. For these domain tables the presence of Read will determine if an Admin user
    ///     should
    ///     be able to see the DomainType within BCC (see IsValidForExternalAdmin).
    /// </summary>
    public static EntityPermission AssignSystemGrantedCreateDeletePermission(
        NorrorelDomainType domainType,
        EntityPermission entityPermission
    )
    {
        if (!DomainTypesWithSystemGrantedCreateDeletePermissions.Contains(domainType.Name))
        {
            return entityPermission;
        }

        // Any write right on a system-granted type is widened to the full set, so a user who may
        // update can also create and delete.
        if (
            entityPermission.HasFlag(EntityPermission.Update)
            || entityPermission.HasFlag(EntityPermission.Create)
            || entityPermission.HasFlag(EntityPermission.Delete)
        )
        {
            return EntityPermission.Read
                | EntityPermission.Update
                | EntityPermission.Create
                | EntityPermission.Delete;
        }

        // Read alone still grants Create for these types, since creation is handled by the system
        // rather than restricted per user.
        if (entityPermission.HasFlag(EntityPermission.Read))
        {
            return EntityPermission.Read | EntityPermission.Create;
        }

        // Reached when the permission has none of Read, Update, Create or Delete.
        return EntityPermission.None;
    }
}
