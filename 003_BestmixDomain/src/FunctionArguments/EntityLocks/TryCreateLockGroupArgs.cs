/*
 * Carries a request to create a lock group: an action type name and the typed entity ids to lock.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.EntityLocks
{
    public class TryCreateLockGroupArgs : CustomFunctionArgument
    {
        public string ActionTypeName { get; }
        public List<NorrorelTypedId> EntityTypedIds { get; }

        public TryCreateLockGroupArgs(string actionTypeName, List<NorrorelTypedId> entityTypedIds)
        {
            ActionTypeName = actionTypeName;
            EntityTypedIds = entityTypedIds;
        }
    }
}
