/*
 * Manages a screen with an overview grid of external ratio constraints and a child view model that
 * shows per-recipe detail for the selected constraint. The controller fills OverviewRows.
 * ApplySiteFilter then passes the site filter to the detail control and re-selects the previously
 * chosen constraint, falling back to the first row. A selection change asks the controller for
 * detail rows, but only when a solution exists and a dimension filter is set. Refreshes run at
 * once while the view is active; otherwise a flag postpones them until OnActivated.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints;

public class MultiblendExternalRatioControlViewModel : ViewModelBase, IMultiblendExternalRatioControlViewModel
{
	private readonly IMultiblendExternalConstraintsController _controller;

	private readonly RecipeMultiblendViewModelHelper _viewModelHelper;

	private readonly NorrorelUserSettingKey _externalRatioOverviewGridSettingKey;

	private readonly NorrorelUserSettingKey _layoutControlUserSettingKey;

	/// <summary>
	/// True only inside OnInitialized, so refresh and filter code can run before base.IsInitialized
	/// becomes true.
	/// </summary>
	private bool _isInitializing;

	/// <summary>
	/// Set by RefreshOnNextActivate while the view is initialized but inactive, and cleared by
	/// OnActivated after it rebuilds the rows.
	/// </summary>
	private bool _refreshConstraints;

	/// <summary>
	/// While true, SelectedExternalConstraintChanged returns at once, so selections made in code
	/// during a rebuild do not each trigger a detail load.
	/// </summary>
	private bool _disableRefreshDetail;

	public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Ratio;

	public bool SolutionAvailable
	{
		get
		{
			return field;
		}
		private set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged("SolutionAvailable");
			}
		}
	}

	public NorrorelTypedId SelectedConstraintTypedId
	{
		get
		{
			return field;
		}
		private set
		{
			if (!(field == value))
			{
				field = value;
				OnPropertyChanged("SelectedConstraintTypedId");
			}
		}
	}

	public IControlUserSetting LayoutControlUserSetting
	{
		get
		{
			return field;
		}
		set
		{
			if (!object.Equals(field, value))
			{
				field = value;
				OnPropertyChanged("LayoutControlUserSetting");
			}
		}
	}

	public NorrorelGridContext<RecipeMultiblendExternalRatioOverviewRow> OverviewContext
	{
		get
		{
			return field;
		}
		set
		{
			if (!object.Equals(field, value))
			{
				field = value;
				OnPropertyChanged("OverviewContext");
			}
		}
	}

	public RecipeMultiblendExternalRatioOverviewRowCollection OverviewRows
	{
		get
		{
			return field;
		}
		private set
		{
			if (!object.Equals(field, value))
			{
				field = value;
				OnPropertyChanged("OverviewRows");
			}
		}
	}

	public int FormulaSiteIdForFilter
	{
		get
		{
			return field;
		}
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged("FormulaSiteIdForFilter");
			}
		}
	}

	public int DimensionIdForFilter
	{
		get
		{
			return field;
		}
		set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged("DimensionIdForFilter");
			}
		}
	}

	public bool DetailAvailable
	{
		get
		{
			return field;
		}
		private set
		{
			if (field != value)
			{
				field = value;
				OnPropertyChanged("DetailAvailable");
			}
		}
	}

	public NorrorelTranslateToken ConstraintDetailHeader
	{
		get
		{
			return field;
		}
		private set
		{
			if (!object.Equals(field, value))
			{
				field = value;
				OnPropertyChanged("ConstraintDetailHeader");
			}
		}
	}

	public RecipeMultiblendExternalRatioDetailPerRecipeRowCollection DetailPerRecipeRows
	{
		get
		{
			return field;
		}
		private set
		{
			if (!object.Equals(field, value))
			{
				field = value;
				OnPropertyChanged("DetailPerRecipeRows");
			}
		}
	}

	public IMultiblendExternalRatioDetailPerRecipeControlViewModel ExternalRatioDetailControl { get; }

	/// <summary>
	/// Detail is built with both comparison column groups switched off, and the swing-constraint
	/// setting is read from the helper's entity.
	/// </summary>
	public MultiblendExternalRatioControlViewModel(IMultiblendExternalConstraintsController externalConstraintsController, RecipeMultiblendViewModelHelper viewModelHelper, NorrorelUserSettingKey externalRatioOverviewGridSettingKey, NorrorelUserSettingKey layoutControlUserSettingKey, NorrorelUserSettingKey externalRatioDetailPerRecipeGridSettingKey, bool isSwingApplicable, bool isSwingTypeRecipe, bool showRootMinMaxColumns, bool rootMinMaxEditable)
	{
		_controller = externalConstraintsController;
		_viewModelHelper = viewModelHelper;
		_externalRatioOverviewGridSettingKey = externalRatioOverviewGridSettingKey;
		_layoutControlUserSettingKey = layoutControlUserSettingKey;
		// -1 means no filter is selected, and SetDetailAvailability treats a dimension of -1 as
		// detail unavailable.
		FormulaSiteIdForFilter = -1;
		DimensionIdForFilter = -1;
		bool swingApplicable = isSwingApplicable;
		ExternalRatioDetailControl = new MultiblendExternalRatioDetailPerRecipeControlViewModel(externalConstraintsController, externalRatioDetailPerRecipeGridSettingKey, showCompareWithProductionColumns: false, showCompareWithPreviousSolutionColumns: false, _viewModelHelper.Entity.CalculateWithSwingConstraints, swingApplicable, showRootMinMaxColumns, rootMinMaxEditable);
	}

	public override async Task OnInitialized()
	{
		await base.OnInitialized();
		// Without this flag, RefreshExternalConstraints would return early because
		// base.IsInitialized is not yet true.
		_isInitializing = true;
		LayoutControlUserSetting = base.UserSettingsService.Controls.GetOrCreateUserSetting(_layoutControlUserSettingKey);
		await InitializeExternalRatio();
		// The edit handler is attached only after the first load, so it cannot fire during that
		// load.
		_controller.MainFormulaEdited += OnMainFormulaEdited;
		_isInitializing = false;
	}

	public override async Task OnActivated()
	{
		await base.OnActivated();
		// Runs a refresh that was deferred while the view was inactive, then clears the request.
		if (_refreshConstraints)
		{
			await RefreshExternalConstraints();
			_refreshConstraints = false;
		}
	}

	/// <summary>
	/// Replaces the row collection and the grid context completely; does nothing before the first
	/// initialization.
	/// </summary>
	public async Task OnAfterEntityRefresh()
	{
		if (base.IsInitialized)
		{
			await InitializeExternalRatio();
		}
	}

	protected override async Task OnCleanup()
	{
		await base.OnCleanup();
		// Matches the subscription made in OnInitialized.
		_controller.MainFormulaEdited -= OnMainFormulaEdited;
	}

	/// <summary>
	/// Refreshes directly instead of through RefreshInstantlyOrDelayed, so it also refreshes while
	/// the view is inactive.
	/// </summary>
	private async void OnMainFormulaEdited(object sender, EventArgs e)
	{
		await RefreshExternalConstraints();
	}

	private async Task InitializeExternalRatio()
	{
		// The rows are created before the context because the context's DynamicItems lambda reads
		// OverviewRows each time it is called.
		OverviewRows = new RecipeMultiblendExternalRatioOverviewRowCollection();
		OverviewContext = CreateOverviewContext();
		await RefreshExternalConstraints();
	}

	private async Task RefreshExternalConstraints()
	{
		if (!_isInitializing && !base.IsInitialized)
		{
			return;
		}
		// The busy indicator covers both the row rebuild and the detail reload, and ends when the
		// using block is disposed.
		using (new BusyIndicator(this, OverviewContext))
		{
			_disableRefreshDetail = true;
			// The controller fills the existing collection in place; the selection suppression
			// stops grid callbacks from loading detail while the rows change.
			await _controller.BuildExternalRatioOverviewRows(OverviewRows);
			ApplySiteFilter();
			_disableRefreshDetail = false;
			// Detail is loaded once, explicitly, for whatever row ApplySiteFilter left selected.
			if (SolutionAvailable)
			{
				await SelectedExternalConstraintChanged(OverviewContext.SelectedItem);
			}
		}
	}

	private void ApplySiteFilter()
	{
		if (_isInitializing || base.IsInitialized)
		{
			_disableRefreshDetail = true;
			// Clears the selection first so a row from before the rebuild is not kept. The
			// constraint is then looked up by ConstraintTypedId in the current rows; if it is
			// missing, the first row is chosen, or null when the list is empty.
			OverviewContext.SelectedItem = null;
			// Only the detail control receives the site id; the overview rows are not filtered
			// here.
			ApplyExternalRatioDetailFilter(FormulaSiteIdForFilter);
			if (SelectedConstraintTypedId != null)
			{
				OverviewContext.SelectedItem = OverviewRows.Where((RecipeMultiblendExternalRatioOverviewRow x) => x.ConstraintTypedId == SelectedConstraintTypedId).FirstOrDefault();
			}
			if (OverviewContext.SelectedItem == null)
			{
				OverviewContext.SelectedItem = OverviewRows.FirstOrDefault();
			}
			_disableRefreshDetail = false;
		}
	}

	private void ApplyExternalRatioDetailFilter(int selectedSiteId)
	{
		ExternalRatioDetailControl.OnAfterSiteFilterSelected(selectedSiteId);
	}

	/// <summary>
	/// Availability is updated even when the solution disappears, but a refresh runs only when one
	/// becomes available.
	/// </summary>
	public async Task SolutionAvailabilityChanged(bool available)
	{
		SolutionAvailable = available;
		SetDetailAvailability(SolutionAvailable, DimensionIdForFilter);
		if (base.IsInitialized && available)
		{
			await RefreshInstantlyOrDelayed();
		}
	}

	/// <summary>
	/// For example, a solution with dimension 3 gives true, while a solution with dimension -1 or
	/// no solution gives false.
	/// </summary>
	private void SetDetailAvailability(bool solutionAvailable, int dimensionId)
	{
		DetailAvailable = solutionAvailable && dimensionId != -1;
	}

	/// <summary>
	/// Acts only while the view is inactive. If the selected row has Id 7 and the event carries 7,
	/// its detail is reloaded; with no selection the id is null and nothing happens.
	/// </summary>
	public async void OnMaterialSwingActiveValueChanged(ExternalMaterialSwingActiveValueChangedEventArgs eventArgs)
	{
		if (base.IsInitialized && !base.IsActive)
		{
			int? id = OverviewContext?.SelectedItem?.Id;
			int constraintId = eventArgs.ConstraintId;
			if (id.GetValueOrDefault() == constraintId && id.HasValue)
			{
				await SelectedExternalConstraintChanged(OverviewContext?.SelectedItem);
			}
		}
	}

	/// <summary>
	/// Reapplies the selection under the new site and then reloads detail, but only when a solution
	/// exists.
	/// </summary>
	public async Task OnAfterSiteFilterSelected(int siteId)
	{
		FormulaSiteIdForFilter = siteId;
		ApplySiteFilter();
		if (base.IsInitialized && SolutionAvailable)
		{
			await SelectedExternalConstraintChanged(OverviewContext.SelectedItem);
		}
	}

	/// <summary>
	/// Only availability and the detail control are updated; the overview rows stay as they are.
	/// </summary>
	public async Task OnAfterDimensionFilterSelected(int dimensionId)
	{
		DimensionIdForFilter = dimensionId;
		SetDetailAvailability(SolutionAvailable, DimensionIdForFilter);
		await ExternalRatioDetailControl.OnAfterDimensionFilterSelected(dimensionId);
	}

	public Task OnAfterDimensionChange()
	{
		return RefreshInstantlyOrDelayed();
	}

	/// <summary>
	/// While the view is active this does nothing, because RefreshOnNextActivate only sets its flag
	/// when the view is inactive.
	/// </summary>
	public void OnAfterBatchWeightChanged()
	{
		RefreshOnNextActivate();
	}

	public Task OnAfterSolutionChanged()
	{
		return RefreshInstantlyOrDelayed();
	}

	public void RefreshOnNextActivate()
	{
		if (base.IsInitialized && !base.IsActive)
		{
			_refreshConstraints = true;
		}
	}

	/// <summary>
	/// Refreshes now if the view is initialized and visible; otherwise it only marks a refresh for
	/// the next activation, which also needs the view initialized.
	/// </summary>
	protected async Task RefreshInstantlyOrDelayed()
	{
		if (base.IsInitialized && base.IsActive)
		{
			await RefreshExternalConstraints();
		}
		else
		{
			RefreshOnNextActivate();
		}
	}

	/// <summary>
	/// Builds a single-select grid with code and description columns and a hidden
	/// extended-description column. Its rows are read live from OverviewRows, selection changes go
	/// to SelectedExternalConstraintChanged, and layout is stored under the overview settings key.
	/// </summary>
	private NorrorelGridContext<RecipeMultiblendExternalRatioOverviewRow> CreateOverviewContext()
	{
		NorrorelGridContext<RecipeMultiblendExternalRatioOverviewRow> ctx = new NorrorelGridContext<RecipeMultiblendExternalRatioOverviewRow>();
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, (RecipeMultiblendExternalRatioOverviewRow x) => x.Code);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, (RecipeMultiblendExternalRatioOverviewRow x) => x.Description);
		ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, (RecipeMultiblendExternalRatioOverviewRow x) => x.ExtendedDescription).WithIsVisible(isVisible: false);
		ctx.IsMultiSelect = false;
		ctx.DynamicItems = () => OverviewRows;
		ctx.SelectedItemChanged = (Func<RecipeMultiblendExternalRatioOverviewRow, Task>)SelectedExternalConstraintChanged;
		ctx.EnableCustomRowColoring = true;
		ctx.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(_externalRatioOverviewGridSettingKey);
		ctx.ShowAutoFilterRow = true;
		ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));
		return ctx;
	}

	/// <summary>
	/// Shows "no results" when grid filters hide every row and "empty" otherwise, unless the
	/// manager is told to keep its current state.
	/// </summary>
	private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
	{
		if (ctx.EmptyStatesManager.HoldCurrentState)
		{
			return;
		}
		if (gridFiltersActive)
		{
			ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
		}
		else
		{
			ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
		}
	}

	private async Task SelectedExternalConstraintChanged(RecipeMultiblendExternalRatioOverviewRow row)
	{
		if (_disableRefreshDetail)
		{
			return;
		}
		// The detail and header are cleared first, so nothing stale remains even when the row is
		// null or detail is unavailable.
		ExternalRatioDetailControl.Clear();
		ConstraintDetailHeader = NorrorelTranslateToken.NullToken;
		if (row != null)
		{
			// Remembering the typed id lets ApplySiteFilter restore this constraint after the rows
			// are rebuilt.
			SelectedConstraintTypedId = row.ConstraintTypedId;
			if (DetailAvailable)
			{
				ConstraintDetailHeader = row?.ConstraintDetailHeader ?? NorrorelTranslateToken.NullToken;
				DetailPerRecipeRows = await _controller.BuildExternalRatioDetailRows(SelectedConstraintTypedId);
				await ExternalRatioDetailControl.InitializeDetail(DetailPerRecipeRows);
			}
		}
	}
}
