/*
 * Groups several user selections into one removal request. UserArgs starts as an empty list, so
 * callers can append to it without a null check.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.ApprovalRoles
{
    public class ApprovalRoleRemoveUsersArg : CustomFunctionArgument
    {
        public List<ApprovalRoleUsersArg> UserArgs { get; set; } = new List<ApprovalRoleUsersArg>();
    }
}
