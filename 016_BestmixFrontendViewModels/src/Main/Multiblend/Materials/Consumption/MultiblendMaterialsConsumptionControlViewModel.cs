/*
 * Builds and drives the grid that lists a multiblend project's materials with their consumption,
 * prices and min/max constraints, and feeds the selected material to a detail view model created
 * in the constructor. OnInitialized reads the stored layout and view filter, then
 * InitializeMaterials creates the grid context and filter button and runs RefreshMaterials.
 * RefreshMaterials asks the controller to build the rows and then runs ApplySiteFilter, which
 * flags rows for the current site, sets the grid filters, applies prices and restores the
 * selection. While rows or the selection are being rewritten, _disableRefreshDetail keeps the
 * detail control from following every intermediate change. Change notifications either refresh the
 * rows at once, when the view is initialized and active, or set _refreshMaterials so that
 * OnActivated refreshes them later.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption
{
    public class MultiblendMaterialsConsumptionControlViewModel : ViewModelBase, IMultiblendMaterialsConsumptionControlViewModel
    {
        /// <summary>
        /// Decimals for the consumption, min, max, from, till and sum columns. The constructor
        /// reads this from user settings once and falls back to 4.
        /// </summary>
        private readonly int _consumptionDecimals;
        /// <summary>
        /// Decimals for the price, cost and lower/upper price columns. The constructor reads this
        /// once and falls back to 2.
        /// </summary>
        private readonly int _priceValuesDecimals;
        private readonly IMultiblendMaterialsController _controller;
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        private readonly NorrorelUserSettingKey _materialsViewFilterSettingKey;
        private readonly NorrorelUserSettingKey _materialsGridSettingKey;
        private readonly NorrorelUserSettingKey _layoutControlUserSettingKey;
        /// <summary>
        /// Together with the next field, this decides whether CreateMaterialsContext adds the
        /// production-comparison and previous-solution comparison columns.
        /// </summary>
        private readonly bool _showCompareWithProductionColumns;
        private readonly bool _showCompareWithPreviousSolutionColumns;
        /// <summary>
        /// Copied from isSwingApplicable. It decides whether the LimitedBySwing view is offered,
        /// and whether a stored LimitedBySwing choice is honoured or replaced by All.
        /// </summary>
        private readonly bool _showLimitedBySwingFilter;
        private readonly bool _calculateWithTransfer;
        /// <summary>
        /// Taken from the project template. An unset (null) value counts as false, and a true value
        /// makes the consumption price column show the average price.
        /// </summary>
        private readonly bool _applyContract;
        /// <summary>
        /// True only while OnInitialized runs. This lets the guarded methods (RefreshMaterials,
        /// ApplySiteFilter, ApplyMaterialPrices, UpdateLimitedBySwingForRows) work before
        /// IsInitialized becomes true.
        /// </summary>
        private bool _isInitializing;
        /// <summary>
        /// Deferred-refresh flag. It is set by RefreshOnNextActivate only while the view is
        /// inactive, and OnActivated consumes it.
        /// </summary>
        private bool _refreshMaterials;
        /// <summary>
        /// While true, SelectedMaterialChanged and SelectedMaterialsChanged return at once, so
        /// clearing and rebuilding the grid selection does not reload the detail control for each
        /// step.
        /// </summary>
        private bool _disableRefreshDetail;
        private bool _solutionAvailable;
        /// <summary>
        /// Material ids of the last non-empty grid selection. ApplySiteFilter uses them to reselect
        /// matching rows after the rows or the filter change.
        /// </summary>
        private List<NorrorelTypedId> _selectedMaterialTypedIds;
        private IControlUserSetting _layoutControlUserSetting;
        private NorrorelMenuItemCollection _materialsButtons;
        private NorrorelGridContext<RecipeMultiblendMaterialConsumptionOverviewRow> _materialsContext;
        private RecipeMultiblendMaterialConsumptionOverviewRowCollection _materials;
        private NorrorelFilter<RecipeMultiblendMaterialConsumptionOverviewRow> _materialFilter;
        private NorrorelFilter<RecipeMultiblendMaterialConsumptionOverviewRow> _materialSiteFilter;
        /// <summary>
        /// Site and dimension ids sent with every controller call, constraint edit and availability
        /// change. Both start at -1.
        /// </summary>
        private int _formulaSiteIdForFilter;
        private int _dimensionIdForFilter;
        /// <summary>
        /// Name of the active material view. ApplySiteFilter accepts only the five
        /// BestmixMultiblendViewMaterials names it matches on and throws for any other.
        /// </summary>
        private string _materialViewName;
        private NorrorelEnum _materialViewToken;
        private NorrorelFilterDropdownContext _multiblendMaterialsConsumptionFilterDropdownContext;

        public MultiblendMaterialsConsumptionControlViewModel(
            IMultiblendMaterialsController materialsController,
            RecipeMultiblendViewModelHelper viewModelHelper,
            NorrorelUserSettingKey materialsViewFilterSettingKey,
            NorrorelUserSettingKey materialsGridSettingKey,
            NorrorelUserSettingKey layoutControlUserSettingKey,
            NorrorelUserSettingKey materialsDetailPerRecipeGridSettingKey,
            NorrorelUserSettingKey materialsDetailPerSiteGridSettingKey,
            NorrorelUserSettingKey materialsDetailTransferGridSettingKey,
            NorrorelUserSettingKey materialsDetailTransferViewFilterSettingKey,
            bool showCompareWithProductionColumns,
            bool showCompareWithPreviousSolutionColumns,
            bool isSwingApplicable,
            RecipeMultiblendMaterialTabUsage consumptionUsage,
            bool hasMarket,
            bool hasStock,
            bool isBatchProject,
            bool isMultiDimension,
            bool isMultiSite,
            bool calculateWithTransfer,
            bool showRootMinMaxColumns,
            bool rootMinMaxEditable)
        {
            _controller = materialsController;
            _viewModelHelper = viewModelHelper;
            _materialsViewFilterSettingKey = materialsViewFilterSettingKey;
            _materialsGridSettingKey = materialsGridSettingKey;
            _layoutControlUserSettingKey = layoutControlUserSettingKey;
            _showCompareWithProductionColumns = showCompareWithProductionColumns;
            _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
            _calculateWithTransfer = calculateWithTransfer;
            // ApplyContract is nullable; GetValueOrDefault turns a missing value into false.
            _applyContract = _viewModelHelper.ProjectTemplate.ApplyContract.GetValueOrDefault();

            HasMarket = hasMarket;
            HasAnyStock = hasStock;
            ApplyTransfer = calculateWithTransfer;
            ConsumptionUsage = consumptionUsage;
            IsBatchProject = isBatchProject;
            IsMultiDimensionType = isMultiDimension;
            IsMultiSiteType = isMultiSite;
            // No site or dimension is chosen yet. The host changes these through
            // OnAfterSiteFilterSelected and OnAfterDimensionFilterSelected.
            FormulaSiteIdForFilter = -1;
            DimensionIdForFilter = -1;

            // True only when the project has neither stock nor multiple dimensions. For example,
            // hasStock=false and isMultiDimension=false give true, while either flag set gives
            // false. Only the detail control uses it.
            var hasConsumptionWithoutSm = !HasAnyStock && !isMultiDimension;
            // The detail control shares the same controller and is created once. This class pushes
            // the selected overview row to it through SelectedMaterialChanged and forwards site,
            // dimension, solution and constraint events to it.
            MaterialsDetailControl = new MultiblendMaterialsConsumptionDetailControlViewModel(
                materialsController,
                materialsDetailPerRecipeGridSettingKey,
                materialsDetailPerSiteGridSettingKey,
                materialsDetailTransferGridSettingKey,
                materialsDetailTransferViewFilterSettingKey,
                showCompareWithProductionColumns,
                showCompareWithPreviousSolutionColumns,
                isSwingApplicable,
                _viewModelHelper.Entity.CalculateWithSwingConstraints,
                isMultiSite,
                isMultiDimension,
                hasConsumptionWithoutSm,
                calculateWithTransfer,
                showRootMinMaxColumns,
                rootMinMaxEditable);

            _showLimitedBySwingFilter = isSwingApplicable;

            // The setting is stored as JSON text. A missing key yields null and the default of 4;
            // a stored "6" gives 6 decimals.
            var consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
            _consumptionDecimals = consumptionDecimals == null ? 4 : consumptionDecimals.FromJson<int>();

            // Same pattern for price decimals, defaulting to 2 when the key is absent.
            var priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            _priceValuesDecimals = priceValuesDecimals == null ? 2 : priceValuesDecimals.FromJson<int>();
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Consumption;

        #region Properties

        /// <summary>
        /// Only SolutionAvailabilityChanged sets this. It gates the price and swing updates, the
        /// detail refresh after a row rebuild, and the availability context menu commands.
        /// </summary>
        public bool SolutionAvailable
        {
            get { return _solutionAvailable; }
            private set
            {
                if (_solutionAvailable == value)
                {
                    return;
                }

                _solutionAvailable = value;
                OnPropertyChanged(nameof(SolutionAvailable));
            }
        }

        public RecipeMultiblendMaterialTabUsage ConsumptionUsage { get; }
        public bool HasMarket { get; }
        public bool HasAnyStock { get; }
        public bool ApplyTransfer { get; }
        public bool IsBatchProject { get; }
        public bool IsMultiSiteType { get; }
        public bool IsMultiDimensionType { get; }

        /// <summary>
        /// List&lt;T&gt; does not override Equals, so assigning a new list with the same ids still
        /// counts as a change and raises PropertyChanged.
        /// </summary>
        public List<NorrorelTypedId> SelectedMaterialTypedIds
        {
            get { return _selectedMaterialTypedIds; }
            private set
            {
                if (Equals(_selectedMaterialTypedIds, value))
                {
                    return;
                }

                _selectedMaterialTypedIds = value;
                OnPropertyChanged(nameof(SelectedMaterialTypedIds));
            }
        }

        public IControlUserSetting LayoutControlUserSetting
        {
            get { return _layoutControlUserSetting; }
            set
            {
                if (Equals(_layoutControlUserSetting, value))
                {
                    return;
                }

                _layoutControlUserSetting = value;
                OnPropertyChanged(nameof(LayoutControlUserSetting));
            }
        }

        public NorrorelMenuItemCollection MaterialsButtons
        {
            get { return _materialsButtons; }
            set
            {
                if (Equals(_materialsButtons, value))
                {
                    return;
                }

                _materialsButtons = value;
                OnPropertyChanged(nameof(MaterialsButtons));
            }
        }

        public NorrorelGridContext<RecipeMultiblendMaterialConsumptionOverviewRow> MaterialsContext
        {
            get { return _materialsContext; }
            set
            {
                if (Equals(_materialsContext, value))
                {
                    return;
                }

                _materialsContext = value;
                OnPropertyChanged(nameof(MaterialsContext));
            }
        }

        public RecipeMultiblendMaterialConsumptionOverviewRowCollection Materials
        {
            get { return _materials; }
            private set
            {
                if (Equals(_materials, value))
                {
                    return;
                }

                _materials = value;
                OnPropertyChanged(nameof(Materials));
            }
        }

        public NorrorelFilter<RecipeMultiblendMaterialConsumptionOverviewRow> MaterialFilter
        {
            get { return _materialFilter; }
            set
            {
                if (Equals(_materialFilter, value))
                {
                    return;
                }

                _materialFilter = value;
                OnPropertyChanged(nameof(MaterialFilter));
            }
        }

        public NorrorelFilter<RecipeMultiblendMaterialConsumptionOverviewRow> MaterialSiteFilter
        {
            get { return _materialSiteFilter; }
            set
            {
                if (Equals(_materialSiteFilter, value))
                {
                    return;
                }

                _materialSiteFilter = value;
                OnPropertyChanged(nameof(MaterialSiteFilter));
            }
        }

        /// <summary>
        /// Setting this alone does not refilter the rows. OnAfterSiteFilterSelected sets it and
        /// then runs ApplySiteFilter.
        /// </summary>
        public int FormulaSiteIdForFilter
        {
            get { return _formulaSiteIdForFilter; }
            set
            {
                if (_formulaSiteIdForFilter == value)
                {
                    return;
                }

                _formulaSiteIdForFilter = value;
                OnPropertyChanged(nameof(FormulaSiteIdForFilter));
            }
        }

        public int DimensionIdForFilter
        {
            get { return _dimensionIdForFilter; }
            set
            {
                if (_dimensionIdForFilter == value)
                {
                    return;
                }

                _dimensionIdForFilter = value;
                OnPropertyChanged(nameof(DimensionIdForFilter));
            }
        }

        /// <summary>
        /// Compared ordinally. Setting the name does not rebuild MaterialFilter;
        /// OnMaterialViewFilterEdited sets it and then calls ApplyMaterialFilter.
        /// </summary>
        public string MaterialViewName
        {
            get { return _materialViewName; }
            set
            {
                if (string.Equals(_materialViewName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _materialViewName = value;
                OnPropertyChanged(nameof(MaterialViewName));
            }
        }

        /// <summary>
        /// Key under which the view filter dropdown stores its selected values.
        /// CreateConstraintsFilterContext sets it before the dictionary entry is created.
        /// </summary>
        public NorrorelEnum MaterialViewToken
        {
            get { return _materialViewToken; }
            private set
            {
                if (Equals(_materialViewToken, value))
                {
                    return;
                }

                _materialViewToken = value;
                OnPropertyChanged(nameof(MaterialViewToken));
            }
        }

        public NorrorelFilterDropdownContext MultiblendMaterialsConsumptionFilterDropdownContext
        {
            get { return _multiblendMaterialsConsumptionFilterDropdownContext; }
            private set
            {
                if (Equals(_multiblendMaterialsConsumptionFilterDropdownContext, value))
                {
                    return;
                }

                _multiblendMaterialsConsumptionFilterDropdownContext = value;
                OnPropertyChanged(nameof(MultiblendMaterialsConsumptionFilterDropdownContext));
            }
        }

        public IMultiblendMaterialsConsumptionDetailControlViewModel MaterialsDetailControl { get; }
        #endregion

        #region Overrides
        /// <summary>
        /// The order matters here. _isInitializing must be true before InitializeMaterials, or
        /// every guarded step would return early because IsInitialized is still false.
        /// MaterialViewName must be read before InitializeMaterials, because the filter context and
        /// the site filter read it. The MainFormulaEdited subscription comes after the first load,
        /// so the event does not trigger RefreshMaterials before the grid exists.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            _isInitializing = true;
            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_layoutControlUserSettingKey);
            MaterialViewName = GetMaterialViewFilterName();
            await InitializeMaterials();
            _controller.MainFormulaEdited += OnMainFormulaEdited;
            _isInitializing = false;
        }

        /// <summary>
        /// Runs a refresh that was deferred while the view was inactive. The flag is cleared only
        /// after the refresh completes.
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
        /// Rebuilds the whole grid context, the buttons and the rows, not just the row values.
        /// Before initialization it does nothing, because OnInitialized will do the same work.
        /// </summary>
        public async Task OnAfterEntityRefresh()
        {
            if (IsInitialized)
            {
                await InitializeMaterials();
            }
        }

        /// <summary>
        /// Removes the handler added in OnInitialized, so the controller no longer calls into this
        /// view model after cleanup.
        /// </summary>
        protected override async Task OnCleanup()
        {
            await base.OnCleanup();
            _controller.MainFormulaEdited -= OnMainFormulaEdited;
        }

        /// <summary>
        /// async void because the event handler must return void. The raiser of MainFormulaEdited
        /// does not wait for the refresh to finish.
        /// </summary>
        private async void OnMainFormulaEdited(object sender, EventArgs e)
        {
            await RefreshMaterials();
        }

        #endregion
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the fallback applies when nothing is stored,
        /// or when LimitedBySwing is stored but swing filtering is not offered. For example, a
        /// stored "LimitedBySwing" with _showLimitedBySwingFilter=false yields All, and with it
        /// true the stored name is returned.
        /// </summary>
        private string GetMaterialViewFilterName()
        {
            var filterName = UserSettingsService.Data.GetValueForKey(_materialsViewFilterSettingKey.Name);
            if (filterName == null || filterName == BestmixMultiblendViewMaterials.LimitedBySwing.Name && !_showLimitedBySwingFilter)
            {
                return BestmixMultiblendViewMaterials.All.Name;
            }

            return filterName;
        }

        /// <summary>
        /// Materials is assigned before the grid context is created, because the context reads rows
        /// through a lambda over Materials. The grid focus is reported to the controller, the view
        /// filter button is created, and then the rows are loaded.
        /// </summary>
        private async Task InitializeMaterials()
        {
            Materials = new RecipeMultiblendMaterialConsumptionOverviewRowCollection();
            MaterialsContext = CreateMaterialsContext();
            OnGridControlGotFocus(MaterialsContext);
            CreateAndSetMaterialsButtons();
            await RefreshMaterials();
        }

        /// <summary>
        /// Returns without work before initialization unless called from OnInitialized. The
        /// BusyIndicator is disposed when the block ends. Detail updates are suppressed while the
        /// rows are rebuilt and the selection is restored, and then the final selected row is
        /// pushed to the detail control once, but only when a solution exists.
        /// </summary>
        private async Task RefreshMaterials()
        {
            if (!_isInitializing && !IsInitialized)
            {
                return;
            }

            using (new BusyIndicator(this, MaterialsContext))
            {
                _disableRefreshDetail = true;
                // Rows are built into the collection this view model already holds; Materials is
                // not reassigned here, so the grid's DynamicItems lambda keeps reading the same
                // object.
                await _controller.BuildMaterialConsumptionOverviewRows(Materials, IsMarketConsumption());
                await ApplySiteFilter();
                _disableRefreshDetail = false;

                if (SolutionAvailable)
                {
                    await SelectedMaterialChanged(MaterialsContext.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Recomputes which rows belong to the current site and rebuilds the combined filter. It
        /// tells the detail control the site, applies prices, and then restores the selection from
        /// SelectedMaterialTypedIds or falls back to the first visible row. Detail refresh stays
        /// disabled for the whole method; callers push the final selection afterwards.
        /// </summary>
        private async Task ApplySiteFilter()
        {
            if (!_isInitializing && !IsInitialized)
            {
                return;
            }

            _disableRefreshDetail = true;
            // The selection is emptied first, so rows hidden by the new site or view cannot stay
            // selected. It is rebuilt at the end of this method.
            MaterialsContext.SelectedItems.Clear();

            // The site part of the grid filter only reads the per-row flag that the loop below
            // sets. Changing the site therefore means rewriting that flag on every row.
            var selectedSiteAndGlobalSiteFilter = new NorrorelFilter<RecipeMultiblendMaterialConsumptionOverviewRow>(x => x.HasFormulasForSiteFilter, NorrorelFilterOperator.Equals, true);
            Materials.ForEach(material =>
            {
                // Only rows whose SiteId equals the filter site pass; the initial value of -1
                // flags the global (whole project) rows.
                material.HasFormulasForSiteFilter = material.SiteId == FormulaSiteIdForFilter;
            });
            // MaterialSiteFilter must be assigned before ApplyMaterialFilter, because that method
            // combines it with the view constraints into MaterialFilter.
            MaterialSiteFilter = selectedSiteAndGlobalSiteFilter;
            await ApplyMaterialFilter();
            ApplyMaterialDetailFilter(FormulaSiteIdForFilter);
            // Prices are applied for the selected site only; ApplyMaterialPrices does nothing
            // until a solution is available.
            await ApplyMaterialPrices();

            // The same view rules as MaterialFilter, expressed as an in-memory predicate, so
            // reselection only picks rows the grid will show. Any view name outside the five cases
            // throws NotImplementedException.
            System.Predicate<RecipeMultiblendMaterialConsumptionOverviewRow> filterPredicate = MaterialViewName switch
            {
                _ when MaterialViewName == BestmixMultiblendViewMaterials.WithConstraints.Name => x => x.HasFormulasForSiteFilter && x.HasConstraint,
                _ when MaterialViewName == BestmixMultiblendViewMaterials.All.Name => x => x.HasFormulasForSiteFilter,
                _ when MaterialViewName == BestmixMultiblendViewMaterials.LimitedBySwing.Name => x => x.HasFormulasForSiteFilter && x.IsLimitedBySwing,
                _ when MaterialViewName == BestmixMultiblendViewMaterials.WithConsumption.Name => x => x.HasFormulasForSiteFilter && (x.WithConsumption || x.WithProductConsumption),
                _ when MaterialViewName == BestmixMultiblendViewMaterials.Rejected.Name => x => x.HasFormulasForSiteFilter && x.Rejected && x.RejectedProduct,
                _ => throw new NotImplementedException("MaterialViewName " + MaterialViewName)
            };

            // A material can have one row per site, so rows are grouped by material id, and for
            // each remembered id the first row passing the predicate is taken. For example, with
            // remembered ids [A, B], A has a row for the current site and B does not: only A's row
            // is reselected and B is skipped.
            if (SelectedMaterialTypedIds.IsNotNullOrEmpty())
            {
                // Re-select the previously selected materials
                var materialsByTypedId = Materials.GroupBy(x => x.MaterialTypedId).ToDictionary(x => x.Key, x => x.ToList());
                var materialsByViewFilter = SelectedMaterialTypedIds.Select(x => materialsByTypedId.GetValueOrDefault(x)?.FirstOrDefault(y => filterPredicate(y)));
                MaterialsContext.SelectedItems.AddRange(materialsByViewFilter.Where(x => x != null));
            }

            // When no remembered row is visible, the first visible row is selected through both
            // SelectedItem and SelectedItems. If no row passes the predicate, the selection stays
            // empty.
            if (MaterialsContext.SelectedItems.Count == 0)
            {
                // No previous materials selected, select first
                var itemToSelect = Materials.FirstOrDefault(x => filterPredicate(x));
                if (itemToSelect != null)
                {
                    MaterialsContext.SelectedItem = itemToSelect;
                    MaterialsContext.SelectedItems.Add(itemToSelect);
                }
            }

            // Re-enabled only after the selection is final. RefreshMaterials and
            // OnAfterSiteFilterSelected then send SelectedItem to the detail control themselves.
            _disableRefreshDetail = false;
        }

        private void ApplyMaterialDetailFilter(int selectedSiteId)
        {
            MaterialsDetailControl.OnAfterSiteFilterSelected(selectedSiteId);
        }

        /// <summary>
        /// Public so the host can reapply prices for the current site. It is guarded like the other
        /// refresh steps and does nothing without a solution.
        /// </summary>
        public async Task ApplyMaterialPrices()
        {
            if (!_isInitializing && !IsInitialized)
            {
                return;
            }

            if (SolutionAvailable)
            {
                await _controller.ApplyMaterialPricesForSite(FormulaSiteIdForFilter, Materials);
            }
        }

        /// <summary>
        /// Builds the view-specific part of the grid filter and combines it with MaterialSiteFilter
        /// using And. The All view adds no field, so only the site filter applies. LimitedBySwing
        /// first awaits the controller's update of the row flags, so the filter sees current
        /// values.
        /// </summary>
        private async Task ApplyMaterialFilter()
        {
            var viewConstraints = new NorrorelFilter<RecipeMultiblendMaterialConsumptionOverviewRow>();
            if (MaterialViewName == BestmixMultiblendViewMaterials.WithConsumption.Name)
            {
                viewConstraints.AddFilterField(NorrorelBooleanOperator.And, x => x.WithConsumption, NorrorelFilterOperator.Equals, true);
                viewConstraints.AddFilterField(NorrorelBooleanOperator.Or, x => x.WithProductConsumption, NorrorelFilterOperator.Equals, true);
                viewConstraints.AddFilterField(NorrorelBooleanOperator.And, x => x.WithConsumption, NorrorelFilterOperator.Equals, true);
                viewConstraints.AddFilterField(NorrorelBooleanOperator.Or, x => x.WithProductConsumption, NorrorelFilterOperator.Equals, true);
            }
            else if (MaterialViewName == BestmixMultiblendViewMaterials.Rejected.Name)
            {
                viewConstraints.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.Equals, true);
                viewConstraints.AddFilterField(NorrorelBooleanOperator.And, x => x.RejectedProduct, NorrorelFilterOperator.Equals, true);
            }
            else if (MaterialViewName == BestmixMultiblendViewMaterials.WithConstraints.Name)
            {
                viewConstraints.AddFilterField(NorrorelBooleanOperator.And, x => x.HasConstraint, NorrorelFilterOperator.Equals, true);
            }
            else if (MaterialViewName == BestmixMultiblendViewMaterials.LimitedBySwing.Name)
            {
                await UpdateLimitedBySwingForRows();
                viewConstraints.AddFilterField(NorrorelBooleanOperator.And, x => x.IsLimitedBySwing, NorrorelFilterOperator.Equals, true);
            }

            // A new filter object is assigned each time. The grid reads it through the
            // DynamicFixedFilter lambda set in CreateMaterialsContext.
            MaterialFilter = new NorrorelFilter<RecipeMultiblendMaterialConsumptionOverviewRow>(NorrorelBooleanOperator.And, MaterialSiteFilter, viewConstraints);
        }

        /// <summary>
        /// Guarded like the other refresh steps. Without a solution the IsLimitedBySwing flags are
        /// left as they are.
        /// </summary>
        private async Task UpdateLimitedBySwingForRows()
        {
            if (!_isInitializing && !IsInitialized)
            {
                return;
            }

            if (SolutionAvailable)
            {
                await _controller.UpdateLimitedBySwing(Materials);
            }
        }

        /// <summary>
        /// The flag is stored and forwarded to the detail control in every case. The rows are
        /// refreshed, or the refresh deferred, only when a solution becomes available on an
        /// initialized view; losing the solution triggers no refresh.
        /// </summary>
        public async Task SolutionAvailabilityChanged(bool available)
        {
            SolutionAvailable = available;
            MaterialsDetailControl.SolutionAvailabilityChanged(available);
            if (IsInitialized && available)
            {
                await RefreshInstantlyOrDelayed();
            }
        }

        /// <summary>
        /// Dispatches on the name of the screen that edited a global consumption constraint.
        /// Overview edits defer a full refresh. Per-site edits update the single matching row at
        /// once when the view is active. Edits from this grid (ConsumptionOverview, the source
        /// SetGlobalMaterialConstraintValue passes) go only to the detail control. Transfer sources
        /// are forwarded only when calculating with transfer. Any other name throws.
        /// </summary>
        public void OnGlobalMaterialConsumptionConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
        {
            switch (eventSourceName)
            {
                case nameof(RecipeMultiblendGlobalMaterialConstraintChangedEventSource.Overview):
                    RefreshOnNextActivate();
                    break;
                case nameof(RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ConsumptionPerSite):
                    if (IsInitialized && IsActive && Materials.IsNotNullOrEmpty())
                    {
                        // Matches the row whose DomainKey equals the constraint key; only the
                        // first match is updated.
                        var materialRow = Materials.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);
                        if (materialRow is not null)
                        {
                            _controller.UpdateRowWithGlobalConsumptionConstraint(materialRow, globalConstraintDomainKey, IsMarketConsumption());
                        }
                    }

                    break;
                case nameof(RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ConsumptionOverview):
                    if (SolutionAvailable)
                    {
                        MaterialsDetailControl.OnGlobalMaterialConsumptionConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                    }

                    break;
                case nameof(RecipeMultiblendGlobalMaterialConstraintChangedEventSource.MarketTransfer):
                case nameof(RecipeMultiblendGlobalMaterialConstraintChangedEventSource.StockTransfer):
                case nameof(RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ContractStockTransfer):
                    if (_calculateWithTransfer && SolutionAvailable)
                    {
                        MaterialsDetailControl.OnGlobalMaterialConsumptionConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                    }

                    break;
                default:
                    throw new NotImplementedException("RecipeMultiblendGlobalMaterialConstraintChangedEventSource " + eventSourceName + " for Consumption");
            }
        }

        /// <summary>
        /// Market constraint edits always use the deferred path, so nothing happens while this view
        /// is active or not yet initialized.
        /// </summary>
        public void OnGlobalMaterialMarketConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey)
        {
            RefreshOnNextActivate();
        }

        /// <summary>
        /// Sum columns are cleared for every row on any constraint type change. The detail control
        /// is told only when the change is on the main formula and concerns the currently selected
        /// material.
        /// </summary>
        public void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
        {
            if (!IsInitialized)
            {
                return;
            }

            ClearSumExtrema();

            if (eventArgs.ParentFormulaTypedId == eventArgs.MainFormulaTypedId)
            {
                if (MaterialsContext?.SelectedItem?.MaterialTypedId == eventArgs.MaterialTypedId)
                {
                    MaterialsDetailControl.OnMaterialConstraintTypeChanged(eventArgs);
                }
            }
        }

        /// <summary>
        /// async void because it is called as a notification. Only while this view is inactive and
        /// the edit is on the main formula does it reload the detail for the selected material, if
        /// that material was edited.
        /// </summary>
        public async void OnMaterialConstraintValueChanged(MaterialConstraintValueChangedEventArgs eventArgs)
        {
            if (!IsInitialized)
            {
                return;
            }

            ClearSumExtrema();

            if (!IsActive && eventArgs.ParentFormulaTypedId == eventArgs.MainFormulaTypedId)
            {
                if (MaterialsContext?.SelectedItem?.MaterialTypedId == eventArgs.MaterialTypedId)
                {
                    await SelectedMaterialChanged(MaterialsContext?.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Like OnMaterialConstraintValueChanged but without the main-formula check: any swing
        /// change on the selected material reloads its detail while the view is inactive.
        /// </summary>
        public async void OnMaterialSwingActiveValueChanged(MaterialSwingActiveValueChangedEventArgs eventArgs)
        {
            if (!IsInitialized)
            {
                return;
            }

            ClearSumExtrema();

            if (!IsActive)
            {
                if (MaterialsContext?.SelectedItem?.MaterialTypedId == eventArgs.MaterialTypedId)
                {
                    await SelectedMaterialChanged(MaterialsContext?.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Copies the edited market price and its origin fields onto the row for that material and
        /// site. When no such row exists the event is ignored.
        /// </summary>
        public void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs)
        {
            var row = Materials.Find(eventArgs.MaterialTypedId, eventArgs.SiteId);
            if (row != null)
            {
                row.VisualPrice = eventArgs.VisualPrice;
                row.IsPriceDefault = eventArgs.IsPriceDefault;
                row.IsPriceOverlay = eventArgs.IsPriceOverlay;
                row.IngredientPriceCustomerId = eventArgs.PriceCustomerId;
                row.IngredientPriceCustomer = eventArgs.IngredientPriceCustomer;
                row.IngredientPriceSiteId = eventArgs.PriceSiteId;
                row.IngredientPriceSite = eventArgs.IngredientPriceSite;
            }
        }

        /// <summary>
        /// The detail control reacts at once, while the overview rows are only marked for refresh
        /// on the next activation.
        /// </summary>
        public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
        {
            MaterialsDetailControl.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
            RefreshOnNextActivate();
        }

        /// <summary>
        /// Changes the site, refilters and reselects rows, then pushes the resulting selected row
        /// to the detail control. ApplySiteFilter itself keeps detail refresh disabled.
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
        /// The overview rows are not refiltered by dimension; only the stored id used in controller
        /// calls and the detail control change.
        /// </summary>
        public async Task OnAfterDimensionFilterSelected(int dimensionId)
        {
            DimensionIdForFilter = dimensionId;
            await MaterialsDetailControl.OnAfterDimensionFilterSelected(dimensionId);
        }

        public Task OnAfterDimensionChange()
        {
            return RefreshInstantlyOrDelayed();
        }

        public void OnAfterBatchWeightChanged()
        {
            RefreshOnNextActivate();
        }

        public Task OnAfterSolutionChanged()
        {
            return RefreshInstantlyOrDelayed();
        }

        /// <summary>
        /// Market versus consumption mode is decided by the shared helper from the tab usage. It
        /// selects the row-building mode and which constraint argument type is sent on edit.
        /// </summary>
        private bool IsMarketConsumption()
        {
            return _viewModelHelper.IsMarketConsumption(ConsumptionUsage);
        }

        /// <summary>
        /// Sets the flag only when initialized and inactive. While the view is active this is a
        /// no-op, so callers that rely on it alone do not refresh a visible grid.
        /// </summary>
        public void RefreshOnNextActivate()
        {
            if (IsInitialized && !IsActive)
            {
                _refreshMaterials = true;
            }
        }

        /// <summary>
        /// Refreshes now when initialized and visible; otherwise the work waits for OnActivated.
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
        /// Tells the controller that the overview grid, as opposed to the detail grids, has focus
        /// in the consumption tab.
        /// </summary>
        public void OnGridControlGotFocus(INorrorelGridContext gridContext)
        {
            _controller.SetConsumptionGridFocus(MaterialsConsumptionTabFocusedScreenSection.Overview, gridContext);
        }

        /// <summary>
        /// Builds the overview grid columns from the project flags. The Use, Min and Max columns
        /// are editable except on product-only rows, and they route edits through
        /// SetGlobalMaterialConstraintValue with the edited property's name. Rows and filter are
        /// bound through lambdas, and the context menu commands are added per permission.
        /// </summary>
        private NorrorelGridContext<RecipeMultiblendMaterialConsumptionOverviewRow> CreateMaterialsContext()
        {
            NorrorelGridContext<RecipeMultiblendMaterialConsumptionOverviewRow> materialsContext = new NorrorelGridContext<RecipeMultiblendMaterialConsumptionOverviewRow>();

            // Application settings decide whether the hidden Status column is added.
            var applicationSettings = new ApplicationSettings(ClientContext);

            if (!IsBatchProject)
            {
                materialsContext.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialConsumptionOverviewRow.Use), arg))
                    .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionOverviewRow>(x => x.ProductOnlyMaterial);
            }

            materialsContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            materialsContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            materialsContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false); ;
            materialsContext.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
            materialsContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
            materialsContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);

            if (applicationSettings.UseRecipeStatuses || applicationSettings.UseStatuses)
            {
                materialsContext.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatusDescription)
                    .WithIsVisible(false);
            }

            materialsContext.AddFieldImage(BestmixToken.Field_Availability, x => x.MaterialAvailabilityImage, x => x.StatusTooltip, new ConvertNorrorelImageToImageSourceWithConditionalOverlay(NorrorelImageSize.Small16, NorrorelImageOverlayPosition.BottomRight));

            // Price column choice: consumption with stock, transfer or contract shows a read-only
            // average price. Plain consumption shows the material price with its origin decorator.
            // Market usage shows an editable market price. Any other usage throws. For example,
            // consumption with hasStock=true gets Field_AveragePrice.
            if (ConsumptionUsage.IsConsumption())
            {
                if (HasAnyStock || ApplyTransfer || _applyContract)
                {
                    // Only a weighted average consumption price is shown
                    materialsContext.AddFieldNumeric(BestmixToken.Field_AveragePrice, x => x.VisualAveragePrice, false)
                        .NumberOfDecimals = _priceValuesDecimals;
                }
                else
                {
                    Expression<Func<RecipeMultiblendMaterialConsumptionOverviewRow, object>>[] decoratorFieldNames = {
                            x => x.VisualPrice,
                            x => x.IsPriceOverlay,
                            x => x.IngredientPriceSiteId,
                            x => x.IngredientPriceCustomerId,
                            x => x.IsPriceOverlay
                        };
                    materialsContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualPrice, false)
                        .WithDecorator(CreateMaterialPriceDecorator, decoratorFieldNames)
                        .NumberOfDecimals = _priceValuesDecimals;
                }
            }
            else if (ConsumptionUsage.IsMarket())
            {
                Expression<Func<RecipeMultiblendMaterialConsumptionOverviewRow, object>>[] decoratorFieldNames = {
                            x => x.VisualPrice,
                            x => x.IsPriceOverlay,
                            x => x.IngredientPriceSiteId,
                            x => x.IngredientPriceCustomerId,
                            x => x.IsPriceOverlay
                        };
                // The market price cell is read-only per row through IsPriceReadOnly; accepted
                // edits go to SetMaterialMarketPrice.
                materialsContext.AddFieldNumeric(BestmixToken.Field_MarketPrice, x => x.VisualPrice, x => x.IsPriceReadOnly, null, SetMaterialMarketPrice)
                    .WithDecorator(CreateMaterialPriceDecorator, decoratorFieldNames)
                    .NumberOfDecimals = _priceValuesDecimals;
            }
            else
            {
                throw new NotImplementedException("RecipeMultiblendMaterialTabUsage for Consumption");
            }

            // Passed with each restriction decorator as the row properties it is tied to. The
            // decorator itself reads consumption, minimum and maximum from the row.
            Expression<Func<RecipeMultiblendMaterialConsumptionOverviewRow, object>>[] setColumnToRedIfOutOfRestriction =
            {
                x => x.VisualConsumption,
                x => x.VisualMinimum,
                x => x.VisualMaximum
            };
            // The consumption cell uses the field name VisualAmountOnType from the per-recipe row
            // interface, while the min and max columns pass their own property names to the same
            // decorator.
            materialsContext.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, false, _consumptionDecimals)
                .WithDecorator(x => MaterialOverviewRestrictionsDecorator(x, nameof(IMaterialsDetailPerRecipeRow<>.VisualAmountOnType)), setColumnToRedIfOutOfRestriction);

            if (_showCompareWithPreviousSolutionColumns)
            {
                materialsContext.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualPreviousSolutionConsumption, false, _consumptionDecimals)
                    .WithHeaderImage(BestmixImage.PreviousSolution);
                materialsContext.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, x => x.VisualConsumptionDiff, false, _consumptionDecimals)
                    .WithHeaderImage(BestmixImage.PreviousSolution);
            }

            // Product consumption columns need both the UseProducts feature and the comparison
            // flag passed to the constructor.
            if (Permissions.HasFeature(BestmixFeature.UseProducts, false) && _showCompareWithProductionColumns)
            {
                materialsContext.AddFieldNumeric(BestmixToken.Field_ProductConsumption, x => x.VisualProductConsumption, false, _consumptionDecimals);
                materialsContext.AddFieldNumeric(BestmixToken.Field_DiffProductConsumption, x => x.VisualProductConsumptionDiff, false, _consumptionDecimals);
            }

            // Batch projects get none of the editable constraint columns, nor the cost, from/till
            // or sum columns.
            if (!IsBatchProject)
            {
                materialsContext.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, _consumptionDecimals, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialConsumptionOverviewRow.VisualMinimum), arg))
                    .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionOverviewRow>(x => x.ProductOnlyMaterial)
                    .WithDecorator(x => MaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialConsumptionOverviewRow.VisualMinimum)), setColumnToRedIfOutOfRestriction);

                materialsContext.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, _consumptionDecimals, arg => SetGlobalMaterialConstraintValue(nameof(RecipeMultiblendMaterialConsumptionOverviewRow.VisualMaximum), arg))
                    .WithDynamicIsReadonly<RecipeMultiblendMaterialConsumptionOverviewRow>(x => x.ProductOnlyMaterial)
                    .WithDecorator(x => MaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialConsumptionOverviewRow.VisualMaximum)), setColumnToRedIfOutOfRestriction);

                materialsContext.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, false, _priceValuesDecimals);

                materialsContext.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, false, _consumptionDecimals);
                materialsContext.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, false, _consumptionDecimals);
                materialsContext.AddFieldNumeric(BestmixToken.Field_SumMinima, x => x.VisualSumMinima, false, _consumptionDecimals);
                materialsContext.AddFieldNumeric(BestmixToken.Field_SumMaxima, x => x.VisualSumMaxima, false, _consumptionDecimals);
            }

            if (ConsumptionUsage.IsMarket())
            {
                materialsContext.AddFieldNumeric(BestmixToken.Field_LowerPrice, x => x.VisualLowerPrice, false, _priceValuesDecimals);
                materialsContext.AddFieldNumeric(BestmixToken.Field_UpperPrice, x => x.VisualUpperPrice, false, _priceValuesDecimals);
            }

            // Each availability command appears only with its function permission, and all of them
            // are enabled by CanChangeMaterialsAvailabilityForProject.
            if (Permissions.HasFunctionPermission(Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_MakeMaterialsAvailableForProject))
            {
                materialsContext.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_MakeMaterialsAvailableForThisProject, NorrorelImage.AvailableStatus, CommandBuilder.CreateAsync(MakeMaterialsAvailableForThisProject, CanChangeMaterialsAvailabilityForProject), () => true));
            }

            if (Permissions.HasFunctionPermission(Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_MakeMaterialsNotAvailableForProject))
            {
                materialsContext.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_MakeMaterialsNotAvailableForThisProject, NorrorelImage.UnAvailableStatus, CommandBuilder.CreateAsync(MakeMaterialsNotAvailableForThisProject, CanChangeMaterialsAvailabilityForProject), () => true));
            }

            if (Permissions.HasFunctionPermission(Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_ResetAvailability))
            {
                materialsContext.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_ResetAvailability, NorrorelImage.ResetData, CommandBuilder.CreateAsync(ResetMaterialsAvailablityForThisProject, CanChangeMaterialsAvailabilityForProject), () => true));
            }

            // Lambdas make the grid read the current Materials and MaterialFilter, even after
            // InitializeMaterials or ApplyMaterialFilter assign new objects.
            materialsContext.DynamicItems = () => Materials;
            materialsContext.DynamicFixedFilter = () => MaterialFilter;
            // Every grid selection change goes through SelectedMaterialsChanged, which respects
            // _disableRefreshDetail.
            materialsContext.SelectedItemsChanged += SelectedMaterialsChanged;
            materialsContext.EnableCustomRowColoring = true;
            materialsContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsGridSettingKey);
            materialsContext.ShowAutoFilterRow = true;

            materialsContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

            return materialsContext;
        }

        /// <summary>
        /// Picks the empty-state message: grid filters or any view other than All give NoResults,
        /// otherwise Empty. For example, the Rejected view with no matching rows shows NoResults. A
        /// held state is left untouched.
        /// </summary>
        private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (gridFiltersActive || MaterialViewName != BestmixMultiblendViewMaterials.All.Name)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }

        /// <summary>
        /// The cast assumes the grid only holds overview rows; the row and cell value are handed to
        /// the shared price decorator.
        /// </summary>
        private static NorrorelGridCellDecoration CreateMaterialPriceDecorator(RowCellValue x)
        {
            var row = (RecipeMultiblendMaterialConsumptionOverviewRow)x.CurrentRow;
            return DecorationHelper.MaterialPriceDecorator(null, row, x.CellValue);
        }

        /// <summary>
        /// All three restricted columns compare the same row consumption against the row minimum
        /// and maximum; fieldName tells the shared decorator which cell is being drawn.
        /// </summary>
        private static NorrorelGridCellDecoration MaterialOverviewRestrictionsDecorator(RowCellValue arg, string fieldName)
        {
            var row = (RecipeMultiblendMaterialConsumptionOverviewRow)arg.CurrentRow;
            var min = row.VisualMinimum;
            var max = row.VisualMaximum;
            var value = row.VisualConsumption;
            return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, min, max, null, null, value, row));
        }

        /// <summary>
        /// Availability commands need an initialized view, a solution, and a project without
        /// market.
        /// </summary>
        private bool CanChangeMaterialsAvailabilityForProject()
        {
            return IsInitialized && SolutionAvailable && !HasMarket;
        }

        /// <summary>
        /// Conditional formatting is disabled for the whole awaited edit and restored when the
        /// using block ends. Market projects send a market constraint argument, and others a
        /// consumption one, both with the current site and dimension. The source
        /// ConsumptionOverview makes the echoed event go only to the detail control. Rows of
        /// another type are ignored.
        /// </summary>
        private async Task SetGlobalMaterialConstraintValue(string fieldName, RowCellValue arg)
        {
            using (new ConditionalFormattingDisabler(MaterialsContext))
            {
                if (arg.CurrentRow is RecipeMultiblendMaterialConsumptionOverviewRow currentRow)
                {
                    if (IsMarketConsumption())
                    {
                        var args = new RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg(
                            currentRow.MaterialTypedId,
                            false,
                            FormulaSiteIdForFilter,
                            DimensionIdForFilter,
                            fieldName,
                            arg.CellValue);
                        await _controller.OnGlobalMaterialMarketConstraintValueEdited(args, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ConsumptionOverview);
                    }
                    else
                    {
                        var args = new RecipeMultiblendSetGlobalMaterialConsumptionConstraintValueArg(
                            currentRow.MaterialTypedId,
                            false,
                            FormulaSiteIdForFilter,
                            DimensionIdForFilter,
                            fieldName,
                            arg.CellValue);
                        await _controller.OnGlobalMaterialConsumptionConstraintValueEdited(args, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.ConsumptionOverview);
                    }
                }
            }
        }

        private async Task SetMaterialMarketPrice(RowCellValue rowCellValue)
        {
            if (rowCellValue.CurrentRow is RecipeMultiblendMaterialConsumptionOverviewRow currentRow)
            {
                // "as double?" yields null for anything that is not a boxed double. A boxed int,
                // for example, is sent as a null market price.
                var marketPrice = rowCellValue.CellValue as double?;
                var args = new RecipeMultiblendSetGlobalMaterialMarketPriceValueArg(currentRow.MaterialTypedId, false, FormulaSiteIdForFilter, DimensionIdForFilter, marketPrice);
                await _controller.OnGlobalMaterialMarketPriceValueEdited(args);
            }
        }

        private async Task MakeMaterialsAvailableForThisProject()
        {
            await SetMaterialAvailabilityForThisProject(BestmixMaterialAvailability.Available);
        }

        private async Task MakeMaterialsNotAvailableForThisProject()
        {
            await SetMaterialAvailabilityForThisProject(BestmixMaterialAvailability.NotAvailable);
        }

        /// <summary>
        /// Applies the target availability to every selected material for the current site and
        /// dimension under the Consumption availability set. Rows are updated, and the controller
        /// is notified, only when the call succeeds and reports affected overlays.
        /// </summary>
        private async Task SetMaterialAvailabilityForThisProject(BestmixMaterialAvailability targetAvailability)
        {
            var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendSetMaterialAvailabilityOverlay,
                new RecipeMultiblendSetMaterialAvailabilityOverlayArg(
                    MaterialsContext.SelectedItems.Select(x => x.MaterialTypedId).ToList(),
                    FormulaSiteIdForFilter,
                    DimensionIdForFilter,
                    targetAvailability.Name,
                    MultiblendAvailabilities.Consumption.Name));

            var resultData = result.Result.Json.FromJson<RecipeMultiblendMaterialAvailabilityOverlayResult>();

            if (result.Success && resultData.AffectedOverlays.IsNotNullOrEmpty())
            {
                _controller.OnMaterialAvailabilityOverlayValueEdited();
                UpdateMaterialRowsAvailabilities(resultData);
            }
        }

        /// <summary>
        /// Same flow as SetMaterialAvailabilityForThisProject, but it resets the overlays instead
        /// of setting a target availability.
        /// </summary>
        private async Task ResetMaterialsAvailablityForThisProject()
        {
            var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendResetMaterialAvailabilityOverlay,
                new RecipeMultiblendResetMaterialAvailabilityOverlayArg(
                    MaterialsContext.SelectedItems.Select(x => x.MaterialTypedId).ToList(),
                    FormulaSiteIdForFilter,
                    DimensionIdForFilter,
                    MultiblendAvailabilities.Consumption.Name));

            var resultData = result.Result.Json.FromJson<RecipeMultiblendMaterialAvailabilityOverlayResult>();

            if (result.Success && resultData.AffectedOverlays.IsNotNullOrEmpty())
            {
                _controller.OnMaterialAvailabilityOverlayValueEdited();
                UpdateMaterialRowsAvailabilities(resultData);
            }
        }

        /// <summary>
        /// Affected overlays are keyed by (site id, material id), and Single requires each pair to
        /// occur once. Each matching row gets the returned availability name and flag, keeping its
        /// own enabled state; rows not in the result are left unchanged.
        /// </summary>
        private void UpdateMaterialRowsAvailabilities(RecipeMultiblendMaterialAvailabilityOverlayResult result)
        {
            Dictionary<ValueTuple<int, NorrorelTypedId>, (int, NorrorelTypedId, string, bool)> affectedByKey = result.AffectedOverlays
                .GroupBy(x => (x.Item1, x.Item2))
                .ToDictionary(x => x.Key, x => x.Single());

            foreach (RecipeMultiblendMaterialConsumptionOverviewRow row in Materials)
            {
                if (affectedByKey.TryGetValue((row.SiteId, row.MaterialTypedId), out var affectedRow))
                {
                    row.SetAvailability(row.MaterialAvailabilityEnabled, BestmixMaterialAvailability.GetByName(affectedRow.Item3), affectedRow.Item4);
                }
            }
        }

        /// <summary>
        /// Only one button, the material view filter, is created. FilterEdited is called once, so
        /// the button shows the initial view before any user edit.
        /// </summary>
        private void CreateAndSetMaterialsButtons()
        {
            var menuItems = new NorrorelMenuItemCollection();

            //Create all permanent filter buttons
            var constraintFilterButton = new NorrorelMenuFilterButton(CreateConstraintsFilterContext());
            constraintFilterButton.Filtercontext.FilterEdited();
            menuItems.Add(constraintFilterButton);

            MaterialsButtons = menuItems;
        }

        /// <summary>
        /// Options depend on whether the swing view is offered. The current view is preselected and
        /// All is the default. Selected values are stored under MaterialViewToken as a set holding
        /// just the current view name.
        /// </summary>
        private NorrorelFilterDropdownContext CreateConstraintsFilterContext()
        {
            var viewFilterContext = new NorrorelFilterDropdownContext();

            viewFilterContext.AddEnumFilterCheckFieldsOr(
                GetMaterialViewFilterOptions(),
                BestmixMultiblendViewMaterials.GetByName(MaterialViewName),
                BestmixToken.UiLabel_MaterialView,
                OnMaterialViewFilterEdited);
            viewFilterContext.DefaultFilterValues.Add(BestmixMultiblendViewMaterials.All);

            MaterialViewToken = BestmixToken.UiLabel_MaterialView;
            viewFilterContext.SelectedFilterValues.Add(MaterialViewToken, new HashSet<string>());
            viewFilterContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

            MultiblendMaterialsConsumptionFilterDropdownContext = viewFilterContext;
            return MultiblendMaterialsConsumptionFilterDropdownContext;
        }

        private List<BestmixMultiblendViewMaterials> GetMaterialViewFilterOptions()
        {
            return _showLimitedBySwingFilter ? BestmixMultiblendViewMaterials.GetAll() : BestmixMultiblendViewMaterials.GetAllExceptSwing();
        }

        /// <summary>
        /// Stores the chosen view and persists it, so GetMaterialViewFilterName restores it on the
        /// next initialization. It resets the selected set to that single name and refreshes the
        /// button. Only MaterialFilter is rebuilt; the selection is not recomputed as
        /// ApplySiteFilter would.
        /// </summary>
        private Task OnMaterialViewFilterEdited(FilterArgs arg)
        {
            MaterialViewName = arg.FilterFieldName;
            UserSettingsService.Data.SetValueForKey(_materialsViewFilterSettingKey.Name, MaterialViewName);

            MultiblendMaterialsConsumptionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Clear();
            MultiblendMaterialsConsumptionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

            // Relies on the filter button created in CreateAndSetMaterialsButtons being present;
            // First throws if the collection holds none.
            MaterialsButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

            return ApplyMaterialFilter();
        }

        /// <summary>
        /// Applies the per-row clearing to the overview rows, then asks the detail control to clear
        /// its own rows.
        /// </summary>
        public void ClearSensitivity()
        {
            ClearAllSensitivity();
            MaterialsDetailControl?.ClearAllSensitivity();
        }

        private static void ClearSensitivity(RecipeMultiblendMaterialConsumptionOverviewRow row)
        {
        }

        private void ClearAllSensitivity()
        {
            var materials = Materials;
            if (materials is null)
            {
                return;
            }

            materials.ForEach(ClearSensitivity);
        }

        /// <summary>
        /// The helper's totals are always cleared. Row sum columns are nulled only when Materials
        /// exists, since before initialization it is still null.
        /// </summary>
        public void ClearSumExtrema()
        {
            _viewModelHelper.ClearVisualSumExtrema();
            var materials = Materials;
            if (materials is null)
            {
                return;
            }

            materials.ForEach(ClearSumExtrema);
        }

        private static void ClearSumExtrema(RecipeMultiblendMaterialConsumptionOverviewRow row)
        {
            row.VisualSumMinima = row.VisualSumMaxima = null;
        }

        /// <summary>
        /// Removes previous-solution consumption from every overview row and from the detail
        /// control; before initialization only the detail control is touched.
        /// </summary>
        public void ClearPreviousSolution()
        {
            var materials = Materials;
            if (materials is null)
            {
                return;
            }

            materials.ForEach(x => x.VisualPreviousSolutionConsumption = null);

            MaterialsDetailControl?.ClearPreviousSolution();
        }

        /// <summary>
        /// Copies min and max from constraints to ingredient rows with the same DomainKey; rows
        /// without a match keep their values. ToDictionary throws if two constraints share a
        /// DomainKey. Nothing happens before initialization.
        /// </summary>
        public void LoadConstraints<TMaterialConstraint>(IEnumerable<TMaterialConstraint> formulaProjectMaterialConstraints)
            where TMaterialConstraint : class, IHasDomainKey, IHasVisualMinMax
        {
            if (!IsInitialized)
            {
                return;
            }

            var formulaProjectMaterialConstraintsByDomainKey = formulaProjectMaterialConstraints.ToDictionary(x => x.DomainKey);
            foreach (var multiblendMaterialRow in Materials
                         .Where(x => x.IsIngredient))
            {
                if (formulaProjectMaterialConstraintsByDomainKey.TryGetValue(multiblendMaterialRow.DomainKey, out var matchingMaterial))
                {
                    multiblendMaterialRow.VisualMinimum = matchingMaterial.VisualMinimum;
                    multiblendMaterialRow.VisualMaximum = matchingMaterial.VisualMaximum;
                }
            }
        }

        /// <summary>
        /// Single entry point to the detail control for selection. It is skipped while rows or the
        /// selection are being rebuilt.
        /// </summary>
        private async Task SelectedMaterialChanged(RecipeMultiblendMaterialConsumptionOverviewRow row)
        {
            if (_disableRefreshDetail)
            {
                return;
            }

            await MaterialsDetailControl.SelectedMaterialChanged(row);
        }

        /// <summary>
        /// The detail control is reloaded only when the first selected material differs from the
        /// remembered first id. For example, extending a selection of [A] to [A, B] keeps A first,
        /// so no reload happens. An empty or null list leaves the remembered ids unchanged, so
        /// ApplySiteFilter can still restore them later.
        /// </summary>
        private async Task SelectedMaterialsChanged(IList<RecipeMultiblendMaterialConsumptionOverviewRow> list)
        {
            if (_disableRefreshDetail)
            {
                return;
            }

            //The reselection of the materials will cause the method to be called again
            //but with another list that will cause an endless loop, therefor this check
            if (SelectedMaterialTypedIds?.FirstOrDefault() != list?.FirstOrDefault()?.MaterialTypedId)
            {
                await SelectedMaterialChanged(list?.FirstOrDefault());
            }

            var newSelectedMaterialTypedIds = list?.Select(x => x.MaterialTypedId).ToList();
            if (newSelectedMaterialTypedIds.IsNotNullOrEmpty())
            {
                SelectedMaterialTypedIds = newSelectedMaterialTypedIds;
            }
        }
    }
}
