/*
 * Shows contract-stock materials in a grid for a multiblend screen. It builds the grid columns,
 * fills the rows through the materials controller, and narrows them by the chosen site and by a
 * user-picked material view. It also keeps one material selected and tells listeners when that
 * selection changes. Initialization reads the saved view name, then builds the rows, the grid
 * context and the filter button, and only then refreshes. Refresh requests that arrive while the
 * screen is inactive are deferred until OnActivated. Cell edits are passed to the controller, and
 * incoming change notifications patch single rows in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock
{
    public class MultiblendMaterialsContractStockOverviewControlViewModel : ViewModelBase, IMultiblendMaterialsContractStockOverviewControlViewModel
    {
        /// <summary>
        /// Read once in the constructor from user settings, falling back to 4 decimals for
        /// consumption values and 2 for prices when no setting is stored.
        /// </summary>
        private readonly int _consumptionDecimals;
        private readonly int _priceValuesDecimals;
        private readonly IMultiblendMaterialsController _controller;
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        /// <summary>
        /// Key under which the chosen material view name is saved; OnInitialized reads it and
        /// OnMaterialViewFilterEdited writes it.
        /// </summary>
        private readonly NorrorelUserSettingKey _materialsViewFilterSettingKey;
        private readonly NorrorelUserSettingKey _materialsGridSettingKey;
        /// <summary>
        /// Both flags only decide which optional columns CreateMaterialsContext adds to the grid.
        /// </summary>
        private readonly bool _showCompareWithProductionColumns;
        private readonly bool _showCompareWithPreviousSolutionColumns;

        /// <summary>
        /// True only while OnInitialized runs InitializeMaterials, so the guarded refresh,
        /// site-filter and price methods can already run then, since otherwise they require
        /// IsInitialized.
        /// </summary>
        private bool _isInitializing = false;
        /// <summary>
        /// Set by RefreshOnNextActivate when a refresh is requested while the screen is initialized
        /// but inactive; OnActivated consumes it.
        /// </summary>
        private bool _refreshMaterials = false;
        /// <summary>
        /// While true, SelectedMaterialChanged returns at once, so the many selection changes made
        /// while rows and filters are rebuilt raise no OnSelectedMaterialChanged event.
        /// </summary>
        private bool _disableRefreshDetail = false;
        private bool _solutionAvailable;
        /// <summary>
        /// Kept across reloads so ApplySiteFilter can select the same material again once the rows
        /// are filtered anew.
        /// </summary>
        private NorrorelTypedId _selectedMaterialTypedId;
        private NorrorelMenuItemCollection _materialsButtons;
        private NorrorelGridContext<RecipeMultiblendMaterialStockOverviewRow> _materialsContext;
        private RecipeMultiblendMaterialStockOverviewRowCollection _materials;
        private NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow> _materialFilter;
        private NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow> _materialSiteFilter;
        /// <summary>
        /// Both start at -1 until a site or dimension is picked; with -1, ApplySiteFilter marks
        /// only rows whose SiteId is -1 as visible.
        /// </summary>
        private int _formulaSiteIdForFilter;
        private int _dimensionIdForFilter;
        private string _filterViewName;
        private NorrorelEnum _filterViewNameToken;
        private NorrorelFilterDropdownContext _materialsContractStockFilterDropdownContext;

        public MultiblendMaterialsContractStockOverviewControlViewModel(
            IMultiblendMaterialsController materialsController,
            RecipeMultiblendViewModelHelper viewModelHelper,
            NorrorelUserSettingKey materialsViewFilterSettingKey,
            NorrorelUserSettingKey materialsGridSettingKey,
            bool showCompareWithProductionColumns,
            bool showCompareWithPreviousSolutionColumns)
        {
            _controller = materialsController;
            _viewModelHelper = viewModelHelper;
            _materialsViewFilterSettingKey = materialsViewFilterSettingKey;
            _materialsGridSettingKey = materialsGridSettingKey;
            _showCompareWithProductionColumns = showCompareWithProductionColumns;
            _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
            FormulaSiteIdForFilter = -1;
            DimensionIdForFilter = -1;

            // The setting is stored as JSON and parsed to an int; a null value means it was never
            // set and the default applies.
            var consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
            _consumptionDecimals = consumptionDecimals == null ? 4 : consumptionDecimals.FromJson<int>();

            var priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            _priceValuesDecimals = priceValuesDecimals == null ? 2 : priceValuesDecimals.FromJson<int>();
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ContractStock;

        /// <summary>
        /// Gates price loading in ApplyMaterialPrices and the re-raising of the selection event
        /// after a refresh or site change.
        /// </summary>
        public bool SolutionAvailable
        {
            get => _solutionAvailable;
            private set
            {
                if (_solutionAvailable == value) return;
                _solutionAvailable = value;
                OnPropertyChanged(nameof(SolutionAvailable));
            }
        }

        public NorrorelTypedId SelectedMaterialTypedId
        {
            get => _selectedMaterialTypedId;
            private set
            {
                if (_selectedMaterialTypedId == value) return;
                _selectedMaterialTypedId = value;
                OnPropertyChanged(nameof(SelectedMaterialTypedId));
            }
        }

        public NorrorelMenuItemCollection MaterialsButtons
        {
            get => _materialsButtons;
            set
            {
                if (Equals(_materialsButtons, value)) return;
                _materialsButtons = value;
                OnPropertyChanged(nameof(MaterialsButtons));
            }
        }

        public NorrorelGridContext<RecipeMultiblendMaterialStockOverviewRow> MaterialsContext
        {
            get => _materialsContext;
            set
            {
                if (Equals(_materialsContext, value)) return;
                _materialsContext = value;
                OnPropertyChanged(nameof(MaterialsContext));
            }
        }

        public RecipeMultiblendMaterialStockOverviewRowCollection Materials
        {
            get => _materials;
            private set
            {
                if (Equals(_materials, value)) return;
                _materials = value;
                OnPropertyChanged(nameof(Materials));
            }
        }

        public NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow> MaterialFilter
        {
            get => _materialFilter;
            set
            {
                if (Equals(_materialFilter, value)) return;
                _materialFilter = value;
                OnPropertyChanged(nameof(MaterialFilter));
            }
        }

        public NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow> MaterialSiteFilter
        {
            get => _materialSiteFilter;
            set
            {
                if (Equals(_materialSiteFilter, value)) return;
                _materialSiteFilter = value;
                OnPropertyChanged(nameof(MaterialSiteFilter));
            }
        }
        
        public int FormulaSiteIdForFilter
        {
            get => _formulaSiteIdForFilter;
            set
            {
                if (_formulaSiteIdForFilter == value) return;
                _formulaSiteIdForFilter = value;
                OnPropertyChanged(nameof(FormulaSiteIdForFilter));
            }
        }

        public int DimensionIdForFilter
        {
            get => _dimensionIdForFilter;
            set
            {
                if (_dimensionIdForFilter == value) return;
                _dimensionIdForFilter = value;
                OnPropertyChanged(nameof(DimensionIdForFilter));
            }
        }

        public string FilterViewName
        {
            get => _filterViewName;
            set
            {
                if (string.Equals(_filterViewName, value, StringComparison.Ordinal)) return;
                _filterViewName = value;
                OnPropertyChanged(nameof(FilterViewName));
            }
        }

        public NorrorelEnum FilterViewNameToken
        {
            get => _filterViewNameToken;
            private set
            {
                if (Equals(_filterViewNameToken, value)) return;
                _filterViewNameToken = value;
                OnPropertyChanged(nameof(FilterViewNameToken));
            }
        }

        public NorrorelFilterDropdownContext MaterialsContractStockFilterDropdownContext
        {
            get => _materialsContractStockFilterDropdownContext;
            private set
            {
                if (Equals(_materialsContractStockFilterDropdownContext, value)) return;
                _materialsContractStockFilterDropdownContext = value;
                OnPropertyChanged(nameof(MaterialsContractStockFilterDropdownContext));
            }
        }

        /// <summary>
        /// The view name must be set before InitializeMaterials, because the filter dropdown and
        /// the selection predicate in ApplySiteFilter both read FilterViewName.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            _isInitializing = true;

            var filterViewNameSettingValue = UserSettingsService.Data.GetValueForKey(_materialsViewFilterSettingKey.Name);
            // Without a saved value the All view is used, which shows every row at the chosen
            // site.
            FilterViewName = filterViewNameSettingValue ?? BestmixMultiblendViewMaterials.All.Name;

            await InitializeMaterials();
            // From here on the guarded methods depend on IsInitialized alone.
            _isInitializing = false;
        }

        /// <summary>
        /// Runs a refresh that was deferred while the screen was inactive, once, and then clears
        /// the request.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (_refreshMaterials)
            {
                await RefreshMaterials();
                _refreshMaterials = false;
            }
        }

        /// <summary>
        /// Rebuilds the whole grid (new row collection, context and buttons) rather than refreshing
        /// rows, but only after initialization.
        /// </summary>
        public async Task OnAfterEntityRefresh()
        {
            if (IsInitialized)
            {
                await InitializeMaterials();
            }
        }

        /// <summary>
        /// Replaces the row collection with an empty one, makes a new grid context and filter
        /// button, then fills the rows through RefreshMaterials. The context reads Materials
        /// through a lambda, so it sees the new collection.
        /// </summary>
        private async Task InitializeMaterials()
        {
            Materials = new RecipeMultiblendMaterialStockOverviewRowCollection();

            MaterialsContext = CreateMaterialsContext();
            // Registers the new grid with the controller as the focused overview section.
            OnGridControlGotFocus(MaterialsContext);

            CreateAndSetMaterialsButtons();
            await RefreshMaterials();
        }

        /// <summary>
        /// The controller fills the existing collection in place, then the site filter and view
        /// filter are applied again and a row is chosen. Selection events stay off during these
        /// steps, so at most one event follows, and only when a solution is available. Outside
        /// initialization and before it, nothing happens.
        /// </summary>
        private async Task RefreshMaterials()
        {
            if (_isInitializing || IsInitialized)
            {
                // The busy indicator is bound to the grid and is disposed at the end of this
                // block, after the selection event.
                using var busyIndicator = new BusyIndicator(this, MaterialsContext);

                _disableRefreshDetail = true;
                // ApplySiteFilter resets _disableRefreshDetail to false itself; this line clears
                // it again for the case where that method's guard skipped its body.
                await _controller.UpdateMaterialContractStockRows(Materials);
                await ApplySiteFilter();
                _disableRefreshDetail = false;

                if (SolutionAvailable)
                {
                    // Raised here because the selection made inside ApplySiteFilter was silent.
                    await SelectedMaterialChanged(MaterialsContext.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Marks each row by site, combines the site filter with the view filter, loads prices, and
        /// then picks a row to select. It prefers the previously selected material if one of its
        /// rows is visible, then the first visible row, else null. Example: material M was selected
        /// and the site becomes 3; if M has a visible row at site 3, that row is selected, and if M
        /// only exists at site 5, the first visible row at site 3 is selected.
        /// </summary>
        private async Task ApplySiteFilter()
        {
            if (_isInitializing || IsInitialized)
            {
                _disableRefreshDetail = true;
                // Cleared first so that a row hidden by the new site cannot stay selected.
                MaterialsContext.SelectedItem = null;

                var siteFilter = new NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow>(x => x.HasFormulasForSiteFilter, NorrorelFilterOperator.EqualTo, true);
                Materials.ForEach(material =>
                {
                    // The flag is recomputed on every call, so changing FormulaSiteIdForFilter and
                    // calling this method is enough to move the grid to another site.
                    material.HasFormulasForSiteFilter = material.SiteId == FormulaSiteIdForFilter;
                });
                MaterialSiteFilter = siteFilter;

                ApplyMaterialFilter();
                // Prices are loaded for the new site before the selection is chosen;
                // ApplyMaterialPrices does nothing without a solution.
                await ApplyMaterialPrices();

                // This predicate must match ApplyMaterialFilter view for view, so the chosen row
                // is one the grid shows. Every view checks HasFormulasForSiteFilter here, since the
                // grid filter ANDs in the site filter. Adding a view name without adding it here throws.
                Predicate<RecipeMultiblendMaterialStockOverviewRow> filterPredicate = FilterViewName switch
                {
                    _ when FilterViewName == BestmixMultiblendViewMaterials.WithConstraints.Name => x => x.HasFormulasForSiteFilter && x.HasConstraint,
                    _ when FilterViewName == BestmixMultiblendViewMaterials.All.Name => x => x.HasFormulasForSiteFilter,
                    _ when FilterViewName == BestmixMultiblendViewMaterials.WithConsumption.Name => x => x.HasFormulasForSiteFilter && (x.WithConsumption || x.WithProductConsumption),
                    _ when FilterViewName == BestmixMultiblendViewMaterials.Rejected.Name => x => x.HasFormulasForSiteFilter && x.Rejected && x.RejectedProduct,
                    _ => throw new NotImplementedException("FilterViewName " + FilterViewName)
                };

                // A material can have several rows, and the Find call in
                // OnMaterialsContractStockPriceValueChanged tells them apart by site and
                // dimension. Filtering by id first and then by the predicate picks the row of that
                // material that the grid shows.
                if (SelectedMaterialTypedId != null)
                {
                    MaterialsContext.SelectedItem = Materials.Where(x => x.MaterialTypedId == SelectedMaterialTypedId).FirstOrDefault(x => filterPredicate(x));
                }
                // Reached when nothing was selected before or the old material has no visible row;
                // stays null when no row passes the predicate.
                if (MaterialsContext.SelectedItem == null)
                {
                    MaterialsContext.SelectedItem = Materials.FirstOrDefault(x => filterPredicate(x));
                }

                // The row was set while events were off, so callers such as RefreshMaterials and
                // OnAfterSiteFilterSelected raise the selection event themselves.
                _disableRefreshDetail = false;
            }
        }

        /// <summary>
        /// Asks the controller to put prices for the current site onto the rows, only once a
        /// solution exists and the screen is initializing or initialized.
        /// </summary>
        private async Task ApplyMaterialPrices()
        {
            if (_isInitializing || IsInitialized)
            {
                if (SolutionAvailable)
                {
                    await _controller.ApplyMaterialContractStockPricesForSite(FormulaSiteIdForFilter, Materials);
                }
            }
        }

        /// <summary>
        /// Only a change to available triggers a refresh, at once or on next activation; becoming
        /// unavailable just stores the flag and keeps the current rows.
        /// </summary>
        public async Task SolutionAvailabilityChanged(bool available)
        {
            SolutionAvailable = available;

            if (IsInitialized && available)
            {
                await RefreshInstantlyOrDelayed();
            }
        }

        /// <summary>
        /// Patches the single row whose DomainKey equals the changed constraint key; when inactive,
        /// uninitialized or with no match, the change is ignored here.
        /// </summary>
        public void OnGlobalMaterialContractStockConstraintValueChangedFromDetailScreen(string eventSourceName, string globalConstraintDomainKey)
        {
            if (IsInitialized && IsActive)
            {
                if (Materials.IsNotNullOrEmpty())
                {
                    var material = Materials.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);
                    if (material != null)
                    {
                        _controller.UpdateRowWithGlobalStockConstraint(material, globalConstraintDomainKey);
                    }
                }
            }
        }

        /// <summary>
        /// Matches a row by material, site, mapped dimension and the contract stock subtype, and
        /// copies the edited price fields onto it without a refresh; when no row matches, nothing
        /// changes.
        /// </summary>
        public void OnMaterialsContractStockPriceValueChanged(GlobalMaterialContractStockPriceValueEditedEventArgs eventArgs)
        {
            var material = Materials.Find(eventArgs.MaterialTypedId, eventArgs.SiteId, eventArgs.MappedDimensionId, BestmixStockSubType.Contract);
            if (material != null)
            {
                material.VisualPrice = eventArgs.VisualPrice;
                material.IsPriceDefault = eventArgs.IsPriceDefault;
                material.IsPriceOverlay = eventArgs.IsPriceOverlay;
                material.IngredientPriceCustomerId = eventArgs.PriceCustomerId;
                material.IngredientPriceCustomer = eventArgs.IngredientPriceCustomer;
                material.IngredientPriceSiteId = eventArgs.PriceSiteId;
                material.IngredientPriceSite = eventArgs.IngredientPriceSite;
            }
        }

        /// <summary>
        /// ApplySiteFilter changes the selection silently, so the selection event is raised here
        /// afterwards, and only when initialized with a solution.
        /// </summary>
        public async Task OnAfterSiteFilterSelected(int siteId)
        {
            FormulaSiteIdForFilter = siteId;
            await ApplySiteFilter();
            if (IsInitialized && SolutionAvailable)
            {
                await SelectedMaterialChanged(MaterialsContext.SelectedItem);
            }
        }

        /// <summary>
        /// The dimension is only stored for the edit arguments built in
        /// SetGlobalMaterialConstraintValue and SetMaterialContractStockPrice; it does not reload
        /// or refilter rows.
        /// </summary>
        public Task OnAfterDimensionFilterSelected(int dimensionId)
        {
            DimensionIdForFilter = dimensionId;
            return Task.CompletedTask;
        }

        public async Task OnAfterDimensionChange()
        {
            await RefreshInstantlyOrDelayed();
        }

        /// <summary>
        /// Only defers a refresh; while the screen is active this call changes nothing.
        /// </summary>
        public void OnAfterBatchWeightChanged()
        {
            RefreshOnNextActivate();
        }

        public async Task OnAfterSolutionChanged()
        {
            await RefreshInstantlyOrDelayed();
        }

        /// <summary>
        /// Requests a refresh on the next activation, but only for an initialized screen that is
        /// not active; in every other state it does nothing.
        /// </summary>
        public void RefreshOnNextActivate()
        {
            if (IsInitialized && !IsActive)
            {
                _refreshMaterials = true;
            }
        }

        /// <summary>
        /// Refreshes now when initialized and active; otherwise it defers through
        /// RefreshOnNextActivate, which itself skips screens that are not yet initialized.
        /// </summary>
        protected async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                await RefreshMaterials();
            }
            else
            {
                RefreshOnNextActivate();
            }
        }

        /// <summary>
        /// Tells the controller which grid is focused, tagged as the overview section of the
        /// contract-stock tab.
        /// </summary>
        public void OnGridControlGotFocus(INorrorelGridContext gridContext)
        {
            _controller.SetContractStockGridFocus(MaterialsContractStockTabFocusedScreenSection.Overview, gridContext);
        }

        /// <summary>
        /// Columns are added in display order. Use, price, Min and Max are the editable columns,
        /// and each routes its edits to the controller. Items and the fixed filter are read through
        /// lambdas, so later replacing Materials or MaterialFilter takes effect without rebuilding
        /// the context.
        /// </summary>
        private NorrorelGridContext<RecipeMultiblendMaterialStockOverviewRow> CreateMaterialsContext()
        {
            var context = new NorrorelGridContext<RecipeMultiblendMaterialStockOverviewRow>();
            var applicationSettings = new ApplicationSettings(ClientContext);
            // The checkbox is read-only on product-only rows; edits are sent as a global
            // constraint change for the field name "Use".
            context.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialStockOverviewRow.Use), arg))
                .WithDynamicIsReadonly<RecipeMultiblendMaterialStockOverviewRow>(x => x.ProductOnlyMaterial);
            context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);

            // The status column is added only when either status setting is on, and it starts
            // hidden.
            if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus)
                    .WithIsVisible(false);
            }

            // The price cell decoration is recomputed whenever one of these row properties
            // changes.
            var dependsOnToRefreshMaterialPriceDecoration = new Expression<Func<RecipeMultiblendMaterialStockOverviewRow, object>>[]
            {
                x => x.VisualPrice,
                x => x.IsPriceOverlay,
                x => x.IngredientPriceSiteId,
                x => x.IngredientPriceCustomerId,
                x => x.IsPriceOverlay,
            };
            // Price is editable unless the row's IsPriceReadOnly is true; edits go to
            // SetMaterialContractStockPrice and are shown with the price decimals.
            context.AddFieldNumeric(BestmixToken.Field_ContractStockPrice, x => x.VisualPrice, x => x.IsPriceReadOnly, null, SetMaterialContractStockPrice)
                .WithDecorator(CreateMaterialPriceDecorator, dependsOnToRefreshMaterialPriceDecoration)
                .NumberOfDecimals = _priceValuesDecimals;

            context.AddFieldNumeric(BestmixToken.Field_ContractStock, x => x.VisualStock, false, _consumptionDecimals);

            // The restriction decorations on the consumption, Min and Max cells compare
            // consumption against min and max, so any of these three changing redraws them.
            var dependsOnToRefreshContractStockDecoration = new Expression<Func<RecipeMultiblendMaterialStockOverviewRow, object>>[]
            {
                x => x.VisualConsumption,
                x => x.VisualMinimum,
                x => x.VisualMaximum
            };

            // The consumption cell passes "VisualAmountOnType" as its field name, whereas Min and
            // Max pass their own property names to the same decorator.
            context.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, false, _consumptionDecimals)
                .WithDecorator(x => MaterialContractStockRestrictionsDecorator(x, "VisualAmountOnType"), dependsOnToRefreshContractStockDecoration);
            if (_showCompareWithPreviousSolutionColumns)
            {
                context.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualPreviousSolutionConsumption, false, _consumptionDecimals)
                       .WithHeaderImage(BestmixImage.PreviousSolution);
                context.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, x => x.VisualConsumptionDiff, false, _consumptionDecimals)
                       .WithHeaderImage(BestmixImage.PreviousSolution);
            }
            // The product consumption column needs both the UseProducts feature and the
            // compare-with-production flag.
            if (Permissions.HasFeature(BestmixFeature.UseProducts, false) && _showCompareWithProductionColumns)
                context.AddFieldNumeric(BestmixToken.Field_ProductConsumption, x => x.VisualProduction, false, _consumptionDecimals);

            context.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, _consumptionDecimals, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialStockOverviewRow.VisualMinimum), arg))
                .WithDynamicIsReadonly<RecipeMultiblendMaterialStockOverviewRow>(x => x.ProductOnlyMaterial)
                .WithDecorator(x => MaterialContractStockRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialStockOverviewRow.VisualMinimum)), dependsOnToRefreshContractStockDecoration);
            context.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, _consumptionDecimals, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialStockOverviewRow.VisualMaximum), arg))
                .WithDynamicIsReadonly<RecipeMultiblendMaterialStockOverviewRow>(x => x.ProductOnlyMaterial)
                .WithDecorator(x => MaterialContractStockRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialStockOverviewRow.VisualMaximum)), dependsOnToRefreshContractStockDecoration);
            context.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, false, _priceValuesDecimals);

            context.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, false, _consumptionDecimals);
            context.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, false, _consumptionDecimals);
            context.AddFieldNumeric(BestmixToken.Field_LowerPrice, x => x.VisualLowerPrice, false, _priceValuesDecimals);
            context.AddFieldNumeric(BestmixToken.Field_UpperPrice, x => x.VisualUpperPrice, false, _priceValuesDecimals);

            context.IsMultiSelect = false;
            context.DynamicItems = () => Materials;
            context.DynamicFixedFilter = () => MaterialFilter;
            context.SelectedItemChanged = SelectedMaterialChanged;
            context.EnableCustomRowColoring = true;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsGridSettingKey);
            context.ShowAutoFilterRow = true;
            // The empty-state manager starts with all default states configured and asks
            // DetermineCurrentEmptyStateCallback which one applies.
            context.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));
            return context;
        }

        /// <summary>
        /// Shows NoResults when grid filters are active or a view other than All is chosen, and
        /// Empty otherwise; nothing changes while the manager holds its current state.
        /// </summary>
        private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState)
                return;

            if (gridFiltersActive || FilterViewName != BestmixMultiblendViewMaterials.All.Name)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }

        /// <summary>
        /// The cast assumes every row of this grid is a stock overview row, which holds because the
        /// context is typed to that row type.
        /// </summary>
        private static NorrorelGridCellDecoration CreateMaterialPriceDecorator(RowCellValue x)
        {
            var row = (RecipeMultiblendMaterialStockOverviewRow)x.CurrentRow;
            return DecorationHelper.MaterialPriceDecorator(null, row, x.CellValue);
        }

        /// <summary>
        /// Passes the row's min, max and consumption, with the two other bounds set to null, to the
        /// shared restrictions decorator for the given field.
        /// </summary>
        private static NorrorelGridCellDecoration MaterialContractStockRestrictionsDecorator(RowCellValue arg, string fieldName)
        {
            var row = (RecipeMultiblendMaterialStockOverviewRow)arg.CurrentRow;

            return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName,
                row.VisualMinimum, row.VisualMaximum, null, null, row.VisualConsumption, row));
        }

        public event EventHandler<SelectedMaterialChangedEventArgs> OnSelectedMaterialChanged;

        /// <summary>
        /// A null row is ignored and SelectedMaterialTypedId keeps its last value, so
        /// ApplySiteFilter can still restore that material later.
        /// </summary>
        private async Task SelectedMaterialChanged(RecipeMultiblendMaterialStockOverviewRow row)
        {
            if (_disableRefreshDetail) return;

            if (row != null)
            {
                SelectedMaterialTypedId = row.MaterialTypedId;
                OnSelectedMaterialChanged?.Invoke(this, new SelectedMaterialChangedEventArgs(row.MaterialTypedId, false));
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Conditional formatting stays off until the controller call completes. The edit is sent
        /// with the current site and dimension filters and the field name; a cell whose row is of
        /// another type is ignored.
        /// </summary>
        private async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            using var _ = new ConditionalFormattingDisabler(MaterialsContext);
            if (arg.CurrentRow is RecipeMultiblendMaterialStockOverviewRow row)
            {
                var arg0 = new RecipeMultiblendSetGlobalMaterialContractStockConstraintValueArg(row.MaterialTypedId, false, FormulaSiteIdForFilter, DimensionIdForFilter, fieldName, arg.CellValue);
                await _controller.OnGlobalMaterialContractStockConstraintValueEdited(arg0, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ContractStockOverview);
            }
        }

        /// <summary>
        /// A cell value that is not a double, such as an emptied cell, becomes a null price in the
        /// argument sent to the controller.
        /// </summary>
        private async Task SetMaterialContractStockPrice(RowCellValue rowCellValue)
        {
            if (rowCellValue.CurrentRow is RecipeMultiblendMaterialStockOverviewRow row)
            {
                double? visualPrice = rowCellValue.CellValue as double?;
                var arg = new RecipeMultiblendSetGlobalMaterialContractStockPriceValueArg(row.MaterialTypedId, false, FormulaSiteIdForFilter, DimensionIdForFilter, visualPrice);
                await _controller.OnGlobalMaterialContractStockPriceValueEdited(arg);
            }
        }

        /// <summary>
        /// Builds the single filter button over a new view dropdown context. FilterEdited is called
        /// once right after creation, as OnMaterialViewFilterEdited does after each change.
        /// </summary>
        private void CreateAndSetMaterialsButtons()
        {
            var materialButtons = new NorrorelMenuItemCollection();
            MaterialsContractStockFilterDropdownContext = CreateConstraintsFilterContext();
            var filterButton = new NorrorelMenuFilterButton(MaterialsContractStockFilterDropdownContext);
            filterButton.Filtercontext.FilterEdited();
            materialButtons.Add(filterButton);
            MaterialsButtons = materialButtons;
        }

        /// <summary>
        /// Offers every view from GetAllExceptSwing, preselects the current view and uses All as
        /// the default. The selected values under the view token hold exactly one name, which
        /// OnMaterialViewFilterEdited keeps true.
        /// </summary>
        private NorrorelFilterDropdownContext CreateConstraintsFilterContext()
        {
            var filterContext = new NorrorelFilterDropdownContext();
            var viewItems = BestmixMultiblendViewMaterials.GetAllExceptSwing();

            filterContext.AddEnumFilterCheckFieldsOr(viewItems,
                BestmixMultiblendViewMaterials.GetByName(FilterViewName),
                BestmixToken.UiLabel_MaterialView,
                OnMaterialViewFilterEdited);
            filterContext.DefaultFilterValues.Add(BestmixMultiblendViewMaterials.All);

            FilterViewNameToken = BestmixToken.UiLabel_MaterialView;
            filterContext.SelectedFilterValues.Add(FilterViewNameToken, new HashSet<string>());
            filterContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);
            return filterContext;
        }

        /// <summary>
        /// Saves the new view name, resets the selected set to just that name and notifies the
        /// button, then rebuilds the combined filter. Unlike ApplySiteFilter, it does not choose a
        /// row again.
        /// </summary>
        private Task OnMaterialViewFilterEdited(FilterArgs arg)
        {
            FilterViewName = arg.FilterFieldName;

            UserSettingsService.Data.SetValueForKey(_materialsViewFilterSettingKey.Name, FilterViewName);

            MaterialsContractStockFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Clear();
            MaterialsContractStockFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName);
            // First() succeeds because CreateAndSetMaterialsButtons always adds exactly one filter
            // button before this handler can run.
            MaterialsButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            ApplyMaterialFilter();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the view part of the grid filter: WithConsumption keeps rows where
        /// WithConsumption OR WithProductConsumption is true, Rejected keeps rows with both
        /// Rejected and RejectedProduct true, and WithConstraints keeps rows with HasConstraint.
        /// Any other name, including All, adds no condition. This must stay in step with the
        /// predicate in ApplySiteFilter.
        /// </summary>
        private void ApplyMaterialFilter()
        {
            var materialFilter = new NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow>();

            if (FilterViewName == BestmixMultiblendViewMaterials.WithConsumption.Name)
            {
                materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.WithConsumption, NorrorelFilterOperator.EqualTo, true);
                materialFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.WithProductConsumption, NorrorelFilterOperator.EqualTo, true);
            }
            else if (FilterViewName == BestmixMultiblendViewMaterials.Rejected.Name)
            {
                materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.EqualTo, true);
                materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.RejectedProduct, NorrorelFilterOperator.EqualTo, true);
            }
            else
            {
                if (FilterViewName == BestmixMultiblendViewMaterials.WithConstraints.Name)
                {
                    materialFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasConstraint, NorrorelFilterOperator.EqualTo, true);
                }
            }

            // The view filter is ANDed with the current site filter, so a row shows only when it
            // is at the chosen site and passes the view.
            MaterialFilter = new NorrorelFilter<RecipeMultiblendMaterialStockOverviewRow>(NorrorelBooleanOperator.And, MaterialSiteFilter, materialFilter);
        }

        public void ClearSensitivity()
        {
            ClearAllSensitivity();
        }

        private static void ClearSensitivity(RecipeMultiblendMaterialStockOverviewRow row)
        {
        }

        public void ClearAllSensitivity()
        {
            Materials?.ForEach(ClearSensitivity);
        }

        /// <summary>
        /// Clears the previous-solution consumption on every row; a null collection is skipped.
        /// </summary>
        public void ClearPreviousSolution()
        {
            Materials?.ForEach(x =>
            {
                x.VisualPreviousSolutionConsumption = null;
            });
        }

        /// <summary>
        /// Copies min and max from the contract-subtype constraints onto matching ingredient rows,
        /// matched by DomainKey. Ingredient rows without a matching constraint keep their values,
        /// and non-ingredient rows are skipped. Nothing happens before initialization.
        /// </summary>
        public void LoadConstraints(FormulaProjectMaterialStockConstraintCollection formulaProjectMaterialConstraints)
        {
            if (!IsInitialized) return;

            // ToDictionary throws if two contract constraints share a DomainKey.
            var constraints = formulaProjectMaterialConstraints
                .Where(x => x.DomainSubTypeName == BestmixStockSubType.Contract.Name)
                .ToDictionary(x => x.DomainKey);

            var materialWithConstraints = Materials.Where(x => x.IsIngredient);
            foreach (var material in materialWithConstraints)
            {
                if (constraints.TryGetValue(material.DomainKey, out var constraint))
                {
                    material.VisualMinimum = constraint.VisualMinimum;
                    material.VisualMaximum = constraint.VisualMaximum;
                }
            }
        }
    }
}
