/*
 * Shows formulas of type TListFormula in a grid so the user can collect them, then runs the
 * server's set-reference function on all of them. Initialize fills Formulas from the caller's
 * selection, and OnInitialized builds the plus button and the grid, whose items are read from
 * Formulas. Formulas added through the plus button are locked through the shared EntityLockHelper
 * before they join the list. Confirm later asks that same helper for the lock group id and sends
 * it with the formula ids. Initialize must set Formulas before anything is added, removed or
 * confirmed, since those steps use the collection directly.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using System;
using System.Collections.Generic;
using Norrorel.Framework.DynamicQueries;
using System.Linq;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Notifications.Interfaces;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.Cloning;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{	
	/// <summary>
	/// TListFormula decides the domain type, the permission check, the grid columns and the API
	/// argument, so one class serves every list formula type.
	/// </summary>
	public class FormulaSetReferenceDialogViewModel<TListFormula> : DialogViewModelBase, ICanConfirm, ICanCancel 
		where TListFormula : class, IListFormula, new()
	{
		// Private members
		private readonly EntityLockHelper _entityLockHelper;
		private readonly WorkingDataSet _wds;
		private readonly NorrorelDomainType _domainType;
		private readonly bool _hasReadPermissionForDomainType;

		// Overridden properties
		public override NorrorelTranslateToken DisplayToken => BestmixToken.Button_SetReference;
		public override NorrorelImage Image => BestmixImage.Reference;

		private NorrorelTranslateToken _groupBoxHeader;
		public NorrorelTranslateToken GroupBoxHeader
		{
			get => _groupBoxHeader;
			set
			{
				// These equality guards raise PropertyChanged only when the value really changes,
				// which avoids needless view updates.
				if (Equals(_groupBoxHeader, value)) return;
				_groupBoxHeader = value;
				OnPropertyChanged(nameof(GroupBoxHeader));
			}
		}

		private NorrorelMenuItemCollection _buttons;	
		public NorrorelMenuItemCollection Buttons
		{
			get => _buttons;
			set
			{
				if (Equals(_buttons, value)) return;
				_buttons = value;
				OnPropertyChanged(nameof(Buttons));
			}
		}

		private INorrorelGridContext _formulaGridContext;
		public INorrorelGridContext FormulaGridContext
		{
			get => _formulaGridContext;
			set
			{
				if (Equals(_formulaGridContext, value)) return;
				_formulaGridContext = value;
				OnPropertyChanged(nameof(FormulaGridContext));
			}
		}

		private NorrorelObservableCollection<TListFormula> _formulas;
		public NorrorelObservableCollection<TListFormula> Formulas
		{
			get => _formulas;
			set
			{
				if (Equals(_formulas, value)) return;
				_formulas = value;
				OnPropertyChanged(nameof(Formulas));
			}
		}

		private double _loadingProgressPercentage;
		public double LoadingProgressPercentage
		{
			get => _loadingProgressPercentage;
			set
			{
				// Exact double comparison is enough here because the value is only stored and
				// shown.
				if (_loadingProgressPercentage == value) return;
				_loadingProgressPercentage = value;
				OnPropertyChanged(nameof(LoadingProgressPercentage));
			}
		}

		private bool _progressBarVisible;

		public bool ProgressBarVisible
		{
			get => _progressBarVisible;
			set
			{
				if (_progressBarVisible == value) return;
				_progressBarVisible = value;
				OnPropertyChanged(nameof(ProgressBarVisible));
			}
		}

		private NorrorelTranslateToken _errorMessage;
		public NorrorelTranslateToken ErrorMessage
		{
			get => _errorMessage;
			// Only Confirm sets this, so the setter is private.
			private set
			{
				if (Equals(_errorMessage, value)) return;
				_errorMessage = value;
				OnPropertyChanged(nameof(ErrorMessage));
			}
		}

		private bool _showErrorMessage;
		public bool ShowErrorMessage
		{
			get => _showErrorMessage;
			set
			{
				if (_showErrorMessage == value) return;
				_showErrorMessage = value;
				OnPropertyChanged(nameof(ShowErrorMessage));
			}
		}
		
		private bool _canConfirm = true; 
		public override bool CanConfirm => _canConfirm;
		
		public FormulaSetReferenceDialogViewModel(EntityLockHelper entityLockHelper) 
		{
			_entityLockHelper = entityLockHelper;
			// The working data set supplies the customer id and site that CreatePlusButtonFilter
			// restricts the search to.
			_wds = new WorkingDataSet(ClientContext);
			UseModernStyle = false;
			
			// The domain type comes from the generic argument and feeds every label and message in
			// the dialog, and the read permission decides the grid's empty state.
			_domainType = NorrorelDomainType.GetByType<TListFormula>();
			_hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(_domainType, Norrorel.Framework.Enums.EntityPermission.Read);
		}
		public void Initialize(IEnumerable<TListFormula> selectedFormulas) 
		{
			GroupBoxHeader = _domainType.TranslateTokenPlural;
			
            var clone =NorrorelCloner.Clone(new NorrorelObservableCollection<TListFormula>(selectedFormulas));
            
            // The items lacking update permission are picked from the original sequence and passed
            // to RemoveRange on the cloned collection.
            var removed = selectedFormulas.Where(x => !x.HasUpdatePermission).ToList();
            clone.RemoveRange(removed);
            Formulas = clone;
		}
		
		public override Task OnInitialized()
		{
			CreateAndSetAddFormulasContext();
			CreateAndSetFormulaGridContext();
			return Task.CompletedTask;
		}					 
		
		private void CreateAndSetAddFormulasContext()
		{
			// Builds the lowercased "add" label from the domain type's translated name for the
			// plus button.
			var tokenValue = BestmixToken.UILabel_Add.WithParamsToLower(_domainType.TranslateToken.TokenTranslatedValue);
			var modelsFromFlyoutViewModel =
				SelectModelsFromSearchableFlyoutViewModelBuilder.Create<TListFormula>(
					async () => await GetListFormula()
				);
			
			modelsFromFlyoutViewModel.Filter = CreatePlusButtonFilter();
			
			// Picked entities go through AddFormulaToCollection, so they are locked before they
			// appear in the grid.
			modelsFromFlyoutViewModel.EntitiesSelected += async (sender, args) =>
				await AddFormulaToCollection(args.Entities.Cast<TListFormula>());
			
			var plusButton = NorrorelPlusButtonBuilder.Create(tokenValue, modelsFromFlyoutViewModel);
			
			var buttons = new NorrorelMenuItemCollection();
			buttons.Add(plusButton);

			Buttons = buttons;
		}

		private async Task<List<TListFormula>> GetListFormula()
		{	
			var formulas = await ApiClient.GetListObjects<TListFormula>();
			// Sorting descending on a bool puts true first, so formulas with a CustomerId other
			// than -1 come before those with -1. For example, customers 5 and -1 sort as 5, then
			// -1, and ties break by customer, site and code.
			return formulas
				.OrderByDescending(x => x.CustomerId != -1)
				.ThenBy(x => x.Customer.DescriptionOrNoDescription)
				.ThenBy(x => x.Site.DescriptionOrNoDescription)
				.ThenBy(x => x.Code)
				.ToList();
		}
		
		private NorrorelFilter<TListFormula> CreatePlusButtonFilter()
		{
			var filters = new List<INorrorelFilter>();
			// Only formulas the user may update can be offered.
			filters.Add(new NorrorelFilter<TListFormula>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equals, true));
			// A customer id of -2 skips the customer filter. Otherwise the list holds that
			// customer plus -1, so 7 gives {7, -1}, while -1 alone gives {-1}.
			if (_wds.CustomerId != -2)
			{
				var customerIdsToFilterOn = new List<int> { _wds.CustomerId };
				if (_wds.CustomerId != -1)
				{
					customerIdsToFilterOn.Add(-1);
				}
				filters.Add(new NorrorelFilter<TListFormula>(x => x.CustomerId, customerIdsToFilterOn));
			}
			// The helper appends the site restriction to the same filter list.
			FilterHelper.AddWorkingDataSetSiteFilter(_wds, filters);

			// All collected filters must hold at once.
			return new NorrorelFilter<TListFormula>(NorrorelBooleanOperator.And, filters.ToArray());
		}
		
		public void CreateAndSetFormulaGridContext()
		{	
			// Application settings decide whether the version and status columns exist.
			var apps = new ApplicationSettings(ApplicationServices.ClientContext);

			var ctx = new NorrorelGridContext<TListFormula>();
			
			ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code);
			ctx.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
			ctx.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText)
				.WithIsVisible(false);
			ctx.AddFieldText(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
			ctx.AddFieldText(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
			
			if (apps.UseRecipeVersions)
			{
				ctx.AddFieldText(NorrorelTranslateToken.Field_Version, x => x.Version);
			}
			if (apps.UseRecipeStatuses)
			{
				// The status column casts each item to IHasStatus and is added only when recipe
				// statuses are enabled. It starts hidden.
				ctx.AddFieldText(BestmixToken.Field_Status, x => ((IHasStatus)x).Status.DescriptionOrNoDescription)
					.WithIsVisible(false);
			}
			
			// The lambda reads Formulas on each call, so a replaced collection is still what the
			// grid shows.
			ctx.DynamicItems = () => Formulas;
			// The single context-menu entry removes the grid's current selection and is also bound
			// to the Delete key.
			ctx.ContextMenuItems = new NorrorelMenuItemCollection
			{
				new NorrorelMenuButton(
					BestmixToken.Button_RemoveEntities.WithParams(_domainType.TranslateToken.TokenTranslatedValue),
					NorrorelImage.Delete, 
					CommandBuilder.Create(o => RemoveFormulas(ctx.SelectedItems), null, Key.Delete)
				)
				{
					AutomationTokenParams = new List<NorrorelTranslateToken> { _domainType.TranslateToken }
				}
			};
			
			// Empty-state messages take the read permission into account.
			FormulaGridContext = ctx.WithEmptyStatesManager(
				NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(_hasReadPermissionForDomainType)
			);
		}
		
		private async Task AddFormulaToCollection(IEnumerable<TListFormula> formulas)
		{
			// Locks are requested for the whole batch first. If the helper answers
			// CancelCurrentAction, nothing is added.
			var lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.SettingReference, formulas.Select(x => x.GetTypedId()).ToList(), this, true);
			if (lockResult == LockResult.CancelCurrentAction)
			{
				return;
			}
			
			// Ids already in the list are skipped. Existing {1, 2} plus incoming {2, 3} adds only
			// 3.
			var existingIds = new HashSet<int>(Formulas.Select(x => x.Id));
			foreach (TListFormula formula in formulas)
			{
				if (!existingIds.Contains(formula.Id))
				{
					Formulas.Add(formula);
				}
			}
		}	

		private void RemoveFormulas(NorrorelObservableCollection<TListFormula> formulasToRemove)
		{
			// The question defaults to No, so an accidental confirmation does not remove anything.
			var answer = DialogProvider.ShowMessageBox(this,
				BestmixToken.MsgBox_RemoveSelectedEntities.WithParams(_domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
				BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParamsToLower(_domainType.TranslateToken.TokenTranslatedValue),
				MsgBoxButton.YesNo, MsgBoxImage.Question,defaultButton: MsgBoxResult.No);

			// On a No answer the list stays as it is.
			if (answer == false)
			{
				return;
			}
			Formulas.RemoveRange(formulasToRemove);
		}
		
		public override async Task<bool> Confirm() 
		{
			// Clears any message from an earlier attempt before validating again.
			ErrorMessage = null;
			ShowErrorMessage = false;
			
			var idList = Formulas.Select(x => x.Id).ToList();
			// An empty list shows the error and returns false without calling the server.
			if (idList.IsNullOrEmpty())
			{	
				ErrorMessage = BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(_domainType.TranslateToken);
				ShowErrorMessage = true;
				return false;
			}
			
			_canConfirm = false;
			// Both the wait cursor and the busy indicator end when the using block exits,
			// including when the call throws.
			using (WaitCursor.CreateWaitCursor())
			using (new BusyIndicator(this))
			{
				ProgressBarVisible = true;
				// The progress handler receives this view model and a getter for
				// LoadingProgressPercentage while the API function runs.
				var loadingProgressHandler = new ProgressNotificationHandler(this, () => LoadingProgressPercentage);
				
				// The group id comes from the same helper that took the locks in
				// AddFormulaToCollection.
				var lockGroupId = await _entityLockHelper.GetAcquiredLockGroupId();

				var setReferenceArg = new SetReferenceForFormulasArg(_domainType, idList, lockGroupId);
				// A new, empty Recipe is passed as the function's entity, and the domain type and
				// ids travel in the argument.
				var result = await ExecuteFunction(ApiFunction.SetReferenceForFormulas, new Recipe(), setReferenceArg, loadingProgressHandler);
				var apiResult = result.Result.Json.FromJson<SetReferenceForFormulasResult>();
				// When the server aborts because sub-recipes are locked, the conflicting lock
				// groups are shown in the multi-user data control.
				if (apiResult.AbortedBecauseOfLockedSubRecipes)
				{
					var multiUserDataControlInfo = new MultiUserDataControlInfo(EntityLockActionType.SettingReference, apiResult.ConflictingLockGroups);
					await _entityLockHelper.ShowMultiUserDataControl(multiUserDataControlInfo, this);	
				}
			}
			// Reached after the server call whether or not it aborted, so only the empty-list case
			// returns false.
			return true;
		}
	}
}
