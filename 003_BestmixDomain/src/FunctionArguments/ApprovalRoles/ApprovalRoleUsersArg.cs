/*
 * Pairs a list of user ids with one site id and one animal type id. ApprovalRoleRemoveUsersArg
 * holds a list of these.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.ApprovalRoles
{
    public class ApprovalRoleUsersArg : CustomFunctionArgument
    {
        public List<int> UserIds { get; set; }
        public int SiteId { get; set; }
        public int AnimalTypeId { get; set; }
    }
}
