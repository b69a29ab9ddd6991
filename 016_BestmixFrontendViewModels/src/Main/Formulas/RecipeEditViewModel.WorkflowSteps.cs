/*
 * Handles workflow step actions on the recipe edit screen: it works out which of approve, reject
 * and proceed are available, and runs the reject and proceed actions. Reject and proceed follow
 * the same sequence. They stop if a fixed included sub-recipe has no workflow, refresh data for
 * users without update access, and check required version information when that field is available
 * on the intermediate screen. They then take locks and show a reason-for-change dialog, and either
 * run the action through WorkflowHelper or release the locks if the dialog is cancelled. The
 * startsWithReadPermission value passed to the lock and unlock methods means temporary locks are
 * only taken and released for read-only users.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Ingredients;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Ingredients;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeEditViewModel : FormulaEditViewModel<Recipe>, ICanSaveAs
{
    /// <summary>
    /// When complianceAlreadyValidated is true, the compliance prompt is skipped and the result
    /// becomes (true, validatedComplianceRecord), so the caller's record goes straight to
    /// ExecuteProceed.
    /// </summary>
    private async Task ProceedStep(bool complianceAlreadyValidated = false, RecipeComplianceRecord validatedComplianceRecord = null)
    {
	    if (WorkflowHelper.HasFixedIncludedSubRecipeWithoutWorkflow((Recipe)Entity))
	    {
		    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_WorkflowActionsBlockedByFixedSubRecipe, BestmixDomainType.Workflow.TranslateToken);

		    return;
	    }
	    // This value is captured once so that refresh, locking, dialog mode and unlocking all use
	    // the same answer, even if HasAccessUpdate reads differently after locks are taken.
	    bool startsWithReadPermission = !HasAccessUpdate;

	    var versionInfoTemplates = TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormulaFormFieldKey>(
		    RecipeTemplate.TemplateSettings.IntermediateScreenSettings,
		    RecipeTemplate.ForDomainType);
	    // The field counts as visible only if a setting with the VersionInformation key exists and
	    // is available; a missing setting gives false, which skips the version check.
	    bool isVersionInformationVisible = versionInfoTemplates.FirstOrDefault(x => x.FieldKeyName == FormulaFormFieldKey.VersionInformation.Name)?.IsAvailable ?? false;
	    // Refresh happens only for read-only users outside dimension view; RejectStep refreshes
	    // read-only users in dimension view too.
	    if (startsWithReadPermission && !IsInDimensionView)
	    {
		    await RefreshData(triggeredByNotification: false);
	    }

	    if (isVersionInformationVisible && !WorkflowHelper.ValidateRequiredVersionInformation(BestmixWorkflowAction.Proceeded))
		    return;

	    // This returns true at once for users with update access; for read-only users a failed
	    // lock attempt ends the action without a message.
	    if (await LockEntityForWorkflow(startsWithReadPermission))
	    {
		    var dialog = new WorkflowActionDialogViewModel<Recipe>(WorkflowHelper, BestmixWorkflowAction.Proceeded, startsWithReadPermission);
		    if (await DialogProvider.ShowDialog(dialog, this))
		    {
			    //Ask the user whether the recipe should be changed to be compliant or whether existing exclusions error should be ignored.
			    (bool shouldProceed, RecipeComplianceRecord complianceRecord) = complianceAlreadyValidated ? (true, validatedComplianceRecord) : 
				    await WorkflowHelper.ValidateProceedCompliance(BestmixWorkflowAction.Proceeded);
			    if (shouldProceed)
				{
					await WorkflowHelper.ExecuteProceed(dialog.ReasonForChange, complianceRecord);
				}
		    }
		    else
		    {
			    // A cancelled dialog releases the temporary read-mode locks so the recipe returns
			    // to its earlier lock state.
			    await UnlockEntityForWorkflow(startsWithReadPermission);
		    }
	    }
    }

    private async Task RejectStep()
    {
	    if (WorkflowHelper.HasFixedIncludedSubRecipeWithoutWorkflow((Recipe)Entity))
	    {
		    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_WorkflowActionsBlockedByFixedSubRecipe, BestmixDomainType.Workflow.TranslateToken);

		    return;
	    }
	    var startsWithReadPermission = !HasAccessUpdate;

	    List<NorrorelFormTemplateSetting> versionInfoTemplates = TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormulaFormFieldKey>(
		    RecipeTemplate.TemplateSettings.IntermediateScreenSettings,
		    RecipeTemplate.ForDomainType);
	    var isVersionInformationVisible = versionInfoTemplates.FirstOrDefault(x => x.FieldKeyName == FormulaFormFieldKey.VersionInformation.Name)?.IsAvailable ?? false;
	    if (startsWithReadPermission)
	    {
		    await RefreshData(triggeredByNotification: false);
	    }
	    
	    if (isVersionInformationVisible && !WorkflowHelper.ValidateRequiredVersionInformation(BestmixWorkflowAction.Rejected))
		    return;

	    if (await LockEntityForWorkflow(startsWithReadPermission))
	    {
		    var dialog = new WorkflowActionDialogViewModel<Recipe>(WorkflowHelper, BestmixWorkflowAction.Rejected, startsWithReadPermission);

		    if (await DialogProvider.ShowDialog(dialog, this))
		    {
			    // Reject runs without the compliance prompt that proceed uses.
			    await WorkflowHelper.ExecuteReject(dialog.ReasonForChange);
		    }
		    else
		    {
			    await UnlockEntityForWorkflow(startsWithReadPermission);
		    }
	    }
    }

    /// <summary>
    /// CanApproveStep must be set first because both other flags require it. For example, a user
    /// with no approval roles for the current step (Count 0) gets all three flags false. Without a
    /// workflow, the &amp;&amp; chain stops at HasWorkflowAttached before it reads the roles, which
    /// were not reloaded.
    /// </summary>
    public async Task SetWorkflowActions()
    {
	    if (HasWorkflowAttached)
	    {
		    UserWorkflowStepApprovalRoles = await WorkflowHelper.GetApprovalRoleIdsForCurrentStep();
	    }


	    CanApproveStep =
		    HasFunctionApproveWorkflowStep &&
		    FormulaOpenedFrom == FormulaOpenedFrom.Overview &&
		    !IsViewMode &&
		    EnableButtons &&
		    HasWorkflowAttached &&
		    UserWorkflowStepApprovalRoles.Count > 0 &&
		    HasWorkflowPermissions();

	    CanRejectStep =
		    HasFunctionRejectWorkflowStep &&
		    CanApproveStep &&
		    WorkflowHelper.CanStepBeRejected();
		
	    // IsStepApproved is awaited only when every earlier condition is true, because &&
	    // short-circuits.
	    CanProceedStep =
		    HasFunctionProceedWorkflowStep &&
		    CanApproveStep &&
		    await WorkflowHelper.IsStepApproved();
    }

    /// <summary>
    /// HasAccessUpdate must be read while the flag is set. The flag is then reset to false so that
    /// later permission checks on Entity apply status permissions again.
    /// </summary>
    public bool HasWorkflowPermissions()
    {
	    //Ignore step change status for template permissions when checking workflow permissions
	    Entity.IgnoreStatusPermissions = StatusSettingsHelper.CanIgnoreStatusPermissionForWorkflow(Entity);
	    bool hasWorkflowPermissions = HasAccessUpdate;
	    Entity.IgnoreStatusPermissions = false;

	    return hasWorkflowPermissions;
    }


    /// <summary>
    /// Users with update access already hold their locks. In dimension view with locking on, the
    /// formula's own lock is released before TryGetLocks takes the group locks.
    /// </summary>
    private async Task<bool> LockEntityForWorkflow(bool startsWithReadPermission)
    {
	    if (!startsWithReadPermission)
		    return true;

	    if (IsInDimensionView && ShouldLockEntities)
	    {
		    //We are going to lock the entity group, so unlock the current formula
		    if (Entity.EntityLockGroupId != null)
		    {
			    await Controller.FormulaEditLockStrategy.UnlockOnFormulaEditViewClosed(Entity);
		    }
	    }

	    return await TryGetLocks(withReadPermission: true);
    }

    /// <summary>
    /// This reverses LockEntityForWorkflow. It releases the formula lock and any group lock, then
    /// takes locks again in non-read mode when ShouldLockEntities is set.
    /// </summary>
    public async Task UnlockEntityForWorkflow(bool startsWithReadPermission)
    {
	    if (!startsWithReadPermission)
		    return;

	    await Controller.FormulaEditLockStrategy.UnlockOnFormulaEditViewClosed(Entity);

	    if (_entityLockHelper != null)
	    {
		    await _entityLockHelper.UnlockEntityGroup();
		    // The helper is cleared so that a later call does not try to unlock the same group
		    // again.
		    _entityLockHelper = null;
	    }

	    if (ShouldLockEntities)
	    {
		    await TryGetLocks(withReadPermission: false);
	    }
    }

    /// <summary>
    /// The save-as-ingredient commands reuse the general save availability for normal and dimension
    /// views.
    /// </summary>
    private bool CanSaveAsIngredient() => CanSave;
    private bool CanSaveAsIngredientDimension() => CanSaveInDimension;

    /// <summary>
    /// Both copy commands depend on CanVersionExecute and differ only in the flag passed to
    /// CopyRecipeToNewVersion.
    /// </summary>
    private Task CopyToNewVersion() => RecipeVersionsSwitchState.CopyRecipeToNewVersion(Entity, false);
    private bool CanCopyToNewVersion() => CanVersionExecute;

    private Task CopyToNewVersionAlternative() => RecipeVersionsSwitchState.CopyRecipeToNewVersion(Entity, true);
    private bool CanCopyToNewVersionAlternative() => CanVersionExecute;
}
