/*
 * Declares where a workflow status change may move to, the previous step or a selected step, as
 * translatable NorrorelEnum values.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class WorkflowChangeStatusToOption : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Previous step")]
        public static WorkflowChangeStatusToOption PreviousStep;

        [DefaultTranslation("Selected step")]
        public static WorkflowChangeStatusToOption SelectedStep;
        
        #region IHasTranslateToken

        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion IHasTranslateToken

        /// <summary>
        /// Both methods shadow their base versions with new and forward to the generic overloads,
        /// so lookups and listings come back typed as WorkflowChangeStatusToOption.
        /// </summary>
        public new static WorkflowChangeStatusToOption GetByName(string name)
        {
            return GetByName<WorkflowChangeStatusToOption>(name);
        }

        public static new List<WorkflowChangeStatusToOption> GetAll()
        {
            return GetAll<WorkflowChangeStatusToOption>();
        }
    }
}
