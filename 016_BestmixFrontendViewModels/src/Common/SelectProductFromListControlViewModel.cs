/*
 * Lets the user pick products from a list, narrowed through a funnel button whose dropdown has a
 * version row, an optional communication-status row and a my-products row. OnInitialized builds
 * the button from the current choices. RefreshProducts then turns those choices into the inherited
 * _customFilter and merges it with the base filter. Each row's edit handler updates its field and
 * the dropdown's SelectedFilterValues, then refreshes again. The my-products choice is saved to
 * user settings and read back when the button is built, and preselected ids are checked at
 * initialization and again on the navigation once the view loads.
 */
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Common;

public class SelectProductFromListControlViewModel : SelectEntityFromListControlViewModel<ListProduct>
{
    private NorrorelMenuItemCollection _itemsButtons;
    /// <summary>
    /// Filled on the first version-filter edit by GetAllProducts and reused afterwards; it stays
    /// null until then, so later edits never reload from the service.
    /// </summary>
    private List<ListProduct> _allProducts;
    private string _filterProductsName = BestmixProductFilter.AllVersions.Name;
    /// <summary>
    /// Starts with both incomplete statuses chosen; RefreshProducts reads it only when the
    /// communication row is shown.
    /// </summary>
    private List<BestmixProductCommunicationStatus> _filterProductCommunications =
    [
        BestmixProductCommunicationStatus.NotSent,
        BestmixProductCommunicationStatus.PartiallySent
    ];
    private NorrorelFilterDropdownContext _productFilterDropdownContext;
    private NorrorelEnum _filterProductsNameToken;
    private NorrorelEnum _filterProductCommunicationsToken;
    private NorrorelEnum _userFilterProductsNameToken;
    private string _userFilterProductsName = BestmixUserProductFilter.AllProducts.Name;
    private bool _hideFunnelFilter;
    /// <summary>
    /// Ids to check on start; when null or empty both check passes are skipped.
    /// </summary>
    private readonly IEnumerable<int> _selectedProductIds;
    /// <summary>
    /// User-settings key under which the my-products choice is stored as JSON and read back when
    /// the funnel is built.
    /// </summary>
    private readonly string _userSettingsUserProductFilter = UserSettingKey.UserSettingsProduct_UserProductFilter.Name;
    private readonly bool _showCommunicationFilter;

