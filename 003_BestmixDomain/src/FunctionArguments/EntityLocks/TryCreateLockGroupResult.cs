/*
 * Reports the outcome of creating a lock group: whether the entities were locked, the id of the
 * acquired group, and any conflicting lock groups.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.EntityLocks
{
    public class TryCreateLockGroupResult : CustomFunctionArgument
    {
        /// <summary>
        /// All three values are stored as passed. Nothing here checks that the id or the conflict
        /// list fits the entitiesLocked flag.
        /// </summary>
        public TryCreateLockGroupResult(bool entitiesLocked, int? acquiredLockGroupId, List<EntityLockGroup> conflictingLockGroups)
        {
            EntitiesLocked = entitiesLocked;
            ConflictingLockGroups = conflictingLockGroups;
            AcquiredLockGroupId = acquiredLockGroupId;
        }

        public bool EntitiesLocked { get; }
        /// <summary>
        /// Nullable, so a result can carry no group id.
        /// </summary>
        public int? AcquiredLockGroupId { get; }
        public List<EntityLockGroup> ConflictingLockGroups { get; }
    }
}
