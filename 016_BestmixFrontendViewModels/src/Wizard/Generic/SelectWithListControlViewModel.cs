/*
 * A simpler wizard page for choosing TList entries from a selection grid, with no locking and no
 * saved selection. OnInitialized builds a selection context from the given entities, filter and
 * hidden columns, creates the list control through the factory and activates it.
 * ResetItemSelectionFromNewItems rebuilds the control for a new list and re-checks the given ids.
 * Selection changes mark the shared state as pending and notify the wizard. EvaluatePage succeeds
 * only when at least one item is checked.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
	public class SelectWithListControlViewModel<TList> : WizardPageViewModelBase where TList : class, IListObject, new()
	{


		protected readonly ISharedPendingChanges SharedState;
		private readonly List<NorrorelTranslateToken> _fieldTokensToRemove;
		/// <summary>
		/// Part of the grid's user-setting key; the constructor sets it to true, and derived pages
		/// can change it before initialization.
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

		private List<TList> _entities;
		private bool singleSelectFolderNavigation;

		private readonly NorrorelFilter<TList> _filter;


		public SelectWithListControlViewModel(ISharedPendingChanges sharedState, NorrorelFilter<TList> filter)
			: this(sharedState, null, filter)
		{
		}

		public SelectWithListControlViewModel(
			ISharedPendingChanges sharedState, 
			List<TList> entities, 
			NorrorelFilter<TList> filter = null,
			List<NorrorelTranslateToken> fieldTokensToRemove = null)
		{
			// Required because EntitySelectionUpdated writes the pending flag to it.
			if (sharedState == null) throw new ArgumentNullException(nameof(sharedState));

			SingleSelectFolderNavigation = true;
			SharedState = sharedState;
			_entities = entities;
			_filter = filter;
			_fieldTokensToRemove = fieldTokensToRemove;
			DisplayToken = NorrorelDomainType.GetByType<TList>().TranslateTokenPlural;
			Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);
		}

		public override NorrorelTranslateToken DisplayToken { get; }


		private ISelectEntityViewModel<TList> listControlViewModel;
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
		/// Preselected ids go to the factory and are applied again as checked state after the
		/// rebuilt control is activated.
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
		/// The settings key joins the BatchProcessingEntityGrid name, the TList type name and
		/// "_SingleNav" or "_MultiNav", so each list type and navigation mode keeps its own grid
		/// settings.
		/// </summary>
		private void BuildSelectFromList(IEnumerable<int> preselectedIds = null)
		{
			SelectFromListContext<TList> ctx = new SelectFromListContext<TList>{
				CustomItems = _entities,
				GridOptions = new SelectGridOptions().WithExcludeHeaders(_fieldTokensToRemove?.ToArray())
					.WithUserSettings(UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(UserSettingKey.BatchProcessingEntityGrid.Name+typeof(TList).Name+(SingleSelectFolderNavigation ? "_SingleNav" : "_MultiNav"))))
			};

			// Unlike the Ex page, the filter control is always shown here and multi-select lists
			// are turned off.
			ListControlViewModel = SelectEntityViewModelFactory.CreateInstance(
				true,
                filter: _filter,
				selectContext: ctx,
				singleSelectWithLists: false,
				showFilterControl: true,
				preselectedIds: preselectedIds);
			// Hooked up again for each new control instance, because every rebuild replaces the
			// control.
			ListControlViewModel.EntitySelectionUpdated = EntitySelectionUpdated;

		}

		protected virtual async Task EntitySelectionUpdated()
		{
			SharedState.HasPendingChanges = true;
			await Wizard.TriggerPendingChanges(null);
		}

		public override Task<bool> EvaluatePage()
		{
			Errors.Clear();
			// A control that does not exist yet counts as no selection and produces the error
			// below.
			var evaluated = ListControlViewModel?.SelectedItems.Any() is true;
			if (!evaluated)
			{
				Errors.Add(
					BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(
						NorrorelDomainType.GetByType<TList>().TranslateToken)
				);
			}
			return Task.FromResult(evaluated);
		}
	}
}
