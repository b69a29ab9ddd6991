/*
 * Describes a recipe workflow: whether it is closed, and steps that each carry a status, the
 * acting user and time, approval settings, an optional rejection time and a compliance record.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;

namespace Bestmix.Domain.FunctionArguments.Recipes
{
    public class RecipeGetWorkflowStepsResult : CustomFunctionArgument
    {
        public bool IsWorkflowClosed { get; set; }

        public List<RecipeWorkflowStep> RecipeWorkflowSteps { get; set; }

        public RecipeGetWorkflowStepsResult()
        {
        }
    }

    public class RecipeWorkflowStep
    {
        /// <summary>
        /// Required members must be set in every object initializer, or the code that creates the
        /// step does not compile.
        /// </summary>
        public required bool IsProceeded { get; set; }

        public required bool IsRejected { get; set; }

        public required int StatusId { get; set; }

        public int? WorkflowStepUserId { get; set; }

        public System.DateTime? WorkflowStepTime { get; set; }

        public List<ApprovalSetting> ApprovalSettings { get; set; }

        public string ReasonForChange { get; set; }

        public bool ShowReasonForChange { get; set; }

        public System.DateTime? RejectingTime { get; set; }

        /// <summary>
        /// Null gives an empty string. Otherwise the value is converted to local time and
        /// formatted, so a UTC 14:30 on a machine at UTC+2 shows 16:30, and '/' and ':' become the
        /// current culture's separators.
        /// </summary>
        public string RejectingTimeDisplayValue => RejectingTime == null
            ? string.Empty
            : $"{RejectingTime.Value.ToLocalTime():dd/MM/yyyy HH:mm}";

        public RecipeComplianceRecord RecipeComplianceRecord { get; set; }
    }

    public class ApprovalSetting
    {
        public required bool IsApprovedByAllRequiredUsers { get; set; }

        public int? NumberOfUsersToApprove { get; set; }

        public List<int> RoleIds { get; set; }

        public List<ApprovedByUser> ApprovedByUsers { get; set; }
    }

    public class ApprovedByUser
    {
        public required int UserId { get; set; }

        public required System.DateTime ApprovingTime { get; set; }

        public RecipeComplianceRecord RecipeComplianceRecord { get; set; }
    }
}
