/*
 * Adds missing permissions to the security role held in Entity. It reads a permission option by
 * enum name plus a required boolean, then lets SecurityRoleHelper add the missing function
 * permissions and, asynchronously, the missing security property permissions.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Backend.FunctionExecutors;

namespace Norrorel.Framework.Backend.FunctionExecutors.SecurityRoles
{
    [ExecutesFunction("AddMissingPermissions", false)]

	public class AddMissingPermissions : FunctionExecutor<ISecurityRole>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			SecurityRoleHelper helper = new SecurityRoleHelper(ListObjectServerCache);

			var option = NorrorelSecurityRolePermissionOption.GetByName(args.EnumName);
			// Bool must be present before .Value is read; it supplies the default for dependent
			// foreign-object permissions.
			RequireCondition(args.Bool.HasValue, null);
			var applyDependsOnForeignObjectPermissionsDefault = args.Bool.Value;
			RequireCondition(option != null, "requested permission option must be passed as NorrorelSecurityRolePermissionOption!");

			helper.AddMissingFunctionPermissions(Entity);
			await helper.AddMissingSecurityPropertyPermissions(Entity, option, applyDependsOnForeignObjectPermissionsDefault);


			return FunctionResponse.Ok();
		}
	}
}
