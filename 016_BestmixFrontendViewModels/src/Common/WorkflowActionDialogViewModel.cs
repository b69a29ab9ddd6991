/*
 * Shows, before a recipe workflow action runs, a dialog that lists as bullet points the steps a
 * proceed or reject will carry out, and can ask for a reason for change. The constructor picks the
 * confirm button token and builds the title from the recipe's current status. OnInitialized fills
 * the shared _workflowActionSteps list through the proceed or reject path and only then builds the
 * form, which turns each collected step into a label. Confirm lets the dialog close only when the
 * form is valid, which matters only when the workflow settings require a reason.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common;

public class WorkflowActionDialogViewModel<THasWorkflowEntity>: DialogViewModelBase, ICanCancel, ICanConfirm where THasWorkflowEntity : IDomainObject, IHasStatus
{
    private readonly WorkflowViewModelHelper _workflowHelper;
    private readonly BestmixWorkflowAction _workflowAction;
    /// <summary>
    /// When false, the recipe is editable here, so both paths list saving it as the first step.
    /// </summary>
    private readonly bool _startsWithReadPermission;
    private INorrorelFormContext _workflowStepsFormContext;
    private string _reasonForChange;
    /// <summary>
    /// Holds the step descriptions in the order they will be shown; the Determine methods append to
    /// it, and the form reads it once when created.
    /// </summary>
    private readonly List<NorrorelTranslateToken> _workflowActionSteps = [];

    public INorrorelFormContext WorkflowStepsFormContext
    {
        get => _workflowStepsFormContext;
        set
        {
            // Skips reassigning the same context, so bound views are not told to refresh for
            // nothing.
            if (Equals(_workflowStepsFormContext, value))
            {
                return;
            }

            _workflowStepsFormContext = value;
            OnPropertyChanged(nameof(WorkflowStepsFormContext));
        }
    }

    public string ReasonForChange
    {
        get => _reasonForChange;
        set
        {
            // Ordinal comparison raises a change notification only when the text differs character
            // by character, case included.
            if (string.Equals(_reasonForChange, value, StringComparison.Ordinal))
            {
                return;
            }

            _reasonForChange = value;
            OnPropertyChanged(nameof(ReasonForChange));
        }
    }

    /// <summary>
    /// Yields false when no helper was given, which hides the reason field and makes it optional.
    /// </summary>
    public bool AskReasonForChange => _workflowHelper?.Workflow.WorkflowSettings.AskReasonForChange ?? false;

    /// <summary>
    /// Any action that is not Proceeded, Rejected included, gets the reject steps title.
    /// </summary>
    public NorrorelTranslateToken StepTitleToken => _workflowAction.Name == BestmixWorkflowAction.Proceeded.Name ? BestmixToken.Field_ProceedStepsToken : BestmixToken.Field_RejectStepsToken;
    public override NorrorelImage Image => BestmixImage.Recipe;

    public WorkflowActionDialogViewModel(WorkflowViewModelHelper workflowHelper, BestmixWorkflowAction workflowAction, bool startsWithReadPermission) : base()
    {
        _workflowHelper = workflowHelper;
        _workflowAction = workflowAction;
        _startsWithReadPermission = startsWithReadPermission;

        // Actions are matched by Name rather than by instance, both here and in OnInitialized.
        ConfirmOverrideToken = _workflowAction.Name == BestmixWorkflowAction.Proceeded.Name ? BestmixToken.Button_Proceed : BestmixToken.Button_RejectStep;
        // Joins the translated button text and the recipe's current status description, so a
        // proceed from a status described as Draft reads as the proceed text followed by Draft.
        DialogTitle = $"{ConfirmOverrideToken.TokenTranslatedValue} {workflowHelper.Recipe.Status.DescriptionOrNoDescription}".AsToken();
        UseModernStyle = false;
        // 850 and 300 are passed as the initial values of the stored window setting under this
        // key.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Recipe_WorkflowAction_Window, 850, 300);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // An action that is neither Proceeded nor Rejected adds no steps, so the form shows only
        // the reason field, the title and the spacer label.
        if (_workflowAction.Name == BestmixWorkflowAction.Proceeded.Name)
        {
            DetermineProceedActionSteps();
        }
        else if (_workflowAction.Name == BestmixWorkflowAction.Rejected.Name)
        {
            DetermineRejectActionSteps();
        }

        // Must run after the steps are collected, because the form adds one label per step at
        // creation and does not see later additions.
        WorkflowStepsFormContext = CreateWorkflowStepsFormContext();
    }

    /// <summary>
    /// Steps are added in a fixed order: save when editable, the status change, other version
    /// changes, the sub-recipe status change, then emails.
    /// </summary>
    private void DetermineProceedActionSteps()
    {
        if (!_startsWithReadPermission)
        {
            _workflowActionSteps.Add(BestmixToken.Field_SaveOfTheRecipe);
        }

        var statusAfterProceed = _workflowHelper.GetStatusAfterProceed();
        _workflowActionSteps.Add(BestmixToken.Field_ChangeStatusTo.WithParams(statusAfterProceed.DescriptionOrNoDescription));
        var currentWorkFlowStep = _workflowHelper.GetCurrentStatusStepValue();
            
        // Only actions named ChangeStatusRecipeVersions become listed steps; other after-proceed
        // actions are not shown.
        var currentVersionActions = currentWorkFlowStep.ActionsAfterProceed.Where(x => x.ActionName == WorkflowAction.ChangeStatusRecipeVersions.Name);
        DetermineVersionActions(currentVersionActions);

        if (_workflowHelper.Workflow.WorkflowSettings.ChangeSubRecipeStatus)
        {
            _workflowActionSteps.Add(BestmixToken.Field_ChangeStatusOfSubRecipesWithoutWorkflowToStatus.WithParams(statusAfterProceed.DescriptionOrNoDescription));
        }

        DetermineEmailActions(statusAfterProceed, currentWorkFlowStep);
    }

    private void DetermineRejectActionSteps()
    {
        if (!_startsWithReadPermission)
        {
            _workflowActionSteps.Add(BestmixToken.Field_SaveOfTheRecipe);
        }

        var statusAfterReject = _workflowHelper.GetStatusAfterReject();
        _workflowActionSteps.Add(BestmixToken.Field_ChangeStatusTo.WithParams(statusAfterReject.DescriptionOrNoDescription));
        var currentWorkFlowStep = _workflowHelper.GetCurrentStatusStepValue();

        var currentVersionActions = currentWorkFlowStep.ActionsAfterReject.Where(x => x.ActionName == WorkflowAction.ChangeStatusRecipeVersions.Name);
        DetermineVersionActions(currentVersionActions);

        if (_workflowHelper.Workflow.WorkflowSettings.ChangeSubRecipeStatus)
        {
            _workflowActionSteps.Add(BestmixToken.Field_ChangeStatusOfSubRecipesWithoutWorkflowToStatus.WithParams(statusAfterReject.DescriptionOrNoDescription));
        }

        // The flag is true when the reject target status is not a step of the workflow, which
        // stops an email to that status's role users from being listed.
        DetermineEmailActions(statusAfterReject, currentWorkFlowStep, !_workflowHelper.IsStepUsedInWorkflow(statusAfterReject.Id));
    }

    private void DetermineEmailActions(Bestmix.Domain.ListObjects.ListStatus targetStatus, Bestmix.Domain.Blobs.WorkflowStepValue currentWorkFlowStep, bool statusNotUsedInWorkflow = false)
    {
        var emailStepName = _workflowHelper.Workflow.WorkflowSettings.EmailWorkflowStepName;
        if (emailStepName.IsNotNullOrWhiteSpace())
        {
            // For example, NextAndPrevious on a reject to a status outside the workflow lists only
            // the email for the current step's status. Any other non-blank value throws during
            // initialization.
            switch (emailStepName)
            {
                case "Next":
                    if (!statusNotUsedInWorkflow)
                    {
                        _workflowActionSteps.Add(BestmixToken.Field_SendEmailToRoleUsersOfStep.WithParams(targetStatus?.DescriptionOrNoDescription));
                    }
                    break;
                case "Previous":
                        _workflowActionSteps.Add(BestmixToken.Field_SendEmailToRoleUsersOfStep.WithParams(currentWorkFlowStep.Status?.DescriptionOrNoDescription));
                    break;
                case "NextAndPrevious":
                    if (!statusNotUsedInWorkflow)
                    {
                        _workflowActionSteps.Add(BestmixToken.Field_SendEmailToRoleUsersOfStep.WithParams(targetStatus?.DescriptionOrNoDescription)); //Check if target status is in workflow chain, to avoid adding the same status twice.
                    }
                    _workflowActionSteps.Add(BestmixToken.Field_SendEmailToRoleUsersOfStep.WithParams(currentWorkFlowStep.Status?.DescriptionOrNoDescription));
                    break;
                default:
                    throw new NotImplementedException($"E-Mail action for workflow {emailStepName} is not recognized, did you forget to implement it?");
            }
        }
    }

    private void DetermineVersionActions(IEnumerable<Bestmix.Domain.Blobs.WorkflowStepAction> versionActions)
    {
        foreach (var action in versionActions)
        {
            // Adds one line per action, naming the from and to statuses of the other versions.
            _workflowActionSteps.Add(BestmixToken.Field_ChangeStatusOfOtherVersionsFromTo.WithParams(action.StatusFrom.DescriptionOrNoDescription, action.StatusTo.DescriptionOrNoDescription));
        }
    }

    private INorrorelFormContext CreateWorkflowStepsFormContext()
    {
        // The entity is set to this dialog at the end of the method, once the fields are added.
        var form = new NorrorelFormContext<WorkflowActionDialogViewModel<THasWorkflowEntity>>(null);
        // Required and visible are both evaluated on demand from AskReasonForChange, so the reason
        // only blocks confirmation when the workflow asks for it.
        form.AddFieldText(NorrorelTranslateToken.Field_ReasonForChange, x => x.ReasonForChange, DisplayWidth._600)
            .WithDisplayHeightInPixels(100)
            .WithDynamicIsRequired(()=> AskReasonForChange)
            .WithDynamicIsVisible(() => AskReasonForChange);
        form.AddFieldLabel(StepTitleToken);
        form.AddFieldLabel(NorrorelTranslateToken.NullToken);
        foreach (var stepAction in _workflowActionSteps)
        {
            form.AddFieldLabel(stepAction).WithShowAsBulletPointItem(true);
        }
        // Keeps validation on, so CalculateValidity in Confirm checks the dynamic required rule.
        form.NoValidationRequired = false;
        form.Entity = this;
        return form;
    }

    public override async Task<bool> Confirm()
    {
        // The base result is ignored; form validity alone decides whether the dialog may confirm.
        await base.Confirm();
        WorkflowStepsFormContext.CalculateValidity(true);
        return WorkflowStepsFormContext.IsValid;
    }
}
