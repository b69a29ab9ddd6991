/*
 * Lists the typed entity ids to check against existing entity lock groups for conflicts.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.EntityLocks
{
    public class GetConflictingEntityLockGroupsArgs : CustomFunctionArgument
    {
        public List<NorrorelTypedId> EntityTypedIds { get; }

        public GetConflictingEntityLockGroupsArgs(List<NorrorelTypedId> entityTypedIds)
        {
            EntityTypedIds = entityTypedIds;
        }
    }
}
