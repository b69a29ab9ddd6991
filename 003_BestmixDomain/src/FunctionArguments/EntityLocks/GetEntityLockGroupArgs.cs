/*
 * Identifies one entity lock group by its id.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.EntityLocks
{
    public class GetEntityLockGroupArgs: CustomFunctionArgument
    {
        public GetEntityLockGroupArgs(int entityLockGroupId)
        {
            EntityLockGroupId = entityLockGroupId;
        }

        public int EntityLockGroupId { get; }
    }
}
