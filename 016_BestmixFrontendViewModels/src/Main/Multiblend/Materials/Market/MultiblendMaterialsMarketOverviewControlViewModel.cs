/*
 * Drives a market overview grid of multiblend materials: it builds the grid columns, has the
 * controller fill the rows, filters them by the chosen site and material view, keeps the
 * selection, and passes edits of constraints, prices and availability on. OnInitialized reads the
 * saved view name and calls InitializeMaterials, which creates the row collection, grid context
 * and filter button, then runs RefreshMaterials. RefreshMaterials loads rows through the
 * controller and runs ApplySiteFilter, which marks the rows of the chosen site, rebuilds
 * MaterialFilter, applies prices and restores the selection. Shared-state notifications refresh at
 * once while the view is active; otherwise they set a flag that OnActivated consumes. While
 * _disableRefreshDetail is set, selection handlers are muted so that rebuilding the selection
 * raises no OnSelectedMaterialChanged.
 */
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using System.ComponentModel;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;

public class MultiblendMaterialsMarketOverviewControlViewModel : ViewModelBase, IMultiblendMaterialsMarketOverviewControlViewModel
{
    /// <summary>
    /// Decimals used for the consumption, purchased, min, max, from and till columns. Read from a
    /// user setting, defaulting to 4.
    /// </summary>
    private readonly int _consumptionDecimals;
    /// <summary>
    /// Decimals used for the price columns. Read from the general user setting, defaulting to 2.
    /// </summary>
    private readonly int _priceValuesDecimals;
    private readonly IMultiblendMaterialsController _controller;
    private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
    private readonly NorrorelUserSettingKey _materialsViewFilterSettingKey;
    private readonly NorrorelUserSettingKey _materialsGridSettingKey;
    private readonly bool _showCompareWithProductionColumns;
    private readonly bool _showCompareWithPreviousSolutionColumns;
    /// <summary>
    /// True only for the duration of OnInitialized. RefreshMaterials, ApplySiteFilter and
    /// ApplyMaterialPrices accept either this flag or IsInitialized, so they can run before
    /// IsInitialized is true.
    /// </summary>
    private bool _isInitializing;
    /// <summary>
    /// Set by RefreshOnNextActivate when a change arrives while the view is inactive. OnActivated
    /// refreshes and then clears it.
    /// </summary>
    private bool _refreshMaterials;
    /// <summary>
    /// While true, SelectedMaterialChanged and SelectedMaterialsChanged return at once, so the
    /// selection can be cleared and rebuilt during a refresh without announcing each step.
    /// </summary>
    private bool _disableRefreshDetail;
    private bool _solutionAvailable;
    /// <summary>
    /// Typed ids of the last non-empty grid selection. ApplySiteFilter uses them to reselect the
    /// same materials after the rows or filters change.
    /// </summary>
    private List<NorrorelTypedId>? _selectedMaterialTypedIds;
    private NorrorelMenuItemCollection? _materialsButtons;
    private NorrorelGridContext<RecipeMultiblendMaterialMarketOverviewRow>? _materialsContext;
    private RecipeMultiblendMaterialMarketOverviewRowCollection? _materials;
    private NorrorelFilter<RecipeMultiblendMaterialMarketOverviewRow>? _materialFilter;
    private NorrorelFilter<RecipeMultiblendMaterialMarketOverviewRow>? _materialSiteFilter;
    /// <summary>
    /// Site whose rows are shown. It starts at -1 and is set by OnAfterSiteFilterSelected. It is
    /// also passed into every constraint, price and availability call.
    /// </summary>
    private int _formulaSiteIdForFilter;
    /// <summary>
    /// Dimension passed into constraint, price and availability calls. Setting it never triggers a
    /// refresh.
    /// </summary>
    private int _dimensionIdForFilter;
    /// <summary>
    /// Name of a BestmixMultiblendViewMaterials value. It selects the view filter in
    /// ApplyMaterialFilter and the selection predicate in ApplySiteFilter, where any name other
    /// than the four handled ones throws.
    /// </summary>
    private string? _filterViewName;
    /// <summary>
    /// Key of the view entry in the dropdown's SelectedFilterValues. It is set in
    /// CreateConstraintsFilterContext and reused by OnMaterialViewFilterEdited.
    /// </summary>
    private NorrorelEnum? _filterViewNameToken;
    private NorrorelFilterDropdownContext _materialsMarketFilterDropdownContext;

    /// <summary>
    /// The flags decide which grid columns CreateMaterialsContext adds. The settings keys select
    /// where the chosen view name and the grid layout are stored.
    /// </summary>
    public MultiblendMaterialsMarketOverviewControlViewModel(
        IMultiblendMaterialsController materialsController,
        RecipeMultiblendViewModelHelper viewModelHelper,
        NorrorelUserSettingKey materialsViewFilterSettingKey,
        NorrorelUserSettingKey materialsGridSettingKey,
        bool showCompareWithProductionColumns,
        bool showCompareWithPreviousSolutionColumns,
        bool isMultiDimension,
        bool isMultiSite)
    {
        _controller = materialsController;
        _viewModelHelper = viewModelHelper;
        _materialsViewFilterSettingKey = materialsViewFilterSettingKey;
        _materialsGridSettingKey = materialsGridSettingKey;
        _showCompareWithProductionColumns = showCompareWithProductionColumns;
        _showCompareWithPreviousSolutionColumns = showCompareWithPreviousSolutionColumns;
        IsMultiDimensionType = isMultiDimension;
        IsMultiSiteType = isMultiSite;
        // -1 marks that no site or dimension has been chosen yet. It goes through the property
        // setters, which compare against the default 0 and so raise change notifications.
        FormulaSiteIdForFilter = -1;
        DimensionIdForFilter = -1;

        var consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
        // Stored settings are JSON and parsed with FromJson. For example, a missing value gives 4
        // and a stored 3 gives 3 decimals.
        _consumptionDecimals = consumptionDecimals is null ? 4 : consumptionDecimals.FromJson<int>();
        var generalPriceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
        _priceValuesDecimals = generalPriceValuesDecimals is null ? 2 : generalPriceValuesDecimals.FromJson<int>();
    }

