/*
 * Sets one permission value on a set of a role's security property entries, picked by domain key,
 * and keeps folder hierarchies consistent. For folder entries in per-instance foreign key mode,
 * setting None also clears the entries of the children the repository returns. Any other value
 * raises the parents' entries to at least Read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Blobs.Common;


namespace Norrorel.Framework.Backend.FunctionExecutors.SecurityRoles
{
    [ExecutesFunction(nameof(SetSecurityPropertyPermission))]
    public class SetSecurityPropertyPermission : FunctionExecutor<ISecurityRole>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // args.Int must have a value, because casting a null nullable int to the enum throws.
            EntityPermission permission = (EntityPermission)args.Int;

            foreach (var blobid in args.StringList)
            {
                // Single throws unless exactly one entry has this domain key, so an unknown or
                // duplicated key aborts the loop midway, with earlier entries already changed.
                var secPropPerm = Entity.SecurityPropertyPermissions.Single(x => x.DomainKey == blobid);

                secPropPerm.Permission = permission;

                // The cascade applies only to folder-typed properties in PerInstanceForeignKeyId
                // mode, whose value is used as the folder id for the hierarchy lookups.
                if (secPropPerm.SecurityPropertyDomainType?.DomainObjectType?.Is<IFolder>() == true  &&
                    secPropPerm.Mode == SecurityPropertyMode.PerInstanceForeignKeyId)
                {
                    if (permission == EntityPermission.None)
                    {
                        await SetChildPermissionToNone(Entity, secPropPerm);
                    }
                    else
                    {
                        await SetParentPermissionsToMinimumRead(Entity, secPropPerm);
                    }
                }
            }

            return FunctionResponse.Ok();
        }

        async Task SetParentPermissionsToMinimumRead(ISecurityRole role, SecurityPropertyPermission secPropPerm)
        {
            //Setting all parents Permission to at least Read
            var repo = GetRepository(secPropPerm.SecurityPropertyDomainType) as IHierarchicalRepository;
            var parents = await repo.GetParents(secPropPerm.SecurityPropertyValueAsInt);
            var filtered = role.SecurityPropertyPermissions.Where(x => x.SecurityPropertyFieldName == secPropPerm.SecurityPropertyFieldName &&
                                                                       x.DomainTypeName            == secPropPerm.DomainTypeName).ToList();

            foreach (var parent in parents)
            {
                // The |= adds Read and keeps any bits already set, so a parent with Write ends
                // with Write and Read. Each parent needs exactly one matching entry, or Single
                // throws.
                filtered.Single(x => x.SecurityPropertyValueAsInt == parent.HierarchicalId).Permission |= EntityPermission.Read;
            }
        }

        async Task SetChildPermissionToNone(ISecurityRole role, SecurityPropertyPermission secPropPerm)
        {
            //Setting all children Permission to None
            var repo = GetRepository(secPropPerm.SecurityPropertyDomainType) as IHierarchicalRepository;
            var children = await repo.GetChildren(secPropPerm.SecurityPropertyValueAsInt);
            var filtered = role.SecurityPropertyPermissions.Where(x => x.SecurityPropertyFieldName == secPropPerm.SecurityPropertyFieldName &&
                                                                       x.DomainTypeName            == secPropPerm.DomainTypeName).ToList();

            foreach (var child in children)
            {
                // Children are overwritten with None outright, unlike parents, which only gain
                // Read.
                filtered.Single(x => x.SecurityPropertyValueAsInt == child.HierarchicalId).Permission = EntityPermission.None;
            }
        }
    }
}
