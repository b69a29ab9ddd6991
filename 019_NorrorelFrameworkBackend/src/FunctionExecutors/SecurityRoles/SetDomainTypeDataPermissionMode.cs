/*
 * Changes a security role's data permission mode for one domain type, read from a JSON argument,
 * and then rebuilds the role's permission entries for that type. Entries keyed on the EntityId
 * field are removed, the new mode is set on the role, and the helper adds back missing entries
 * with NoRights at the position the old ones held.
 */
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjects.Dtos;
using System.Threading.Tasks;
using Norrorel.Framework.Core;


namespace Norrorel.Framework.Backend.FunctionExecutors.SecurityRoles
{
    [ExecutesFunction(nameof(SetDomainTypeDataPermissionMode))]
    public class SetDomainTypeDataPermissionMode: FunctionExecutor<ISecurityRole>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var customArgs = args.Json.FromJson<SetDomainTypeDataPermissionModeArg>();

            var permissionsToRemove = Entity.SecurityPropertyPermissions
                .Where(x => x.DomainTypeName == customArgs.DomainTypeName   && 
                            x.SecurityPropertyFieldName == SecurityDataPermissionMode.EntityId.ToString())
                .ToList();

            // The index is read before RemoveRange so re-added entries keep their place. If the
            // first match sat at position 4, new entries go in at 4; with no match they go in at
            // 0.
            var index = permissionsToRemove.Any() ? Entity.SecurityPropertyPermissions.IndexOf(permissionsToRemove.FirstOrDefault()) : 0;    

            Entity.SecurityPropertyPermissions.RemoveRange(permissionsToRemove);
            Entity.SetDomainTypeDataPermissionMode(NorrorelDomainType.GetByName(customArgs.DomainTypeName), customArgs.PermissionMode);

            var helper = new SecurityRoleHelper(ListObjectServerCache);

            await helper.AddMissingSecurityPropertyPermissions(Entity, NorrorelSecurityRolePermissionOption.NoRights, applyDependsOnForeignObjectPermissionsDefault: true, index);

            return FunctionResponse.Ok();                     
        }
    }
}
