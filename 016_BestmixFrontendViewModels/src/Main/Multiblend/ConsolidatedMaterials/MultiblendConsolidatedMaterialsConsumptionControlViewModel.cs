/*
 * Drives the consumption tab of a multiblend project: an overview grid of consolidated materials
 * and a child detail control for the material selected in that grid. OnInitialized loads the saved
 * material-view choice, builds the grid and filter dropdown, fills the rows through the controller
 * and then subscribes to main-formula edits. Outside events (solution, site, dimension, price and
 * constraint changes) either refresh the rows at once when the tab is active or set a flag that
 * OnActivated consumes. Every refresh re-applies the site and view filters and then reselects a
 * row, passing it to the detail control. It also checks and opens the optimization parametrics
 * wizard for the value the detail control offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dialogs;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials
{
	/// <summary>
	/// Rows stay in one collection instance per initialization, and the controller updates that
	/// collection in place. The grid reads it and the combined filter through lambdas, so replacing
	/// either property is enough for the grid to see the new value.
	/// </summary>
	public sealed class MultiblendConsolidatedMaterialsConsumptionControlViewModel : ViewModelBase, IMultiblendConsolidatedMaterialsConsumptionControlViewModel
	{
		/// <summary>
		/// Decimal counts come from JSON user settings read once in the constructor, so a change to
		/// the setting only shows after a new instance is built.
		/// </summary>
		private readonly int _consumptionDecimals;
		private readonly int _priceValuesDecimals;
		private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
		private readonly NorrorelUserSettingKey _detailLayoutControlUserSettingKey;
		private readonly NorrorelUserSettingKey _consolidatedMaterialsGridSettingKey;
		private readonly NorrorelUserSettingKey _consolidatedMaterialsViewFilterSettingKey;
		private readonly bool _showCompareWithProductionColumns;
		private readonly bool _showCompareWithPreviousSolutionColumns;

		/// <summary>
		/// True only while OnInitialized runs, so RefreshConsolidatedMaterials and ApplySiteFilter
		/// also work during that first load, not only once IsInitialized holds.
		/// </summary>
		private bool _isInitializing;
		/// <summary>
		/// Set while ApplySiteFilter clears and resets the grid selection, so the grid's
		/// SelectedItemChanged callback does not reload the detail control for each temporary
		/// selection.
		/// </summary>
		private bool _disableRefreshDetail;
		/// <summary>
		/// Deferred-refresh flag: set by RefreshOnNextActivate while the tab is inactive and
		/// cleared by OnActivated once the refresh has run.
		/// </summary>
		private bool _refreshConsolidatedMaterials;

		private IMultiblendConsolidatedMaterialsController _consolidatedMaterialsController;
		private RecipeMultiblendExtraInformationViewModel _extraInformationViewModel;
		private NorrorelTypedId _selectedConsolidatedMaterialTypedId;
		private RecipeMultiblendConsolidatedMaterialOverviewRowCollection _consolidatedMaterialRows;
		private NorrorelGridContext<RecipeMultiblendConsolidatedMaterialOverviewRow> _consolidatedMaterialsContext;
		private IControlUserSetting _layoutControlUserSetting;
		private IControlUserSetting _detailLayoutControlUserSetting;
		private NorrorelMenuItemCollection _consolidatedMaterialsButtons;
		private NorrorelMenuButton _actionsButton;
		private NorrorelFilter<RecipeMultiblendConsolidatedMaterialOverviewRow> _consolidatedMaterialFilter;
		private NorrorelFilter<RecipeMultiblendConsolidatedMaterialOverviewRow> _consolidatedMaterialSiteFilter;
		private string _filterViewName;
		private NorrorelEnum _filterViewNameToken;
		private NorrorelFilterDropdownContext _consolidatedMaterialsFilterDropdownContext;
		private bool _detailAvailable;
		private NorrorelTranslateToken _materialDetailHeader;
		private RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection _detailPerRecipeRows;
		/// <summary>
		/// Both filter ids start at -1 (set in the constructor) and are passed unchanged into price
		/// and constraint edit args and into the wizard.
		/// </summary>
		private int _formulaSiteIdForFilter;
		private int _dimensionIdForFilter;
		private bool _solutionAvailable;

		/// <summary>
		/// Reads both decimal settings with defaults of 4 for consumption and 2 for prices when the
		/// key is missing, and takes the two comparison-column switches from the project template,
		/// where null counts as false. The detail control is built here with the same controller,
		/// so overview and detail share one controller instance.
		/// </summary>
		public MultiblendConsolidatedMaterialsConsumptionControlViewModel(IMultiblendConsolidatedMaterialsController consolidatedMaterialsController,
			RecipeMultiblendViewModelHelper viewModelHelper, NorrorelUserSettingKey detailLayoutControlUserSettingKey, NorrorelUserSettingKey consolidatedMaterialsGridSettingKey,
			NorrorelUserSettingKey consolidatedMaterialsViewFilterSettingKey, bool isBatchProject, bool showRootMinMaxColumns, bool rootMinMaxEditable)
		{
			_viewModelHelper = viewModelHelper;
			IsBatchProject = isBatchProject;
			_consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;
			_priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
			_detailLayoutControlUserSettingKey = detailLayoutControlUserSettingKey;
			_consolidatedMaterialsGridSettingKey = consolidatedMaterialsGridSettingKey;
			_consolidatedMaterialsViewFilterSettingKey = consolidatedMaterialsViewFilterSettingKey;
			_showCompareWithProductionColumns = _viewModelHelper.ProjectTemplate.CompareWithProduction.GetValueOrDefault();
			_showCompareWithPreviousSolutionColumns = _viewModelHelper.ProjectTemplate.CompareWithPreviousSolution.GetValueOrDefault();

			// -1 is the starting value for both filters; the wizard code checks
			// FormulaSiteIdForFilter against -1 before looking up a site.
			FormulaSiteIdForFilter = -1;
			DimensionIdForFilter = -1;

			ConsolidatedMaterialsController = consolidatedMaterialsController;
			MaterialsDetailControl = new MultiblendConsolidatedMaterialsDetailControlViewModel(ConsolidatedMaterialsController, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ConsolidatedMaterials_DetailPerRecipeGrid),
				_showCompareWithProductionColumns, _showCompareWithPreviousSolutionColumns, showRootMinMaxColumns, rootMinMaxEditable);
		}

		public override NorrorelTranslateToken DisplayToken
		{
			get { return BestmixToken.Navigation_Consumption; }
		}

		public IMultiblendConsolidatedMaterialsController ConsolidatedMaterialsController
		{
			get { return _consolidatedMaterialsController; }
			private set
			{
				if (Equals(_consolidatedMaterialsController, value)) return;
				_consolidatedMaterialsController = value;
				OnPropertyChanged();
			}
		}

		public RecipeMultiblendExtraInformationViewModel ExtraInformationViewModel
		{
			get { return _extraInformationViewModel; }
			set
			{
				if (Equals(_extraInformationViewModel, value)) return;
				_extraInformationViewModel = value;
				OnPropertyChanged();
			}
		}

		public bool IsBatchProject { get; }
		
		public NorrorelTypedId SelectedConsolidatedMaterialTypedId
		{
			get { return _selectedConsolidatedMaterialTypedId; }
			private set
			{
				// Uses == rather than Equals, so the comparison follows whatever equality the
				// typed id type defines for that operator.
				if (_selectedConsolidatedMaterialTypedId == value) return;
				_selectedConsolidatedMaterialTypedId = value;
				OnPropertyChanged();
			}
		}

		public RecipeMultiblendConsolidatedMaterialOverviewRowCollection ConsolidatedMaterialRows
		{
			get { return _consolidatedMaterialRows; }
			private set
			{
				if (Equals(_consolidatedMaterialRows, value)) return;
				_consolidatedMaterialRows = value;
				OnPropertyChanged();
			}
		}

		public NorrorelGridContext<RecipeMultiblendConsolidatedMaterialOverviewRow> ConsolidatedMaterialsContext
		{
			get { return _consolidatedMaterialsContext; }
			private set
			{
				if (Equals(_consolidatedMaterialsContext, value)) return;
				_consolidatedMaterialsContext = value;
				OnPropertyChanged();
			}
		}

		public IControlUserSetting LayoutControlUserSetting
		{
			get { return _layoutControlUserSetting; }
			private set
			{
				if (Equals(_layoutControlUserSetting, value)) return;
				_layoutControlUserSetting = value;
				OnPropertyChanged();
			}
		}

		public IControlUserSetting DetailLayoutControlUserSetting
		{
			get { return _detailLayoutControlUserSetting; }
			private set
			{
				if (Equals(_detailLayoutControlUserSetting, value)) return;
				_detailLayoutControlUserSetting = value;
				OnPropertyChanged();
			}
		}

		public NorrorelMenuItemCollection ConsolidatedMaterialsButtons
		{
			get { return _consolidatedMaterialsButtons; }
			set
			{
				if (Equals(_consolidatedMaterialsButtons, value)) return;
				_consolidatedMaterialsButtons = value;
				OnPropertyChanged();
			}
		}

		public NorrorelMenuButton ActionsButton
		{
			get { return _actionsButton; }
			private set
			{
				if (Equals(_actionsButton, value)) return;
				_actionsButton = value;
				OnPropertyChanged();
			}
		}

		public NorrorelFilter<RecipeMultiblendConsolidatedMaterialOverviewRow> ConsolidatedMaterialFilter
		{
			get { return _consolidatedMaterialFilter; }
			set
			{
				if (Equals(_consolidatedMaterialFilter, value)) return;
				_consolidatedMaterialFilter = value;
				OnPropertyChanged();
			}
		}

		public NorrorelFilter<RecipeMultiblendConsolidatedMaterialOverviewRow> ConsolidatedMaterialSiteFilter
		{
			get { return _consolidatedMaterialSiteFilter; }
			set
			{
				if (Equals(_consolidatedMaterialSiteFilter, value)) return;
				_consolidatedMaterialSiteFilter = value;
				OnPropertyChanged();
			}
		}

		public string FilterViewName
		{
			get { return _filterViewName; }
			set
			{
				if (string.Equals(_filterViewName, value, StringComparison.Ordinal)) return;
				_filterViewName = value;
				OnPropertyChanged();
			}
		}

		public NorrorelEnum FilterViewNameToken
		{
			get { return _filterViewNameToken; }
			private set
			{
				if (Equals(_filterViewNameToken, value)) return;
				_filterViewNameToken = value;
				OnPropertyChanged();
			}
		}

		public NorrorelFilterDropdownContext ConsolidatedMaterialsFilterDropdownContext
		{
			get { return _consolidatedMaterialsFilterDropdownContext; }
			private set
			{
				if (Equals(_consolidatedMaterialsFilterDropdownContext, value)) return;
				_consolidatedMaterialsFilterDropdownContext = value;
				OnPropertyChanged();
			}
		}

		public bool DetailAvailable
		{
			get { return _detailAvailable; }
			private set
			{
				if (_detailAvailable == value) return;
				_detailAvailable = value;
				OnPropertyChanged();
			}
		}

		public NorrorelTranslateToken MaterialDetailHeader
		{
			get { return _materialDetailHeader; }
			private set
			{
				if (Equals(_materialDetailHeader, value)) return;
				_materialDetailHeader = value;
				OnPropertyChanged();
			}
		}

		public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRowCollection DetailPerRecipeRows
		{
			get { return _detailPerRecipeRows; }
			private set
			{
				if (Equals(_detailPerRecipeRows, value)) return;
				_detailPerRecipeRows = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Created once in the constructor and never replaced; most public handlers forward to it
		/// after updating the overview.
		/// </summary>
		public IMultiblendConsolidatedMaterialsDetailControlViewModel MaterialsDetailControl { get; }

		public int FormulaSiteIdForFilter
		{
			get { return _formulaSiteIdForFilter; }
			set
			{
				if (_formulaSiteIdForFilter == value) return;
				_formulaSiteIdForFilter = value;
				OnPropertyChanged();
			}
		}

		public int DimensionIdForFilter
		{
			get { return _dimensionIdForFilter; }
			set
			{
				if (_dimensionIdForFilter == value) return;
				_dimensionIdForFilter = value;
				OnPropertyChanged();
			}
		}

		public bool SolutionAvailable
		{
			get { return _solutionAvailable; }
			private set
			{
				if (_solutionAvailable == value) return;
				_solutionAvailable = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Order matters: FilterViewName must be set before InitializeConsolidatedMaterials,
		/// because the filter dropdown built there reads it. With no stored value the view falls
		/// back to All. The edit handler is attached only after the first load, so that load cannot
		/// trigger it.
		/// </summary>
		public override async Task OnInitialized()
		{
			await base.OnInitialized();
			_isInitializing = true;
			DetailLayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_detailLayoutControlUserSettingKey);
			var filterViewName = UserSettingsService.Data.GetValueForKey(_consolidatedMaterialsViewFilterSettingKey.Name);
			FilterViewName = filterViewName ?? BestmixMultiblendViewMaterials.All.Name;
			await InitializeConsolidatedMaterials();

			ConsolidatedMaterialsController.MainFormulaEdited += OnMainFormulaEdited;
			_isInitializing = false;
		}

		/// <summary>
		/// The deferred refresh runs only when a solution is available. If none is available, the
		/// flag stays set and is checked again on the next activation.
		/// </summary>
		public override async Task OnActivated()
		{
			await base.OnActivated();

			if (SolutionAvailable && _refreshConsolidatedMaterials)
			{
				await RefreshConsolidatedMaterials();
				_refreshConsolidatedMaterials = false;
			}
		}

		/// <summary>
		/// Rebuilds rows, grid context and buttons from scratch, not just the row contents. It does
		/// nothing before initialization, because OnInitialized performs the same build itself.
		/// </summary>
		public async Task OnAfterEntityRefresh()
		{
			if (IsInitialized)
			{
				await InitializeConsolidatedMaterials();
			}
		}

		/// <summary>
		/// Detaches the handler added in OnInitialized so the controller no longer calls into this
		/// instance after cleanup.
		/// </summary>
		protected override async Task OnCleanup()
		{
			await base.OnCleanup();
			ConsolidatedMaterialsController.MainFormulaEdited -= OnMainFormulaEdited;
		}

		/// <summary>
		/// async void because it is an event handler; the refresh is not awaited by whoever raises
		/// the event.
		/// </summary>
		private async void OnMainFormulaEdited(object sender, EventArgs e)
		{
			await RefreshConsolidatedMaterials();
		}

		/// <summary>
		/// Reports the overview grid as the focused section of the consumption tab to the
		/// controller.
		/// </summary>
		public void OnGridControlGotFocus(INorrorelGridContext gridContext)
		{
			ConsolidatedMaterialsController.SetGridFocus(ConsolidatedMaterialsTabFocusedScreenSection.Overview, gridContext);
		}

		public async Task OnAfterSolutionChanged()
		{
			if (IsInitialized)
			{
				await RefreshInstantlyOrDelayed();
			}
		}

		/// <summary>
		/// Never refreshes at once: RefreshOnNextActivate sets the flag only while the tab is
		/// inactive, so a batch-weight change made while the tab is active causes no refresh here.
		/// </summary>
		public void OnAfterBatchWeightChanged()
		{
			if (IsInitialized)
			{
				RefreshOnNextActivate();
			}
		}

		/// <summary>
		/// ApplySiteFilter suppresses the detail refresh while it reselects a row, so the detail
		/// control is told about the selection explicitly afterwards. That only happens once
		/// initialized and with a solution. The site id is then forwarded whatever the state.
		/// </summary>
		public async Task OnAfterSiteFilterSelected(int siteId)
		{
			FormulaSiteIdForFilter = siteId;
			ApplySiteFilter();

			if (IsInitialized && SolutionAvailable)
			{
				await SelectedConsolidatedMaterialChanged(ConsolidatedMaterialsContext.SelectedItem);
			}

			await MaterialsDetailControl.OnAfterSiteFilterSelected(siteId);
		}

		/// <summary>
		/// The overview refresh happens now or on the next activation, but the detail control is
		/// told about the new dimension at once in either case.
		/// </summary>
		public async Task OnAfterDimensionFilterSelected(int dimensionId)
		{
			DimensionIdForFilter = dimensionId;
			await RefreshInstantlyOrDelayed();
			await MaterialsDetailControl.OnAfterDimensionFilterSelected(dimensionId);
		}

		/// <summary>
		/// Patches the price fields of the one matching row in place instead of reloading all rows.
		/// A row counts as matching only if material, site and mapped dimension all match, and when
		/// none matches the event is ignored.
		/// </summary>
		public void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs)
		{
			if (IsInitialized)
			{
				var rows = ConsolidatedMaterialRows.Find(eventArgs.MaterialTypedId, eventArgs.SiteId, eventArgs.MappedDimensionId);
				if (rows != null)
				{
					rows.VisualPrice = eventArgs.VisualPrice;
					rows.IsPriceDefault = eventArgs.IsPriceDefault;
					rows.IsPriceOverlay = eventArgs.IsPriceOverlay;
					rows.IngredientPriceCustomerId = eventArgs.PriceCustomerId;
					rows.IngredientPriceCustomer = eventArgs.IngredientPriceCustomer;
					rows.IngredientPriceSiteId = eventArgs.PriceSiteId;
					rows.IngredientPriceSite = eventArgs.IngredientPriceSite;
				}
			}
		}

		/// <summary>
		/// Only defers; nothing is refreshed if the tab is active when the edit is reported.
		/// </summary>
		public void OnConsolidatedMaterialConstraintValueEdited()
		{
			RefreshOnNextActivate();
		}

		/// <summary>
		/// The detail control is told first, for both true and false. The overview is refreshed, or
		/// a refresh is queued, only when a solution becomes available, not when it goes away.
		/// </summary>
		public async Task SolutionAvailabilityChanged(bool available)
		{
			SolutionAvailable = available;
			await MaterialsDetailControl.SolutionAvailabilityChanged(available);

			if (IsInitialized && SolutionAvailable)
			{
				await RefreshInstantlyOrDelayed();
			}
		}

		public void ClearSensitivity()
		{
			if (IsInitialized)
			{
				MaterialsDetailControl.ClearAllSensitivity();
			}
		}

		/// <summary>
		/// Clears the previous-solution consumption on every overview row, then has the detail
		/// control clear its own copy.
		/// </summary>
		public void ClearPreviousSolution()
		{
			if (IsInitialized)
			{
				ConsolidatedMaterialRows.ForEach(row => { row.VisualPreviousSolutionConsumption = null; });

				MaterialsDetailControl.ClearPreviousSolution();
			}
		}

		/// <summary>
		/// Refreshes immediately when initialized and active. Otherwise it falls to
		/// RefreshOnNextActivate, which itself sets the flag only when initialized and inactive, so
		/// before initialization nothing is queued.
		/// </summary>
		private async Task RefreshInstantlyOrDelayed()
		{
			if (IsInitialized && IsActive)
			{
				await RefreshConsolidatedMaterials();
			}

			else
			{
				RefreshOnNextActivate();
			}
		}

		/// <summary>
		/// The empty collection is created before the grid context because the context's
		/// DynamicItems lambda reads ConsolidatedMaterialRows. Buttons come after the context, and
		/// the refresh runs last to fill the rows and choose the first selection.
		/// </summary>
		private async Task InitializeConsolidatedMaterials()
		{
			ConsolidatedMaterialRows = new RecipeMultiblendConsolidatedMaterialOverviewRowCollection();
			ConsolidatedMaterialsContext = CreateConsolidatedMaterialsContext();
			OnGridControlGotFocus(ConsolidatedMaterialsContext);
			CreateAndSetConsolidatedMaterialsButtons();
			await RefreshConsolidatedMaterials();
		}

		/// <summary>
		/// Column set depends on settings. The status column appears only when statuses are
		/// enabled. Previous-solution columns follow the template switch, and product columns need
		/// both the UseProducts feature and the template switch. Min, Max, cost and from/till
		/// appear only for non-batch projects.
		/// </summary>
		private NorrorelGridContext<RecipeMultiblendConsolidatedMaterialOverviewRow> CreateConsolidatedMaterialsContext()
		{
			var appSettings = new ApplicationSettings(ClientContext);
			var gridContext = new NorrorelGridContext<RecipeMultiblendConsolidatedMaterialOverviewRow>();
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
			gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
			gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
			if (appSettings.UseStatuses)
			{
				gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatusDescription);
			}

			// Listed as the properties the price decorator depends on, so the decoration can
			// follow changes to price, overlay, price site and price customer, not only to the
			// cell value.
			Expression<Func<RecipeMultiblendConsolidatedMaterialOverviewRow, object>>[] priceRelatedProperties = { x => x.VisualPrice, x => x.IsPriceOverlay, x => x.IngredientPriceSiteId, x => x.IngredientPriceCustomerId };
			// Market price is editable but turns read-only per row when IsPriceReadOnly is set. An
			// edit goes to SetMaterialMarketPrice and is not written to the row here; the row is
			// later updated through OnMaterialsMarketPriceValueChanged.
			gridContext.AddFieldNumeric(BestmixToken.Field_MarketPrice, x => x.VisualPrice, isEditable: true, numberOfDecimals: null, onGridCellUserEdited: SetMaterialMarketPrice)
				.WithDynamicIsReadonly<RecipeMultiblendConsolidatedMaterialOverviewRow>(x => x.IsPriceReadOnly)
				.WithDecorator(CreateMaterialPriceDecorator, priceRelatedProperties)
				.NumberOfDecimals = _priceValuesDecimals;

			Expression<Func<RecipeMultiblendConsolidatedMaterialOverviewRow, object>>[] voSelectedProperties = { x => x.VisualConsumption, x => x.VisualMinimum, x => x.VisualMaximum };
			// Consumption is read-only and decorated against the row's minimum and maximum. The
			// field name passed is VisualAmountOnType from the detail-row interface, not this
			// row's property name.
			gridContext.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, false, _consumptionDecimals)
				.WithDecorator(x => ConsolidatedMaterialOverviewRestrictionsDecorator(x, nameof(IMaterialsDetailPerRecipeRow<>.VisualAmountOnType)), voSelectedProperties);

			if (_showCompareWithPreviousSolutionColumns)
			{
				gridContext.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualPreviousSolutionConsumption, false, _consumptionDecimals)
					.WithHeaderImage(BestmixImage.PreviousSolution);
				gridContext.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, x => x.VisualConsumptionDiff, false, _consumptionDecimals)
					.WithHeaderImage(BestmixImage.PreviousSolution);
			}

			if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
			{
				gridContext.AddFieldNumeric(BestmixToken.Field_ProductConsumption, x => x.VisualProductConsumption, false, _consumptionDecimals);
				gridContext.AddFieldNumeric(BestmixToken.Field_DiffProductConsumption, x => x.VisualProductConsumptionDiff, false, _consumptionDecimals);
			}

			if (!IsBatchProject)
			{
				// Min and Max edits pass the overview property name along with the cell value to
				// the controller. Both cells are read-only for product-only materials.
				gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, _consumptionDecimals, onGridCellUserEdited: arg => SetConsolidatedMaterialConstraintValue(nameof(RecipeMultiblendConsolidatedMaterialOverviewRow.VisualMinimum), arg))
					.WithDynamicIsReadonly<RecipeMultiblendConsolidatedMaterialOverviewRow>(x => x.ProductOnlyMaterial)
					.WithDecorator(x => ConsolidatedMaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialOverviewRow.VisualMinimum)), voSelectedProperties);

				gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, _consumptionDecimals, onGridCellUserEdited: arg => SetConsolidatedMaterialConstraintValue(nameof(RecipeMultiblendConsolidatedMaterialOverviewRow.VisualMaximum), arg))
					.WithDynamicIsReadonly<RecipeMultiblendConsolidatedMaterialOverviewRow>(x => x.ProductOnlyMaterial)
					.WithDecorator(x => ConsolidatedMaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendConsolidatedMaterialOverviewRow.VisualMaximum)), voSelectedProperties);

				// Reads the price-decimals setting again with the same default of 2 instead of
				// using the value stored in the constructor.
				gridContext.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, false, UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);
				gridContext.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, false, _consumptionDecimals);
				gridContext.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, false, _consumptionDecimals);
			}

			gridContext.IsMultiSelect = false;
			gridContext.DynamicItems = () => ConsolidatedMaterialRows;
			gridContext.DynamicFixedFilter = () => ConsolidatedMaterialFilter;
			// Every user selection change goes through SelectedConsolidatedMaterialChanged, which
			// the _disableRefreshDetail flag can suppress.
			gridContext.SelectedItemChanged = SelectedConsolidatedMaterialChanged;
			gridContext.EnableCustomRowColoring = true;
			gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_consolidatedMaterialsGridSettingKey);
			gridContext.ShowAutoFilterRow = true;
			return gridContext;
		}

		/// <summary>
		/// A null row, for example when the filter leaves nothing to select, clears the stored
		/// material id and is still forwarded to the detail control.
		/// </summary>
		private async Task SelectedConsolidatedMaterialChanged(RecipeMultiblendConsolidatedMaterialOverviewRow row)
		{
			if (_disableRefreshDetail)
				return;

			SelectedConsolidatedMaterialTypedId = row?.MaterialTypedId;
			await MaterialsDetailControl.SelectedMaterialChanged(row);
		}

		/// <summary>
		/// Checks consumption against the row's own min and max for the given field name, passing
		/// the row itself and leaving the other optional bounds null. It assumes the grid row is an
		/// overview row; any other type makes the cast throw.
		/// </summary>
		private static NorrorelGridCellDecoration ConsolidatedMaterialOverviewRestrictionsDecorator(RowCellValue arg, string fieldName)
		{
			var voChoose = (RecipeMultiblendConsolidatedMaterialOverviewRow)arg.CurrentRow;
			var visualMinimum = voChoose.VisualMinimum;
			var visualMaximum = voChoose.VisualMaximum;
			var visualConsumption = voChoose.VisualConsumption;
			return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, visualMinimum, visualMaximum, null, null, visualConsumption, voChoose, null, null, null, null, null, null, null, true));
		}

		private static NorrorelGridCellDecoration CreateMaterialPriceDecorator(RowCellValue x)
		{
			var material = (RecipeMultiblendConsolidatedMaterialOverviewRow)x.CurrentRow;
			return DecorationHelper.MaterialPriceDecorator(null, material, x.CellValue);
		}

		/// <summary>
		/// A cell value that is not a double becomes a null price in the arg. The arg carries the
		/// current site and dimension filter ids so the controller can target the matching price.
		/// </summary>
		private async Task SetMaterialMarketPrice(RowCellValue rowCellValue)
		{
			var material = rowCellValue.CurrentRow as RecipeMultiblendConsolidatedMaterialOverviewRow;
			if (material != null)
			{
				var newValue = rowCellValue.CellValue as double?;
				var arg = new RecipeMultiblendSetGlobalMaterialMarketPriceValueArg(material.MaterialTypedId, false, FormulaSiteIdForFilter, DimensionIdForFilter, newValue);
				await ConsolidatedMaterialsController.OnConsolidatedMaterialMarketPriceValueEdited(arg);
			}
		}

		/// <summary>
		/// Conditional formatting on the overview grid is disabled only for the duration of the
		/// controller call; the using block restores it even if the call throws.
		/// </summary>
		private async Task SetConsolidatedMaterialConstraintValue(string fieldName, RowCellValue arg)
		{
			using (new ConditionalFormattingDisabler(ConsolidatedMaterialsContext))
			{
				if (arg.CurrentRow is RecipeMultiblendConsolidatedMaterialOverviewRow material)
				{
					var consolidatedManager = new RecipeMultiblendSetGlobalMaterialConsolidatedConstraintValueArg(material.MaterialTypedId, false, FormulaSiteIdForFilter, DimensionIdForFilter, fieldName, arg.CellValue);
					await ConsolidatedMaterialsController.OnConsolidatedMaterialConstraintValueEdited(consolidatedManager);
				}
			}
		}

		/// <summary>
		/// The filter dropdown context is always created and stored, but the menu button for it is
		/// added only for non-batch projects, so batch projects get an empty button collection.
		/// FilterEdited is called once so the new button reflects the preselected view.
		/// </summary>
		private void CreateAndSetConsolidatedMaterialsButtons()
		{
			var consolidatedMaterialMenuItems = new NorrorelMenuItemCollection();
			ConsolidatedMaterialsFilterDropdownContext = CreateConstraintsFilterContext();

			if (!IsBatchProject)
			{
				var consolidatedMaterials = new NorrorelMenuFilterButton(ConsolidatedMaterialsFilterDropdownContext);
				consolidatedMaterials.Filtercontext.FilterEdited();
				consolidatedMaterialMenuItems.Add(consolidatedMaterials);
			}

			ConsolidatedMaterialsButtons = consolidatedMaterialMenuItems;
		}

		/// <summary>
		/// Offers every material view except swing, with All as the default. The selected set is
		/// keyed by the material-view label token and seeded with the current FilterViewName, which
		/// must already be set.
		/// </summary>
		private NorrorelFilterDropdownContext CreateConstraintsFilterContext()
		{
			var consolidatedMaterialsFilterContext = new NorrorelFilterDropdownContext();
			consolidatedMaterialsFilterContext.AddEnumFilterCheckFieldsOr<BestmixMultiblendViewMaterials>(BestmixMultiblendViewMaterials.GetAllExceptSwing(), BestmixMultiblendViewMaterials.GetByName(FilterViewName), BestmixToken.UiLabel_MaterialView, OnConsolidatedMaterialViewFilterEdited);

			consolidatedMaterialsFilterContext.DefaultFilterValues.Add(BestmixMultiblendViewMaterials.All);
			FilterViewNameToken = BestmixToken.UiLabel_MaterialView;
			consolidatedMaterialsFilterContext.SelectedFilterValues.Add(FilterViewNameToken, new HashSet<string>());
			consolidatedMaterialsFilterContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);

			return consolidatedMaterialsFilterContext;
		}

		/// <summary>
		/// Persists the chosen view to user settings, replaces the dropdown's selected value and
		/// refreshes the first filter button's display before rebuilding the grid filter. First()
		/// assumes that button exists, which holds because the dropdown is only shown on non-batch
		/// projects.
		/// </summary>
		private Task OnConsolidatedMaterialViewFilterEdited(FilterArgs arg)
		{
			FilterViewName = arg.FilterFieldName;
			UserSettingsService.Data.SetValueForKey(_consolidatedMaterialsViewFilterSettingKey.Name, FilterViewName, false);
			ConsolidatedMaterialsFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Clear();
			ConsolidatedMaterialsFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);
			ConsolidatedMaterialsButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
			ApplyConsolidatedMaterialFilter();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Builds the view filter and joins it with the site filter by And. All adds no field, so
		/// only the site filter applies. WithConsumption accepts either consumption flag, while
		/// Rejected needs both rejected flags. The last block is a separate if, so it is checked
		/// for every view name.
		/// </summary>
		private void ApplyConsolidatedMaterialFilter()
		{
			var filter = new NorrorelFilter<RecipeMultiblendConsolidatedMaterialOverviewRow>();
			if (FilterViewName == BestmixMultiblendViewMaterials.WithConsumption.Name)
			{
				filter.AddFilterField(NorrorelBooleanOperator.And, x => x.WithConsumption, NorrorelFilterOperator.Equal, true);
				filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.WithProductConsumption, NorrorelFilterOperator.Equal, true);
			}
			else if (FilterViewName == BestmixMultiblendViewMaterials.Rejected.Name)
			{
				filter.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.Equal, true);
				filter.AddFilterField(NorrorelBooleanOperator.And, x => x.RejectedProduct, NorrorelFilterOperator.Equal, true);
			}

			if (FilterViewName == BestmixMultiblendViewMaterials.WithConstraints.Name)
			{
				filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasConstraint, NorrorelFilterOperator.Equal, true);
			}

			ConsolidatedMaterialFilter = new NorrorelFilter<RecipeMultiblendConsolidatedMaterialOverviewRow>(NorrorelBooleanOperator.And, ConsolidatedMaterialSiteFilter, filter);
		}

		/// <summary>
		/// Runs under a busy indicator on the grid. The controller refills the existing row
		/// collection, then the site filter and selection are re-applied. The detail control is
		/// updated only when a solution is available.
		/// </summary>
		private async Task RefreshConsolidatedMaterials()
		{
			if (_isInitializing || IsInitialized)
			{
				using (new BusyIndicator(this, ConsolidatedMaterialsContext))
				{
					await ConsolidatedMaterialsController.UpdateConsolidatedMaterialRows(ConsolidatedMaterialRows);
					ApplySiteFilter();
					if (SolutionAvailable)
					{
						await SelectedConsolidatedMaterialChanged(ConsolidatedMaterialsContext.SelectedItem);
					}
				}
			}
		}

		/// <summary>
		/// Has an effect only when initialized and inactive; otherwise the flag stays as it was.
		/// </summary>
		public void RefreshOnNextActivate()
		{
			if (IsInitialized && !IsActive)
			{
				_refreshConsolidatedMaterials = true;
			}
		}

		/// <summary>
		/// Marks each row visible for the site filter when its SiteId equals FormulaSiteIdForFilter
		/// and rebuilds the combined filter. It then reselects the previously chosen material if it
		/// still passes FilterItems, or else the first row that passes. With no passing row, the
		/// selection stays null.
		/// </summary>
		private void ApplySiteFilter()
		{
			if (_isInitializing || IsInitialized)
			{
				_disableRefreshDetail = true;
				// Clearing the selection first means a material hidden by the new filter cannot
				// stay selected; the flag set just above stops this from reaching the detail
				// control.
				ConsolidatedMaterialsContext.SelectedItem = null;
				var siteFilter = new NorrorelFilter<RecipeMultiblendConsolidatedMaterialOverviewRow>(x => x.HasFormulasForSiteFilter, NorrorelFilterOperator.Equal, true);
				ConsolidatedMaterialRows.ForEach(material => material.HasFormulasForSiteFilter = material.SiteId == FormulaSiteIdForFilter);
				ConsolidatedMaterialSiteFilter = siteFilter;
				ApplyConsolidatedMaterialFilter();

				if (SelectedConsolidatedMaterialTypedId != null)
				{
					// Several rows can share a material id (one per site and dimension), so the
					// match is narrowed to the first one the current view and site accept.
					ConsolidatedMaterialsContext.SelectedItem = ConsolidatedMaterialRows.Where(x => x.MaterialTypedId == SelectedConsolidatedMaterialTypedId).FirstOrDefault(x => FilterItems(x));
				}

				if (ConsolidatedMaterialsContext.SelectedItem == null)
				{
					ConsolidatedMaterialsContext.SelectedItem = ConsolidatedMaterialRows.FirstOrDefault(x => FilterItems(x));
				}

				_disableRefreshDetail = false;
			}
		}

		/// <summary>
		/// Repeats in memory what the combined grid filter accepts, so a selection can be chosen
		/// without asking the grid. For example, under WithConsumption a row at the filtered site
		/// with only WithProductConsumption set passes. A view name outside these four throws,
		/// which can only come from the stored setting, since the dropdown offers no other choice.
		/// </summary>
		private bool FilterItems(RecipeMultiblendConsolidatedMaterialOverviewRow selectedItem)
		{
			if (FilterViewName == BestmixMultiblendViewMaterials.WithConstraints.Name)
				return selectedItem.HasFormulasForSiteFilter && selectedItem.HasConstraint;

			if (FilterViewName == BestmixMultiblendViewMaterials.All.Name)
				return selectedItem.HasFormulasForSiteFilter;

			if (FilterViewName == BestmixMultiblendViewMaterials.WithConsumption.Name)
				return selectedItem.HasFormulasForSiteFilter && (selectedItem.WithConsumption || selectedItem.WithProductConsumption);

			if (FilterViewName == BestmixMultiblendViewMaterials.Rejected.Name)
				return selectedItem.HasFormulasForSiteFilter && selectedItem.Rejected && selectedItem.RejectedProduct;

			throw new NotImplementedException("FilterViewName " + FilterViewName);
		}

		/// <summary>
		/// Forwarded only when the event concerns the material currently selected in the overview.
		/// </summary>
		public void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
		{
			if (IsInitialized)
			{
				if (SelectedConsolidatedMaterialTypedId == eventArgs.MaterialTypedId)
				{
					MaterialsDetailControl.OnMaterialConstraintTypeChanged(eventArgs);
				}
			}
		}

		/// <summary>
		/// Only reloads the detail while the tab is inactive and the event concerns the selected
		/// material; while active, nothing happens here.
		/// </summary>
		public async Task OnMaterialConstraintValueChanged(MaterialConstraintValueChangedEventArgs eventArgs)
		{
			if (IsInitialized)
			{
				if (!IsActive)
				{
					if (SelectedConsolidatedMaterialTypedId == eventArgs.MaterialTypedId)
					{
						await SelectedConsolidatedMaterialChanged(ConsolidatedMaterialsContext.SelectedItem);
					}
				}
			}
		}

		/// <summary>
		/// An arg is requested only while the detail control is active, so when it is inactive the
		/// "not possible for this field" message is always shown. Local consolidated and global
		/// constraint args are checked separately, and the first failing check's message is shown
		/// without opening the wizard.
		/// </summary>
		public async Task ShowOptimizationParametricsWizard(RecipeMultiblendViewModelHelper viewModelHelper)
		{
			RecipeMultiblendShowOptimizationParametricsWizardArg arg = null;
			if (MaterialsDetailControl.IsActive)
			{
				ConsolidatedMaterialsController.TryGetValidParametericsArg(DimensionIdForFilter, FormulaSiteIdForFilter, out arg);
			}

			if (arg == null)
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsNotPossibleForThisField, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Exclamation, false, false, MsgBoxResult.NotSet);
				return;
			}

			if (arg is RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg localConsolidatedConstraintsWizardArg)
			{
				if (!TryValidate(localConsolidatedConstraintsWizardArg, out var errorToken))
				{
					DialogProvider.ShowMessageBox(this, errorToken, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Exclamation, false, false, MsgBoxResult.NotSet);
					return;
				}
			}

			if (arg is RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg globalConstraintsWizardArg)
			{
				if (!TryValidate(globalConstraintsWizardArg, out var errorToken))
				{
					DialogProvider.ShowMessageBox(this, errorToken, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Exclamation, false, false, MsgBoxResult.NotSet);
					return;
				}
			}

			await ShowOptimizationParametricsWizard(viewModelHelper, arg);
		}

		/// <summary>
		/// The server-side validation runs first through the shared-state function, and the wizard
		/// opens only when it reports an optimal optimization status. The formula site is looked up
		/// only when a site filter is set, not -1. The window setting is keyed by parametrics type
		/// and template, with a default size of 1400 by 800.
		/// </summary>
		public async Task ShowOptimizationParametricsWizard(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendShowOptimizationParametricsWizardArg wizardArg)
		{
			var result = await viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendOptimizationParametricsWizardValidation, new RecipeMultiblendOptimizationParametricsWizardValidationArg(wizardArg.CurrentValue, wizardArg.ParametricsTarget));
			var validationResult = result.Result.Json.FromJson<RecipeMultiblendOptimizationParametricsWizardValidationResult>();

			if (!validationResult.ProjectOptimizationStatusIsOptimal)
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsOnlyPossibleWhenOptimal, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Exclamation, false, false, MsgBoxResult.NotSet);
				return;
			}

			var site = wizardArg.Site;
			var customer = wizardArg.Customer;
			var formulaSite = FormulaSiteIdForFilter != -1 ? ApiClient.ListObjectCache.Get<ListSite>(FormulaSiteIdForFilter, true) : null;
			var sharedState = GetSharedState(viewModelHelper, wizardArg, validationResult);
			var pages = new List<IWizardPageViewModel>
			{
				new InputViewModel(sharedState),
				new ParametricsOptimizationViewModel(sharedState, formulaSite)
			};

			var templateTypedId = _viewModelHelper.Entity.GetTemplateTypedId();
			var settings = new WizardSettings(BestmixToken.UILabel_ParametricsOn.WithParams(CreateDynamicTokenPart(wizardArg, site, customer)), BestmixImage.OptimizationParametrics,
				UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.GetOrCreateKeyForParametricsWizard(BestmixParametricsType.Optimization.Name, templateTypedId.DomainTypeName, templateTypedId.Id), 1400, 800), UserSettingKey.WizardProgressBarIsCollapsed);
			var context = new WizardContext(pages, settings);
			await DialogProvider.ShowWizard(context, this, true);
		}

		/// <summary>
		/// Solver options and the optimize arg come from the current entity and template. A local
		/// material-constraints arg gets the local shared state; any other arg type gets the global
		/// one, which also receives the current formula site filter.
		/// </summary>
		private SharedBlendOptimizationParametrics GetSharedState(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendShowOptimizationParametricsWizardArg wizardArg, RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult)
		{
			var applicationSettings = new ApplicationSettings(ClientContext);
			var solverOptions = SolverHelper.GetSolverOptions(_viewModelHelper.Entity, _viewModelHelper.ProjectTemplate, applicationSettings);
			var solveArg = MultiblendSolverHelper.GetRecipeMultiblendOptimizeArg(applicationSettings.SingleblendLinearSolverName, _viewModelHelper.Entity.IsBatchProject, OptimizationType.Standard, solverOptions);

			if (wizardArg is RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg localMaterialConstraintsWizardArg)
			{
				return new SharedLocalBlendOptimizationParametricsMaterialConstraints(viewModelHelper, localMaterialConstraintsWizardArg, validationResult, solveArg, true);
			}

			return new SharedGlobalBlendOptimizationParametricsConstraints(viewModelHelper, wizardArg, validationResult, solveArg, FormulaSiteIdForFilter);
		}

		/// <summary>
		/// Builds the title suffix from the arg's text. Site and customer are added only when
		/// non-empty and never for local nutrient-constraint args, and the column header always
		/// comes last. For an arg whose text is A, with site S1 and an empty customer, the result
		/// is "A - &lt;site label&gt; S1 (&lt;column header&gt;)".
		/// </summary>
		private static string CreateDynamicTokenPart(RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg, string site, string customer)
		{
			var stringBuilder = new StringBuilder();
			stringBuilder.Append($"{parametricsArg}");

			if (!(parametricsArg is RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg))
			{
				if (site.IsNotNullOrEmpty())
				{
					stringBuilder.Append($" - {BestmixToken.Field_Site.TokenTranslatedValue} {site}");
				}

				if (customer.IsNotNullOrEmpty())
				{
					stringBuilder.Append($" - {BestmixToken.Field_Customer.TokenTranslatedValue} {customer}");
				}
			}

			stringBuilder.Append($" ({parametricsArg.ColumnHeaderToken.TokenTranslatedValue})");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Global constraint args are rejected only for enzymes.
		/// </summary>
		private bool TryValidate(RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg globalConstraintsWizardArg, out NorrorelTranslateToken errorToken)
		{
			var result = true;
			errorToken = null;

			if (globalConstraintsWizardArg.IsEnzyme)
			{
				errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleForEnzymes;
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Checks run in a fixed order (fixed, then not in use, then enzyme), so a fixed sub-recipe
		/// reports only the sub-recipe message even if it is also unused or an enzyme.
		/// </summary>
		private bool TryValidate(RecipeMultiblendShowLocalConsolidatedConstraintsOptimizationParametricsWizardArg localConsolidatedConstraintsWizardArg, out NorrorelTranslateToken errorToken)
		{
			var result = true;
			errorToken = null;
			if (localConsolidatedConstraintsWizardArg.IsFixed)
			{
				errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleSubRecipes;
				result = false;
			}
			else if (!localConsolidatedConstraintsWizardArg.Use)
			{
				errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleBecauseItIsNotInUse.WithParams(BestmixToken.UiLabel_Material.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
				result = false;
			}
			else if (localConsolidatedConstraintsWizardArg.IsEnzyme)
			{
				errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleForEnzymes;
				result = false;
			}

			return result;
		}
	}
}
