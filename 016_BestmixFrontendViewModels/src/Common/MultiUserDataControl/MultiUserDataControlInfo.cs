/*
 * Pairs an action that was blocked with the lock groups that conflicted with it; both are fixed at
 * construction and exposed read-only.
 */
using System.Collections.Generic;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;

namespace Bestmix.Frontend.ViewModels.Common.MultiUserDataControl
{
    public class MultiUserDataControlInfo
    {
        public MultiUserDataControlInfo(EntityLockActionType action, List<EntityLockGroup> conflictingEntityLockGroups)
        {
            BlockedAction = action;
            ConflictingEntityLockGroups = conflictingEntityLockGroups;
        }

        public EntityLockActionType BlockedAction { get; }

        /// <summary>
        /// The caller's list instance is kept as passed, with no null or empty check.
        /// </summary>
        public List<EntityLockGroup> ConflictingEntityLockGroups { get; }

    }
}
