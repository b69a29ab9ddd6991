/*
 * Validates one action of a workflow step, given the step that owns it and the whole workflow, so
 * a validator is built per step context. Both rules apply only to ChangeStatusRecipeVersions
 * actions. The from-status must be set and may appear at most once in each of the step's proceed
 * and reject lists. The to-status must be set and may not be a status held by a non-first step or
 * by the final step.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.Validators;

public class WorkflowStepActionValidator : Validator<WorkflowStepAction>
{
    private readonly Workflow _workflow;
    private readonly WorkflowStepValue _parentWorkflowStep;

    public WorkflowStepActionValidator(ICanExecuteApiFunction canExecuteApiFunction, WorkflowStepValue parentWorkflowStep, Workflow workflow) : base(canExecuteApiFunction)
    {
        _parentWorkflowStep = parentWorkflowStep;
        _workflow = workflow;
        AddDefaultRules();
        
        AddRule(x => x.StatusFromId, ValidateStatusFrom);
        AddRule(x => x.StatusToId, ValidateStatusTo);
    }
    
    private TokenWithParameters ValidateStatusTo(WorkflowStepAction actionValue)
    {
        if (actionValue.ActionName == WorkflowAction.ChangeStatusRecipeVersions.Name)
        {
            if (!actionValue.StatusToId.HasValue)
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            
            // Steps are ordered by Sequence and the first is skipped, so the target may be the
            // first step's status but no other step's. With statuses A, B, C at sequences 1, 2, 3,
            // A passes, while B, C or the final step status fails.
            if (_workflow.WorkflowSteps.OrderBy(x => x.Sequence).Skip(1).Any(x => x.StatusId == actionValue.StatusToId) 
                || _workflow.WorkflowSettings.FinalStepStatusId == actionValue.StatusToId)
                return new TokenWithParameters(NorrorelTranslateToken.Empty);
        }

        return null;
    }

    private TokenWithParameters ValidateStatusFrom(WorkflowStepAction actionValue)
    {
        if (actionValue.ActionName == WorkflowAction.ChangeStatusRecipeVersions.Name)
        {
            if (!actionValue.StatusFromId.HasValue)
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            
            // The proceed and reject lists are counted separately. One proceed and one reject
            // action from status 5 pass, while two proceed actions from 5 return NotUnique.
            if (_parentWorkflowStep.ActionsAfterProceed.Count(x => x.StatusFromId == actionValue.StatusFromId) > 1)
                return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
            
            if (_parentWorkflowStep.ActionsAfterReject.Count(x => x.StatusFromId == actionValue.StatusFromId) > 1)
                return new TokenWithParameters(NorrorelTranslateToken.NotUnique);
        }

        return null;
    }
}
