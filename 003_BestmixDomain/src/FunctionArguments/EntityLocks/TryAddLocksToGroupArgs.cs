/*
 * Carries a request to add locks to an existing lock group: the group id, the typed entity ids
 * and, optionally, a timestamp for each entity.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.EntityLocks
{
    public class TryAddLocksToGroupArgs : CustomFunctionArgument
    {
        /// <summary>
        /// Leaves the group id at 0 and both lists null, so they can be filled through the setters.
        /// </summary>
        public TryAddLocksToGroupArgs()
        {
        }

        /// <summary>
        /// Leaves EntityTimestamps null. Readers must handle that case as well as the
        /// three-argument form.
        /// </summary>
        public TryAddLocksToGroupArgs(int entityLockGroupId, List<NorrorelTypedId> entityTypedIds)

        {
            EntityLockGroupId = entityLockGroupId;
            EntityTypedIds = entityTypedIds;
        }

        public TryAddLocksToGroupArgs(int entityLockGroupId, List<NorrorelTypedId> entityTypedIds, List<(NorrorelTypedId, string)> entityTimestamps)
        {
            EntityLockGroupId = entityLockGroupId;
            EntityTypedIds = entityTypedIds;
            EntityTimestamps = entityTimestamps;
        }

        public int EntityLockGroupId { get; set; }
        public List<NorrorelTypedId> EntityTypedIds { get; set; }

        /// <summary>
        /// The named elements typedId and timestamp are only labels. The constructor's unnamed
        /// (NorrorelTypedId, string) list is the same type and is assigned directly.
        /// </summary>
        public List<(NorrorelTypedId typedId, string timestamp)> EntityTimestamps { get; set; }
    }
}