    public NorrorelMenuItemCollection ItemsButtons
    {
        get => _itemsButtons;
        set
        {
            if (Equals(_itemsButtons, value)) return;
            _itemsButtons = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFilterDropdownContext ProductFilterDropdownContext
    {
        get => _productFilterDropdownContext;
        set
        {
            if (Equals(_productFilterDropdownContext, value)) return;
            _productFilterDropdownContext = value;
            OnPropertyChanged();
        }
    }

    public string UserFilterProductsName
    {
        get => _userFilterProductsName;
        set
        {
            if (_userFilterProductsName == value) return;
            _userFilterProductsName = value;
            OnPropertyChanged();
        }
    }

    public NorrorelEnum FilterProductsNameToken
    {
        get => _filterProductsNameToken;
        private set
        {
            if (Equals(_filterProductsNameToken, value)) return;
            _filterProductsNameToken = value;
            OnPropertyChanged();
        }
    }

    public NorrorelEnum FilterProductCommunicationsToken
    {
        get => _filterProductCommunicationsToken;
        private set
        {
            if (Equals(_filterProductCommunicationsToken, value)) return;
            _filterProductCommunicationsToken = value;
            OnPropertyChanged();
        }
    }

    public NorrorelEnum UserFilterProductsNameToken
    {
        get => _userFilterProductsNameToken;
        private set
        {
            if (Equals(_userFilterProductsNameToken, value)) return;
            _userFilterProductsNameToken = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Hides the filter button of the selection control.
    /// </summary>
    public bool HideFunnelFilter
    {
        // Read only by AddProductFilterButton during OnInitialized, so it must be set before then.
        // When true, no dropdown context or tokens are created, the stored my-products choice is
        // never loaded, and the list is filtered by the constructor values alone.
        get => _hideFunnelFilter;
        set
        {
            if (_hideFunnelFilter == value) return;
            _hideFunnelFilter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Shorthand for the full constructor with all versions, no communication row, no preselected
    /// ids and the all-products choice.
    /// </summary>
    public SelectProductFromListControlViewModel(
        bool multiSelectMode,
        INorrorelFilter? filter = null,
        IEnumerable<ISelection>? selections = null,
        IEnumerable<IQueryDefinition>? queryDefinitions = null,
        Func<int, Task<IEnumerable<int>>>? queryExecutor = null,
        Expression<Func<List<object>>>? dynamicFilterValues = null,
        SelectFromListContext<ListProduct>? selectContext = null)
        : this(multiSelectMode, filter, selections, queryDefinitions, queryExecutor, dynamicFilterValues, selectContext, null, false, null, null)
    {
    }

    /// <param name="showCommunicationFilter">
    /// When <c>true</c>, a second filter row is shown with a Communication Status selector
    /// (defaulting to NotSent and PartiallySent) so users can quickly spot products whose
    /// communication is incomplete. The version filter row is then labelled with the
    /// versions token. Defaults to <c>false</c>.
    /// </param>
    /// <param name="selectedProductIds">
    /// Optional list of product ids whose checkboxes should be checked when the view loads.
    /// </param>
    public SelectProductFromListControlViewModel(
        bool multiSelectMode,
        INorrorelFilter? filter = null,
        IEnumerable<ISelection>? selections = null,
        IEnumerable<IQueryDefinition>? queryDefinitions = null,
        Func<int, Task<IEnumerable<int>>>? queryExecutor = null,
        Expression<Func<List<object>>>? dynamicFilterValues = null,
        SelectFromListContext<ListProduct>? selectContext = null,
        string? filterProductsName = null,
        bool showCommunicationFilter = false,
        IEnumerable<int>? selectedProductIds = null,
        string? userFilterProductsName = null)
        : base(multiSelectMode, filter, selections, queryDefinitions, queryExecutor, dynamicFilterValues, selectContext)
    {
        // A null or empty name keeps the all-versions default.
        if (filterProductsName.IsNotNullOrEmpty())
        {
            _filterProductsName = filterProductsName;
        }

        _showCommunicationFilter = showCommunicationFilter;
        _selectedProductIds = selectedProductIds;
        // Only null falls back to the current value (all products); unlike the version name, an
        // empty string is taken as given. A stored user setting can still replace it when the
        // funnel is built.
        UserFilterProductsName = userFilterProductsName ?? UserFilterProductsName;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Must run before RefreshProducts, because building the funnel may replace
        // UserFilterProductsName with the stored setting that the refresh filters by.
        BuildItemsButtons();

        // The list is filtered at start by the version, communication and my-products choices the
        // funnel shows, so it matches them before the user edits the filter.
        RefreshProducts();

        if (_selectedProductIds?.Any() == true)
        {
            await ApplyCheckedStateForSelection(_selectedProductIds.ToList());
        }
    }

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();

        // Re-apply the check states once the navigation exists.
        if (FolderNavigation is not null && _selectedProductIds?.Any() == true)
        {
            await FolderNavigation?.UpdateNavigationCheckStates(_selectedProductIds.ToList()!, true);
        }
    }

    private void BuildItemsButtons()
    {
        NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();
        AddProductFilterButton(buttons);
        ItemsButtons = buttons;
    }

    private void AddProductFilterButton(NorrorelMenuItemCollection buttons)
    {
        // When hidden, no button is added and ItemsButtons stays empty; the edit handlers below
        // reach the button through First() and are only reachable from it.
        if (HideFunnelFilter) return;

        NorrorelMenuFilterButton productFilterButton = CreateProductFilterButton();
        productFilterButton.Filtercontext.FilterEdited();
        buttons.Add(productFilterButton);
    }

    private NorrorelMenuFilterButton CreateProductFilterButton()
    {
        // The stored setting takes precedence over the constructor value; a missing or null stored
        // value keeps the current one.
        UserFilterProductsName =
            UserSettingsService.Data.GetValueForKey(_userSettingsUserProductFilter).FromJson<string>() ??
            UserFilterProductsName;

        NorrorelFilterDropdownContext productFilterButtonContext = new NorrorelFilterDropdownContext();
        // The label for the version row is chosen by _showCommunicationFilter and must equal
        // FilterProductsNameToken set below, since that token is the key the handler uses in
        // SelectedFilterValues.
        productFilterButtonContext.AddEnumFilterCheckFieldsOr(
            BestmixProductFilter.GetAll(), BestmixProductFilter.GetByName(_filterProductsName),
            _showCommunicationFilter ? BestmixToken.Field_Versions : BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Product),
            OnProductFilterEdited
        );

        // Communication filter row — surfaced when the caller opts in. Users can
        // pick a single status (NotSent or PartiallySent) or both to catch every unfinished product.
        if (_showCommunicationFilter)
        {
            // This row's handler receives every checked status as a list, while the version and
            // my-products handlers receive a single FilterArgs.
            productFilterButtonContext.AddEnumFilterCheckFieldsAnd(
                BestmixProductCommunicationStatus.GetNonSent(), _filterProductCommunications.ToHashSet(),
                BestmixToken.Navigation_CommunicationStatus,
                OnProductCommunicationFilterEdited
            );
            productFilterButtonContext.DefaultFilterValues.AddRange(BestmixProductCommunicationStatus.GetNonSent());

            FilterProductCommunicationsToken = BestmixToken.Navigation_CommunicationStatus;
            // The row's selection set is seeded from _filterProductCommunications, so the dropdown
            // opens with the same statuses RefreshProducts filters by.
            productFilterButtonContext.SelectedFilterValues.Add(FilterProductCommunicationsToken, new HashSet<string>());
            productFilterButtonContext.SelectedFilterValues[FilterProductCommunicationsToken]
                .AddRange(_filterProductCommunications.Select(x => x.Name));
        }

        productFilterButtonContext.AddEnumFilterCheckFieldsOr(
            BestmixUserProductFilter.GetAll(), BestmixUserProductFilter.GetByName(UserFilterProductsName),
            BestmixToken.Field_MyProducts,
            OnMyProductsFilterEdited
        );
        
        // All versions and all products are added as defaults, alongside the non-sent statuses
        // added above when the communication row is shown.
        productFilterButtonContext.DefaultFilterValues.Add(BestmixProductFilter.AllVersions);
        productFilterButtonContext.DefaultFilterValues.Add(BestmixUserProductFilter.AllProducts);

        FilterProductsNameToken = _showCommunicationFilter ? BestmixToken.Field_Versions : BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Product);
        UserFilterProductsNameToken = BestmixToken.Field_MyProducts;
        // One selection set per row, keyed by the row's token and seeded with its current choice,
        // e.g. AllVersions and AllProducts on a first open with no stored setting.
        productFilterButtonContext.SelectedFilterValues.Add(FilterProductsNameToken, new HashSet<string>());
        productFilterButtonContext.SelectedFilterValues.Add(UserFilterProductsNameToken, new HashSet<string>());
        productFilterButtonContext.SelectedFilterValues[FilterProductsNameToken].Add(_filterProductsName);
        productFilterButtonContext.SelectedFilterValues[UserFilterProductsNameToken].Add(UserFilterProductsName);
        ProductFilterDropdownContext = productFilterButtonContext;

        return new NorrorelMenuFilterButton(ProductFilterDropdownContext);
    }

    private async Task OnProductFilterEdited(FilterArgs arg)
    {
        // Choosing the version that is already active returns at once, with no reload or refresh.
        if (_filterProductsName == arg.FilterFieldName) return;
        _filterProductsName = arg.FilterFieldName;
        ProductFilterDropdownContext.SelectedFilterValues[FilterProductsNameToken].Clear();
        ProductFilterDropdownContext.SelectedFilterValues[FilterProductsNameToken].Add(_filterProductsName);
        // The first filter button is the one built in BuildItemsButtons; FilterEdited is called on
        // its context after the selection set is rewritten, as AddProductFilterButton does.
        ItemsButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        // GetAllProducts loads the list on first use, refreshes the filter and repopulates. The
        // RefreshProducts call after it rebuilds the same filter from the same fields.
        await GetAllProducts();
        RefreshProducts();
    }

    private async Task OnProductCommunicationFilterEdited(IList<FilterArgs> arg)
    {
        // Unchecking every status gives an empty list, which RefreshProducts still turns into a
        // status group made of two All comparisons rather than dropping it.
        _filterProductCommunications = arg.Any()
            ? arg.Select(f => BestmixProductCommunicationStatus.GetByName(f.FilterFieldName)).ToList()
            : [];
        ProductFilterDropdownContext.SelectedFilterValues[FilterProductCommunicationsToken].Clear();
        ProductFilterDropdownContext.SelectedFilterValues[FilterProductCommunicationsToken]
            .AddRange(_filterProductCommunications.Select(x => x.Name));
        ItemsButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        
        RefreshProducts();
        await Task.CompletedTask;
    }

    private Task OnMyProductsFilterEdited(FilterArgs arg)
    {
        // Only a real change is saved and refreshes the list; picking the current choice again
        // does nothing.
        if (UserFilterProductsName != arg.FilterFieldName)
        {
            // Saved before the field changes, so the next CreateProductFilterButton reads this
            // choice back.
            UserSettingsService.Data.SetValueForKey(_userSettingsUserProductFilter, ((object)arg.FilterFieldName).ToJson());
            UserFilterProductsName = arg.FilterFieldName;
            ProductFilterDropdownContext.SelectedFilterValues[UserFilterProductsNameToken].Clear();
            ProductFilterDropdownContext.SelectedFilterValues[UserFilterProductsNameToken].Add(UserFilterProductsName);
            ItemsButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            
            RefreshProducts();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Rebuilds the inherited _customFilter on every call from the three choices, ANDing the rows,
    /// and passes it to MergeWithBaseFilter. With all versions, no communication row and all
    /// products, it passes null.
    /// </summary>
    private void RefreshProducts()
    {
        // Build the version-filter (top-level "All" / "Latest") if the user has narrowed by version.
        if (_filterProductsName == BestmixProductFilter.AllVersions.Name)
        {
            // Both branches replace the previous filter, so conditions from an earlier call never
            // pile up; the rows below add to it through ??=.
            _customFilter = null;
        }
        else
        {
            _customFilter = new NorrorelFilter<ListProduct>();
            // Any version choice other than all versions keeps only rows whose ActiveVersion is
            // true.
            _customFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.ActiveVersion, NorrorelFilterOperator.Equal, true, NorrorelFilterFieldParenthesisMode.OpenedAndClosed);
        }

        // Communication-status filter (second funnel row). OR the selected statuses together so
        // "NotSent + PartiallySent" shows everything that still needs work.
        if (_showCommunicationFilter)
        {
            _customFilter ??= new NorrorelFilter<ListProduct>();

            bool hasNotSent = _filterProductCommunications.Contains(BestmixProductCommunicationStatus.NotSent);
            bool hasPartiallySent = _filterProductCommunications.Contains(BestmixProductCommunicationStatus.PartiallySent);

            // An unchosen status is replaced by All, so the group keeps its shape. With only
            // NotSent it reads (status = NotSent OR status = All); with both it reads (NotSent OR
            // PartiallySent); with none it reads (All OR All).
            _customFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.CommunicationStatusName, NorrorelFilterOperator.Equal, hasNotSent ? BestmixProductCommunicationStatus.NotSent.Name : BestmixProductCommunicationStatus.All.Name, NorrorelFilterFieldParenthesisMode.Opened);
            _customFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.CommunicationStatusName, NorrorelFilterOperator.Equal, hasPartiallySent ? BestmixProductCommunicationStatus.PartiallySent.Name : BestmixProductCommunicationStatus.All.Name, NorrorelFilterFieldParenthesisMode.Closed);
        }

        // Only the UserProducts choice adds a condition, matching CreatedBy to the session's
        // username; any other value leaves creator unfiltered.
        if (UserFilterProductsName == BestmixUserProductFilter.UserProducts.Name)
        {
            _customFilter ??= new NorrorelFilter<ListProduct>();
            _customFilter?.AddFilterField(NorrorelBooleanOperator.And, x => x.CreatedBy, NorrorelFilterOperator.Equal, ClientContext.Session.Username!, NorrorelFilterFieldParenthesisMode.OpenedAndClosed);
        }

        MergeWithBaseFilter(_customFilter, false);
    }

    private async Task GetAllProducts()
    {
        // The service is called only while the cache is null, and its JSON result is deserialized
        // into ListProduct items.
        _allProducts ??= (await ExecuteFunction(ApiFunction.GetAllListProducts, new Product())).Result.Json.FromJson<List<ListProduct>>();

        RefreshProducts();
        // Populate receives the full cached list, not a filtered copy, after the filter has been
        // merged.
        Populate(_allProducts);
    }
}
