/*
 * Removes the role ids in the argument's non-nullable int list from the user held in Entity. A
 * null or empty list is rejected by RequireCondition before anything changes.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Backend.FunctionExecutors;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Backend.FunctionExecutors.Users
{
    [ExecutesFunction("RemoveSecurityRolesFromUser", false)]    
	public class RemoveSecurityRolesFromUser : FunctionExecutor<IUserWithSecurityRoles>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			var roleIds = args.IntListNonNullable;
			RequireCondition(!roleIds.IsNullOrEmpty(), "Roles to remove should not be empty");

			// Each id, duplicates included, is passed straight to RemoveSecurityRole without
			// loading the roles.
			foreach (var id in roleIds)
				Entity.RemoveSecurityRole(id);
			
			await Task.FromResult(true);
			return FunctionResponse.Ok();
		}

		
	}
}
