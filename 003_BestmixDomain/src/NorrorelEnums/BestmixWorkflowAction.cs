/*
 * Lists the three actions a workflow can record, with typed lookup by name. Unlike most enums
 * here, its members have no default caption and the class does not implement IHasTranslateToken.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixWorkflowAction : NorrorelEnum
    {
        public static BestmixWorkflowAction Approved;
        public static BestmixWorkflowAction Rejected;
        public static BestmixWorkflowAction Proceeded;

        /// <summary>
        /// Declared new so the result is a BestmixWorkflowAction without a cast.
        /// </summary>
        public static new BestmixWorkflowAction GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixWorkflowAction>(name);
        }
    }
}
