/*
 * A dialog view model that lets the user pick recipes that sit under a workflow and apply one
 * batch approval action to all of them. On initialization it loads the readable recipes once and
 * builds folder navigation, a filter control, one grid row per recipe with a readable workflow,
 * and a form with the action lookup. Folder and filter choices each replace one half of an AND
 * filter that the grid reads lazily. Selection is tracked in SelectedItems alongside each row's
 * Selected flag. On confirm it locks the chosen recipes, validates them, may ask for a reason for
 * change, calls the batch approval API and then releases the lock group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Norrorel.Framework.Core;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Recipes;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Workflow
{
	public class WorkflowBatchApproveDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
	{
		/// <summary>
		/// Ids passed in by the caller that mark rows as checked when GetRecipeRows builds them;
		/// ids with no matching row are ignored.
		/// </summary>
		private readonly List<int> _defaultSelectedIds;
		/// <summary>
		/// Folder handed to the folder navigation as its starting folder; null is passed through
		/// unchanged.
		/// </summary>
		private readonly int? _selectedFolderId;
		private readonly ApplicationSettings _applicationSettings;
		/// <summary>
		/// The lock group is created in OnInitialized, filled in TryLockRecipes and unlocked at the
		/// end of a Confirm that gets through every step.
		/// </summary>
		private EntityLockHelper _entityLockHelper;
		private NorrorelFormContext2<WorkflowBatchApproveDialogViewModel> _formContext;
		private NorrorelGridContext<RecipeBatchApproveRow> _gridContext;
		/// <summary>
		/// Rows backing the grid; the grid reads them through its DynamicItems delegate, so it
		/// always sees the current list.
		/// </summary>
		private List<RecipeBatchApproveRow> _recipeRows = new List<RecipeBatchApproveRow>();
		private WindowUserSetting _windowSetting;
		private string _batchApprovalActionName;
		private FolderNavigationViewModel<ListRecipe> _recipeFolderNavigation;
		private IControlUserSetting _gridLayoutUserSettings;
		/// <summary>
		/// Readable recipes loaded once in OnInitialized; they feed the folder navigation, the grid
		/// rows and the version lookup in GetAllVersions.
		/// </summary>
		private List<ListRecipe> _cachedListRecipes = new List<ListRecipe>();
		private IFilterControlViewModel _filterControlViewModel;
		/// <summary>
		/// Restricts rows to a folder; set by RecipeFolderChanged.
		/// </summary>
		private NorrorelFilter<RecipeBatchApproveRow> _folderFilter;
		/// <summary>
		/// Restricts rows to the filter control's query result; set by
		/// OnFilterControlQueryResultChanged.
		/// </summary>
		private NorrorelFilter<RecipeBatchApproveRow> _queryFilter;
		private AuditTrailReasonForChange _reasonForChange;

		public override NorrorelImage Image => Bestmix.Domain.NorrorelEnums.BestmixImage.Workflow;

		public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_BatchProcessingRecipesApproveWorkflowStep;

		public NorrorelFormContext2<WorkflowBatchApproveDialogViewModel> FormContext
		{
			get
			{
				return this._formContext;
			}
			set
			{
				if (Equals(this._formContext, value))
				{
					return;
				}
				this._formContext = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(FormContext)));
			}
		}

		public NorrorelGridContext<RecipeBatchApproveRow> GridContext
		{
			get
			{
				return this._gridContext;
			}
			set
			{
				if (Equals(this._gridContext, value))
				{
					return;
				}
				this._gridContext = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(GridContext)));
			}
		}

		public List<RecipeBatchApproveRow> RecipeRows
		{
			get
			{
				return this._recipeRows;
			}
			set
			{
				if (Equals(this._recipeRows, value))
				{
					return;
				}
				this._recipeRows = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(RecipeRows)));
			}
		}

		/// <summary>
		/// Kept in step with the rows' Selected flags by the deselect, clear, cell and header check
		/// box handlers; Confirm works only from this collection.
		/// </summary>
		public NorrorelObservableCollection<RecipeBatchApproveRow> SelectedItems { get; } = new NorrorelObservableCollection<RecipeBatchApproveRow>();

		public ICommand DeselectItems { get; }

		public ICommand ClearSelectionCommand { get; }

		/// <summary>
		/// Nothing raises a change for this automatically, so every method that changes
		/// SelectedItems notifies it explicitly to refresh the count.
		/// </summary>
		public NorrorelTranslateToken SelectedItemsToken => NorrorelTranslateToken.UILabel_SelectedEntities.WithParams(SelectedItems.Count());

		public WindowUserSetting WindowSetting
		{
			get
			{
				return this._windowSetting;
			}
			set
			{
				if (Equals(this._windowSetting, value))
				{
					return;
				}
				this._windowSetting = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(WindowSetting)));
			}
		}

		public string BatchApprovalActionName
		{
			get
			{
				return this._batchApprovalActionName;
			}
			set
			{
				if (string.Equals(this._batchApprovalActionName, value, StringComparison.Ordinal))
				{
					return;
				}
				this._batchApprovalActionName = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(BatchApprovalActionName)));
			}
		}

		public FolderNavigationViewModel<ListRecipe> RecipeFolderNavigation
		{
			get
			{
				return this._recipeFolderNavigation;
			}
			set
			{
				if (Equals(this._recipeFolderNavigation, value))
				{
					return;
				}
				this._recipeFolderNavigation = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(RecipeFolderNavigation)));
			}
		}

		public IControlUserSetting GridLayoutUserSettings
		{
			get
			{
				return this._gridLayoutUserSettings;
			}
			set
			{
				if (Equals(this._gridLayoutUserSettings, value))
				{
					return;
				}
				this._gridLayoutUserSettings = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(GridLayoutUserSettings)));
			}
		}

		public List<ListRecipe> CachedListRecipes
		{
			get
			{
				return this._cachedListRecipes;
			}
			set
			{
				if (Equals(this._cachedListRecipes, value))
				{
					return;
				}
				this._cachedListRecipes = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(CachedListRecipes)));
			}
		}

		public IList<NorrorelTranslateToken> Errors { get; } = new NorrorelObservableCollection<NorrorelTranslateToken>();

		public IFilterControlViewModel FilterControlViewModel
		{
			get
			{
				return this._filterControlViewModel;
			}
			set
			{
				if (Equals(this._filterControlViewModel, value))
				{
					return;
				}
				this._filterControlViewModel = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(FilterControlViewModel)));
			}
		}

		/// <summary>
		/// A new AND filter is built on every read, so a row must pass both the folder filter and
		/// the query filter; both setters notify this property so the grid re-reads it through
		/// DynamicFixedFilter.
		/// </summary>
		public NorrorelFilter<RecipeBatchApproveRow> RecipeRowFilter => new NorrorelFilter<RecipeBatchApproveRow>(NorrorelBooleanOperator.AND, this.FolderFilter, this.QueryFilter);

		public NorrorelFilter<RecipeBatchApproveRow> FolderFilter
		{
			get
			{
				return this._folderFilter;
			}
			set
			{
				if (Equals(this._folderFilter, value))
				{
					return;
				}
				this._folderFilter = value;
				// RecipeRowFilter is derived from this value, so its change is raised as well.
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(RecipeRowFilter)));
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(FolderFilter)));
			}
		}

		public NorrorelFilter<RecipeBatchApproveRow> QueryFilter
		{
			get
			{
				return this._queryFilter;
			}
			set
			{
				if (Equals(this._queryFilter, value))
				{
					return;
				}
				this._queryFilter = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(RecipeRowFilter)));
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(QueryFilter)));
			}
		}

		/// <summary>
		/// One object is shared with ReasonForChangeViewModel in Confirm, and its ReasonForChange
		/// text is later sent in the approval argument.
		/// </summary>
		private AuditTrailReasonForChange ReasonForChange
		{
			get
			{
				return this._reasonForChange;
			}
			set
			{
				if (Equals(this._reasonForChange, value))
				{
					return;
				}
				this._reasonForChange = value;
				base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ReasonForChange)));
			}
		}

		/// <summary>
		/// selectedProductIds is copied into a list at once, so it is enumerated a single time.
		/// </summary>
		public WorkflowBatchApproveDialogViewModel(IEnumerable<int> selectedProductIds, int? selectedFolderId)
		{
			_defaultSelectedIds = selectedProductIds.ToList();
			_selectedFolderId = selectedFolderId;
			// These settings decide whether the Version column is shown, how widely recipes are
			// locked and whether a reason for change is asked.
			_applicationSettings = new ApplicationSettings(ClientContext);
			_entityLockHelper = new EntityLockHelper();
			
			base.UseModernStyle = false;
			// The window setting defaults to 800 by 600 when none is stored yet.
			base.WindowUserSetting = base.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Recipe_ApproveWorkflowDialog, 800d, 600d);
			GridLayoutUserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_ApproveWorkflowGridLayout);
			base.ConfirmOverrideToken = BestmixToken.UiLabel_Finish;
			ReasonForChange = new AuditTrailReasonForChange();
			// The command parameter is cast straight to a row, so it must be a
			// RecipeBatchApproveRow or the cast throws.
			DeselectItems = base.CommandBuilder.Create(delegate(object o)
			{
				ExecuteDeselectCommand((RecipeBatchApproveRow)o);
			});
			ClearSelectionCommand = base.CommandBuilder.Create(OnClearSelectionCommand);
		}

		/// <summary>
		/// The row's flag is cleared as well as removing it from SelectedItems so its grid check
		/// box shows unchecked.
		/// </summary>
		private void ExecuteDeselectCommand(RecipeBatchApproveRow item)
		{
			item.Selected = false;
			SelectedItems.Remove(item);
			NotifyOfPropertyChange(() => SelectedItemsToken);
		}

		private void OnClearSelectionCommand()
		{
			// Each row is unchecked before Clear, since afterwards the selected rows can no longer
			// be reached through this collection.
			SelectedItems.ForEach(delegate(RecipeBatchApproveRow x)
			{
				x.Selected = false;
			});
			SelectedItems.Clear();
			NotifyOfPropertyChange(() => SelectedItemsToken);
		}

		/// <summary>
		/// The order matters: CachedListRecipes must be filled before the folder navigation and
		/// GetRecipeRows use it, and RecipeRows must exist before the grid starts reading it.
		/// </summary>
		public override async Task OnInitialized()
		{
			await base.OnInitialized();
			
			BatchApprovalActionName = BestmixBatchApprovalAction.Approval.Name;

			var listRecipes = await ApiClient.GetListObjects<ListRecipe>(null, false);
			// Recipes the user may not read are dropped here and never reach the navigation, the
			// grid or the lock lookup.
			CachedListRecipes = listRecipes.Where(x => x.HasReadPermission).ToList();
			RecipeFolderNavigation = new FolderNavigationViewModel<ListRecipe>(CachedListRecipes, RecipeFolderChanged, null, null, false, false, false, _selectedFolderId, false, false);
			// The filter control reports each new query result through
			// OnFilterControlQueryResultChanged.
			FilterControlViewModel = await new FilterControlViewModelFactory().CreateFilterControl(NorrorelDomainType.GetByType(typeof(ListRecipe)), OnFilterControlQueryResultChanged, true, "Overview", true);
			
			RecipeRows = GetRecipeRows();
			GridContext = CreateGridContext();
			FormContext = CreateFormContext();

			// The lock group starts empty; recipes are only added to it when Confirm runs.
			await _entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), this);
		}

		/// <summary>
		/// Ignored until the filter control exists, since the callback can fire while it is still
		/// being created.
		/// </summary>
		private void OnFilterControlQueryResultChanged()
		{
			if(FilterControlViewModel == null)
			{
				return;
			}
			// The result ids go into a hash set for lookups by RecipeId; when there is no result,
			// QueryFilter becomes a filter built without arguments.
			var ids = FilterControlViewModel.QueryResult?.ToHashSet();
			QueryFilter = ids != null ? new NorrorelFilter<RecipeBatchApproveRow>(x => x.RecipeId, ids, true) : new NorrorelFilter<RecipeBatchApproveRow>();
		}

		/// <summary>
		/// A chosen folder whose HierarchicalId is not -1 limits rows to that folder's own Id, so
		/// folder 12 keeps rows whose Recipe.FolderId is 12; a null folder or one with
		/// HierarchicalId -1 builds the filter from allFolderIds instead.
		/// </summary>
		private void RecipeFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFolderIds)
		{
			FolderFilter = folder != null && folder.HierarchicalId != -1 ? new NorrorelFilter<RecipeBatchApproveRow>(x => x.Recipe.FolderId, new int[1] { folder.Id }) : new NorrorelFilter<RecipeBatchApproveRow>(x => x.Recipe.FolderId, allFolderIds, false);
		}

		/// <summary>
		/// Only recipes with a WorkflowId whose workflow is readable get a row; for default ids {5,
		/// 9} where recipe 9 has no workflow, only the row for 5 starts checked.
		/// </summary>
		private List<RecipeBatchApproveRow> GetRecipeRows()
		{
			var recipeRows = CachedListRecipes
				.Where(x => x.WorkflowId.HasValue && x.Workflow.HasReadPermission)
				.Select(x => new RecipeBatchApproveRow
				{
					RecipeId = x.Id,
					Selected = _defaultSelectedIds.Contains(x.Id)
				})
				.ToList();

			// SelectedItems is appended to and not cleared, so this expects a single call, as
			// OnInitialized makes.
			SelectedItems.AddRange(recipeRows.Where(x => x.Selected));
				
			NotifyOfPropertyChange(() => SelectedItemsToken);

			return recipeRows;
		}
		
		public NorrorelGridContext<RecipeBatchApproveRow> CreateGridContext()
		{
			NorrorelGridContext<RecipeBatchApproveRow> gridContext = new NorrorelGridContext<RecipeBatchApproveRow>();
			// The check box column writes Selected, reports each cell change to OnSelectChanged
			// and routes the header check box to HeaderCheckBoxChanged.
			gridContext.AddFieldCheckBox(BestmixToken.Field_Select, x => x.Selected, true, OnSelectChanged).WithShowHeaderCheckBox(true).WithHeaderCheckboxChanged(HeaderCheckBoxChanged);
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code);
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionText);
			// Extended description is present but hidden until the user shows it.
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText).WithIsVisible(false);
			gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Recipe.SiteDescription);
			gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.CustomerDescription);
			gridContext.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.Recipe.AnimalType.DescriptionOrNoDescription);
			// The Version column is only added when recipe versions are in use.
			if (_applicationSettings.UseRecipeVersions)
			{
				gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
			}
			gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Recipe.Status.DescriptionOrNoDescription);
			gridContext.AddFieldLabel(BestmixToken.Field_Workflow, x => x.Recipe.Workflow.DisplayValue);
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.Recipe.ModifiedByUserName);
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => x.Recipe.ModifiedOnLocalTime);
			gridContext.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_ApproveWorkflowGrid);
			// Both are delegates, so the grid picks up replaced rows and filters without a new
			// grid context.
			gridContext.DynamicItems = () => RecipeRows;
			gridContext.DynamicFixedFilter = () => RecipeRowFilter;
			return gridContext;
		}

		private Task OnSelectChanged(RowCellValue arg)
		{
			// Only a boxed true counts as checked; any other value removes the row.
			if (arg.CellValue is true)
			{
				// The "as" cast gives null for a row of another type.
				SelectedItems.Add(arg.CurrentRow as RecipeBatchApproveRow);
			} 
			else
			{
				SelectedItems.Remove(arg.CurrentRow as RecipeBatchApproveRow);
			}
			NotifyOfPropertyChange(() => SelectedItemsToken);
			return Task.CompletedTask;
		}

		private NorrorelFormContext2<WorkflowBatchApproveDialogViewModel> CreateFormContext()
		{
			NorrorelFormContext2<WorkflowBatchApproveDialogViewModel> formContext = new NorrorelFormContext2<WorkflowBatchApproveDialogViewModel>(this);
			// One lookup lists every BestmixBatchApprovalAction and is bound to
			// BatchApprovalActionName, which starts as Approval in OnInitialized.
			formContext.AddFieldEnumLookup(BestmixToken.UiLabel_Action, x => x.BatchApprovalActionName, NorrorelEnum.GetAll<BestmixBatchApprovalAction>(), OnApproveActionChanged, DisplayWidth._300);
			return formContext;
		}

		private Task OnApproveActionChanged(string batchApprovalActionName)
		{
			BatchApprovalActionName = batchApprovalActionName;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Acts only on the rows the grid currently shows after filtering; when VisibleItems is
		/// missing nothing changes but the count notification.
		/// </summary>
		private void HeaderCheckBoxChanged(bool selected)
		{
			var items = GridContext.VisibleItems?.Invoke();
			if(items != null)
			{
				// The visible rows are taken in RecipeRows order.
				var visibleRecipeRows = RecipeRows.Where(items.Contains).ToList();
				foreach(var visibleRecipeRow in visibleRecipeRows)
				{
					visibleRecipeRow.Selected = selected;
				}
				// After a header check SelectedItems holds exactly the visible rows, and after an
				// uncheck it is empty.
				SelectedItems.Clear();
				if (selected)
				{
					SelectedItems.AddRange(visibleRecipeRows);
				}
			}
			NotifyOfPropertyChange(() => SelectedItemsToken);
		}

		/// <summary>
		/// Steps run in a fixed order: lock, validate, ask for a reason if needed, execute, unlock;
		/// each earlier step can return false and stop the rest.
		/// </summary>
		public override async Task<bool> Confirm()
		{
			List<ListRecipe> selectedRecipes = SelectedItems.Select(x => x.Recipe).ToList();

			//Check for locks
			if(!await TryLockRecipes(selectedRecipes))
			{
				return false;
			}
			
			// Null means the selection passed; otherwise the message is shown in the footer as an
			// error.
			NorrorelTranslateToken validationToken = ValidateSelectedRecipes(selectedRecipes);
			if(validationToken != null)
			{
				FooterImage = NorrorelImage.Cancel;
				FooterColor = NorrorelColor.Error;
				FooterText = validationToken.TokenTranslatedValue;
				return false;
			}
			
			// Validation guarantees at least one recipe and a single workflow and status, so the
			// first recipe's workflow stands for all.
			int workflowId = selectedRecipes.First().WorkflowId.Value;

			Bestmix.Domain.DomainObjects.Workflow workflow = await SharedBusinessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.Workflow>(workflowId);
			// A reason is asked when the workflow requires one, or when both recipe audit trail
			// settings are on.
			if (workflow.WorkflowSettings.AskReasonForChange || (_applicationSettings.RecipeAuditTrailAskReasonForChange && _applicationSettings.RecipeAuditTrailGeneralInformation))
			{
				ReasonForChangeViewModel reasonForChangeViewModel = new ReasonForChangeViewModel(ReasonForChange);
				// Cancelling the reason dialog stops the whole confirm.
				if(!await DialogProvider.ShowDialog(reasonForChangeViewModel, this))
				{
					return false;
				}
			}

			//Execute action after validation
			await ExecuteWorkflowAction(selectedRecipes);

			await _entityLockHelper.UnlockEntityGroup();
			return true;
		}

		/// <summary>
		/// With versions, every cached version sharing a selected recipe's FormulaMasterGuid is
		/// locked; without versions, only the selected recipes are locked after their dimensions
		/// are hydrated. False is returned only for CancelCurrentAction.
		/// </summary>
		private async Task<bool> TryLockRecipes(List<ListRecipe> selectedRecipes)
		{
			//When versioning use FormulaMasterGuid to lock all recipes or
			//When not versioning: Hydrate only the selected recipes.
			List<NorrorelTypedId> typedIdsToCheckForLocks;
			if (_applicationSettings.UseRecipeVersions)
			{
				typedIdsToCheckForLocks = GetAllVersions(selectedRecipes);
			}
			else
			{
				typedIdsToCheckForLocks = SelectedItems.Select(x => x.Recipe.GetTypedId()).ToList();
				await _entityLockHelper.HydrateRecipeDimensionsToLockForBatch(typedIdsToCheckForLocks);
			}

			//Only lock the true selected when making a batch action after a header select
			LockResult lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.SelectingItems, typedIdsToCheckForLocks, this, true);
			return lockResult != LockResult.CancelCurrentAction;
		}

		/// <summary>
		/// Checks run in order and the first failure wins; for three recipes with workflow 4 and
		/// status 2 where two share a FormulaMasterGuid, the last check fails.
		/// </summary>
		private static NorrorelTranslateToken ValidateSelectedRecipes(List<ListRecipe> selectedRecipes)
		{
			//Validation check: selected
			if (selectedRecipes.IsNullOrEmpty())
			{
				return BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken);
			}

			//Validation check: same workflow and status
			if (selectedRecipes.GroupBy(x => new { x.WorkflowId, x.StatusId }).Count() != 1)
			{
				return BestmixToken.UILabel_SelectRecipesTheSameWorkflowAndStatus;
			}

			//Validation check: If formula master has atleast 2 selected then confirm not processing for 2 versions of same recipe
			if (selectedRecipes.GroupBy(x => x.FormulaMasterGuid).Any(g => g.Count() > 1))
			{
				return BestmixToken.UILabel_SelectRecipesOneVersionOfRecipe;
			}

			return null;
		}
		
		private async Task ExecuteWorkflowAction(List<ListRecipe> recipes)
		{
			// The busy indicator stays on until the call and any follow-up dialogs finish, and is
			// removed when the using block ends.
			using (new BusyIndicator(this))
			{
				// Recipes are kept when updatable, or readable with a status that allows workflow
				// despite permissions; if none are kept, nothing is sent and no message is shown.
				List<ListRecipe> selectedAllowedItems = recipes.Where(x => x.HasUpdatePermission || (x.HasReadPermission && StatusSettingsHelper.CanIgnoreStatusPermissionForWorkflow(x))).ToList();
				if(selectedAllowedItems.Count > 0)
				{
					// Status and workflow come from the first selected recipe, which validation
					// made equal across the selection.
					ListRecipe selectedItem = recipes.First();
					List<int> companyUserProductGroupIds = selectedAllowedItems.Select(x => x.Id).ToList();
					// Maps each sent recipe id to its display value for the server.
					Dictionary<int, string> recipeIdAndDescriptionDictionary = selectedAllowedItems.ToDictionary(x => x.Id, x => x.DisplayValue);

					BatchProcessingWorkflowApprovalArg arg = new BatchProcessingWorkflowApprovalArg(
						BatchApprovalActionName,
						companyUserProductGroupIds,
						selectedItem.StatusId.Value,
						selectedItem.WorkflowId.Value,
						ReasonForChange.ReasonForChange,
						recipeIdAndDescriptionDictionary
					);
					// The response JSON is deserialized into the batch approval response.
					FunctionResponse result = await SharedBusinessServices.ExecuteFunction(ApiFunction.BatchProcessingWorkflowApproval, new Recipe(), arg);
					BatchProcessingWorkflowApprovalResponse BatchApprovalResult = result.Result.Json.FromJson<BatchProcessingWorkflowApprovalResponse>();

					//Validate
					if(BatchApprovalResult.AllRecipesProcessed == false)
					{
						DialogProvider.ShowHideableDialog(
							this, 
							BestmixDomainType.Recipe.TranslateTokenPlural,
							BestmixToken.MsgBox_NotAllSelectedRecipesCouldBeBatchProcessed,
							BestmixToken.UILabel_BatchProcessingRecipesApproveWorkflowStep
						);
					}

					//Validate result 
					if(BatchApprovalResult.EntityCreationLog.AnyLoggedEvents())
					{
						// Logged events are written to a file and the user is offered to open it.
						await EntityCreationLogHelper.WriteEventsToLogFileAndShowOpenLogFileDialog(this, BatchApprovalResult.EntityCreationLog, SharedBusinessServices, BestmixToken.UILabel_BatchProcessingRecipesApproveWorkflowStep, BestmixToken.MsgBox_RecipeProcessingDoYouWantToOpenTheLogFile);
					}
				}
			}	
		}
		
		/// <summary>
		/// Determine formulaMasterGuids of all selected items and look up these guids on the cached items list (use all existing items.)
		/// If recipes are not versioned this method will still work since all these recipes will have seperate guids.
		/// </summary>
		private List<NorrorelTypedId> GetAllVersions(List<ListRecipe> selectedRecipes)
		{
			List<NorrorelTypedId> typedIdsToLock = new List<NorrorelTypedId>();

			// Empty input returns an empty list.
			if (selectedRecipes.Count > 0)
			{
				// For one selected recipe with guid G and three cached versions sharing G, all
				// three typed ids are returned.
				HashSet<Guid?> formulaMasterGuids = selectedRecipes.Select(x => x.FormulaMasterGuid).ToHashSet();
				typedIdsToLock = CachedListRecipes
					.Where(x => formulaMasterGuids.Contains(x.FormulaMasterGuid))
					.Select(x => x.GetTypedId())
					.ToList();
			}

			return typedIdsToLock;
		}
	}
}
