/*
 * Backs a stock overview grid of multiblend materials: it builds the grid columns and a button bar
 * with a material-view dropdown, and keeps the visible rows in line with a formula-site filter, a
 * dimension filter and the chosen view. Rows are loaded by the controller in RefreshMaterials,
 * then ApplySiteFilter marks each row for the current site, rebuilds MaterialFilter through
 * ApplyMaterialFilter, applies site prices and reselects a material. Edits of Use, Min, Max and
 * stock price go back to the controller, while callbacks from other screens patch rows in place.
 * The _isInitializing, _refreshMaterials and _disableRefreshDetail flags decide when a refresh
 * runs now, when it waits for the next activation, and when selection changes reach
 * OnSelectedMaterialChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.ComponentModel;
using Caliburn.Micro;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.NorrorelEnums;
using TranslateTokens = Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock
{
    /// <summary>
    /// IsInitialized and IsActive come from the base view model; most public entry points check
    /// them to choose between acting now, deferring to OnActivated, or doing nothing.
    /// </summary>
    public class MultiblendMaterialsStockOverviewControlViewModel : ViewModelBase, IMultiblendMaterialsStockOverviewControlViewModel
    {
        #region ClassVariables

        /// <summary>
        /// Raised only by SelectedMaterialChanged, with the row's MaterialTypedId and false, and
        /// never while _disableRefreshDetail is set.
        /// </summary>
        public event EventHandler<SelectedMaterialChangedEventArgs> OnSelectedMaterialChanged;

        /// <summary>
        /// Decimal places for the stock, consumption, min, max, from and till columns; read once in
        /// the constructor, 4 when no user setting exists.
        /// </summary>
        private readonly int _consumptionDecimals;
        /// <summary>
        /// Decimal places for the price, cost per unit and lower and upper price columns; 2 when no
        /// user setting exists.
        /// </summary>
        private readonly int _priceValuesDecimals;

        #region NotifyPropertyChanges

        /// <summary>
        /// Without a solution, refreshes skip ApplyMaterialPrices and never announce the selected
        /// material.
        /// </summary>
        private bool _solutionAvailable;
        private NorrorelTypedId _selectedMaterialTypedId;
        private NorrorelMenuItemCollection _materialsButtons;
        private NorrorelGridContext<RecipeMultiblendMaterialStockOverviewRow> _materialsContext;
        private RecipeMultiblendMaterialStockOverviewRowCollection _materials;
        private NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow> _materialFilter;        
        private NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow> _materialSiteFilter;
        /// <summary>
        /// Site that rows must match to count as HasFormulasForSiteFilter; -1 until
        /// OnAfterSiteFilterSelected supplies a site.
        /// </summary>
        private int _formulaSiteIdForFilter;
        /// <summary>
        /// -1 means no dimension filter; any value other than -1 and the helper's FirstDimensionId
        /// makes ApplyMaterialFilter keep only rows whose Id is 0.
        /// </summary>
        private int _dimensionIdForFilter;
        /// <summary>
        /// Holds one of the BestmixMultiblendViewMaterials names; ApplySiteFilter throws for any
        /// name outside the four it handles.
        /// </summary>
        private string _filterViewName;
        private NorrorelEnum _filterViewNameToken;
        private NorrorelFilterDropdownContext _materialsStockFilterDropdownContext;        
        
        #endregion

        #region SharedFields
             
        /// <summary>
        /// Loads the stock rows and prices, and receives every edit and focus change made in this
        /// grid.
        /// </summary>
        private readonly IMultiblendMaterialsController _controller; //Multiblend and Execute
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        /// <summary>
        /// Key under which the chosen view name is saved by OnMaterialViewFilterEdited and read
        /// back in OnInitialized.
        /// </summary>
        private readonly NorrorelUserSettingKey _materialsViewFilterSettingKey;
        private readonly NorrorelUserSettingKey _materialsGridSettingKey;
        /// <summary>
        /// Shows the product consumption column, and only together with the UseProducts feature.
        /// </summary>
        private readonly bool _showCompareWithProductionColumns;
        /// <summary>
        /// When true, adds the previous-solution consumption and consumption difference columns.
        /// </summary>
        private readonly bool _showCompareWithPreviousSolutionColumns;

        #endregion SharedFields
        #region DelayedRefresh

        /// <summary>
        /// True only while OnInitialized runs, so the methods guarded by _isInitializing or
        /// IsInitialized can do their work during the first build.
        /// </summary>
        private bool _isInitializing;
        /// <summary>
        /// Set by RefreshOnNextActivate when data changed while the screen was hidden; OnActivated
        /// reloads once and clears it.
        /// </summary>
        private bool _refreshMaterials;
        /// <summary>
        /// While true, SelectedMaterialChanged returns at once, so selections made by reloading or
        /// filtering raise no event; callers announce the final selection themselves.
        /// </summary>
        private bool _disableRefreshDetail;

        #endregion DelayedRefresh
        #endregion ClassVariables

        #region C'tors

        /// <summary>
        /// Only stores collaborators and reads the decimal settings; grid, rows and buttons are
        /// built later by OnInitialized.
        /// </summary>
        public MultiblendMaterialsStockOverviewControlViewModel(IMultiblendMaterialsController materialsController, RecipeMultiblendViewModelHelper viewModelHelper, NorrorelUserSettingKey materialsViewFilterSettingKey, NorrorelUserSettingKey materialsGridSettingKey, bool showCompareWithProductionColumns, bool showCompareWithPreviousSolutionColumns)
        {
            _controller = materialsController;
            _viewModelHelper = viewModelHelper;
            _materialsViewFilterSettingKey = materialsViewFilterSettingKey;
            _materialsGridSettingKey = materialsGridSettingKey;
            _showCompareWithProductionColumns = showCompareWithProductionColumns;
            _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
            // Going through the setters raises property changes; -1 marks that no site or
            // dimension has been chosen yet.
            FormulaSiteIdForFilter = -1;
            DimensionIdForFilter = -1;
                      
            // Settings are stored as JSON text; a missing key yields null and the built-in default
            // applies.
            var consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
            _consumptionDecimals = consumptionDecimals == null ? 4 : consumptionDecimals.FromJson<int>();
            var priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            _priceValuesDecimals = priceValuesDecimals == null ? 2 : priceValuesDecimals.FromJson<int>();

        }

        #endregion C'tors

        #region DisplayToken

        public override NorrorelTranslateToken DisplayToken
        {
            get { return TranslateTokens.BestmixToken.Navigation_Stock;}
        }

        #endregion DisplayToken

        #region Getters and Setters

        /// <summary>
        /// Changed only through SolutionAvailabilityChanged; an equal value returns early and
        /// raises no change notice.
        /// </summary>
        public bool SolutionAvailable
        {
            get { return _solutionAvailable; }
            private set
            {
                if (_solutionAvailable == value) return;
                _solutionAvailable = value; 
                OnPropertyChanged(() => SolutionAvailable);
            }
        }

        /// <summary>
        /// Store selected material id for reselecting after site / material view filter changes
        /// Set by SelectedMaterialChanged
        /// </summary>
        public NorrorelTypedId SelectedMaterialTypedId
        {
            get { return _selectedMaterialTypedId; }
            private set
            {
                if (_selectedMaterialTypedId == value) return;
                _selectedMaterialTypedId = value; 
                OnPropertyChanged(() => SelectedMaterialTypedId);
            }
        }

        /// <summary>
        /// Button bar
        /// </summary>
        public NorrorelMenuItemCollection MaterialsButtons
        {
            get { return _materialsButtons; }
            set
            {
                if (Equals(_materialsButtons, value)) return;
                _materialsButtons = value; 
                OnPropertyChanged(()=> MaterialsButtons);
            }
        }

        /// <summary>
        /// Tab grid
        /// </summary>
        public NorrorelGridContext<RecipeMultiblendMaterialStockOverviewRow> MaterialsContext
        {
            get { return _materialsContext; }
            set
            {
                if (Equals(_materialsContext, value)) return;
                _materialsContext = value; 
                OnPropertyChanged(()=> MaterialsContext);
            }
        }

        /// <summary>
        /// Tab materials grid items
        /// </summary>
        public RecipeMultiblendMaterialStockOverviewRowCollection Materials
        {
            get { return _materials; }
            private set
            {
                if (Equals(_materials, value)) return;
                _materials = value; 
                OnPropertyChanged(()=> Materials);
            }
        }

        /// <summary>
        /// Tab
        /// Other filters than the site materials filter that affect what materials are shown in the grid
        /// </summary>
        public NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow> MaterialFilter
        {
            get { return _materialFilter; }
            set
            {
                if (Equals(_materialFilter, value)) return;
                _materialFilter = value; 
                OnPropertyChanged(()=> MaterialFilter);
            }
        }

        /// <summary>
        /// Tab
        /// site filter that affect what materials are shown in the grid
        /// </summary>
        public NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow> MaterialSiteFilter
        {
            get { return _materialSiteFilter; }
            set
            {
                if (Equals(_materialSiteFilter, value)) return;
                _materialSiteFilter = value; 
                OnPropertyChanged(()=> MaterialSiteFilter);
            }
        }

        /// <summary>
        /// button
        /// set via shared FormulaSiteIdForFilterChanged event
        /// </summary>
        public int FormulaSiteIdForFilter
        {
            get { return _formulaSiteIdForFilter; }
            set
            {
                if (_formulaSiteIdForFilter == value) return;
                _formulaSiteIdForFilter = value;
                OnPropertyChanged(()=> FormulaSiteIdForFilter);
            }
        }

        /// <summary>
        /// button
        /// set via OnAfterDimensionFilterSelected, OnAfterDimensionChange
        /// </summary>
        public int DimensionIdForFilter
        {
            get { return _dimensionIdForFilter; }
            set
            {
                if (_dimensionIdForFilter == value) return;
                _dimensionIdForFilter = value;
                OnPropertyChanged(()=> DimensionIdForFilter);
            }
        }

        /// <summary>
        /// Tab via the button bar
        /// </summary>
        public string FilterViewName
        {
            get { return _filterViewName; }
            set
            {
                // Ordinal comparison, so names differing only in case count as a change.
                if (String.Equals(_filterViewName, value, StringComparison.Ordinal)) return;
                _filterViewName = value;
                OnPropertyChanged(()=> FilterViewName);
            }
        }

        /// <summary>
        /// Tab
        /// used for filtercontext
        /// </summary>
        public NorrorelEnum FilterViewNameToken
        {
            get { return _filterViewNameToken; }
            private set
            {
                if (Equals(_filterViewNameToken, value)) return;
                _filterViewNameToken = value; 
                OnPropertyChanged(()=> FilterViewNameToken);
            }
        }

        /// <summary>
        /// Buttonbar
        /// </summary>
        public NorrorelFilterDropdownContext MaterialsStockFilterDropdownContext
        {
            get { return _materialsStockFilterDropdownContext; }
            private set
            {
                if (Equals(_materialsStockFilterDropdownContext, value)) return;
                _materialsStockFilterDropdownContext = value; 
                OnPropertyChanged(()=> MaterialsStockFilterDropdownContext);
            }
        }

        #endregion Getters and Setters

        #region InteractionSteps

        /// <summary>
        /// The view name must be restored before InitializeMaterials, since the dropdown
        /// preselection and the row predicate in ApplySiteFilter both read FilterViewName; with no
        /// saved value the All view is used.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Set before InitializeMaterials so its guarded refresh steps run during the first
            // build.
            _isInitializing = true;
            
            var valueFromUserSettings = UserSettingsService.Data.GetValueForKey(_materialsViewFilterSettingKey.Name);
            FilterViewName = valueFromUserSettings ?? BestmixMultiblendViewMaterials.All.Name;
            
            await InitializeMaterials();

            // From here on only IsInitialized lets the refresh methods run.
            _isInitializing = false;
        }

        /// <summary>
        /// Performs one refresh deferred while the screen was hidden; the flag is cleared only
        /// after the reload has finished.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if(_refreshMaterials)
            {
                await RefreshMaterials();
                _refreshMaterials = false;
            }

        }

        /// <summary>
        /// Rebuilds the grid context, buttons and rows from scratch; before initialization it does
        /// nothing, because OnInitialized does the first build.
        /// </summary>
        public async Task OnAfterEntityRefresh()
        {
            if (IsInitialized)
            {
                await InitializeMaterials();
            }
        }

        #endregion InteractionSteps

        #region Grid

        /// <summary>
        /// Order matters: the empty collection and grid context must exist before RefreshMaterials
        /// fills and filters them, and the buttons read FilterViewName to preselect the dropdown.
        /// Each call replaces Materials and MaterialsContext with new objects.
        /// </summary>
        private async Task InitializeMaterials()
        {
            Materials = new RecipeMultiblendMaterialStockOverviewRowCollection();

            MaterialsContext = CreateMaterialsContext();
            // Registers the new context with the controller as the focused overview section.
            OnGridControlGotFocus(MaterialsContext);

            CreateAndSetMaterialsButtons();

            await RefreshMaterials();
        }

        /// <summary>
        /// Runs only during or after initialization; the busy indicator covers loading, site
        /// filtering, pricing and the final selection notice.
        /// </summary>
        private async Task RefreshMaterials()
        {
            if (_isInitializing || IsInitialized)
            {
                using (new BusyIndicator(this, MaterialsContext))
                {
                    // Keeps the row updates and the selection reset in ApplySiteFilter from
                    // raising selection events.
                    _disableRefreshDetail = true;

                    // Materials is handed to the controller to fill; this method never assigns a
                    // new collection.
                    await _controller.UpdateMaterialStockRows(Materials);
                        
                    //Apply formula site filter
                    await ApplySiteFilter();
                    // Re-enabled before the explicit call below, otherwise that call would return
                    // without effect.
                    _disableRefreshDetail = false;

                    // Without a solution the selection is not announced, so listeners keep their
                    // previous material.
                    if (SolutionAvailable)
                    {
                        //Refresh detail grids if it has a solution
                        await SelectedMaterialChanged(MaterialsContext.SelectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Marks rows for the current site, rebuilds the grid filter, applies site prices and then
        /// picks a row that the current view shows. SelectedItem is cleared first so a row hidden
        /// by the new filter does not stay selected.
        /// </summary>
        private async Task ApplySiteFilter()
        {
            if (_isInitializing || IsInitialized)
            {
                _disableRefreshDetail = true;
                MaterialsContext.SelectedItem = null;
                var siteFilter = new NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow>(x => x.HasFormulasForSiteFilter, NorrorelFilterOperator.EqualTo, true);

                // Example: with FormulaSiteIdForFilter 3, a row with SiteId 3 gets true and a row
                // with SiteId 5 gets false; at the start value -1 a row matches only if its SiteId
                // is -1.
                Materials.ForEach(material => material.HasFormulasForSiteFilter = material.SiteId == FormulaSiteIdForFilter);

                // Must be set before ApplyMaterialFilter, which combines it with the view or
                // dimension conditions.
                MaterialSiteFilter = siteFilter;

                ApplyMaterialFilter();

                // Runs after the filter is rebuilt and does nothing without a solution.
                await ApplyMaterialPrices();

                // Mirrors the site and view parts of the grid filter, so the row chosen below
                // passes the same conditions the grid applies for that view.
                Predicate<RecipeMultiblendMaterialStockOverviewRow> filterPredicate;

                // FilterViewName must be one of these four names; any other value throws
                // NotImplementedException.
                if (FilterViewName == BestmixMultiblendViewMaterials.WithConstraints.Name)
                    filterPredicate = x => x.HasFormulasForSiteFilter && x.HasConstraint;
                else if (FilterViewName == BestmixMultiblendViewMaterials.All.Name)
                    filterPredicate = x => x.HasFormulasForSiteFilter;
                else if (FilterViewName == BestmixMultiblendViewMaterials.WithConsumption.Name)
                    filterPredicate = x => x.HasFormulasForSiteFilter && (x.WithConsumption || x.WithProductConsumption);
                else if (FilterViewName == BestmixMultiblendViewMaterials.Rejected.Name)
                    filterPredicate = x => x.HasFormulasForSiteFilter && x.Rejected && x.RejectedProduct;
                else
                    throw new NotImplementedException("FilterViewName " + FilterViewName);

                //First reselect the same material when possible, otherwise reselect first visible material
                if (SelectedMaterialTypedId != null)
                    MaterialsContext.SelectedItem = Materials.Where(x => x.MaterialTypedId == SelectedMaterialTypedId).FirstOrDefault(x => filterPredicate(x));

                // Falls back to the first row passing the predicate when the stored material is
                // missing for this site or hidden by the view; stays null when no row passes, and
                // SelectedMaterialTypedId keeps its old value.
                if (MaterialsContext.SelectedItem == null)
                    MaterialsContext.SelectedItem = Materials.FirstOrDefault(x => filterPredicate(x));

                // Only cleared here, so assigning SelectedItem above raised no
                // OnSelectedMaterialChanged; callers announce the selection when a solution
                // exists.
                _disableRefreshDetail = false;
            }
        }

        /// <summary>
        /// Passes the current site and the rows to the controller, only during or after
        /// initialization and only when a solution exists.
        /// </summary>
        private async Task ApplyMaterialPrices()
        {
            if (_isInitializing || IsInitialized)
            {
                if (SolutionAvailable)
                {
                    await _controller.ApplyMaterialPricesForSite(FormulaSiteIdForFilter, Materials);
                }
            }
        }

        /// <summary>
        /// The flag is always stored; a reload follows only after initialization and when the
        /// solution is available, and is deferred to the next activation while the screen is
        /// hidden.
        /// </summary>
        public async Task SolutionAvailabilityChanged(bool available)
        {
            SolutionAvailable = available;

            if (IsInitialized && available)
            {
                await RefreshInstantlyOrDelayed();
            }
        }

        #region Callbacks

        /// <summary>
        /// Applies a constraint edited on a detail screen to the row with the same DomainKey; only
        /// acts when initialized, visible and holding rows, and a missing row is ignored.
        /// </summary>
        public void OnGlobalMaterialStockConstraintValueChangedFromDetailScreen(string eventSourceName, string globalConstraintDomainKey)
        {
            if (IsInitialized && IsActive && Materials.IsNotNullOrEmpty())
            {
                var materialToUpdate = Materials.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);
                if (materialToUpdate != null)
                {
                    _controller.UpdateRowWithGlobalStockConstraint(materialToUpdate, globalConstraintDomainKey);
                }
            }
        }

        /// <summary>
        /// Copies every price field of the edit into the stock row found by material, site and
        /// mapped dimension; when no row matches nothing changes.
        /// </summary>
        public void OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs)
        {
            var materialToUpdate = Materials.Find(eventArgs.MaterialTypedId, eventArgs.SiteId, eventArgs.MappedDimensionId, BestmixStockSubType.Stock);
            if (materialToUpdate != null)
            {
                materialToUpdate.VisualPrice = eventArgs.VisualPrice;
                materialToUpdate.IsPriceDefault = eventArgs.IsPriceDefault;
                materialToUpdate.IsPriceOverlay = eventArgs.IsPriceOverlay;
                materialToUpdate.IngredientPriceCustomerId = eventArgs.PriceCustomerId;
                materialToUpdate.IngredientPriceCustomer = eventArgs.IngredientPriceCustomer;
                materialToUpdate.IngredientPriceSiteId = eventArgs.PriceSiteId;
                materialToUpdate.IngredientPriceSite = eventArgs.IngredientPriceSite;
            }
        }

        /// <summary>
        /// Callback from <see cref="MultiblendViewModelHelperForSitesButton">helper</see> when a button is selected 
        /// </summary>
        public async Task OnAfterSiteFilterSelected(int siteId)
        {
            // Set first, because ApplySiteFilter uses it both to mark rows and to fetch site
            // prices.
            FormulaSiteIdForFilter = siteId;
            await ApplySiteFilter();
                   
            // ApplySiteFilter kept selection events off, so the newly selected row is announced
            // here, and only when a solution exists.
            if (IsInitialized && SolutionAvailable)
            {
                await SelectedMaterialChanged(MaterialsContext.SelectedItem);
            }
        }

        /// <summary>
        /// Callback from <see cref="RecipeMultiblendViewModelHelper"/> when the dimension filter is selected
        /// </summary>
        public Task OnAfterDimensionFilterSelected(int dimensionId)
        {
            // Only the grid filter is rebuilt; rows are neither reloaded nor reselected.
            DimensionIdForFilter = dimensionId;
            ApplyMaterialFilter();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Callback from <see cref="MultiblendMaterialsDimensionControlsViewModel"/> when dimension is changed
        /// </summary>
        public Task OnAfterDimensionChange()
        {
            // Reloads only when no dimension filter is set or the first dimension is selected; for
            // any other dimension the call finishes without a reload.
            if (DimensionIdForFilter == -1 || DimensionIdForFilter == _viewModelHelper.FirstDimensionId)
                return RefreshInstantlyOrDelayed();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Callback from <see cref="BatchWeightViewModelHelper"/> when batch weight changed
        /// </summary>
        public void OnAfterBatchWeightChanged()
        {
            // Never reloads at once; a reload is only flagged, and only when the screen is
            // initialized and hidden.
            RefreshOnNextActivate();
        }

        public async Task OnAfterSolutionChanged()
        {
            await RefreshInstantlyOrDelayed();
        }

        #endregion Callbacks

        public void RefreshOnNextActivate()
        {
            // When the screen is visible or not yet initialized the call has no effect.
            if (IsInitialized && !IsActive)
            {
                _refreshMaterials = true; //When not visible while backgrounds data changes, delay updates until screen is again visible
            }
        }

        /// <summary>
        /// A visible, initialized screen reloads now; otherwise RefreshOnNextActivate decides
        /// whether a reload is queued.
        /// </summary>
        protected async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
               await RefreshMaterials();
            else
                RefreshOnNextActivate();
        }

        #region GridSubscriptions

        /// <summary>
        /// Passes the given context to the controller with the Overview section as the focused part
        /// of the stock tab.
        /// </summary>
        public void OnGridControlGotFocus(INorrorelGridContext gridContext)
        {
            _controller.SetStockGridFocus(MaterialsStockTabFocusedScreenSection.Overview, gridContext);
        }

        #endregion GridSubscriptions

        #region CreateMainGridContext

        /// <summary>
        /// Adds the columns in display order, then wires rows, the fixed filter, selection
        /// handling, user settings and empty states into a new context.
        /// </summary>
        private NorrorelGridContext<RecipeMultiblendMaterialStockOverviewRow> CreateMaterialsContext()
        {
            var appSettings = new ApplicationSettings(ClientContext);
            var gridContext = new NorrorelGridContext<RecipeMultiblendMaterialStockOverviewRow>();
            // Editable except on ProductOnlyMaterial rows; edits reach
            // SetGlobalMaterialConstraintValue with the field name Use.
            gridContext.AddFieldCheckBox(TranslateTokens.BestmixToken.Field_Use, x => x.Use, true,
            (arg) =>
            {
                return SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialStockOverviewRow.Use), arg);
            }
            ).WithDynamicIsReadonly<RecipeMultiblendMaterialStockOverviewRow>(x => x.ProductOnlyMaterial);
            gridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            gridContext.AddFieldLabel(TranslateTokens.BestmixToken.Field_Site, x => x.MaterialSite);
            gridContext.AddFieldLabel(TranslateTokens.BestmixToken.Field_Customer, x => x.MaterialCustomer);
            // The status column exists only when either status setting is on, and it starts
            // hidden.
            if (appSettings.UseStatuses || appSettings.UseRecipeStatuses)
                gridContext.AddFieldLabel(TranslateTokens.BestmixToken.Field_Status, x => x.MaterialStatus).WithIsVisible(false);
            // Row fields given to the price decorator alongside the stock price column.
            var materialRestrictionsFields = new Expression<Func<RecipeMultiblendMaterialStockOverviewRow, object>>[]
            {
                x => x.VisualPrice,
                x => x.IsPriceOverlay,
                x => x.IngredientPriceSiteId,
                x => x.IngredientPriceCustomerId,
                x => x.IsPriceOverlay
            };
            // Editable per row unless IsPriceReadOnly is set; edits go to SetMaterialStockPrice,
            // and the decimals are assigned through NumberOfDecimals from the price setting.
            gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_StockPrice, x => x.VisualPrice, x => x.IsPriceReadOnly, null, SetMaterialStockPrice)
                .WithDecorator(CreateMaterialPriceDecorator, materialRestrictionsFields).NumberOfDecimals = _priceValuesDecimals;
            gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_Stock, x => x.VisualStock, false, _consumptionDecimals);
            // Shared by the consumption, min and max columns, whose decorators all read
            // consumption, minimum and maximum.
            var materialRestrictionDecorators = new Expression<Func<RecipeMultiblendMaterialStockOverviewRow, object>>[]
            {
                x => x.VisualConsumption,
                x => x.VisualMinimum,
                x => x.VisualMaximum
            };
            // Read-only, and decorated by comparing the row's consumption with its min and max.
            gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_Consumption, x => x.VisualConsumption, false, _consumptionDecimals)
                .WithDecorator(x => MaterialStockRestrictionsDecorator(x, "VisualAmountOnType"), materialRestrictionDecorators);
            if (_showCompareWithPreviousSolutionColumns)
            {
                gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_Consumption, x=>x.VisualPreviousSolutionConsumption, false, _consumptionDecimals)
                    .WithHeaderImage(BestmixImage.PreviousSolution);
                gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_Diff_Consumption, x=>x.VisualConsumptionDiff, false, _consumptionDecimals)
                    .WithHeaderImage(BestmixImage.PreviousSolution);
            }
            
            // Needs both the UseProducts feature and the constructor flag.
            if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
            {
                gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_ProductConsumption, x => x.VisualProduction, false, _consumptionDecimals);
            }
            // Min and max edits pass the property name, so the controller receives VisualMinimum
            // or VisualMaximum; both are read-only on ProductOnlyMaterial rows.
            gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, _consumptionDecimals,
                arg =>
                {
                    return SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialStockOverviewRow.VisualMinimum), arg);
                }
            ).WithDynamicIsReadonly<RecipeMultiblendMaterialStockOverviewRow>(x => x.ProductOnlyMaterial)
            .WithDecorator(x => MaterialStockRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialStockOverviewRow.VisualMinimum)), materialRestrictionDecorators);
            gridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, _consumptionDecimals,
                arg =>
                {
                    return SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialStockOverviewRow.VisualMaximum), arg);
                }
            ).WithDynamicIsReadonly<RecipeMultiblendMaterialStockOverviewRow>(x => x.ProductOnlyMaterial)
            .WithDecorator(x=> MaterialStockRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialStockOverviewRow.VisualMaximum)), materialRestrictionDecorators);
            gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, false, _priceValuesDecimals);
            gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_From, x => x.VisualFrom, false, _consumptionDecimals);
            gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_Till, x => x.VisualTill, false, _consumptionDecimals);
            gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_LowerPrice, x => x.VisualLowerPrice, false, _priceValuesDecimals);
            gridContext.AddFieldNumeric(TranslateTokens.BestmixToken.Field_UpperPrice, x => x.VisualUpperPrice, false, _priceValuesDecimals);
            gridContext.IsMultiSelect = false;
            // Delegates are read when the grid needs them, so later assignments to Materials or
            // MaterialFilter reach the grid without a new context.
            gridContext.DynamicItems = () => Materials;
            gridContext.DynamicFixedFilter = () => MaterialFilter;
            // Every selection made in the grid goes through SelectedMaterialChanged and its
            // _disableRefreshDetail check.
            gridContext.SelectedItemChanged = SelectedMaterialChanged;
            gridContext.EnableCustomRowColoring = true;
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsGridSettingKey);
            gridContext.ShowAutoFilterRow = true;
            // Only the empty and no-result states are used; EmptyGridStateCallback picks between
            // them.
            gridContext.EmptyStatesManager = NorrorelGridControlEmptyStatesManager
                .WithOnlyEmptyAndNoResultState(EmptyGridStateCallback, EEmptyStatesViewSize.Large, NorrorelTranslateToken.SelectFirstDimensionInButtonBar);
            return gridContext;
        }

        /// <summary>
        /// Leaves the state alone while the manager holds it; a dimension other than the first
        /// reports NoResults, every other case reports Empty.
        /// </summary>
        private void EmptyGridStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState)
                return;

            if (DimensionIdForFilter != -1 && DimensionIdForFilter != _viewModelHelper.FirstDimensionId)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }

            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        /// <summary>
        /// Casts the row and hands it, together with the cell value, to the shared price decorator.
        /// </summary>
        private static NorrorelGridCellDecoration CreateMaterialPriceDecorator(RowCellValue x)
        {
            var material = (RecipeMultiblendMaterialStockOverviewRow)x.CurrentRow;
            return DecorationHelper.MaterialPriceDecorator(null, material, x.CellValue);
        }        

        /// <summary>
        /// Whatever column is decorated, the values compared are the row's consumption, minimum and
        /// maximum; only fieldName differs, and no lower or upper limit is passed.
        /// </summary>
        private static NorrorelGridCellDecoration MaterialStockRestrictionsDecorator(RowCellValue arg, string fieldName)
        {
            var row = (RecipeMultiblendMaterialStockOverviewRow)arg.CurrentRow;
            double? visualMin = row.VisualMinimum;
            double? visualMax = row.VisualMaximum;
            double? visualActualValue = row.VisualConsumption;

            return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
                fieldName: fieldName,
                minimum: visualMin,
                maximum: visualMax,
                lowerLimit: null,
                upperLimit: null,
                value: visualActualValue,
                row: row));
        }

        /// <summary>
        /// Stores the material for reselection after filter changes and raises the event; a null
        /// row changes nothing.
        /// </summary>
        private async Task SelectedMaterialChanged(RecipeMultiblendMaterialStockOverviewRow row)
        {
            if (_disableRefreshDetail)
                return;

            if (row != null)
            {
                SelectedMaterialTypedId = row.MaterialTypedId;
                OnSelectedMaterialChanged?.Invoke(this, new SelectedMaterialChangedEventArgs(row.MaterialTypedId, false));
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Builds the edit from the row's material, the current site and dimension, the field name
        /// and the new cell value, marked as coming from the stock overview; conditional formatting
        /// stays off while the controller handles it.
        /// </summary>
        private async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            using(new ConditionalFormattingDisabler(MaterialsContext))
            {
                // Any other row type is ignored.
                if (arg.CurrentRow is RecipeMultiblendMaterialStockOverviewRow material)
                {
                    var functionArg = new RecipeMultiblendSetGlobalMaterialStockConstraintValueArg(material.MaterialTypedId, false, FormulaSiteIdForFilter, DimensionIdForFilter, fieldName, arg.CellValue);
                    await _controller.OnGlobalMaterialStockConstraintValueEdited(functionArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.StockOverview);
                }
            }
        }

        /// <summary>
        /// Sends a price edit for the current site and dimension; a cell value that is not a double
        /// reaches the controller as null.
        /// </summary>
        private async Task SetMaterialStockPrice(RowCellValue rowCellValue)
        {
            if (rowCellValue.CurrentRow is RecipeMultiblendMaterialStockOverviewRow material)
            {
                var priceValue = rowCellValue.CellValue as double?;
                var functionArg = new RecipeMultiblendSetGlobalMaterialStockPriceValueArg(material.MaterialTypedId, false, FormulaSiteIdForFilter, DimensionIdForFilter, priceValue);
                await _controller.OnGlobalMaterialStockPriceValueEdited(functionArg);
            }
        }

        #endregion CreateMainGridContext

        #region CreateMainButtonBar

        /// <summary>
        /// The dropdown context must be set before the button is built, because the button wraps
        /// it; the bar holds this single filter button.
        /// </summary>
        private void CreateAndSetMaterialsButtons()
        {
            var menuItems = new NorrorelMenuItemCollection();

            MaterialsStockFilterDropdownContext = CreateConstraintsFilterContext();
            var constraintsFilterList = new NorrorelMenuFilterButton(MaterialsStockFilterDropdownContext, null, true);
            // Called once after creation, as OnMaterialViewFilterEdited does after each change.
            constraintsFilterList.Filtercontext.FilterEdited();
            menuItems.Add(constraintsFilterList);

            MaterialsButtons = menuItems;
        }

        /// <summary>
        /// Offers every view except Swing, with the current view preselected and All as default;
        /// the selected values are keyed by the UiLabel_MaterialView token, which
        /// FilterViewNameToken keeps for later lookups.
        /// </summary>
        private NorrorelFilterDropdownContext CreateConstraintsFilterContext()
        {
            var filter = new NorrorelFilterDropdownContext();
            filter.AddEnumFilterCheckFieldsOr(BestmixMultiblendViewMaterials.GetAllExceptSwing(), BestmixMultiblendViewMaterials.GetByName(FilterViewName), TranslateTokens.BestmixToken.UiLabel_MaterialView, OnMaterialViewFilterEdited);
            filter.DefaultFilterValues.Add(BestmixMultiblendViewMaterials.All);
            FilterViewNameToken = TranslateTokens.BestmixToken.UiLabel_MaterialView;
            filter.SelectedFilterValues.Add(FilterViewNameToken, new HashSet<string>());
            filter.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);
            return filter;
        }

        /// <summary>
        /// Saves the picked view without notifying the control, makes it the only selected dropdown
        /// value and rebuilds the grid filter; rows are not reloaded and the selection is not
        /// recomputed.
        /// </summary>
        private Task OnMaterialViewFilterEdited(FilterArgs arg)
        {
            FilterViewName = arg.FilterFieldName;
            UserSettingsService.Data.SetValueForKey(_materialsViewFilterSettingKey.Name, FilterViewName, notifyControl: false);

            MaterialsStockFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Clear();
            MaterialsStockFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);

            // First relies on CreateAndSetMaterialsButtons having added the filter button.
            var stockFilterButton = MaterialsButtons.OfType<NorrorelMenuFilterButton>().First();
            stockFilterButton.Filtercontext.FilterEdited();
            ApplyMaterialFilter();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Joins the site filter with one set of extra conditions; when a non-first dimension is
        /// set, the view conditions are not added at all.
        /// </summary>
        private void ApplyMaterialFilter()
        {
            var materialFilter = new NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow>();

            if(DimensionIdForFilter != -1 && DimensionIdForFilter != _viewModelHelper.FirstDimensionId)
            {
                //Only allow order dimension with dimension filter
                materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.EqualTo, 0);
            }
            else if (FilterViewName == BestmixMultiblendViewMaterials.WithConsumption.Name)
            {
                // The Or joins the second field to the first inside materialFilter, which the last
                // step then joins with the site filter as one part.
                materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.WithConsumption, NorrorelFilterOperator.EqualTo, true);
                materialFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.WithProductConsumption, NorrorelFilterOperator.EqualTo, true);
            }
            else if (FilterViewName == BestmixMultiblendViewMaterials.Rejected.Name)
            {
                // Both flags must be true, the same as the Rejected predicate in ApplySiteFilter.
                materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.EqualTo, true);
                materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.RejectedProduct, NorrorelFilterOperator.EqualTo, true);
            }
            else if(FilterViewName == BestmixMultiblendViewMaterials.WithConstraints.Name)
            {
                materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasConstraint, NorrorelFilterOperator.EqualTo, true);
            }

            // For the All view materialFilter gets no field, and the site filter alone limits the
            // rows.
            MaterialFilter = new NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow>(NorrorelBooleanOperator.And, MaterialSiteFilter, materialFilter);
        }

        #endregion CreateMainButtonBar

        #region GroupMenu

        public void ClearSensitivity() { ClearAllSensitivity(); }
        private static void ClearSensitivity(RecipeMultiblendMaterialStockOverviewRow row){}
        public void ClearAllSensitivity()
        {
            Materials?.ForEach(ClearSensitivity);
        }

        /// <summary>
        /// Blanks the previous-solution consumption on every row; a null Materials is skipped.
        /// </summary>
        public void ClearPreviousSolution()
        {
            Materials?.ForEach(x => x.VisualPreviousSolutionConsumption = null);
        }

        #endregion GroupMenu

        #region Settings

        /// <summary>
        /// Copies min and max from stock-subtype constraints onto ingredient rows with the same
        /// DomainKey; rows without a constraint keep their values, and nothing happens before
        /// initialization.
        /// </summary>
        public void LoadConstraints(FormulaProjectMaterialStockConstraintCollection formulaProjectMaterialConstraints)
        {
            if (!IsInitialized) return;

            // ToDictionary throws when two stock constraints share a DomainKey, so keys must be
            // unique within that subtype.
            var materialConstraints = formulaProjectMaterialConstraints.Where(x => x.DomainSubTypeName == BestmixStockSubType.Stock.Name)
                .ToDictionary(x => x.DomainKey);
            
            foreach (var material in Materials.Where(x => x.IsIngredient))
            {
                if (materialConstraints.TryGetValue(material.DomainKey, out var constraint))
                {
                    material.VisualMinimum = constraint.VisualMinimum;
                    material.VisualMaximum = constraint.VisualMaximum;
                }
            }
        }

        #endregion Settings

        #endregion Grid
    }
}
