/*
 * Declares workflow actions, here the single action of changing status for other recipe versions,
 * as translatable NorrorelEnum values with typed GetByName and GetAll wrappers.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class WorkflowAction : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Change status for other recipe versions")]
        public static WorkflowAction ChangeStatusRecipeVersions;

        #region IHasTranslateToken

        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion IHasTranslateToken

        /// <summary>
        /// Shadows the base lookup with new and forwards to GetByName&lt;WorkflowAction&gt; for a
        /// typed result.
        /// </summary>
        public new static WorkflowAction GetByName(string name)
        {
            return GetByName<WorkflowAction>(name);
        }

        public static new List<WorkflowAction> GetAll()
        {
            return GetAll<WorkflowAction>();
        }
    }
}
