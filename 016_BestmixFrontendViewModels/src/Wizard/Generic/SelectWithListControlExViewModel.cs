/*
 * A wizard page for picking one or more TList entries from a selection grid, which can also lock
 * the chosen entries before the wizard moves on. OnInitialized builds a selection context from the
 * supplied entities, filter and hidden columns, creates the list control and activates it.
 * ResetItemSelectionFromNewItems repeats that for a new list and can re-check given ids. Each
 * selection change marks the shared state as pending and notifies the wizard. OnLeave stores flags
 * from the navigation direction, and EvaluatePage, which runs after it, reads them to decide
 * whether to show the multi-user data control and whether to save the selection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
	public class SelectWithListControlExViewModel<TList> : WizardExPageViewModelBase where TList : class, IListObject, new()
	{

		/// <summary>
		/// Shared with other wizard pages and set to pending whenever the selection changes.
		/// </summary>
		protected readonly ISharedPendingChanges SharedState;
		/// <summary>
		/// Column headers to hide in the grid; when null, no headers are excluded.
		/// </summary>
		private readonly List<NorrorelTranslateToken> _fieldTokensToRemove;
		/// <summary>
		/// When null, EvaluatePage skips locking and only checks that something is selected.
		/// </summary>
		private readonly EntityLockHelper _entityLockHelper;
		private readonly ApplicationSettings _applicationSettings;
		private bool singleSelectFolderNavigation;
		private List<TList> _entities;
		/// <summary>
		/// Starts true so pages without a lock helper can pass. EvaluatePage sets it to false
		/// before locking and back to true only after the locks succeed.
		/// </summary>
		private bool _noLockingEntities = true;
		/// <summary>
		/// Set by OnLeave and cleared after one locking pass, so a later evaluation does not show
		/// the control again unless OnLeave sets it.
		/// </summary>
		private bool _showMultiUserDataControl;
		private bool _saveSelectionInUserSettings;

		private readonly NorrorelFilter<TList> _filter;


		/// <summary>
		/// Part of the grid's user-setting key, so single and multi navigation keep separate grid
		/// settings; it should be set before OnInitialized builds the grid.
		/// </summary>
		protected bool SingleSelectFolderNavigation
		{
			get => singleSelectFolderNavigation;
			set
			{
				if (singleSelectFolderNavigation == value) return;
				singleSelectFolderNavigation = value;
				OnPropertyChanged();
			} 
		}




		private ISelectEntityViewModel<TList> listControlViewModel;
		public virtual bool ShowFilterControl
		{
			get => showFilterControl;
			set
			{
				if (showFilterControl == value) return;
				showFilterControl = value;
				OnPropertyChanged();
			}
		}

		private bool showFilterControl = true;



		/// <summary>
		/// Passes null entities, so the grid context gets no custom items.
		/// </summary>
		public SelectWithListControlExViewModel(ISharedPendingChanges sharedState, NorrorelFilter<TList> filter)
			: this(sharedState, null, filter)
		{
		}

		public SelectWithListControlExViewModel(
			ISharedPendingChanges sharedState,
			List<TList> entities, 
			NorrorelFilter<TList> filter = null,
			List<NorrorelTranslateToken> fieldTokensToRemove = null,
			EntityLockHelper entityLockHelper = null
			)
		{
			ArgumentNullException.ThrowIfNull(sharedState, nameof(sharedState));

			SingleSelectFolderNavigation = true;
			SharedState = sharedState;
			_entities = entities;
			_filter = filter;
			_fieldTokensToRemove = fieldTokensToRemove;
			DisplayToken = NorrorelDomainType.GetByType<TList>().TranslateTokenPlural;
			Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);
			_entityLockHelper = entityLockHelper;
			// UseRecipeVersions from these settings decides in EvaluatePage whether all versions
			// are collected for locking.
			_applicationSettings = new ApplicationSettings(ClientContext);
		}

		public override NorrorelTranslateToken DisplayToken { get; }


		public ISelectEntityViewModel<TList> ListControlViewModel
		{
			get => listControlViewModel;
			protected set
			{
				if (Equals(listControlViewModel, value)) return;
				listControlViewModel = value;
				OnPropertyChanged();
			}
		}



		/// <summary>
		/// The new ids go to the factory when the control is built and are applied again as checked
		/// state once the new control has been activated.
		/// </summary>
		protected async Task ResetItemSelectionFromNewItems(List<TList> updatedList, IReadOnlyCollection<int> preselectedIds = null)
		{
			_entities = updatedList;
			BuildSelectFromList(preselectedIds);
			await ActivateItemAsync(ListControlViewModel);
			
			if (preselectedIds != null)
			{
				await ListControlViewModel.ApplyCheckedStateForSelection(preselectedIds);
			}
		}

		public override async Task OnInitialized()
		{
			await base.OnInitialized();
			BuildSelectFromList();
			await ActivateItemAsync(ListControlViewModel);
		}

		/// <summary>
		/// For TList ListRecipe with single navigation, the settings key is the
		/// BatchProcessingEntityGrid name followed by "ListRecipe_SingleNav".
		/// </summary>
		private void BuildSelectFromList(IEnumerable<int> preselectedIds = null)
		{
			SelectFromListContext<TList> ctx = new SelectFromListContext<TList>{
				CustomItems = _entities,
				GridOptions = new SelectGridOptions().WithExcludeHeaders(_fieldTokensToRemove?.ToArray())
					.WithUserSettings(UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(UserSettingKey.BatchProcessingEntityGrid.Name+typeof(TList).Name+(SingleSelectFolderNavigation ? "_SingleNav" : "_MultiNav"))))
			};

			ListControlViewModel = SelectEntityViewModelFactory.CreateInstance(
				true,
				_filter,
				selectContext: ctx,
				showFilterControl: ShowFilterControl,
				preselectedIds: preselectedIds);
			// Each rebuild makes a new control, so the callback has to be hooked up again every
			// time.
			ListControlViewModel.EntitySelectionUpdated = EntitySelectionUpdated;
		}

		protected virtual async Task EntitySelectionUpdated()
		{
			SharedState.HasPendingChanges = true;
#pragma warning disable CS8625
			await Wizard.TriggerPendingChanges(null);
#pragma warning restore CS8625
		}

		/// <summary>
		/// OnLeave will be called before EvaluatePage.
		/// If it returns false it won't navigate to the next page.
		/// </summary>
		public override Task<bool> OnLeave(WizardExPageDirection direction)
		{
			// If the direction is Next in a page having a multiuser data control, show this multiuser data control
			_showMultiUserDataControl = direction == WizardExPageDirection.Next && _entityLockHelper != null;
			// Only Next saves the selection; going back leaves user settings unchanged.
			_saveSelectionInUserSettings = direction == WizardExPageDirection.Next;
			return Task.FromResult(true);
		}

		public override async Task<bool> EvaluatePage()
		{
			Errors.Clear();
			if(_entityLockHelper != null)
			{
				// If nothing is selected this stays false, but the page fails anyway because the
				// selection is empty.
				_noLockingEntities = false;
				if(ListControlViewModel?.SelectedItems.Any() is true)
				{
					List<NorrorelTypedId> allSelectedVersions;
					// Without recipe versions, the typed id of each selected item is locked
					// directly.
					if (!_applicationSettings.UseRecipeVersions)
					{
						allSelectedVersions = ListControlViewModel.SelectedItems.Select(x => x.GetTypedId())
							.ToList() ?? new List<NorrorelTypedId>();
					}
					else
					{
						allSelectedVersions = GetAllVersions();
					}

					// The flag lets the multi-user data control appear only when the user got here
					// by pressing Next.
					var lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.SelectingItems, 
						allSelectedVersions, this,
						_showMultiUserDataControl);
					// Only CancelCurrentAction stops navigation; every other result counts as a
					// successful lock.
					if (lockResult == LockResult.CancelCurrentAction)
					{
						Errors.Add(BestmixToken.UILabel_ASelectedItemIsLocked);
						return false;
					}

					_noLockingEntities = true;
				}
				_showMultiUserDataControl = false;
			}

			var evaluated = ListControlViewModel?.SelectedItems.Any() is true;
			if (!evaluated)
			{
				Errors.Add(
					BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(
						NorrorelDomainType.GetByType<TList>().TranslateToken)
				);
			}

			// The selection is saved only when it is valid, the locks passed, and the user is
			// moving forward.
			if (evaluated && _noLockingEntities && _saveSelectionInUserSettings)
			{
				ListControlViewModel.SaveSelectionInUserSettings();
			}

			return evaluated && _noLockingEntities;
		}

		/// <summary>
		/// Returns an empty list unless something is selected and the domain type implements
		/// IHasFormulaMasterGuid. Otherwise it gathers the FormulaMasterGuid of each selected item
		/// and keeps the typed ids of the selected items whose guid is in that set.
		/// </summary>
		private List<NorrorelTypedId> GetAllVersions()
		{
			List<NorrorelTypedId> allSelectedVersions = new List<NorrorelTypedId>();
			if(ListControlViewModel?.SelectedItems.Count() > 0 && typeof(IHasFormulaMasterGuid).IsAssignableFrom(NorrorelDomainType.GetByType<TList>().DomainObjectType))
			{
				HashSet<Guid?> formulaMasterGuids = ListControlViewModel?.SelectedItems.Cast<IHasFormulaMasterGuid>().Select(x => x.FormulaMasterGuid).ToHashSet();
				allSelectedVersions = ListControlViewModel.SelectedItems.Cast<ListRecipe>()
					.Where(x => formulaMasterGuids.Contains(x.FormulaMasterGuid)).Select(x => x.GetTypedId()).ToList();
			} 
			return allSelectedVersions;
		}
	}
}
