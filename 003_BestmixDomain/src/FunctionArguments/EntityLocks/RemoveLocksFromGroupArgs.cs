/*
 * Names one entity lock group and the typed entity ids whose locks are to be removed from it. Both
 * values are set once by the constructor.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.EntityLocks
{
    public class RemoveLocksFromGroupArgs : CustomFunctionArgument
    {
        public int EntityLockGroupId { get; }
        public List<NorrorelTypedId> EntityTypedIds { get; }

        public RemoveLocksFromGroupArgs(int entityLockGroupId, List<NorrorelTypedId> entityTypedIds)
        {
            EntityLockGroupId = entityLockGroupId;
            EntityTypedIds = entityTypedIds;
        }
    }
}
