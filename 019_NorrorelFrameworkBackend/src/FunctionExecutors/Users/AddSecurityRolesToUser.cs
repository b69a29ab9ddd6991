using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Backend.FunctionExecutors;
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Backend.FunctionExecutors.Users
{
    [ExecutesFunction("AddSecurityRolesToUser", false)]
    
    public class AddSecurityRolesToUser : FunctionExecutor<IUserWithSecurityRoles>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			// A null args.IntList throws here, before the empty check on the next line runs.
			var roleIds = args.IntList.Select(x => x.Value).ToList();
			RequireCondition(!roleIds.IsNullOrEmpty(), "No role(s) given");
						
			var roleRepo = GetRepository(DomainType);
			// Every role is loaded with all fields so the permission check below can inspect the
			// whole role. Ids that match no role simply drop out of the dictionary.
			var newRoles = (await roleRepo.GetByIds(roleIds, EntityFieldMode.AllFields)).ToDictionary(x => x.Id, x => x);
			
			// Permision check for all added roles to make sure a user can't assign roles with more permissions than the user has.
			RequireCondition(newRoles.Values.All(x => Permissions.HasDataPermission(x, EntityPermission.Update)), "No permission to assign one or more of the given roles");

			// The set also absorbs duplicate ids within roleIds, so each role is added at most
			// once.
			var existingIds = new HashSet<int>(Entity.BelongsToSecurityRoleIds);
			// This loop iterates the requested ids, not the loaded roles. An id that matched no
			// role is skipped, because the check above only covered roles that were found.
			foreach (var id in roleIds)
			{
				// Should not exist for user, but just to be safe
				if (existingIds.Contains(id) || !newRoles.ContainsKey(id))
					continue;

				existingIds.Add(id);
				Entity.AddSecurityRole(id);
			}
			
			return FunctionResponse.Ok();
		}
	}
}
