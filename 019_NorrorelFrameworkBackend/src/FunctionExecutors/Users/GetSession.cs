/*
 * Returns the current server session, but only when the requested username matches the logged-in
 * username after both are normalized with NormalizeUserName. Otherwise RequireCondition throws.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Backend.FunctionExecutors;
using System.Threading.Tasks;

namespace Norrorel.Framework.Backend.FunctionExecutors.Users
{
    [ExecutesFunction("GetSession", false)]
    public class GetSession : FunctionExecutor<IUser>
    {
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			var username = args.String;
			RequireCondition(username.NormalizeUserName() == ServerContext.Session.LoggedInAsUsername.NormalizeUserName(), "GetSession only valid for current loggedin user");
			// Awaits an already completed task, so the method finishes synchronously.
			await Task.FromResult(true);
			return FunctionResponse.Ok(ServerContext.Session);
		}
	}
}
