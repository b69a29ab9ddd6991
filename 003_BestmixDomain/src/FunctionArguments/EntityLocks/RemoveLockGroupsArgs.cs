/*
 * Lists the ids of the entity lock groups to remove. The list is set once and stored by reference.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.EntityLocks
{
    public class RemoveLockGroupsArgs : CustomFunctionArgument
    {
        public List<int> EntityLockGroupIds { get; }

        public RemoveLockGroupsArgs(List<int> entityLockGroupIds)
        {
            EntityLockGroupIds = entityLockGroupIds;
        }
    }
}
