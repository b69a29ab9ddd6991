/*
 * Returns the entity lock groups found to conflict with a lock request. The list is set once by
 * the constructor.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.EntityLocks
{
    public class GetConflictingEntityLockGroupsResult : CustomFunctionArgument
    {
        public GetConflictingEntityLockGroupsResult(List<EntityLockGroup> conflictingLockGroups)
        {
            ConflictingLockGroups = conflictingLockGroups;
        }

        public List<EntityLockGroup> ConflictingLockGroups { get; }
    }
}
