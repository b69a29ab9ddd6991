/*
 * Declares how the users required for approval are counted, as a minimum on the total or a minimum
 * per role, as translatable NorrorelEnum values.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class WorkflowUsersForApprovalOption : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Minimum on total")]
        public static WorkflowUsersForApprovalOption MinimumOnTotal;

        [DefaultTranslation("Minimum per role")]
        public static WorkflowUsersForApprovalOption MinimumPerRole;

        #region IHasTranslateToken

        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        /// <summary>
        /// Both methods shadow their base versions with new and forward to the generic overloads,
        /// returning WorkflowUsersForApprovalOption values without casts.
        /// </summary>
        public new static WorkflowUsersForApprovalOption GetByName(string name)
        {
            return GetByName<WorkflowUsersForApprovalOption>(name);
        }

        public static new List<WorkflowUsersForApprovalOption> GetAll()
        {
            return GetAll<WorkflowUsersForApprovalOption>();
        }
    }
}
