/*
 * Validates one step of a workflow against its parent workflow. The step's status must be set, and
 * no two steps of the parent may share it. A reject target is required when the reject option is
 * SelectedStep. The approval settings need a minimum total or per-role minimums depending on the
 * chosen approval option, and at least one approval role is always required. Each rule returns
 * null on success or a token naming the failure.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Linq;

namespace Bestmix.Business.Validators;

public class WorkflowStepValueValidator : Validator<WorkflowStepValue>
{
    private readonly Workflow _parentWorkflow;

    public WorkflowStepValueValidator(ICanExecuteApiFunction canExecuteApiFunction, Workflow parentWorkflow) : base(canExecuteApiFunction)
    {
        _parentWorkflow = parentWorkflow;
        AddRule(x => x.StatusAfterRejectId, ValidateRejectStatus);
        AddRule(x => x.StatusId, ValidateStatus);
        AddRule(x => x.ApprovalSettings.MinimumTotal, ValidateMinimumTotal);
        AddRule(x => x.ApprovalSettings.MinimumPerRole, ValidateMinimumPerRoles);
        AddRule(x => x.ApprovalSettings.Roles, ValidateRoles);
    }
    
    private TokenWithParameters ValidateStatus(WorkflowStepValue stepValue)
    {
        if (stepValue == null)
            return null;

        if (!stepValue.StatusId.HasValue)
            return new(NorrorelTranslateToken.RequiredValue);
            
        // More than one step with this StatusId in the parent counts as a duplicate, so two steps
        // both on status 7 each fail.
        if (_parentWorkflow.WorkflowSteps.Where(x => x.StatusId == stepValue.StatusId).Count() > 1)
            return new(NorrorelTranslateToken.NotUnique);
            
        return null;
    }

    private TokenWithParameters ValidateRejectStatus(WorkflowStepValue stepValue)
    {
        // For any other reject option, the reject status is not required and may be left empty.
        if (stepValue.AfterRejectOptionName == WorkflowChangeStatusToOption.SelectedStep.Name)
        {
            if (!stepValue.StatusAfterRejectId.HasValue)
                return new(NorrorelTranslateToken.RequiredValue);
        }
        return null;
    }

    private TokenWithParameters ValidateMinimumTotal(WorkflowStepValue stepValue)
    {
        // MinimumTotal is needed only under the MinimumOnTotal option, and other options ignore
        // it.
        if (stepValue.ApprovalSettings.UsersForApprovalOptionName == WorkflowUsersForApprovalOption.MinimumOnTotal.Name)
        {
            if (!stepValue.ApprovalSettings.MinimumTotal.HasValue)
                return new(NorrorelTranslateToken.RequiredValue);
        }
        return null;
    }

    public TokenWithParameters ValidateMinimumPerRoles(WorkflowStepValue stepValue)
    {
        if (stepValue.ApprovalSettings.UsersForApprovalOptionName == WorkflowUsersForApprovalOption.MinimumPerRole.Name)
        {
            // Under MinimumPerRole, each per-role entry must carry a Value, and one missing value
            // fails the whole field. An empty list passes.
            if (stepValue.ApprovalSettings.MinimumPerRole.Any(x => x.Value == null)) 
                return new(NorrorelTranslateToken.RequiredValue);
        }

        return null;
    }

    private TokenWithParameters ValidateRoles(WorkflowStepValue stepValue)
    {
        // Roles are required regardless of the approval option.
        if (!stepValue.ApprovalSettings.Roles.Any())
            return new(NorrorelTranslateToken.RequiredValue);
        return null;
    }
}
