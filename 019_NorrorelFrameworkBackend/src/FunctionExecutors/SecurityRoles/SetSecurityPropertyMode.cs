/*
 * Switches the mode of one security property on a role, identified by domain type, stored version
 * name and field name from a JSON DTO. Old entries for that property are removed and the mode is
 * set. The helper then re-adds missing entries for the domain type at the old position, and the
 * matching entries are given the DTO's default permission.
 */
using Norrorel.Framework.Backend;
using Norrorel.Framework.Core;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjects.Common;
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.NorrorelEnums;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.FunctionExecutors.SecurityRoles
{
    [ExecutesFunction(nameof(SetSecurityPropertyMode))]
    public class SetSecurityPropertyMode : FunctionExecutor<ISecurityRole>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var dto = args.Json.FromJson<SetSecurityPropertyModeDto>();

            var permissionsToRemove = Entity.SecurityPropertyPermissions
                .Where(x => x.DomainTypeName            == dto.DomainTypeName    &&
                            x.PermissionVersionName     == dto.StoredVersionName &&
                            x.SecurityPropertyFieldName == dto.FieldName)
                .ToList();

            // This is taken before the removal so regenerated entries land where the old ones
            // began, or at 0 when none existed.
            var index = permissionsToRemove.Any() ? Entity.SecurityPropertyPermissions.IndexOf(permissionsToRemove.FirstOrDefault()) : 0;

            Entity.SecurityPropertyPermissions.RemoveRange(permissionsToRemove);
            var domainType = NorrorelDomainType.GetByName(dto.DomainTypeName);
            Entity.SetSecurityPropertyMode(domainType, dto.StoredVersionName, dto.FieldName, dto.Mode);

            var helper = new SecurityRoleHelper(ListObjectServerCache);

            await helper.AddMissingSecurityPropertyPermissionForDomainType(Entity, index, domainType, NorrorelSecurityRolePermissionOption.NoRights, true);

            // This runs after the helper so the default also reaches entries it just created,
            // replacing the NoRights option they were added with.
            Entity
                .SecurityPropertyPermissions
                .Where(x => x.DomainTypeName            == dto.DomainTypeName &&
                            x.PermissionVersionName     == dto.StoredVersionName     &&
                            x.SecurityPropertyFieldName == dto.FieldName)
                .ForEach(p => p.Permission = dto.DefaultPermission);


            return FunctionResponse.Ok();
        }
    }
}
