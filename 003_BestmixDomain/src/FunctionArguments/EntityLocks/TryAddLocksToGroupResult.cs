/*
 * Describes the outcome of adding locks to a group. Because the constructor is private, callers
 * build results through three factory methods: locked, blocked by conflicting lock groups, or
 * blocked because entities have changed.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.EntityLocks
{
    public class TryAddLocksToGroupResult : CustomFunctionArgument
    {
        /// <summary>
        /// Private, so code outside the class has to use one of the factory methods below.
        /// </summary>
        private TryAddLocksToGroupResult()
        {
            
        }

        public static TryAddLocksToGroupResult CreateEntitiesLocked()
        {
            // In the success case ConflictingLockGroups and ChangedEntities are both left null.
            return new TryAddLocksToGroupResult
            {
                EntitiesLocked = true
            };
        }

        public static TryAddLocksToGroupResult CreateEntitiesNotLockedLockedBecauseOfConflict(List<EntityLockGroup> conflictingLockGroups)
        {
            // ChangedEntities stays null here. Readers can tell the two failure kinds apart by
            // which list is set.
            return new TryAddLocksToGroupResult
            {
                EntitiesLocked = false,
                ConflictingLockGroups = conflictingLockGroups,
            };
        }

        public static TryAddLocksToGroupResult CreateEntitiesNotLockedLockedBecauseOfEntityChange(List<NorrorelTypedId> changedEntities)
        {
            // ConflictingLockGroups stays null here. Only the changed entities are reported.
            return new TryAddLocksToGroupResult
            {
                EntitiesLocked = false,
                ChangedEntities = changedEntities
            };
        }

        /// <summary>
        /// Public setters let these values be changed after a factory call, so the pairings above
        /// hold only for results left as created.
        /// </summary>
        public bool EntitiesLocked { get; set; }

        public List<EntityLockGroup> ConflictingLockGroups { get; set; }

        public List<NorrorelTypedId> ChangedEntities { get; set; }
    }
}
