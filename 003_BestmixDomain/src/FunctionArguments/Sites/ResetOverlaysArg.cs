/*
 * Carries a reset-overlays type name, the ids of the entities to reset and a reason for change.
 * The constructor sets all three, and the public setters allow any of them to be replaced later.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Sites
{
    public class ResetOverlaysArg : CustomFunctionArgument
    {
        public ResetOverlaysArg(string resetOverlaysTypeName, List<int> entityIds, string reasonForChange)
        {
            ResetOverlaysTypeName = resetOverlaysTypeName;
            EntityIds = entityIds;
            ReasonForChange = reasonForChange;
        }

        public string ResetOverlaysTypeName { get; set; }

        public List<int> EntityIds { get; set; }

        public string ReasonForChange { get; set; }
    }
}
