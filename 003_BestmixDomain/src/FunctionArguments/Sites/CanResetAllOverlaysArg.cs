/*
 * Carries a reset-overlays type name and the ids of the entities to check; the list is stored as
 * passed.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Sites
{
    public class CanResetAllOverlaysArg : CustomFunctionArgument
    {
        public CanResetAllOverlaysArg(string resetOverlaysTypeName, List<int> entityIds)
        {
            ResetOverlaysTypeName = resetOverlaysTypeName;
            EntityIds = entityIds;
        }

        public string ResetOverlaysTypeName { get; set; }

        public List<int> EntityIds { get; set; }
    }
}
