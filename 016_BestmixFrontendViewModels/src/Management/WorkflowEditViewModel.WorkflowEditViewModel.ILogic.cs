/*
 * Drives the edit screen for a recipe workflow. Opening the entity snapshots it as
 * OriginalWorkflow, then builds the settings forms, one step view model per workflow step, a
 * validator and the conditions query control. Toolbar buttons move, delete and renumber steps and
 * their proceed/reject actions, keeping Entity.WorkflowSteps and the step view model collection in
 * the same order. Before a save, every step and action is validated and the errors are merged into
 * the workflow. If reset-relevant settings changed against the snapshot, the user may also trigger
 * a server-side reset of the workflow's recipes.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.JsonDiffPatch;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Workflow;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Management;

public partial class WorkflowEditViewModel : EditViewModelBase<Workflow>, IHasTabIndexValidation
{
	/// <summary>
	/// Set only by SetQueryDefinitionType; the validator and LoadQueryDefinitionControl read it, so
	/// it must be set before either of them.
	/// </summary>
	private BestmixQueryDefinitionType _queryDefinitionType;

	public bool UsedEntitiesVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.PushPullFramework_TabUsedItems);

	#region Public members

	/// <summary>
	/// Returns the bound field names per tab so tab validation can flag the tab that holds an
	/// error; any unknown index gives an empty list.
	/// </summary>
	public List<string> GetFieldsOnTab(int tabIndex)
	{
		switch (tabIndex)
		{
			case TabIndexGeneral:
				return TabValidator.GetBoundFields(HeaderFormContext, WorkflowSettingsFormContext);
			case TabIndexSteps:
				// IsStepsValid is added so that errors from the step list are counted against the
				// Steps tab.
				var result = TabValidator.GetBoundFields(LastStepFormContext);
				result.Add(nameof(Workflow.IsStepsValid));
				return result;
			case TabConditions:
				return new List<string> { nameof(Workflow.ConditionsFilter) };
			default:
				return new List<string>();
		}
	}

	/// <summary>
	/// Approval roles are loaded here, before any entity is opened, because the last-step form
	/// reads ApprovalRoles through a lambda when its combo box is filled.
	/// </summary>
	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		ActionButtons    = CreateActionButtons();
		var approvalRoles = await ApiClient.GetListObjects<ListApprovalRole>();
		// Keeps only roles the user can read that belong to the recipe workflow subtype.
		ApprovalRoles = approvalRoles
						.Where(x => x.HasReadPermission && x.DomainSubTypeName == BestmixApprovalRoleType.RecipeWorkflowType.Name)
						.ToList();
	}

	public override async Task OnAfterEntityOpened()
	{
		await base.OnAfterEntityOpened();
		// The clone is the baseline that HasChangesForReset compares against, so it is taken
		// before any form can edit Entity.
		OriginalWorkflow           = Entity.Clone();
		WorkflowSettingsFormContext = CreateSettingsFormContext();
		LastStepFormContext         = await CreateLastStepContext();
		await LoadSteps();
		// This must run before the validator is built, because the validator needs the domain type
		// derived from _queryDefinitionType.
		SetQueryDefinitionType();
		ContentToken = BestmixToken.UiLabel_WorkflowConditions.WithParamsToLower(BestmixDomainType.Recipe.TranslateTokenPlural, BestmixDomainType.Recipe.Name);
		UsedEntitiesGridContext = Entity.UsedEntities.CreateUsedEntitiesGridContext();
		var validator = new WorkflowValidator(this, ApiClient.ListObjectCache, Permissions, _queryDefinitionType.GetDomainType());
		validator.BeforeValidate += OnBeforeValidate;
		Validator                 =  validator;
		var hasRightsfilterEntities = await validator.ValidateSelectedItemsRights(Entity.ConditionsFilter?.FilterGroup);
		// If the user lacks rights on entities in the saved filter, the screen closes and the
		// query control is never loaded.
		if (hasRightsfilterEntities != true)
		{
			DialogProvider.ShowMessageBox(this, BestmixToken.UiLabel_OpenWorkflowFilterEntitiesInsufficientRights, BestmixDomainType.Workflow.TranslateToken);
			await TryCloseAsync(dialogResult: true);
			return;
		}

		await LoadQueryDefinitionControl();
	}

	public override async Task OnAfterEntityRefreshed()
	{
		await base.OnAfterEntityRefreshed();
		if (SelectedTabIndex == _tabUsedEntities)
		{
			SetUsedEntitiesAndCreateGridContext();
		}
	}

	public override async Task OnAfterEntitySaved()
	{
		await base.OnAfterEntitySaved();
		// Resets both baselines after a save, so the saved state no longer counts as pending
		// changes or as a reason to reset recipes.
		QueryDefinitionControlViewModel.SetStateToNoChanges();
		OriginalWorkflow = Entity.Clone();
	}

	/// <summary>
	/// Used entities are recomputed from the conditions only when their tab is selected, not on
	/// every edit.
	/// </summary>
	public void TabChanged()
	{
		if (SelectedTabIndex == _tabUsedEntities)
		{
			SetUsedEntitiesAndCreateGridContext();
		}
	}

	/// <summary>
	/// Validates the workflow itself, each step and each step's proceed and reject actions, and
	/// collects all errors on Entity. A false return blocks the save.
	/// </summary>
	public override async Task<bool> OnBeforeEntitySave()
	{
		//some validation...
		await Validator.Validate(Entity);

		//validate on steps in list
		foreach (var viewModel in WorkflowStepEditViewModelCollection)
		{
			await viewModel.Validator.Validate(viewModel.Entity);
			// Step and action errors are copied onto the workflow, so HasValidationErrors and the
			// save-failed message reflect the whole tree.
			if (viewModel.Entity.IsValid == false)
			{
				Entity.FieldErrors.AddRange(viewModel.Entity.FieldErrors);
			}

			foreach (var actionViewModel in viewModel.WorkflowStepProceedActionViewModelCollection)
			{
				await actionViewModel.Validator.Validate(actionViewModel.Entity);
				if (actionViewModel.Entity.IsValid == false)
				{
					Entity.FieldErrors.AddRange(actionViewModel.Entity.FieldErrors);
				}
			}

			foreach (var actionViewModel in viewModel.WorkflowStepRejectActionViewModelCollection)
			{
				await actionViewModel.Validator.Validate(actionViewModel.Entity);
				if (actionViewModel.Entity.IsValid == false)
				{
					Entity.FieldErrors.AddRange(actionViewModel.Entity.FieldErrors);
				}
			}

			viewModel.StepFormContext.CalculateValidity(true);
		}

		await TabValidator.ValidateAllTabs(onlyRefresh: false);

		if (HasValidationErrors)
		{
			// An error whose token is the empty token gets its own message about recipe version
			// statuses instead of the generic save-failed dialog.
			if (Entity.FieldErrors.Any(x => x.ErrorTokenName == NorrorelTranslateToken.Empty.Name))
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.UiLabel_WorkflowRecipeVersionsStatusNotAllowed, BestmixToken.MsgBox_SaveWorkflowTitle);
			}
			else
			{
				this.ShowSaveFailedMessage(Entity);
			}

			return false;
		}

		// A new workflow has no recipes to reset, so the reset question is only asked for existing
		// ones.
		if (IsNewlyCreatedEntity == false &&
			HasChangesForReset())
		{
			if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_WorkflowResetRecipes, buttons: MsgBoxButton.YesNo, image: MsgBoxImage.Question) == true)
			{
				// The reset status comes from the lowest-sequence step. For example, with steps at
				// Sequence 2, 0 and 1, the StatusId of Sequence 0 is used. With no steps it falls
				// back to the final step status.
				var statusId = Entity.WorkflowSteps.OrderBy(x => x.Sequence).FirstOrDefault()?.StatusId ?? Entity.WorkflowSettings.FinalStepStatusId;
				var argument = new FunctionArgument()
					.WithInt(statusId)
					.WithBool(Entity.WorkflowSettings.ChangeSubRecipeStatus);
				await ApiClient.ExecuteFunction(ApiFunction.WorkflowResetRecipes, Entity, argument);
				return true;
			}

			// Answering No cancels the save, so the user cannot keep reset-relevant changes
			// without resetting.
			return false;
		}

		return true;
	}

	public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Workflow> formContext)
	{
		await base.CustomizeHeaderFormContext(formContext);
		// The subtype is shown read-only with one-way binding, so the header never writes it back.
		formContext.AddFieldText(NorrorelTranslateToken.Field_Type, e => e.DomainSubType.DisplayValue, DisplayWidth.Fixed300)
					.WithIsReadOnly()
					.WithIsOneWayBinding();
		formContext.AddFieldCheckBox(BestmixToken.Field_Active, e => e.IsActive);
	}

	#endregion Public members

	#region Non-Public members

	private NorrorelFormContext<Workflow> CreateSettingsFormContext()
	{
		var formContext = new NorrorelFormContext<Workflow>();
		formContext.AddFieldLabel(BestmixToken.UiLabel_ActionsAfterProceedReject)
					.WithShowLabelAsBold();
		// allowNullInput lets the email step be cleared. The callback writes the picked value
		// straight into WorkflowSettings.
		formContext.AddFieldEnumLookup(BestmixToken.Field_SendEmailToRoleUsersOf, e => e.WorkflowSettings.EmailWorkflowStepName, NorrorelEnum.GetAll<BestmixWorkflowStep>(),
					arg =>
					{
						Entity.WorkflowSettings.EmailWorkflowStepName = arg;
						return Task.FromResult(true);
					}, DisplayWidth.Fixed300, allowNullInput: true);
		formContext.AddFieldCheckBox(BestmixToken.Field_AuditTrailAskReasonForChange, e => e.WorkflowSettings.AskReasonForChange);
		formContext.AddFieldCheckBox(BestmixToken.Field_ChangeStatusSubRecipesWithoutWorkflow, e => e.WorkflowSettings.ChangeSubRecipeStatus);
		// Entity is attached after the fields are added. The same pattern is used in
		// CreateLastStepContext.
		formContext.Entity = Entity;
		return formContext;
	}

	private async Task<NorrorelFormContext<Workflow>> CreateLastStepContext()
	{
		var formContext   = new NorrorelFormContext<Workflow>();
		// Offers only readable statuses defined for recipes, ordered by their Sequence.
		var statusItems  = (await ApiClient.GetListObjects<ListStatus>(ApiFilter.ForField("ForDomainTypeName", BestmixDomainType.Recipe.Name)))
							.Where(x => x.HasReadPermission)
							.OrderBy(x => x.Sequence);
		formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_FinalStep, e => e.WorkflowSettings.FinalStepStatus, statusItems, null, null,
					arg =>
					{
						// Clearing the lookup passes null, which clears FinalStepStatusId.
						Entity.WorkflowSettings.FinalStepStatusId = arg?.Id;
						return Task.CompletedTask;
					}).WithIsRequired();
		formContext.AddFieldTokenCheckedComboBox(BestmixToken.Field_RolesForEmailNotification, x => x.WorkflowSettings.EmailNotificationRoles, DisplayWidth.Fixed600, () => ApprovalRoles , ApprovalRolesSelected)
					.WithDisplayMember(nameof(ListApprovalRole.DescriptionOrNoDescription))
					.WithIndentation();
		formContext.Entity = Entity;
		return formContext;
	}

	/// <summary>
	/// Maps the checked roles to their ids. A null list passes null to SetApprovalRoles, and null
	/// items are skipped.
	/// </summary>
	private Task ApprovalRolesSelected(IEnumerable list)
	{
		var approvalRoles = list?.Cast<ListApprovalRole>().Where(x => x != null);
		Entity.WorkflowSettings.SetApprovalRoles(approvalRoles?.Select(x => x.Id));
		return Task.CompletedTask;
	}

	/// <summary>
	/// Rebuilds the step view models in Sequence order. A workflow with no steps gets one new step,
	/// so the list is never empty after loading.
	/// </summary>
	public async Task LoadSteps()
	{
		WorkflowStepEditViewModelCollection.Clear();
		if (Entity.WorkflowSteps.Any())
		{
			foreach (var workflowStepValue in Entity.WorkflowSteps.OrderBy(x => x.Sequence))
			{
				var stepValueViewModel = new WorkflowStepEditViewModel(this);
				await stepValueViewModel.OpenEntity(Entity, workflowStepValue.Sequence);
				WorkflowStepEditViewModelCollection.Add(stepValueViewModel);
			}
		}
		else
		{
			var stepValueViewModel = new WorkflowStepEditViewModel(this);
			await stepValueViewModel.CreateNew(Entity);
			WorkflowStepEditViewModelCollection.Add(stepValueViewModel);
		}
	}

	/// <summary>
	/// Keeps only the given step selected and clears every action selection in all steps, so only
	/// one thing is selected at a time.
	/// </summary>
	public void UncheckOtherSteps(int stepSequenceException)
	{
		foreach (var viewModel in WorkflowStepEditViewModelCollection)
		{
			if (viewModel.Entity.Sequence != stepSequenceException)
			{
				viewModel.Selected = false;
			}

			viewModel.WorkflowStepProceedActionViewModelCollection.ForEach(x => x.Selected = false);
			viewModel.WorkflowStepRejectActionViewModelCollection.ForEach(x => x.Selected = false);
		}
	}

	/// <summary>
	/// For the main step, only the action with the given sequence on the chosen side (proceed or
	/// reject) stays selected. The other side is cleared, and every other step loses all its
	/// selections.
	/// </summary>
	public void UncheckOtherSubSteps(int mainStepSequence, int subStepSequenceException, bool isProceed)
	{
		foreach (var viewModel in WorkflowStepEditViewModelCollection)
		{
			if (viewModel.Entity.Sequence != mainStepSequence)
			{
				viewModel.WorkflowStepProceedActionViewModelCollection.ForEach(x => x.Selected = false);
				viewModel.WorkflowStepRejectActionViewModelCollection.ForEach(x => x.Selected = false);
				viewModel.Selected = false;
			}
			else
			{
				// The actions are copied into a list so both collection types can be filtered
				// through their shared base type.
				var actions = isProceed
								? new List<WorkflowStepActionViewModelBase>(viewModel.WorkflowStepProceedActionViewModelCollection)
								: new List<WorkflowStepActionViewModelBase>(viewModel.WorkflowStepRejectActionViewModelCollection);
				if (isProceed)
				{
					viewModel.WorkflowStepRejectActionViewModelCollection.ForEach(x => x.Selected = false);
				}
				else
				{
					viewModel.WorkflowStepProceedActionViewModelCollection.ForEach(x => x.Selected = false);
				}

				foreach (var actionVm in actions.Where(actionVm => actionVm.Entity.Sequence != subStepSequenceException))
				{
					actionVm.Selected = false;
				}
			}
			// The step rows themselves are always deselected here, including the main step,
			// because an action is selected instead.
			viewModel.Selected = false;
		}
	}

	public async Task AddStep()
	{
		var workflowStepValueViewModel = new WorkflowStepEditViewModel(this);
		await workflowStepValueViewModel.CreateNew(Entity);
		WorkflowStepEditViewModelCollection.Add(workflowStepValueViewModel);
	}

	private NorrorelMenuItemCollection CreateActionButtons()
	{
		var collection = new NorrorelMenuItemCollection();
		collection.Add(CreateMoveUpButton());
		collection.Add(CreateMoveDownButton());
		collection.Add(CreateDeleteButton());
		return collection;
	}

	private NorrorelMenuItem CreateMoveUpButton()
	{
		// Moves the selected step up only if a step with Sequence one lower exists, so the first
		// step stays in place.
		var dialog = CommandBuilder
					.CreateAsync(async o =>
					{
						//step selected
						var anyStepSelected = WorkflowStepEditViewModelCollection
												.Where(x => x.Selected)
												.Any();
						if (anyStepSelected)
						{
							var selectedStepViewModel = GetSelectedViewModel();
							//if not first step in list
							var prevStepViewModel = WorkflowStepEditViewModelCollection
													.FirstOrDefault(x => x.Entity.Sequence == selectedStepViewModel.Entity.Sequence - 1);
							if (prevStepViewModel != null)
							{
								await MoveUpTask(selectedStepViewModel);
							}
						}
					});
		return new NorrorelMenuButton(BestmixToken.Button_MoveUp, NorrorelImage.MoveUp, dialog);
	}

	private NorrorelMenuItem CreateMoveDownButton()
	{
		// Moves the selected step down only if a step with Sequence one higher exists, so the last
		// step stays in place.
		var dialog = CommandBuilder
					.CreateAsync(async o =>
					{
						//step selected
						var anyStepSelected = WorkflowStepEditViewModelCollection
												.Where(x => x.Selected)
												.Any();
						if (anyStepSelected)
						{
							var selectedStepViewModel = GetSelectedViewModel();
							//if not last step in list
							var nextStepViewModel = WorkflowStepEditViewModelCollection
													.FirstOrDefault(x => x.Entity.Sequence == selectedStepViewModel.Entity.Sequence + 1);
							if (nextStepViewModel != null)
							{
								await MoveDownTask(selectedStepViewModel);
							}
						}
					});
		return new NorrorelMenuButton(BestmixToken.Button_MoveDown, NorrorelImage.MoveDown, dialog);
	}

	private NorrorelMenuItem CreateDeleteButton()
	{
		// Deletes one item per press, with priority: a selected step first, then a selected
		// proceed action, then a selected reject action. Each branch removes the item from both
		// the entity and the view model collection so the two stay aligned.
		var dialog = CommandBuilder.CreateAsync(async o =>
		{
			var anyStepSelected = WorkflowStepEditViewModelCollection.Any(x => x.Selected);
			var anyStepProceedActionSelected = WorkflowStepEditViewModelCollection.Any(x => x.WorkflowStepProceedActionViewModelCollection.Any(a => a.Selected));
			var anyStepRejectActionSelected = WorkflowStepEditViewModelCollection.Any(x => x.WorkflowStepRejectActionViewModelCollection.Any(a => a.Selected));

			if (!anyStepSelected && !anyStepProceedActionSelected && !anyStepRejectActionSelected)
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_SelectAStepOrActionToDelete, image: MsgBoxImage.Question);
			}
			else if (anyStepSelected)
			{
				//delete workflow step
				var item = GetSelectedViewModel();
				Entity.WorkflowSteps.Remove(item.Entity);
				WorkflowStepEditViewModelCollection.Remove(item);
				// Renumbering closes the gap. For example, deleting Sequence 1 from 0, 1, 2 leaves
				// 0 and 1.
				await UpdateWorkflowStepSequenceNumbers();
			}
			else if (anyStepProceedActionSelected)
			{
				//delete workflow action
				var item = WorkflowStepEditViewModelCollection.FirstOrDefault(stepVm => stepVm.WorkflowStepProceedActionViewModelCollection.Any(actionVm => actionVm.Selected));
				if (item != null)
				{
					var actionVm = item.WorkflowStepProceedActionViewModelCollection.FirstOrDefault(actionVm => actionVm.Selected);

					if (actionVm != null)
					{
						item.Entity.ActionsAfterProceed.Remove(actionVm.Entity);
						item.WorkflowStepProceedActionViewModelCollection.Remove(actionVm);
						UpdateWorkflowActionSequenceNumbers(item.WorkflowStepProceedActionViewModelCollection);
					}
				}
			}
			else if (anyStepRejectActionSelected)
			{
				//delete workflow action
				var item = WorkflowStepEditViewModelCollection.FirstOrDefault(stepVm => stepVm.WorkflowStepRejectActionViewModelCollection.Any(actionVm => actionVm.Selected));
				if (item != null)
				{
					var actionVm = item.WorkflowStepRejectActionViewModelCollection.FirstOrDefault(actionVm => actionVm.Selected);

					if (actionVm != null)
					{
						item.Entity.ActionsAfterReject.Remove(actionVm.Entity);
						item.WorkflowStepRejectActionViewModelCollection.Remove(actionVm);
						UpdateWorkflowActionSequenceNumbers(item.WorkflowStepRejectActionViewModelCollection);
					}
				}
			}
		}, key: Key.Delete);
		return new NorrorelMenuButton(NorrorelTranslateToken.Button_Delete, NorrorelImage.Delete, dialog);
	}

	/// <summary>
	/// Uses Sequence as the collection index, which holds because UpdateWorkflowStepSequenceNumbers
	/// sets each Sequence to its position. Selected step 1 becomes Move(1, 2), and the steps are
	/// then renumbered.
	/// </summary>
	private async Task MoveDownTask(WorkflowStepEditViewModel stepViewModel)
	{
		if (stepViewModel != null)
		{
			WorkflowStepEditViewModelCollection.Move(stepViewModel.Entity.Sequence, stepViewModel.Entity.Sequence + 1);
			await UpdateWorkflowStepSequenceNumbers();
		}
	}

	private async Task MoveUpTask(WorkflowStepEditViewModel stepViewModel)
	{
		if (stepViewModel != null)
		{
			WorkflowStepEditViewModelCollection.Move(stepViewModel.Entity.Sequence, stepViewModel.Entity.Sequence - 1);
			await UpdateWorkflowStepSequenceNumbers();
		}
	}

	private WorkflowStepEditViewModel GetSelectedViewModel()
	{
		var selectedViewModel = WorkflowStepEditViewModelCollection
								.FirstOrDefault(x => x.Selected);
		return selectedViewModel;
	}

	/// <summary>
	/// Updates the sequence in the objects, based on the order in the viewmodels.
	/// </summary>
	/// <returns></returns>
	private async Task UpdateWorkflowStepSequenceNumbers()
	{
		// Numbers start at 0 to match collection indexes. Each step's form contexts are rebuilt
		// after its Sequence changes.
		var sequence = 0;
		foreach (var stepViewModel in WorkflowStepEditViewModelCollection)
		{
			stepViewModel.Entity.Sequence = sequence++;
			await stepViewModel.RebuildStepFormContexts();
		}
	}

	private void UpdateWorkflowActionSequenceNumbers(IEnumerable<WorkflowStepActionViewModelBase> viewModelCollection)
	{
		var sequence = 0;
		foreach (var viewModel in viewModelCollection)
		{
			viewModel.Entity.Sequence = sequence++;
		}
	}

	private void SetQueryDefinitionType()
	{
		// Only the recipe workflow subtype has a query definition type. Any other subtype throws
		// while the entity is being opened.
		if (Entity.DomainSubTypeName == "RecipeWorkflow")
		{
			_queryDefinitionType = BestmixQueryDefinitionType.RecipeWorkflowQueryDefintion;
		}
		else
		{
			throw new NotImplementedException("Query definition type for " + Entity.DomainSubTypeName + " is not implemented yet.");
		}
	}

	private void SetUsedEntitiesAndCreateGridContext()
	{
		Entity.UsedEntities       = FilterReferenceHelper.GetUsedEntities(Entity.ConditionsJson, BestmixQueryDefinitionType.RecipeWorkflowQueryDefintion.Name);
		UsedEntitiesGridContext = Entity.UsedEntities.CreateUsedEntitiesGridContext();
	}

	/// <summary>
	/// In view mode or without update rights, query edits are never reported as changes.
	/// </summary>
	private bool HasChangesInQuery()
	{
		if (!HasAccessUpdate || IsViewMode)
		{
			return false;
		}

		return QueryDefinitionControlViewModel?.HasChanges ?? false;
	}

	public override async Task<bool> HasPendingChanges()
	{
		// Query changes are checked first, and the base check runs only when there are none.
		var hasChanges = HasChangesInQuery();
		if (!hasChanges)
		{
			hasChanges = await base.HasPendingChanges();
		}

		return hasChanges;
	}

	private async Task LoadQueryDefinitionControl()
	{
		// After a JSON change the callback stores the conditions and reloads the control. The
		// initial load is then marked unchanged so HasChangesInQuery starts false.
		var factory = await QueryViewModelFactory.CreateInstance(this, () => false, _queryDefinitionType, isComplianceSettingsQueryDefinition: false, buildFilterForCompendium: false);

		var viewModelToDtoMapper = factory.CreateViewModelToDtoMapper();
		QueryDefinitionControlViewModel = new QueryDefinitionControlViewModel(this, factory, viewModelToDtoMapper, _queryDefinitionType, async json =>
		{
			Entity.SetConditionsJson(json);
			await QueryDefinitionControlViewModel.LoadFilter(Entity.ConditionsFilter);
		}, true);
		await QueryDefinitionControlViewModel.LoadFilter(Entity.ConditionsFilter);
		QueryDefinitionControlViewModel.SetStateToNoChanges();
	}

	/// <summary>
	/// Runs before each validation and writes the query control's current filter and
	/// customer-specific filter into the entity's conditions, so validation checks what is on
	/// screen. A null filter name gives a null customer filter.
	/// </summary>
	private void OnBeforeValidate(object sender, Workflow entity)
	{
		var customerSpecificFilter = QueryDefinitionControlViewModel.SelectedCustomerSpecificFilterName == null
										? (RecipeCustomerSpecificFilter?)null
										: NorrorelEnum.GetByName<RecipeCustomerSpecificFilter>(QueryDefinitionControlViewModel.SelectedCustomerSpecificFilterName);
		var dtofilter = QueryDefinitionControlViewModel.GetFilterDto() as RecipeWorkflowFilterGroup;

		var filter    = new RecipeWorkflowFilter(dtofilter, customerSpecificFilter);
		Entity.SetConditionsJson(filter);
		QueryDefinitionControlViewModel.ShowValidationErrors();
	}

	/// <summary>
	/// Reports true for a new or removed step, a changed final step status, or a change to any
	/// approval setting except AutomaticallyProceedWhenApproved. Steps are matched to the snapshot
	/// by DomainKey.
	/// </summary>
	public bool HasChangesForReset()
	{
		var diffPatcher = new NorrorelJsonDiffPatcher();
		foreach (var step in Entity.WorkflowSteps)
		{
			var original = OriginalWorkflow.WorkflowSteps.FirstOrDefault(x => x.DomainKey == step.DomainKey);
			if (original != null)
			{
				if (diffPatcher.GetChanges(step.ApprovalSettings, original.ApprovalSettings).Any(x => !x.Path.Contains(nameof(WorkflowApprovalSettings.AutomaticallyProceedWhenApproved))))
					return true;
			}
			else
			{
				return true;
			}
		}

		if (Entity.WorkflowSettings.FinalStepStatusId != OriginalWorkflow.WorkflowSettings.FinalStepStatusId)
			return true;

		// The count check catches steps deleted since the snapshot, which the loop over current
		// steps cannot see.
		if (Entity.WorkflowSteps.Count != OriginalWorkflow.WorkflowSteps.Count)
			return true;

		return false;
	}

	#endregion Non-Public members
}
