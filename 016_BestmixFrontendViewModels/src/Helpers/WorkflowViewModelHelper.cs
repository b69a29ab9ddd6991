/*
 * Drives a recipe's approval workflow from the recipe edit screen. It finds the workflow step for
 * the recipe's current status and works out which approval roles the acting user holds on that
 * step, then decides whether the step counts as approved. Proceed and reject both follow the same
 * order: set the new status on the parent's entity, optionally cascade it to sub-recipes that have
 * no workflow of their own, attach a workflow log and save through the parent. Only after a
 * successful save do they run the step's follow-up actions, emails and composition rebuild. The
 * validation methods show message boxes and return whether the action may go on.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers
{
	/// <summary>
	/// Works on the parent edit view model's recipe and uses the parent for saving, dialogs,
	/// refreshes and the user's approval roles.
	/// </summary>
	public class WorkflowViewModelHelper
	{
		private readonly RecipeEditViewModel _parent;
		private readonly ApplicationSettings _applicationSettings;

		private readonly Norrorel.Framework.SharedFunctions.ISharedBusinessServices _sharedBusinessServices;
		/// <summary>
		/// The acting user's identity is fixed in the constructor and is used for role matching,
		/// workflow logs and email notifications.
		/// </summary>
		private readonly int _userId;
		private readonly string _userName;
		private readonly string _userFullName;

		/// <summary>
		/// Read live from the parent, so status changes made here are the ones the parent saves.
		/// </summary>
		public Recipe Recipe => _parent?.Entity;
		/// <summary>
		/// Falls back to an empty list when the parent has no version state, so version checks and
		/// version actions then find nothing.
		/// </summary>
		public List<ListRecipe> RecipeVersions => _parent?.RecipeVersionsSwitchState?.Versions ?? [];
		public Domain.DomainObjects.Workflow Workflow { get; }

		public WorkflowViewModelHelper(RecipeEditViewModel parent, Domain.DomainObjects.Workflow workFlow)
		{
			_parent = parent;
			_sharedBusinessServices = parent.SharedBusinessServices;
			_applicationSettings = new ApplicationSettings(_sharedBusinessServices.Context);
			Workflow = workFlow;

			// In impersonation mode the impersonated identity is used, so approvals and logs are
			// recorded for that user rather than the signed-in one.
			if (parent.ClientContext.Session.IsRunningInImpersonationMode)
			{
				_userId = parent.ClientContext.Session.LoggedInAsUserId;
				_userName = parent.ClientContext.Session.LoggedInAsUsername;
				_userFullName = parent.ClientContext.Session.LoggedInAsUserFullname;
			}
			else
			{
				_userId = parent.ClientContext.Session.LoggedInUserId;
				_userName = parent.ClientContext.Session.Username;
				_userFullName = parent.ClientContext.Session.UserFullname;
			}
		}

		/// <summary>
		/// Returns an empty list when the recipe has no workflow, no status, or no step for that
		/// status. A role is kept when any of its user entries is for this user and matches the
		/// recipe's site and animal type, where 0 matches any value. For example, an entry with
		/// SiteId 0 and AnimalTypeId 5 matches a recipe from any site with animal type 5.
		/// </summary>
		public async Task<List<int>> GetApprovalRoleIdsForCurrentStep()
		{
			if (Recipe.WorkflowId.HasValue)
			{
				if (Recipe.StatusId.HasValue)
				{
					var currentStatusStep = Workflow.WorkflowSteps.GetCurrentStatusStepValue(Recipe.StatusId.Value);
					if (currentStatusStep != null)
					{
						var roleIds = currentStatusStep.ApprovalSettings.RoleIds.EntityIds;
						return (await _sharedBusinessServices.DomainObjectCache.Cache<ApprovalRole>(roleIds)).Where(x => x.ApprovalRoleUserValues.Any(y => y.UserId == _userId && (y.SiteId == 0 || y.SiteId == Recipe.SiteId) && (y.AnimalTypeId == 0 || y.AnimalTypeId == Recipe.AnimalTypeId))).Select(x => x.Id).ToList();
					}
				}
			}

			return [];
		}

		/// <summary>
		/// NewStatusId is read from the recipe at call time, so proceed and reject logs record the
		/// status that has already been set. Rejected logs are created inactive. The recipe must
		/// have a WorkflowId.
		/// </summary>
		public WorkflowLog GetWorkflowLog(BestmixWorkflowAction workflowAction, int approvalRoleId, int? oldStatusId, string reasonForChange, RecipeComplianceRecord complianceRecord = null)
		{
			return new WorkflowLog
			{
				RecipeId = Recipe.Id,
				WorkflowId = Recipe.WorkflowId!.Value,
				UserId = _userId,
				CreatedBy = _userName,
				OldStatusId = oldStatusId,
				NewStatusId = Recipe.StatusId,
				WorkflowActionName = workflowAction.Name,
				ApprovalRoleId = approvalRoleId,
				ReasonForChange = reasonForChange,
				IsActive = workflowAction.Name != BestmixWorkflowAction.Rejected.Name,
				RecipeComplianceRecord = complianceRecord,
			};
		}

		public async Task<bool> IsStepAlreadyApprovedByUser()
		{
			// The server returns only active logs, so approvals from steps invalidated by a reject
			// are not seen here.
			var result = await _sharedBusinessServices.ExecuteFunction(ApiFunction.RecipeGetActiveWorkflowLogs, Recipe, new FunctionArgument().WithInt(Recipe.Id));
			var logs = result.Result.Json.FromJson<List<WorkflowLog>>();
			// An approval belongs to the current step when its OldStatusId equals the current
			// status.
			return logs.Any(x => x.OldStatusId == Recipe.StatusId && x.UserId == _userId && x.WorkflowActionName == BestmixWorkflowAction.Approved.Name);
		}

		/// <summary>
		/// MinimumOnTotal counts approvals for the current status from any role; a missing minimum
		/// becomes 0, which any count meets. MinimumPerRole requires each configured role to reach
		/// its own minimum, and an empty role map passes. Any other option, or no step for the
		/// status, gives false. Example: MinimumTotal 2 with two approval logs for this status
		/// returns true.
		/// </summary>
		public async Task<bool> IsStepApproved()
		{
			var result = await _sharedBusinessServices.ExecuteFunction(ApiFunction.RecipeGetActiveWorkflowLogs, Recipe, new FunctionArgument().WithInt(Recipe.Id));
			var workflowLogs = result.Result.Json.FromJson<List<WorkflowLog>>();

			var currentStep = GetCurrentStatusStepValue();
			if (currentStep != null)
			{
				if (currentStep.ApprovalSettings.UsersForApprovalOptionName == WorkflowUsersForApprovalOption.MinimumOnTotal.Name)
				{
					int actualAmountApprovedInStep = workflowLogs.Count(x => x.OldStatusId == Recipe.StatusId && x.WorkflowActionName == BestmixWorkflowAction.Approved.Name);
					return actualAmountApprovedInStep >= (currentStep.ApprovalSettings.MinimumTotal ?? 0);
				}

				if (currentStep.ApprovalSettings.UsersForApprovalOptionName == WorkflowUsersForApprovalOption.MinimumPerRole.Name)
				{
					//All dictionary entries need to be approved for it to proceed
					return currentStep.ApprovalSettings.MinimumPerRole.All(kvp =>
					{
						var roleId = kvp.Key;
						var minimumForRole = kvp.Value ?? 0;
						var actualAmountApprovedByRole = workflowLogs.Count(x => x.ApprovalRoleId == roleId && x.OldStatusId == Recipe.StatusId && x.WorkflowActionName == BestmixWorkflowAction.Approved.Name);
						return actualAmountApprovedByRole >= minimumForRole;
					});
				}
			}

			return false;
		}

		public async Task<bool> ShouldProceedAfterApprove()
		{
			bool automaticallyProceedWhenApproved = GetCurrentStatusStepValue()?.ApprovalSettings?.AutomaticallyProceedWhenApproved ?? false;
			// The non-short-circuit & means IsStepApproved, and its server call, runs even when
			// automatic proceeding is off.
			return automaticallyProceedWhenApproved & await IsStepApproved();
		}

		/// <summary>
		/// Rejection is possible only when the step's reject option yields a target status.
		/// </summary>
		public bool CanStepBeRejected()
		{
			var rejectStatus = GetStatusAfterReject();
			return rejectStatus != null;
		}

		/// <summary>
		/// When the current step has no successor, proceeding moves to the workflow's final status.
		/// </summary>
		public ListStatus GetStatusAfterProceed() => GetNextStatusStepValue()?.Status ?? Workflow.WorkflowSettings.FinalStepStatus;

		/// <summary>
		/// PreviousStep returns the status of the step before the current one, which is null on the
		/// first step. SelectedStep returns the configured status. Any other option returns null,
		/// meaning the status stays as it is. A step must exist for the current status.
		/// </summary>
		public ListStatus GetStatusAfterReject()
		{
			var currentStepValue = GetCurrentStatusStepValue();
			if (currentStepValue.AfterRejectOptionName == WorkflowChangeStatusToOption.PreviousStep.Name)
			{
				var statusBeforeTip = Workflow.WorkflowSteps.GetPreviousStatusStepValue(Recipe.StatusId!.Value);
				return statusBeforeTip?.Status;
			}
			else if (currentStepValue.AfterRejectOptionName == WorkflowChangeStatusToOption.SelectedStep.Name)
			{
				return currentStepValue.StatusAfterReject;
			}

			//Leave the status the same
			return null;
		}

		/// <summary>
		/// Both lookups require the recipe to have a status.
		/// </summary>
		public WorkflowStepValue GetCurrentStatusStepValue() => Workflow.WorkflowSteps.GetCurrentStatusStepValue(Recipe.StatusId!.Value);

		public WorkflowStepValue GetNextStatusStepValue() => Workflow.WorkflowSteps.GetNextStatusStepValue(Recipe.StatusId!.Value);

		#region Proceed/Reject

		/// <summary>
		/// Permission bypass is computed first, and the current step is captured before SetStatus.
		/// After SetStatus, the status-based lookups would resolve the new step instead. Follow-up
		/// work runs only if the save succeeds.
		/// </summary>
		public async Task ExecuteProceed(string?reasonForChange, RecipeComplianceRecord complianceRecord = null)
		{
			var ignoreStatusPermissions = _parent.HasAccessUpdate || StatusSettingsHelper.CanIgnoreStatusPermissionForWorkflow(Recipe);

			var currentStep = GetCurrentStatusStepValue();
			var nextStatus = GetStatusAfterProceed();
			SetStatus(nextStatus);

			var handledSubRecipeIds = new List<int>();
			if (Workflow.WorkflowSettings.ChangeSubRecipeStatus)
			{
				var recipesToDeactivate = new List<Recipe>();
				// Sub-recipe versions that need to give up their active state are deactivated on
				// the server before the main recipe is saved.
				ChangeSubRecipesStatus(Recipe, nextStatus, handledSubRecipeIds, recipesToDeactivate);
				await DeactivateRecipes(recipesToDeactivate);
			}

			// The step being left is logged as the old status; the new status is already on the
			// recipe.
			if (await AddWorkflowLogAndSave(BestmixWorkflowAction.Proceeded, currentStep.StatusId, reasonForChange, ignoreStatusPermissions, complianceRecord))
			{
				// Step actions run in ascending Sequence order.
				var actions = currentStep.ActionsAfterProceed.OrderBy(x => x.Sequence);
				await ExecuteActions(actions, handledSubRecipeIds, reasonForChange);

				if (Workflow.WorkflowSettings.EmailWorkFlowStep != null)
				{
					// Recipe.StatusId now holds the status just moved to.
					await ExecuteSendEmailNotifications(true, currentStep.StatusId!.Value, Recipe.StatusId!.Value, reasonForChange);
				}

				if (Workflow.WorkflowSettings.ChangeSubRecipeStatus && _parent.FormulaCompositionViewModel != null)
				{
					await _parent.FormulaCompositionViewModel.BuildComposition(true);
				}
			}
		}

		/// <summary>
		/// Makes no server call for an empty list; otherwise deactivates all versions in one batch
		/// call, with an empty recipe as context.
		/// </summary>
		private async Task DeactivateRecipes(List<Recipe> recipesToDeactivate)
		{
			if (recipesToDeactivate.Count > 0)
			{
				var deactivateRecipeVersionArgs = recipesToDeactivate.Select(x => new DeactivateRecipeVersionArg(x.Id, x.FormulaMasterGuid!.Value, false, false, false)).ToList();
				await _sharedBusinessServices.ExecuteFunction(ApiFunction.BatchDeactivateRecipeVersion, new Recipe(), new FunctionArgument().WithJsonObject(deactivateRecipeVersionArgs));
			}
		}

		/// <summary>
		/// Besides setting the status id, the current recipe is made the default version only when
		/// recipe versions are in use and the target status is flagged to set the default version.
		/// </summary>
		private void SetStatus(ListStatus targetStatus)
		{
			Recipe.StatusId = targetStatus.Id;
			var applicationSettings = new ApplicationSettings(_parent.ClientContext);
			if (applicationSettings.UseRecipeVersions)
			{
				if (targetStatus.SetDefaultVersion == true)
				{
					_parent.FormulaGeneralViewModel.SetDefaultVersion(true);
				}
			}
		}

		/// <summary>
		/// Mirrors ExecuteProceed but uses the reject target and the reject actions, and records no
		/// compliance record. It also invalidates the logs of the steps between the target and the
		/// current step.
		/// </summary>
		public async Task ExecuteReject(string reasonForChange)
		{
			var ignoreStatusPermissions = _parent.HasAccessUpdate || StatusSettingsHelper.CanIgnoreStatusPermissionForWorkflow(Recipe);

			var currentStep = GetCurrentStatusStepValue();
			var rejectedStatus = GetStatusAfterReject();
			SetStatus(rejectedStatus);

			var handledSubRecipeIds = new List<int>();
			if (Workflow.WorkflowSettings.ChangeSubRecipeStatus)
			{
				var recipesToDeactivate = new List<Recipe>();
				ChangeSubRecipesStatus(Recipe, rejectedStatus, handledSubRecipeIds, recipesToDeactivate);
				await DeactivateRecipes(recipesToDeactivate);
			}

			if (await AddWorkflowLogAndSave(BestmixWorkflowAction.Rejected, currentStep.StatusId, reasonForChange, ignoreStatusPermissions))
			{
				var actions = currentStep.ActionsAfterReject.OrderBy(x => x.Sequence);
				await ExecuteActions(actions, handledSubRecipeIds, reasonForChange);

				// Marking these logs inactive stops IsStepApproved and IsStepAlreadyApprovedByUser
				// from counting earlier approvals, so those steps must be approved again after a
				// reject.
				var stepsBetween = Workflow.WorkflowSteps.GetStepValuesBetween(rejectedStatus.Id, currentStep.StatusId!.Value);
				if (stepsBetween.Count > 0)
				{
					var invalidateWorkflowLogsArgs = new FunctionArgument().WithInt(Recipe.Id).WithIntList(stepsBetween.Select(x => x.StatusId));
					await _sharedBusinessServices.ExecuteFunction(ApiFunction.MarkWorkflowLogsInactive, Recipe, invalidateWorkflowLogsArgs);

					if (_parent.WorkflowVisualizationViewModel != null)
					{
						await _parent.WorkflowVisualizationViewModel.RefreshVisualizationScreen(_parent.CanApproveStep);
					}
				}

				if (Workflow.WorkflowSettings.EmailWorkFlowStep != null)
				{
					await ExecuteSendEmailNotifications(false, currentStep.StatusId!.Value, Recipe.StatusId!.Value, reasonForChange);
				}

				if (Workflow.WorkflowSettings.ChangeSubRecipeStatus && _parent.FormulaCompositionViewModel != null)
				{
					await _parent.FormulaCompositionViewModel.BuildComposition(true);
				}
			}
		}

		/// <summary>
		/// Walks the composition depth first. Each sub-recipe is looked up through the root recipe,
		/// and only those without their own workflow and not yet at the target status are changed.
		/// Each change is recorded as a changed sub-formula on the root and its id is collected for
		/// later version actions. A sub-recipe is set to the status before recursing, so meeting it
		/// again finds it already at the status and skips it. When the status sets the default
		/// version, a non-active sub-recipe is queued for deactivation and then flagged
		/// ActiveVersion locally.
		/// </summary>
		private void ChangeSubRecipesStatus(Recipe recipe, ListStatus status, List<int> handledSubRecipeIds, List<Recipe> recipesToDeactivate)
		{
			foreach (var recipeInc in recipe.Composition.Where(x => x.IsRecipe))
			{
				if (Recipe.GetSelfOrSubFormula(recipeInc.MaterialTypedId) is Recipe subRecipeOrFixedInc)
				{
					if (!subRecipeOrFixedInc.WorkflowId.HasValue && subRecipeOrFixedInc.StatusId != status.Id)
					{
						subRecipeOrFixedInc.StatusId = status.Id;
						if (status.SetDefaultVersion == true && !subRecipeOrFixedInc.ActiveVersion)
						{
							recipesToDeactivate.Add(subRecipeOrFixedInc);
							subRecipeOrFixedInc.ActiveVersion = true;
						}

						Recipe.SetChangedSubFormula(subRecipeOrFixedInc.GetTypedId());
						handledSubRecipeIds.Add(subRecipeOrFixedInc.Id);
						ChangeSubRecipesStatus(subRecipeOrFixedInc, status, handledSubRecipeIds, recipesToDeactivate);
					}
				}
			}
		}

		/// <summary>
		/// Checks only the direct recipe entries of the given recipe, not deeper levels, and stops
		/// at the first fixed-included sub-recipe without a workflow.
		/// </summary>
		public bool HasFixedIncludedSubRecipeWithoutWorkflow(Recipe recipe)
		{
			foreach (var recipeInc in recipe.Composition.Where(x => x.IsRecipe))
			{
				if (Recipe.GetSelfOrSubFormula(recipeInc.MaterialTypedId) is Recipe subRecipeOrFixedInc)
				{
					if (!subRecipeOrFixedInc.WorkflowId.HasValue && subRecipeOrFixedInc.IsFixedInc)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Only ChangeStatusRecipeVersions actions have an effect here; other action types are
		/// skipped. The busy indicator stays shown until all actions have run.
		/// </summary>
		private async Task ExecuteActions(IOrderedEnumerable<WorkflowStepAction> actions, List<int> handledSubRecipeIds, string?reasonForChange)
		{
			using (new BusyIndicator(_parent))
			{
				foreach (var action in actions)
				{
					if (action.ActionName == WorkflowAction.ChangeStatusRecipeVersions.Name)
					{
						// Targets every other version of this recipe; a StatusFromId of -2 matches
						// versions in any status, otherwise only versions in that status.
						var recipeVersionIdsToChange = RecipeVersions.Where(x => x.Id != Recipe.Id && (action.StatusFromId == -2 || action.StatusFromId == x.StatusId)).Select(x => x.Id).ToList();
						if (recipeVersionIdsToChange.Count > 0)
						{
							if (action.StatusToId != null)
							{
								// Sub-recipe ids already changed in this proceed or reject are
								// passed along with the workflow's cascade setting.
								var recipeSetStatusForVersionsArg = new RecipeSetStatusForVersionsArg(recipeVersionIdsToChange, handledSubRecipeIds, action.StatusToId.Value, Workflow.WorkflowSettings.ChangeSubRecipeStatus, Workflow.Id, reasonForChange);
								await _sharedBusinessServices.ExecuteTypedFunction(ApiFunction.RecipeSetStatusForVersions, Recipe, recipeSetStatusForVersionsArg);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends with an empty recipe as context and carries the site, animal type and display
		/// value separately, naming the user by full name.
		/// </summary>
		private async Task ExecuteSendEmailNotifications(bool isProceededWorkflowAction, int oldStatusId, int newStatusId, string reasonForChange)
		{
			await _sharedBusinessServices.ExecuteFunction(ApiFunction.RecipeSendEmailNotifications, new Recipe(),
				new RecipeSendEmailNotificationsArg
				{
					WorkflowId = Workflow.Id,
					RecipeSiteId = Recipe.SiteId,
					RecipeAnimalTypeId = Recipe.AnimalTypeId,
					RecipeDisplayValue = Recipe.DisplayValue,
					IsProceededWorkflowAction = isProceededWorkflowAction,
					UserName = _userFullName,
					OldStatusId = oldStatusId,
					NewStatusId = newStatusId,
					ReasonForChange = reasonForChange
				});
		}

		#endregion
		/// <summary>
		/// A status counts as used when it has a step in the workflow or is the workflow's final
		/// status.
		/// </summary>
		public bool IsStepUsedInWorkflow(int stepId)
		{
			return Workflow.WorkflowSteps.GetCurrentStatusStepValue(stepId) != null || Workflow.WorkflowSettings.FinalStepStatusId == stepId;
		}

		#region Approval

		/// <summary>
		/// Writes one Approved log per role the user holds on the current step, directly through
		/// the server, without saving the recipe or changing its status. Old and new status in
		/// these logs are therefore the same.
		/// </summary>
		public async Task ApproveStep(RecipeComplianceRecord? complianceRecord = null)
		{
			var userApprovalRoleIds = await GetApprovalRoleIdsForCurrentStep();

			var workflowLogs = userApprovalRoleIds.Select(approvalRoleId =>
				GetWorkflowLog(BestmixWorkflowAction.Approved, approvalRoleId, Recipe.StatusId, null, complianceRecord)).ToList();

			//Store Workflow Logs
			var functionArgument = new FunctionArgument().WithJsonObject(workflowLogs);
			await _sharedBusinessServices.ExecuteFunction(ApiFunction.RecipeSaveWorkflowLogs, Recipe, functionArgument);
		}

		#endregion

		/// <summary>
		/// Approved adds one log per role in the parent's role list. Any other action adds a single
		/// log under the first role, which requires that list to be non-empty. Approvals save
		/// normally, while other actions save with the permission bypass. The logs are attached
		/// only for this save and cleared afterwards, so a later save does not send them again.
		/// </summary>
		public async Task<bool> AddWorkflowLogAndSave(BestmixWorkflowAction workflowAction, int? oldStatusId, string reasonForChange, bool ignoreStatusPermissions, RecipeComplianceRecord complianceRecord = null)
		{
			// Add the relevant Workflow Log before saving the recipe
			if (workflowAction.Name == BestmixWorkflowAction.Approved.Name)
			{
				// One log per approval role
				foreach (var approvalRoleId in _parent.UserWorkflowStepApprovalRoles)
				{
					var workflowLog = GetWorkflowLog(BestmixWorkflowAction.Approved, approvalRoleId, oldStatusId, reasonForChange, complianceRecord);
					Recipe.WorkflowLogs.Add(workflowLog);
				}
			}
			else
			{
				var workflowLog = GetWorkflowLog(workflowAction, _parent.UserWorkflowStepApprovalRoles.First(), oldStatusId, reasonForChange, complianceRecord);
				Recipe.WorkflowLogs.Add(workflowLog);
			}

			var result = workflowAction.Name == BestmixWorkflowAction.Approved.Name ? await _parent.Save() : await SaveIgnoringStatusPermissions(ignoreStatusPermissions);

			Recipe.WorkflowLogs.Clear();

			// Workflow actions and the visualization are refreshed whether or not the save
			// succeeded.
			await _parent.SetWorkflowActions();

			if (_parent.WorkflowVisualizationViewModel != null)
			{
				await _parent.WorkflowVisualizationViewModel.RefreshVisualizationScreen(_parent.CanApproveStep);
			}

			return result;
		}

		/// <summary>
		/// The bypass flag is set only around the save and reset in finally, even if the save
		/// throws.
		/// </summary>
		private async Task<bool> SaveIgnoringStatusPermissions(bool ignoreStatusPermissions)
		{
			var result = false;
			Recipe.IgnoreStatusPermissions = ignoreStatusPermissions;
			try
			{
				result = await _parent.Save();
			}
			finally
			{
				Recipe.IgnoreStatusPermissions = false;

				// Users without update access get the data reloaded, except in the dimension view,
				// and the entity unlocked after the workflow save.
				if (!_parent.HasAccessUpdate)
				{
					if (_parent.IsInDimensionView == false)
					{
						await _parent.RefreshData(false, true);
					}

					await _parent.UnlockEntityForWorkflow(!_parent.HasAccessUpdate); // Depending on whether the current info is saved, reset the IsDirty flag
				}
			}

			return result;
		}

		/// <summary>
		/// Blocks the action in two cases. The first is a version whose version information is
		/// empty and whose first matching step action would move it to a status that requires
		/// version information. The second is this recipe's own version information being empty
		/// while either its current status or the target status requires it. In either case a
		/// warning is shown and false is returned.
		/// </summary>
		public bool ValidateRequiredVersionInformation(BestmixWorkflowAction workflowAction)
		{
			var requireNewVersionInfoForStatus = StatusSettingsHelper.CanVersionInformationBeRequired(Recipe);

			var nextStatus = workflowAction.Name == BestmixWorkflowAction.Proceeded.Name ? GetStatusAfterProceed() : GetStatusAfterReject();
			var requireNewVersionInfoForNextStatus = nextStatus.StatusSettings.Any(x => x.ActionName == StatusSettingAction.VersionInformationRequired.Name);

			// Check if desired version info is missing
			var requireVersionInfo = RecipeVersions.Any(recipeVersion =>
			{
				if (recipeVersion.VersionInformation == null || recipeVersion.VersionInformation.IsEmpty())
				{
					var currentStep = GetCurrentStatusStepValue();
					// Only the first action whose source status matches the version is considered;
					// -2 matches any status.
					var setVersionInfoAction = (workflowAction.Name == BestmixWorkflowAction.Proceeded.Name ? currentStep.ActionsAfterProceed : currentStep.ActionsAfterReject).
						FirstOrDefault(action => action.StatusFromId == -2 || action.StatusFromId == recipeVersion.StatusId);
					if (setVersionInfoAction != null)
					{
						return setVersionInfoAction.StatusTo.StatusSettings.Any(setting => setting.ActionName == StatusSettingAction.VersionInformationRequired.Name);
					}
				}

				return false;
			}) || (Recipe.VersionInformation.IsEmpty() && (requireNewVersionInfoForStatus || requireNewVersionInfoForNextStatus));

			if (requireVersionInfo)
			{
				var messageToken = workflowAction.Name == BestmixWorkflowAction.Proceeded.Name ? BestmixToken.MsgBox_WorkflowProceedBlockedByVersionInformation : BestmixToken.MsgBox_WorkflowRejectBlockedByVersionInformation;
				_parent.DialogProvider.ShowMessageBox(_parent, messageToken, BestmixDomainType.Workflow.TranslateToken, MsgBoxButton.OK, MsgBoxImage.Warning);
			}

			return !requireVersionInfo;
		}

		/// <summary>
		/// Checks only when the current step names a compliance framework and that framework is
		/// active; otherwise it returns true with no record. An Error level blocks and informs the
		/// user. A Warning level asks for a Yes/No confirmation. Any other level continues. The
		/// record is returned so it can be stored with the workflow log.
		/// </summary>
		public async Task<(bool continueProceed, RecipeComplianceRecord complianceRecord)> ValidateProceedCompliance(BestmixWorkflowAction workflowAction)
		{
			var currentStep = GetCurrentStatusStepValue();
			var continueProceed = true;
			RecipeComplianceRecord complianceRecord = null;
			if (currentStep.ProceedComplianceFrameworkId.HasValue)
			{
				var s = new BestmixSharedBusinessServices(_sharedBusinessServices);
				var unitNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(s, null);
				var queryAsEmpty = _applicationSettings.QueryEmptyValues == BestmixQueryEmptyValuesAs.AsEmpty;

				var complianceFramework = await _sharedBusinessServices.DomainObjectCache.Cache<ComplianceFramework>(currentStep.ProceedComplianceFrameworkId.Value);
				if (complianceFramework.IsActive)
				{
					complianceRecord = CompliancyHelper.ExecuteComplianceCheck(Recipe, complianceFramework, queryAsEmpty);
					if (complianceRecord != null)
					{
						var complianceLogMessage = await CompliancyHelper.BuildWorkflowComplianceLogMessage(complianceRecord, _sharedBusinessServices, unitNutrientConverter);

						if (complianceRecord.ComplianceLevelName == BestmixComplianceLevel.Error.Name)
						{
							continueProceed = false;

							// Matching compares the action's Name with the member names; any
							// action other than Proceeded or Approved throws once a message is
							// needed.
							var finalMessageToken = workflowAction.Name switch
							{
								nameof(BestmixWorkflowAction.Proceeded) => BestmixToken.MsgBox_WorkflowYouCannotProceedToNextStep,
								nameof(BestmixWorkflowAction.Approved) => BestmixToken.MsgBox_WorkflowYouCannotApproveThisStep,
								_ => throw new ArgumentOutOfRangeException(nameof(workflowAction), workflowAction, "Unsupported workflow action."),
							};

							// The message is the list of unmet compliance settings, a blank line,
							// then the action-specific closing sentence.
							var message = BestmixToken.MsgBox_TheFollowingSettingsForComplianceAreNotMet.WithParams(currentStep.ProceedComplianceFramework.DescriptionOrNoDescription, complianceLogMessage).TokenTranslatedValue + "\n\n" + finalMessageToken.TokenTranslatedValue;
							_parent.DialogProvider.ShowMessageBox(_parent, message.AsToken(), BestmixToken.UiLabel_ComplianceCheck, MsgBoxButton.OK, MsgBoxImage.Warning);
						}
						else if (complianceRecord.ComplianceLevelName == BestmixComplianceLevel.Warning.Name)
						{
							var finalMessageToken = workflowAction.Name switch
							{
								nameof(BestmixWorkflowAction.Proceeded) => BestmixToken.MsgBox_WorkflowProceedNextStepConfirmation,
								nameof(BestmixWorkflowAction.Approved) => BestmixToken.MsgBox_WorkflowApproveThisStepConfirmation,
								_ => throw new ArgumentOutOfRangeException(nameof(workflowAction), workflowAction, "Unsupported workflow action."),
							};

							var message = BestmixToken.MsgBox_TheFollowingSettingsForComplianceAreNotMet.WithParams(currentStep.ProceedComplianceFramework.DescriptionOrNoDescription, complianceLogMessage).TokenTranslatedValue + "\n\n" + finalMessageToken.TokenTranslatedValue;
							// Only an explicit Yes continues; a null or No result stops the
							// action.
							continueProceed = _parent.DialogProvider.ShowMessageBox(_parent, message.AsToken(), BestmixToken.UiLabel_ComplianceCheck, MsgBoxButton.YesNo, MsgBoxImage.Question) == true;
						}
					}
				}
			}

			return (continueProceed, complianceRecord);
		}
	}
}