    #region ConstructorProperties

    /// <summary>
    /// Set only by SolutionAvailabilityChanged. It gates price application, the detail notification
    /// after a refresh, and whether the availability context-menu commands can run.
    /// </summary>
    public bool SolutionAvailable
    {
        get => _solutionAvailable;
        private set
        {
            if (_solutionAvailable != value)
            {
                _solutionAvailable = value;
                OnPropertyChanged(nameof(SolutionAvailable));
            }
        }
    }

    public bool IsMultiDimensionType { get; }

    public bool IsMultiSiteType { get; }

    #endregion ConstructorProperties

    /// <summary>
    /// Equals on a List compares references, so assigning any new list raises PropertyChanged even
    /// when its contents are unchanged.
    /// </summary>
    public List<NorrorelTypedId>? SelectedMaterialTypedIds
    {
        get => _selectedMaterialTypedIds;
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

    public NorrorelMenuItemCollection? MaterialsButtons
    {
        get => _materialsButtons;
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

    public NorrorelGridContext<RecipeMultiblendMaterialMarketOverviewRow>? MaterialsContext
    {
        get => _materialsContext;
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

    /// <summary>
    /// Replaced with a new collection on each InitializeMaterials. The grid reads it through the
    /// DynamicItems lambda, so it always sees the current instance.
    /// </summary>
    public RecipeMultiblendMaterialMarketOverviewRowCollection? Materials
    {
        get => _materials;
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

    /// <summary>
    /// Combination of MaterialSiteFilter and the view filter, built by ApplyMaterialFilter. The
    /// grid reads it through DynamicFixedFilter.
    /// </summary>
    public NorrorelFilter<RecipeMultiblendMaterialMarketOverviewRow>? MaterialFilter
    {
        get => _materialFilter;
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

    /// <summary>
    /// Filter that keeps the rows whose HasFormulasForSiteFilter flag is true. ApplySiteFilter
    /// recomputes that flag on every call.
    /// </summary>
    public NorrorelFilter<RecipeMultiblendMaterialMarketOverviewRow>? MaterialSiteFilter
    {
        get => _materialSiteFilter;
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

    public int FormulaSiteIdForFilter
    {
        get => _formulaSiteIdForFilter;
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
        get => _dimensionIdForFilter;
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
    /// Compared ordinally, so names differing only in case count as a change.
    /// </summary>
    public string? FilterViewName
    {
        get => _filterViewName;
        set
        {
            if (String.Equals(_filterViewName, value, StringComparison.Ordinal))
            {
                return;
            }

            _filterViewName = value;
            OnPropertyChanged(nameof(FilterViewName));
        }
    }

    public NorrorelEnum? FilterViewNameToken
    {
        get => _filterViewNameToken;
        private set
        {
            if (Equals(_filterViewNameToken, value))
            {
                return;
            }

            _filterViewNameToken = value;
            OnPropertyChanged(nameof(FilterViewNameToken));
        }
    }

    public NorrorelFilterDropdownContext MaterialsMarketFilterDropdownContext
    {
        get => _materialsMarketFilterDropdownContext;
        private set
        {
            if (Equals(_materialsMarketFilterDropdownContext, value))
            {
                return;
            }

            _materialsMarketFilterDropdownContext = value;
            OnPropertyChanged(nameof(MaterialsMarketFilterDropdownContext));
        }
    }

    /// <summary>
    /// The view name must be set before InitializeMaterials, because CreateConstraintsFilterContext
    /// preselects it and ApplySiteFilter branches on it. When no setting is stored, the All view is
    /// used.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        _isInitializing = true;

        var viewName = UserSettingsService.Data.GetValueForKey(_materialsViewFilterSettingKey.Name);
        FilterViewName = viewName ?? BestmixMultiblendViewMaterials.All.Name;

        await InitializeMaterials();
        _isInitializing = false;
    }

    /// <summary>
    /// Performs a refresh that was deferred while the view was inactive.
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
    /// Rebuilds everything after the underlying entity is reloaded: a new collection, grid context
    /// and buttons. This happens only once initialization has finished.
    /// </summary>
    public async Task OnAfterEntityRefresh()
    {
        if (IsInitialized)
        {
            await InitializeMaterials();
        }
    }

    #region InitializeMaterials

    /// <summary>
    /// Order matters here. Materials must exist before the context, whose DynamicItems reads it.
    /// The dropdown context must exist before any view edit uses it. The refresh then loads rows
    /// and applies filters. Finally SelectFirstMaterial selects the first row of the whole
    /// collection and announces it.
    /// </summary>
    private async Task InitializeMaterials()
    {
        Materials = new RecipeMultiblendMaterialMarketOverviewRowCollection();
        MaterialsContext = CreateMaterialsContext();

        // Registers this grid with the controller as the focused overview section of the market
        // tab.
        OnGridControlGotFocus(MaterialsContext);

        CreateAndSetMaterialsButtons();

        await RefreshMaterials();
        await SelectFirstMaterial();
    }

    #endregion InitializeMaterials

    #region Refresh

    /// <summary>
    /// Has the controller update the rows in place, then reapplies site filter, prices and
    /// selection under a busy indicator. Selection events are muted throughout, so the selected row
    /// is announced explicitly afterwards, but only when a solution is available.
    /// </summary>
    private async Task RefreshMaterials()
    {
        if (_isInitializing || IsInitialized)
        {
            using (new BusyIndicator(this, MaterialsContext))
            {
                _disableRefreshDetail = true;
                await _controller.UpdateMaterialMarketOverviewRows(Materials);
                await ApplySiteFilter();
                _disableRefreshDetail = false;
                if (SolutionAvailable)
                {
                    // SelectedItem reflects the selection ApplySiteFilter just rebuilt, so the
                    // detail side follows the restored or fallback row.
                    await SelectedMaterialChanged(MaterialsContext.SelectedItem);
                }
            }
        }
    }

    /// <summary>
    /// Recomputes which rows belong to the chosen site, rebuilds the grid filter, applies site
    /// prices, and then rebuilds the selection so that only rows passing the current site and view
    /// conditions are selected.
    /// </summary>
    private async Task ApplySiteFilter()
    {
        if (_isInitializing || IsInitialized)
        {
            _disableRefreshDetail = true;

            // The selection is cleared first so that rows hidden by the new filter do not stay
            // selected. Because selection handlers are muted, SelectedMaterialTypedIds keeps the
            // previous ids for the restore below.
            MaterialsContext.SelectedItems.Clear();

            var materialSiteFilter = new NorrorelFilter<RecipeMultiblendMaterialMarketOverviewRow>(
                x => x.HasFormulasForSiteFilter,
                NorrorelFilterOperator.equals, true);

            // For example, with site 3 chosen, a row with SiteId 3 is marked true and a row with
            // SiteId 5 is marked false. The filter object above only tests this flag.
            Materials.ForEach(material => { material.HasFormulasForSiteFilter = material.SiteId == FormulaSiteIdForFilter; });

            MaterialSiteFilter = materialSiteFilter;

            // Must come after MaterialSiteFilter is assigned, because ApplyMaterialFilter embeds
            // that filter.
            ApplyMaterialFilter();
            // Prices depend on FormulaSiteIdForFilter, so they are reapplied for the newly chosen
            // site.
            await ApplyMaterialPrices();

            // Repeats in code the conditions of MaterialFilter for each view, so the selection is
            // chosen only among rows the grid shows. Rejected requires both Rejected and
            // RejectedProduct, matching ApplyMaterialFilter.
            Predicate<RecipeMultiblendMaterialMarketOverviewRow> filterPredicate = FilterViewName == BestmixMultiblendViewMaterials.WithConstraints.Name
                ? (x) => x.HasFormulasForSiteFilter && x.HasConstraint
                : FilterViewName == BestmixMultiblendViewMaterials.All.Name
                    ? (x) => x.HasFormulasForSiteFilter
                    : FilterViewName == BestmixMultiblendViewMaterials.WithConsumption.Name
                        ? (x) => x.HasFormulasForSiteFilter && (x.WithConsumption || x.WithProductConsumption)
                        : FilterViewName == BestmixMultiblendViewMaterials.Rejected.Name
                            ? (x) => x.HasFormulasForSiteFilter && x.Rejected && x.RejectedProduct
                            : throw new InvalidOperationException("FilterViewName " + FilterViewName);
            if (SelectedMaterialTypedIds.IsNotNullOrEmpty())
            {
                // The same typed id can occur in several rows, for example one per site. For each
                // remembered id, the first row that passes the predicate is picked, and ids
                // without such a row are dropped. Example: ids [A, B] with site 2 chosen; A has
                // rows at sites 1 and 2, so its site-2 row is picked; B exists only at site 1, so
                // it is skipped.
                var materialsByTypedId = Materials.GroupBy(x => x.MaterialTypedId)
                    .ToDictionary(x => x.Key, x => x.ToList());
                var selectedMaterials = SelectedMaterialTypedIds
                    .Select(x => materialsByTypedId.GetValueOrDefault(x)
                        ?.FirstOrDefault(y => filterPredicate(y)))
                    .Where((x) => x is not null);
                // The null-forgiving operator is justified because the Where above removed the
                // nulls.
                MaterialsContext.SelectedItems.AddRange(selectedMaterials!);
            }

            // When no remembered material is visible, the first row passing the predicate is
            // selected. If no row passes, the selection stays empty.
            if (MaterialsContext.SelectedItems.Count == 0)
            {
                var firstMaterial = Materials.FirstOrDefault(x => filterPredicate(x));
                if (firstMaterial is not null)
                {
                    MaterialsContext.SelectedItems.Add(firstMaterial);
                }
            }

            _disableRefreshDetail = false;
        }
    }

    /// <summary>
    /// Asks the controller to set the rows' prices for the chosen site. It does nothing while no
    /// solution is available.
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

    #endregion Refresh

    #region SharedStateChanged

    /// <summary>
    /// Always stores the flag, but refreshes only when a solution becomes available after
    /// initialization. Losing the solution triggers no refresh.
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
    /// Acts only while initialized, active and holding rows. It hands the first row with the
    /// matching DomainKey to the controller; when inactive, the change is ignored rather than
    /// deferred.
    /// </summary>
    public void OnGlobalMaterialMarketConstraintValueChangedFromDetailScreen(string? eventSourceName, string? globalConstraintDomainKey)
    {
        if (IsInitialized && IsActive && Materials.IsNotNullOrEmpty())
        {
            var materialToBeUpdated = Materials.FirstOrDefault(row => row.DomainKey == globalConstraintDomainKey);
            if(materialToBeUpdated is not null)
            {
                _controller.UpdateRowWithGlobalMarketConstraint(materialToBeUpdated, globalConstraintDomainKey);
            }
        }
    }

    /// <summary>
    /// Copies the edited price and its source customer and site onto the row matching material,
    /// site and mapped dimension, without a refresh. Materials must already have been created by
    /// InitializeMaterials.
    /// </summary>
    public void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs)
    {
        var materialToBeUpdated = Materials.Find(eventArgs.MaterialTypedId, eventArgs.SiteId, eventArgs.MappedDimensionId);
        if (materialToBeUpdated is not null)
        {
            materialToBeUpdated.VisualPrice = eventArgs.VisualPrice;
            materialToBeUpdated.IsPriceDefault = eventArgs.IsPriceDefault;
            materialToBeUpdated.IsPriceOverlay = eventArgs.IsPriceOverlay;
            materialToBeUpdated.IngredientPriceCustomerId = eventArgs.PriceCustomerId;
            materialToBeUpdated.IngredientPriceCustomer = eventArgs.IngredientPriceCustomer;
            materialToBeUpdated.IngredientPriceSiteId = eventArgs.PriceSiteId;
            materialToBeUpdated.IngredientPriceSite = eventArgs.IngredientPriceSite;
        }
    }

    /// <summary>
    /// Selection events are muted inside ApplySiteFilter, so the resulting selected row is
    /// announced here, but only after initialization and with a solution.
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
    /// Only stores the dimension. Later edits and availability calls pick it up, but rows are not
    /// reloaded.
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
    /// Never refreshes immediately. While active it does nothing, and while inactive it defers the
    /// refresh to the next activation.
    /// </summary>
    public void OnAfterBatchWeightChanged()
    {
        RefreshOnNextActivate();
    }

    public async Task OnAfterSolutionChanged()
    {
        await RefreshInstantlyOrDelayed();
    }

    //Tab changed events
    public Task OnAfterMaterialAvailabilityOverlayChanged()
    {
        return RefreshInstantlyOrDelayed();
    }

    /// <summary>
    /// Refreshes only when the changed price belongs to a row present in this grid.
    /// </summary>
    public async Task OnAfterMaterialMarketPriceValueChanged(NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId)
    {
        var materialAffected = Materials.Find(materialTypedId, siteId, mappedDimensionId);
        if (materialAffected is not null)
        {
            await RefreshInstantlyOrDelayed();
        }
    }

    /// <summary>
    /// Sets the deferred flag only when initialized and inactive. In every other state the call has
    /// no effect.
    /// </summary>
    public void RefreshOnNextActivate()
    {
        if (IsInitialized && !IsActive)
        {
            _refreshMaterials = true;
        }
    }

    /// <summary>
    /// Central dispatch for shared-state changes: refresh now while visible, otherwise on the next
    /// activation.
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

    #endregion SharedStateChanged

    #region MaterialsContext

    /// <summary>
    /// Tells the controller that the overview section of the market tab has focus, together with
    /// its grid context.
    /// </summary>
    public void OnGridControlGotFocus(INorrorelGridContext gridContext)
    {
        _controller.SetMarketGridFocus(MaterialsMarketTabFocusedScreenSection.Overview, gridContext);
    }

    /// <summary>
    /// Builds the grid columns in display order, adding some only under dimension, comparison,
    /// feature or status settings. It adds a context-menu item for each availability permission
    /// held, and wires the grid to the current rows, filter, selection handler, saved layout and
    /// empty-state logic.
    /// </summary>
    private NorrorelGridContext<RecipeMultiblendMaterialMarketOverviewRow> CreateMaterialsContext()
    {
        ApplicationSettings applicationSettings = new(ClientContext);

        var context = new NorrorelGridContext<RecipeMultiblendMaterialMarketOverviewRow>();

        // Editable Use checkbox, read-only for product-only rows. An edit is sent as a global
        // constraint change for the field named Use.
        context.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use, true, arg => SetGlobalMaterialMarketConstraintValue(nameof(RecipeMultiblendMaterialMarketOverviewRow.Use), arg))
            .WithDynamicIsReadonly<RecipeMultiblendMaterialMarketOverviewRow>(x => x.ProductOnlyMaterial);

        context.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
            .WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite);
        context.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
        context.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);

        // The status column exists only when either status setting is on, and it starts hidden.
        if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
        {
            context.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus)
                .WithIsVisible(false);
        }
        context.AddFieldImage(BestmixToken.Field_Availability, x => x.MaterialAvailabilityImage, x => x.StatusTooltip,
            new ConvertNorrorelImageToImageSourceWithConditionalOverlay(NorrorelImageSize.Size16x16, NorrorelImageOverlayPosition.BottomLeft));

        // Row properties whose change makes the grid re-run the price decorator on the
        // market-price cell.
        var priceChangedExpressions = new System.Linq.Expressions.Expression<Func<RecipeMultiblendMaterialMarketOverviewRow, object?>>[]
        {
            x => x.VisualPrice,
            x => x.IsPriceOverlay,
            x => x.IngredientPriceSiteId,
            x => x.IngredientPriceCustomerId,
            x => x.IsPriceOverlay
        };
        // The price cell is editable unless the row reports IsPriceReadOnly. Edits go to
        // SetMaterialMarketPrice, and the decimals come from the price setting.
        context.AddFieldNumeric(BestmixToken.Field_MarketPrice, x => x.VisualPrice, x => x.IsPriceReadOnly, null, SetMaterialMarketPrice)
            .WithDecorator(CreateMaterialPriceDecorator, priceChangedExpressions)
            .NumberOfDecimals = _priceValuesDecimals;

        // Consumption columns are added only for multi-dimension types, with previous-solution
        // comparison columns only when that option was requested.
        if (IsMultiDimensionType)
        {
            context.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualConsumption, false, _consumptionDecimals);
            if (_showCompareWithPreviousSolutionColumns)
            {
                context.AddFieldNumeric(BestmixToken.Field_Consumption, x => x.VisualPreviousSolutionConsumption, false, _consumptionDecimals)
                    .WithHeaderImage(BestmixImage.PreviousSolution);
                context.AddFieldNumeric(BestmixToken.Field_Diff_Consumption, x => x.VisualConsumptionDiff, false, _consumptionDecimals)
                    .WithHeaderImage(BestmixImage.PreviousSolution);
            }
        }

        // Purchased, min and max each decorate against all three values, so a change to any of
        // them re-runs the decorators of those three columns.
        var amountChangedExpressions = new System.Linq.Expressions.Expression<Func<RecipeMultiblendMaterialMarketOverviewRow, object?>>[]
        {
            x => x.VisualPurchased,
            x => x.VisualMinimum,
            x => x.VisualMaximum
        };
        // The purchased cell is decorated with the field name VisualAmountOnType, taken by nameof
        // from the generic row interface.
        context.AddFieldNumeric(BestmixToken.Field_Purchased, x => x.VisualPurchased, false, _consumptionDecimals)
            .WithDecorator(x => MaterialOverviewRestrictionsDecorator(x, nameof(IMaterialsDetailPerRecipeRow<>.VisualAmountOnType)), amountChangedExpressions);
        if (_showCompareWithPreviousSolutionColumns)
        {
            context.AddFieldNumeric(BestmixToken.Field_Purchased, x => x.VisualPreviousSolutionPurchased, false, _consumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution);
            context.AddFieldNumeric(BestmixToken.Field_DiffPurchased, x => x.VisualPurchasedDiff, false, _consumptionDecimals)
                .WithHeaderImage(BestmixImage.PreviousSolution);
        }

        // Product-consumption columns need both the UseProducts feature and the
        // production-comparison option.
        if (Permissions.HasFeature(BestmixFeature.UseProducts) && _showCompareWithProductionColumns)
        {
            context.AddFieldNumeric(BestmixToken.Field_ProductConsumption, x => x.VisualProductConsumption, false, _consumptionDecimals);
            context.AddFieldNumeric(BestmixToken.Field_DiffProductConsumption, x => x.VisualProductConsumptionDiff, false, _consumptionDecimals);
        }

        // Min and max are editable except on product-only rows. Edits go out as global constraint
        // changes under the property name, and each cell is decorated against purchased, min and
        // max.
        context.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, true, _consumptionDecimals, arg => SetGlobalMaterialMarketConstraintValue(nameof(RecipeMultiblendMaterialMarketOverviewRow.VisualMinimum), arg))
            .WithDynamicIsReadonly<RecipeMultiblendMaterialMarketOverviewRow>(x => x.ProductOnlyMaterial)
            .WithDecorator(x => MaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialMarketOverviewRow.VisualMinimum)), amountChangedExpressions);
        context.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, true, _consumptionDecimals, arg => SetGlobalMaterialMarketConstraintValue(nameof(RecipeMultiblendMaterialMarketOverviewRow.VisualMaximum), arg))
            .WithDynamicIsReadonly<RecipeMultiblendMaterialMarketOverviewRow>(x => x.ProductOnlyMaterial)
            .WithDecorator(x => MaterialOverviewRestrictionsDecorator(x, nameof(RecipeMultiblendMaterialMarketOverviewRow.VisualMaximum)), amountChangedExpressions);

        context.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostPerUnit, false, _priceValuesDecimals);

        context.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualFrom, false, _consumptionDecimals);
        context.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualTill, false, _consumptionDecimals);
        context.AddFieldNumeric(BestmixToken.Field_LowerPrice, x => x.VisualLowerPrice, false, _priceValuesDecimals);
        context.AddFieldNumeric(BestmixToken.Field_UpperPrice, x => x.VisualUpperPrice, false, _priceValuesDecimals);

        // Each availability command is added only with its function permission. All three share
        // CanChangeMaterialsAvailabilityForProject, so they are enabled only after initialization
        // while a solution is available.
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_MakeMaterialsAvailableForProject, false))
        {
            context.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_MakeMaterialsAvailableForThisProject, NorrorelImage.AvailableStatus,
                CommandBuilder.CreateAsync(MakeMaterialsAvailableForThisProject, CanChangeMaterialsAvailabilityForProject)));
        }

        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_MakeMaterialsNotAvailableForProject, false))
        {
            context.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_MakeMaterialsNotAvailableForThisProject, NorrorelImage.UnAvailableStatus,
                CommandBuilder.CreateAsync(MakeMaterialsNotAvailableForThisProject, CanChangeMaterialsAvailabilityForProject)));
        }

        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendFunction_ResetAvailability, false))
        {
            context.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_ResetAvailability, NorrorelImage.ResetData,
                CommandBuilder.CreateAsync(ResetMaterialsAvailablityForThisProject, CanChangeMaterialsAvailabilityForProject)));
        }

        // Lambdas rather than values, so the grid picks up Materials and MaterialFilter after they
        // are replaced.
        context.DynamicItems = () => Materials;
        context.DynamicFixedFilter = () => MaterialFilter;
        context.SelectedItemsChanged += SelectedMaterialsChanged;
        context.EnableCustomRowColoring = true;

        // The grid's layout is stored under the key passed to the constructor.
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsGridSettingKey);
        context.ShowAutoFilterRow = true;

        context.WithEmptyStatesManager(
            NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback)
        );

        return context;
    }

    /// <summary>
    /// Chooses the message for an empty grid. A held state is left untouched. NoResults is shown
    /// when grid filters are active or the view is not All, otherwise Empty. For example, the
    /// WithConstraints view with no rows gives NoResults.
    /// </summary>
    private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx.EmptyStatesManager.HoldCurrentState)
        {
            return;
        }

        var anyFilterActive = gridFiltersActive || FilterViewName != BestmixMultiblendViewMaterials.All.Name;
        ctx.EmptyStatesManager.UpdateState(anyFilterActive
            ? NorrorelViewEmptyState.NoResults
            : NorrorelViewEmptyState.Empty);
    }

    /// <summary>
    /// Builds the market-price cell decoration from the row and cell value through the shared
    /// helper, passing no customer description.
    /// </summary>
    private static NorrorelGridCellDecoration CreateMaterialPriceDecorator(RowCellValue x)
    {
        var row = (RecipeMultiblendMaterialMarketOverviewRow)x.CurrentRow;
        var decorator = DecorationHelper.MaterialPriceDecorator(customerDescription: null, row, x.CellValue);
        return decorator;
    }

    /// <summary>
    /// Passes the row's minimum, maximum and purchased values, along with the name of the field
    /// being decorated, so the shared helper can decorate that cell against the row's restrictions.
    /// </summary>
    private static NorrorelGridCellDecoration MaterialOverviewRestrictionsDecorator(RowCellValue arg, string fieldName)
    {
        var overviewRow = (RecipeMultiblendMaterialMarketOverviewRow)arg.CurrentRow;
        var minimum = overviewRow.VisualMinimum;
        var maximum = overviewRow.VisualMaximum;
        var purchased = overviewRow.VisualPurchased;
        return CommonGridCellDecorators.RestrictionsDecorator(
            new RestrictionsDecoratorArg(
                fieldName,
                minimum,
                maximum,
                null, null, purchased,
                overviewRow));
    }

    /// <summary>
    /// Can-execute check for the three availability commands.
    /// </summary>
    private bool CanChangeMaterialsAvailabilityForProject()
    {
        return IsInitialized && SolutionAvailable;
    }

    /// <summary>
    /// Raised with the typed id of the material that became the lead selection.
    /// </summary>
    public event EventHandler<SelectedMaterialChangedEventArgs>? OnSelectedMaterialChanged;

    #endregion MaterialsContext

    #region MaterialsContext Events

    /// <summary>
    /// Returns at once while selection updates are muted. A null row raises nothing.
    /// </summary>
    private async Task SelectedMaterialChanged(RecipeMultiblendMaterialMarketOverviewRow? row)
    {
        if (_disableRefreshDetail)
        {
            return;
        }

        if (row is not null)
        {
            OnSelectedMaterialChanged?.Invoke(this, new SelectedMaterialChangedEventArgs(row.MaterialTypedId));
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Raises the detail notification only when the first selected typed id differs from the first
    /// remembered one. The remembered ids are replaced only by a non-empty list, so an empty
    /// selection keeps the previous ids for later restoring.
    /// </summary>
    private async Task SelectedMaterialsChanged(IList<RecipeMultiblendMaterialMarketOverviewRow>? list)
    {
        if (!_disableRefreshDetail)
        {
            if (SelectedMaterialTypedIds?.FirstOrDefault() !=
                list?.FirstOrDefault()?.MaterialTypedId)
            {
                await SelectedMaterialChanged(list?.FirstOrDefault());
            }

            var typedIds = list?.Select(x => x.MaterialTypedId)
                .ToList();
            if (typedIds.IsNotNullOrEmpty())
            {
                SelectedMaterialTypedIds = typedIds;
            }
        }
    }

    /// <summary>
    /// Selects the collection's first row, whether or not it passes the current filter, and
    /// announces it. Does nothing when there are no rows.
    /// </summary>
    private async Task SelectFirstMaterial()
    {
        if (Materials.Any())
        {
            var material = Materials.First();
            MaterialsContext.SelectedItem = material;
            await SelectedMaterialChanged(material);
        }
    }

    #endregion MaterialsContext Events

    #region MaterialsContext Events

    /// <summary>
    /// Conditional formatting is paused for the duration of the edit. The argument carries the
    /// material, chosen site and dimension, field name and new cell value, and names the market
    /// overview as the event source.
    /// </summary>
    private async Task SetGlobalMaterialMarketConstraintValue(string fieldName, RowCellValue arg)
    {
        using (new ConditionalFormattingDisabler(MaterialsContext))
        {
            if (arg.CurrentRow is RecipeMultiblendMaterialMarketOverviewRow materialRow)
            {
                var functionArg = new RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg(
                    materialRow.MaterialTypedId, false, FormulaSiteIdForFilter, DimensionIdForFilter, fieldName, arg.CellValue);
                await _controller.OnGlobalMaterialMarketConstraintValueEdited(functionArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource.MarketOverview);
            }
        }
    }

    /// <summary>
    /// The cell value is read with as double?, so a value that is not a boxed double is sent as a
    /// null price.
    /// </summary>
    private async Task SetMaterialMarketPrice(RowCellValue rowCellValue)
    {
        if (rowCellValue.CurrentRow is RecipeMultiblendMaterialMarketOverviewRow materialRow)
        {
            var newPriceValue = rowCellValue.CellValue as double?;
            var functionArg = new RecipeMultiblendSetGlobalMaterialMarketPriceValueArg(
                materialRow.MaterialTypedId, false, FormulaSiteIdForFilter, DimensionIdForFilter, newPriceValue);
            await _controller.OnGlobalMaterialMarketPriceValueEdited(functionArg);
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
    /// Sends the typed ids of all selected rows with the chosen site, dimension and target
    /// availability to the shared function for market overlays. Only when it succeeds and reports
    /// affected overlays are the controller notified and the rows updated locally.
    /// </summary>
    private async Task SetMaterialAvailabilityForThisProject(BestmixMaterialAvailability targetAvailability)
    {
        var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetMaterialAvailabilityOverlay,
            new RecipeMultiblendSetMaterialAvailabilityOverlayArg(
                MaterialsContext.SelectedItems
                    .Select(x => x.MaterialTypedId)
                    .ToList(),
                FormulaSiteIdForFilter,
                DimensionIdForFilter,
                targetAvailability.Name,
                MultiblendAvailabilities.Market.Name));

        var affectedOverlays = result.Result.Json
            .FromJson<RecipeMultiblendMaterialAvailabilityOverlayResult>();

        if (result.Success && affectedOverlays.AffectedOverlays.IsNotNullOrEmpty())
        {
            _controller.OnMaterialAvailabilityOverlayValueEdited();
            UpdateMaterialRowsAvailabilities(affectedOverlays);
        }
    }

    /// <summary>
    /// Same flow as SetMaterialAvailabilityForThisProject, but it removes the overlays for the
    /// selected materials instead of setting a target value.
    /// </summary>
    private async Task ResetMaterialsAvailablityForThisProject()
    {
        var result = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendResetMaterialAvailabilityOverlay,
            new RecipeMultiblendResetMaterialAvailabilityOverlayArg(
                MaterialsContext.SelectedItems
                    .Select(x => x.MaterialTypedId)
                    .ToList(),
                FormulaSiteIdForFilter,
                DimensionIdForFilter,
                MultiblendAvailabilities.Market.Name));

        var affectedOverlays = result.Result.Json
            .FromJson<RecipeMultiblendMaterialAvailabilityOverlayResult>();

        if (result.Success && affectedOverlays.AffectedOverlays.IsNotNullOrEmpty())
        {
            _controller.OnMaterialAvailabilityOverlayValueEdited();
            UpdateMaterialRowsAvailabilities(affectedOverlays);
        }
    }

    /// <summary>
    /// Keys the result by site and typed id, then updates each matching row with the returned
    /// availability name and fourth value, keeping its MaterialAvailabilityEnabled flag. Single
    /// throws if the result lists the same pair twice.
    /// </summary>
    private void UpdateMaterialRowsAvailabilities(RecipeMultiblendMaterialAvailabilityOverlayResult result)
    {
        var dictionary = result.AffectedOverlays
            .GroupBy(x => new ValueTuple<int, NorrorelTypedId>(x.Item1, x.Item2))
            .ToDictionary(x => x.Key, x => x.Single());

        foreach (var material in Materials)
        {
            //dictionary has unique siteId+materialTypedId, no need for Find (that checks two and could match multiple rows)
            if (dictionary.TryGetValue(new ValueTuple<int, NorrorelTypedId>(material.SiteId, material.MaterialTypedId), out var result1))
            {
                material.SetAvailability(
                    material.MaterialAvailabilityEnabled,
                    BestmixMaterialAvailability.GetByName(result1.Item3),
                    result1.Item4);
            }
        }
    }

    #endregion MaterialsContext Events

    #region MaterialsButtons

    /// <summary>
    /// Stores the dropdown context in a property before wrapping it in the filter button, because
    /// OnMaterialViewFilterEdited later reaches it through that property. FilterEdited is called
    /// here once, as it is after each view edit.
    /// </summary>
    private void CreateAndSetMaterialsButtons()
    {
        var buttons = new NorrorelMenuItemCollection();

        MaterialsMarketFilterDropdownContext = CreateConstraintsFilterContext();
        var materialsDropDownButton = new NorrorelMenuFilterButton(MaterialsMarketFilterDropdownContext, image: null, isEnabled: true);
        materialsDropDownButton.Filtercontext.FilterEdited();

        buttons.Add(materialsDropDownButton);

        MaterialsButtons = buttons;
    }

    #endregion MaterialsButtons

    #region MaterialFilter

    /// <summary>
    /// Offers every view except swing as exclusive options, preselects the current view and marks
    /// All as the default. It also records the current name under the view token in
    /// SelectedFilterValues. FilterViewName must already be set, which OnInitialized ensures.
    /// </summary>
    private NorrorelFilterDropdownContext CreateConstraintsFilterContext()
    {
        var materialsMarketFilterDropdownContext = new NorrorelFilterDropdownContext();

        materialsMarketFilterDropdownContext.AddEnumFilterCheckFieldsOr(
            BestmixMultiblendViewMaterials.GetAllExceptSwing(),
            BestmixMultiblendViewMaterials.GetByName(FilterViewName),
            BestmixToken.UiLabel_MaterialView,
            OnMaterialViewFilterEdited);

        materialsMarketFilterDropdownContext.DefaultFilterValues.Add(BestmixMultiblendViewMaterials.All);

        FilterViewNameToken = BestmixToken.UiLabel_MaterialView;
        materialsMarketFilterDropdownContext.SelectedFilterValues.Add(FilterViewNameToken, []);
        materialsMarketFilterDropdownContext.SelectedFilterValues[FilterViewNameToken].Add(FilterViewName!);

        return materialsMarketFilterDropdownContext;
    }

    /// <summary>
    /// Stores and persists the new view, resets the selected values to that single name, and
    /// notifies the first filter button. Only the grid filter is rebuilt here; selection and prices
    /// are recomputed on the next ApplySiteFilter.
    /// </summary>
    private Task OnMaterialViewFilterEdited(FilterArgs arg)
    {
        FilterViewName = arg.FilterFieldName;
        UserSettingsService.Data.SetValueForKey(_materialsViewFilterSettingKey.Name, FilterViewName, false);

        MaterialsMarketFilterDropdownContext.SelectedFilterValues[FilterViewNameToken!].Clear();
        MaterialsMarketFilterDropdownContext.SelectedFilterValues[FilterViewNameToken!].Add(FilterViewName!);
        MaterialsButtons!
            .OfType<NorrorelMenuFilterButton>()
            .First()
            .Filtercontext
            .FilterEdited();
        ApplyMaterialFilter();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds the view part of the filter: WithConsumption matches either consumption flag,
    /// Rejected requires both rejected flags, WithConstraints requires HasConstraint, and All adds
    /// no field. It is AND-combined with MaterialSiteFilter, which must already exist. For example,
    /// WithConsumption at site 3 keeps rows of site 3 with either consumption flag set.
    /// </summary>
    private void ApplyMaterialFilter()
    {
        var orFilter = new NorrorelFilter<RecipeMultiblendMaterialMarketOverviewRow>();
        if (FilterViewName == BestmixMultiblendViewMaterials.WithConsumption.Name)
        {
            orFilter.AddFilterField(NorrorelBooleanOperator.and, x => x.WithConsumption, NorrorelFilterOperator.equals, true);
            orFilter.AddFilterField(NorrorelBooleanOperator.or, x => x.WithProductConsumption, NorrorelFilterOperator.equals, true);
        }
        else if (FilterViewName == BestmixMultiblendViewMaterials.Rejected.Name)
        {
            orFilter.AddFilterField(NorrorelBooleanOperator.and, x => x.Rejected, NorrorelFilterOperator.equals, true);
            orFilter.AddFilterField(NorrorelBooleanOperator.and, x => x.RejectedProduct, NorrorelFilterOperator.equals, true);
        }
        else if (FilterViewName == BestmixMultiblendViewMaterials.WithConstraints.Name)
        {
            orFilter.AddFilterField(NorrorelBooleanOperator.and, x => x.HasConstraint, NorrorelFilterOperator.equals, true);
        }

        MaterialFilter = new NorrorelFilter<RecipeMultiblendMaterialMarketOverviewRow>(NorrorelBooleanOperator.and, [
            MaterialSiteFilter!,
            orFilter
        ]);
    }

    #endregion MaterialFilter

    #region Clear

    public void ClearSensitivity()
    {
        ClearAllSensitivity();
    }

    private static void ClearSensitivity(RecipeMultiblendMaterialMarketOverviewRow row)
    {
        //noop
    }

    /// <summary>
    /// Visits each row with the per-row clear. Nothing happens when Materials is null.
    /// </summary>
    public void ClearAllSensitivity()
    {
        Materials?.ForEach(ClearSensitivity);
    }

    /// <summary>
    /// Blanks the previous-solution consumption and purchased values on each row. Nothing happens
    /// when Materials is null.
    /// </summary>
    public void ClearPreviousSolution()
    {
        Materials?.ForEach(x =>
        {
            x.VisualPreviousSolutionConsumption = null;
            x.VisualPreviousSolutionPurchased = null;
        });
    }

    /// <summary>
    /// Ignored before initialization. Copies minimum and maximum from constraints onto ingredient
    /// rows with the same DomainKey, while other rows keep their values. ToDictionary throws if two
    /// constraints share a DomainKey.
    /// </summary>
    public void LoadConstraints(FormulaProjectMaterialMarketConstraintCollection formulaProjectMaterialConstraints)
    {
        if (!IsInitialized)
        {
            return;
        }

        var constraints = formulaProjectMaterialConstraints
            .ToDictionary(x => x.DomainKey);
        foreach (var material in Materials
            .Where(x => x.IsIngredient))
        {
            if (constraints.TryGetValue(material.DomainKey, out var constraint))
            {
                material.VisualMinimum = constraint.VisualMinimum;
                material.VisualMaximum = constraint.VisualMaximum;
            }
        }
    }

    #endregion Clear
}
