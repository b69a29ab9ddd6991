/*
 * Drives the stock tab of a stocklist editor: a grid with one row per ingredient and one read-only
 * stock column per selected site, each site in its own band. Initialization builds the folder
 * navigation, the customer, folder and stock-view filters and the view dropdown. Rows come from a
 * shared function called through the helper, and are rebuilt only when the selected sites differ
 * from those recorded in ChangeManagement.ShownSiteIds. The grid reads rows and the combined
 * filter through lambdas, so it always sees their current values. Cell edits and bulk replacements
 * go through shared functions, and the changed rows then raise a change notification.
 */
using Norrorel.Framework.Extensions;
using System.Collections;
using Bestmix.Domain.Dtos.Stocklists;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Stocklists;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Enums.Dialog;
namespace Bestmix.Frontend.ViewModels.Main.Stocklists;

public class StocklistStockControlViewModel : EditViewModelPartBase<Bestmix.Domain.DomainObjects.Stocklist>, IStocklistStockControlViewModel
{
    private readonly IList<ListIngredient> _allIngredients;
    private readonly StocklistViewModelHelper _viewModelHelper;
    private readonly NorrorelUserSettingKey _stockIngredientGridUserSettingsKey;
    private readonly NorrorelUserSettingKey _stockGridContextUserSettingsKey;
    private readonly NorrorelUserSettingKey _stockIngredientFilterUserSettingsKey;
    /// <summary>
    /// Set in LoadStockFilterValueFromUserSettings during InitializeStock, so it is null until
    /// OnInitialized has run; OnStockFilterEdited reads it to save the chosen view.
    /// </summary>
    private NorrorelUserSettingKey _stockViewKey;

    public StocklistStockControlViewModel(IList<ListIngredient> allIngredients, bool isStockTabVisible, StocklistViewModelHelper viewModelHelper, NorrorelUserSettingKey stockIngredientGridUserSettingsKey,
        NorrorelUserSettingKey stockGridContextUserSettingsKey, NorrorelUserSettingKey stockIngredientFilterUserSettingsKey)
    {
        _allIngredients = allIngredients;
        _viewModelHelper = viewModelHelper;
        _stockIngredientGridUserSettingsKey = stockIngredientGridUserSettingsKey;
        _stockGridContextUserSettingsKey = stockGridContextUserSettingsKey;
        _stockIngredientFilterUserSettingsKey = stockIngredientFilterUserSettingsKey;
        // Visibility starts from the constructor argument; the setter is public, so the owner can
        // change it later.
        IsVisible = isStockTabVisible;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Stock;

    public IControlUserSetting IngredientsGridUserSettings
    {
        get;
        private set
        {
            // Each setter here skips the assignment and notification when the new value equals the
            // current one, so assigning the same value again raises no event.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(IngredientsGridUserSettings));
        }
    }

    public FolderNavigationViewModel<ListIngredient> IngredientFolders
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(IngredientFolders));
        }
    }

    public NorrorelGridContext<StocklistSiteValuesRow> IngredientStockGridContext
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(IngredientStockGridContext));
        }
    }
        
    public string StockFilterValueName
    {
        get;
        private set
        {
            // Uses an ordinal comparison, so view names that differ only in case count as
            // different and raise a notification.
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(StockFilterValueName));
        }
    }
        
    public NorrorelEnum StockFilterValueToken
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(StockFilterValueToken));
        }
    }
        
    public NorrorelFilterDropdownContext StocklistFilterDropdownContext 
    { 
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(StocklistFilterDropdownContext));
        }
    }

    public NorrorelFilter<StocklistSiteValuesRow> IngredientStockWorkingDataSetFilter 
    { 
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;

            // IngredientStockFilter is computed from this property, so its change is announced
            // too, and bindings on the combined filter refresh.
            OnPropertyChanged(nameof(IngredientStockFilter));
            OnPropertyChanged(nameof(IngredientStockWorkingDataSetFilter));
        }
    }

    public NorrorelFilter<StocklistSiteValuesRow> IngredientStockFolderFilter 
    { 
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;

            OnPropertyChanged(nameof(IngredientStockFilter));
            OnPropertyChanged(nameof(IngredientStockFolderFilter));
        }
    }

    public NorrorelFilter<StocklistSiteValuesRow> IngredientStockValueFilter 
    { 
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;

            OnPropertyChanged(nameof(IngredientStockFilter));
            OnPropertyChanged(nameof(IngredientStockValueFilter));
        }
    }

    /// <summary>
    /// Calls the helper on every read, so each combined filter gets a fresh site filter.
    /// </summary>
    private NorrorelFilter<StocklistSiteValuesRow> IngredientSiteFilters => FilterHelper.GetIngredientSiteFilters<StocklistSiteValuesRow>();

    /// <summary>
    /// Builds a new AND of the folder, customer, stock-view and site filters on every read; the
    /// grid reads it through DynamicFixedFilter, so replacing any part takes effect on its next
    /// evaluation.
    /// </summary>
    public NorrorelFilter<StocklistSiteValuesRow> IngredientStockFilter => new(
        NorrorelBooleanOperator.And, [
            IngredientStockFolderFilter,
            IngredientStockWorkingDataSetFilter, 
            IngredientStockValueFilter,
            IngredientSiteFilters
        ]
    );

    public NorrorelMenuItemCollection FilterButtons 
    { 
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(FilterButtons));
        }
    }

    public StocklistSiteValuesRowCollection StocklistSiteValuesRows 
    { 
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(StocklistSiteValuesRows));
        }
    }

    public bool IsVisible 
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }
            
            field = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    /// <summary>
    /// Grid user settings are loaded before InitializeStock; rows are not built here but in
    /// OnActivated, once the selected sites are compared with the shown ones.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        IngredientsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_stockIngredientGridUserSettingsKey);

        await InitializeStock();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // On first activation ShownSiteIds has only what earlier code put in it, so a non-empty
        // selection differs and the rows are built. If the selection equals the sites already
        // shown, the existing rows are kept.
        if (DetermineIfSelectedSitesChanged())
        {
            await BuildRows();
        }

        // Runs even when rows were just built; with no selected sites it swaps in an empty row
        // collection.
        ApplyEmptyStateWhenThereAreNoSites();
    }

    /// <summary>
    /// Skipped until the view model has been initialized, because OnInitialized does the first
    /// setup; after that a refresh always rebuilds rows, whether or not the sites changed.
    /// </summary>
    protected override async Task OnAfterEntityRefresh()
    {
        if (IsInitialized)
        {
            await InitializeStock();
            await BuildRows();

            // Show no rows when no sites are selected.
            ApplyEmptyStateWhenThereAreNoSites();
        }
    }

    /// <summary>
    /// Order matters: the stock-view name must be loaded from user settings before
    /// ApplyStockFilterView and BuildFilterButtons, both of which read StockFilterValueName. The
    /// method runs synchronously and returns a completed task.
    /// </summary>
    private Task InitializeStock()
    {
        ApplyIngredientStockWorkingDataSetFilter();

        // The folder view model gets CurrentFolderChanged as its callback; that callback is what
        // sets IngredientStockFolderFilter.
        IngredientFolders = new FolderNavigationViewModel<ListIngredient>(_allIngredients, CurrentFolderChanged);

        LoadStockFilterValueFromUserSettings();
        ApplyStockFilterView();
        
        FilterButtons = BuildFilterButtons();

        return Task.CompletedTask;
    }

    private async Task BuildRows()
    {
        // The shared function gets the helper's shared state and returns the rows as JSON in its
        // result, deserialized here into the row collection.
        var viewModelHelperMessage = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.StocklistBuildStockvalueSiteRows);
        StocklistSiteValuesRows = viewModelHelperMessage.Result.Json.FromJson<StocklistSiteValuesRowCollection>();

        // ShownSiteIds is cleared and refilled with the current selection so that
        // DetermineIfSelectedSitesChanged compares later selections against the sites these rows
        // were built for.
        _viewModelHelper.ChangeManagement.ShownSiteIds.Clear();

        _viewModelHelper.ChangeManagement.ShownSiteIds.AddRange(_viewModelHelper.ChangeManagement.SelectedSiteIds);

        // The grid context is recreated because its bands and stock columns depend on the selected
        // sites.
        IngredientStockGridContext = CreateIngredientStockGridContext();
    }

    private void ApplyEmptyStateWhenThereAreNoSites()
    {
        if (_viewModelHelper.ChangeManagement.SelectedSiteIds.Count == 0)
        {
            // An existing grid context is reused; one is created only when none exists yet, so the
            // grid can still show its empty state.
            IngredientStockGridContext ??= CreateIngredientStockGridContext();
            StocklistSiteValuesRows = new StocklistSiteValuesRowCollection();
        }
    }

    /// <summary>
    /// Example: selected {1,3} and shown {1,2} have equal counts, but Except yields 3, so the
    /// result is true. Selected {2,1} and shown {1,2} give false. Selected {1} and shown {1,2} need
    /// the count check, because Except alone is empty there.
    /// </summary>
    private bool DetermineIfSelectedSitesChanged()
    {
        var changeManagement = _viewModelHelper.ChangeManagement;

        return changeManagement.SelectedSiteIds.Count != changeManagement.ShownSiteIds.Count
               || changeManagement.SelectedSiteIds.Except(changeManagement.ShownSiteIds).Any();
    }

    private NorrorelGridContext<StocklistSiteValuesRow> CreateIngredientStockGridContext()
    {   
        var gridContext = new NorrorelGridContext<StocklistSiteValuesRow>();

        // The UseStatuses setting of these application settings decides whether the hidden status
        // column is added.
        var appSettings = new ApplicationSettings(Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase.ApplicationServices.ClientContext);
            
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder);
        if (appSettings.UseStatuses)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.StatusDescription).WithIsVisible(false);
        }

        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);
        
        gridContext.GridBands = new();

        //Add empty band
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        // Only the descriptive fields exist at this point, so only they go into the unlabelled,
        // fixed first band; the site columns added below get their own bands.
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);
        
        // Sites are taken in the order given by GetOrderedSelectedSiteIds, and that order becomes
        // the band order. siteId is a new variable on each pass, so each column's value, set and
        // replace delegates stay bound to their own site.
        foreach (var siteId in _viewModelHelper.ChangeManagement.GetOrderedSelectedSiteIds())
        {
            // The band header is the site's display token from the list object cache.
            var siteBand = new NorrorelGridBand(ApiClient.ListObjectCache.Get<ListSite>(siteId).DisplayToken) { AllowMoving = false };
            gridContext.GridBands.Add(siteBand);
                
            gridContext.AddFieldNumeric(BestmixToken.Field_Stock, x => x.VisualStockValuesBySiteId[siteId], isEditable: false, numberOfDecimals: 2,
                cv => SetIngredientStockValue(cv, siteId), null)
                .WithIsSortable(false)
                .WithAllowMoving(false)
                .WithBand(siteBand).OnColumnReplaceValues = (rows) => ReplaceIngredientStockValues(rows, siteId);
        }

        // DynamicItems and DynamicFixedFilter are delegates, so the grid picks up a replaced row
        // collection or a changed filter without a new context.
        gridContext.DynamicItems = () => StocklistSiteValuesRows;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_stockGridContextUserSettingsKey);
        gridContext.ShowAutoFilterRow = true;
        gridContext.DynamicFixedFilter = () => IngredientStockFilter;
        // DetermineCurrentEmptyStateCallback chooses which empty state the grid shows.
        gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

        return gridContext;
    }
        
    /// <summary>
    /// The value sent is the one already in the row's dictionary for that site. It is passed with
    /// the site and ingredient IDs to the shared function, and the row is then notified so the cell
    /// redraws. Cells whose row is not a StocklistSiteValuesRow are ignored.
    /// </summary>
    private async Task SetIngredientStockValue(RowCellValue arg, int siteId)
    {
        if (arg.CurrentRow is StocklistSiteValuesRow stockRow)
        {
            var newStockValue = stockRow.VisualStockValuesBySiteId[siteId];
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.StocklistSetStocklistSiteValue, 
                new StocklistSetStocklistSiteValueArg(siteId, stockRow.IngredientId, newStockValue));
            
            stockRow.NotifyOfPropertyChange(nameof(StocklistSiteValuesRow.VisualStockValuesBySiteId));
        }
    }

    private async Task ReplaceIngredientStockValues(IList? rows, int siteId) 
    {
        // A null or empty selection opens no dialog.
        if (rows is {Count: > 0})
        {
            var replaceDialog = new ReplaceNumericalDialogViewModel(BestmixToken.Field_Stock, ReplaceInputType.ReplaceOldValue, async (inputFields) =>
            {
                // Cast is lazy, so the selected rows are enumerated twice: once here for the IDs
                // and again in the update loop, both over the same list.
                var stockRows = rows.Cast<StocklistSiteValuesRow>();
                List<int> ids = stockRows.Select(x => x.IngredientId).ToList();

                // The dialog's choice of replace option, new value and old value is sent with the
                // selected ingredient IDs and the column's site.
                var viewModelHelperMessage = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ReplaceIngredientStockValues,
                    new ReplaceIngredientStockValuesArg(
                    inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue, ids, siteId));

                // The result maps ingredient ID to its new, possibly null, stock value. The
                // indexer below throws if any selected ingredient is missing from it.
                var newStockValues = viewModelHelperMessage.Result.Json.FromJson<Dictionary<int, double?>>();

                // Update to StockValueRow of shown site
                foreach (var stockRow in stockRows)
                {
                    stockRow.VisualStockValuesBySiteId[siteId] = newStockValues[stockRow.IngredientId];
                    stockRow.NotifyOfPropertyChange(nameof(StocklistSiteValuesRow.VisualStockValuesBySiteId));
                }
            });

            await DialogProvider.ShowDialog(replaceDialog);
        }
    }
        
    /// <summary>
    /// Checks run in a fixed order: a held state is kept as is; no selected sites gives Empty; no
    /// read permission on ingredients gives Blocked. Otherwise active grid filters or any view
    /// other than All give NoResults, else Empty. The permission is looked up before the hold
    /// check.
    /// </summary>
    private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        var hasIngredientPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient, EntityPermission.Read);

        if (ctx.EmptyStatesManager.HoldCurrentState)
        {
            return;
        }
            
        if (_viewModelHelper.ChangeManagement.SelectedSiteIds.Count == 0)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);

            return;
        }

        if (!hasIngredientPermission)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);

            return;
        }

        if (gridFiltersActive || StockFilterValueName != BestmixEntityViewFilter.All.Name)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
        }
        else
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }
    }

    private void ApplyIngredientStockWorkingDataSetFilter()
    {
        var workingDataSet = new WorkingDataSet(ClientContext);

        // When CustomerId is -2 the filter has no conditions. Otherwise, with customer 7 for
        // example, rows pass only when IngredientCustomerId is -1 or 7.
        if (workingDataSet.CustomerId == -2)
        {
            IngredientStockWorkingDataSetFilter = new NorrorelFilter<StocklistSiteValuesRow>();
        }
        else
        {
            var ingredientCustomerIds = new List<int> {-1, workingDataSet.CustomerId};
            IngredientStockWorkingDataSetFilter = new NorrorelFilter<StocklistSiteValuesRow>(x => x.IngredientCustomerId, ingredientCustomerIds);
        }
    }

    /// <summary>
    /// The translate token passed to the callback is not used; only the folder and the full folder
    /// ID list matter.
    /// </summary>
    private void CurrentFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
    {
        ApplyIngredientStockFolderFilter(folder, allFolderIds);
    }

    private void ApplyIngredientStockFolderFilter(IFolder folder, IEnumerable<int> allFolderIds)
    {
        // With a real folder, only rows whose IngredientFolderId equals that folder's ID pass, so
        // rows in its subfolders do not. With no folder, or one whose HierarchicalId is -1, rows
        // in any folder from allFolderIds pass.
        IngredientStockFolderFilter = folder is not null && folder.HierarchicalId != -1
            ? new NorrorelFilter<StocklistSiteValuesRow>(x => x.IngredientFolderId, new[] { folder.Id })
            : new NorrorelFilter<StocklistSiteValuesRow>(x => x.IngredientFolderId, allFolderIds);
    }

    public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken = new())
    {
        await base.HandleAsync(key, cancellationToken);

        // Keys are compared by reference, and only a change to the customer key rebuilds the
        // customer filter. Its setter also announces IngredientStockFilter.
        if (ReferenceEquals(key, BestmixWorkingDatasetKey.CustomerId))
        {
            ApplyIngredientStockWorkingDataSetFilter();
        }
    }

    private void LoadStockFilterValueFromUserSettings()
    {
        // The key is looked up or created by the name of the configured filter key, and that key's
        // name is then used to read the stored value.
        _stockViewKey = NorrorelUserSettingKey.GetOrCreateKey(_stockIngredientFilterUserSettingsKey.Name);
        var filterValueName = UserSettingsService.Data.GetValueForKey(_stockViewKey.Name);

        // With no stored value, the All view is used.
        StockFilterValueName = filterValueName ?? BestmixEntityViewFilter.All.Name;
    }

    private void ApplyStockFilterView()
    {
        // A filter with no conditions is the default; only the WithValues view adds a condition,
        // HasValue equal to true. Every other view name leaves rows unfiltered by stock value.
        var withValuesFilter = new NorrorelFilter<StocklistSiteValuesRow>();
        if (StockFilterValueName == BestmixEntityViewFilter.WithValues.Name)
        {
            withValuesFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasValue, NorrorelFilterOperator.Equal, true);
        }

        IngredientStockValueFilter = withValuesFilter;
    }

    private NorrorelMenuItemCollection BuildFilterButtons()
    {
        var filterButtonMenuItem = new NorrorelMenuFilterButton(CreateDropdownContext(), null, true);
        // FilterEdited is called once right after the button is built, as OnStockFilterEdited also
        // does after each view change.
        filterButtonMenuItem.Filtercontext.FilterEdited();
        
        var filterMenu = new NorrorelMenuItemCollection();
        filterMenu.Add(filterButtonMenuItem);

        return filterMenu;
    }

    private NorrorelFilterDropdownContext CreateDropdownContext()
    {
        var filterContext = new NorrorelFilterDropdownContext();

        // Options are all BestmixEntityViewFilter values with the current view preselected.
        // OnStockFilterEdited receives each edit.
        filterContext.AddEnumFilterCheckFieldsOr(
            BestmixEntityViewFilter.GetAll(),
            BestmixEntityViewFilter.GetByName(StockFilterValueName),
            BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Ingredient), OnStockFilterEdited);

        filterContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);

        // The same token is stored in StockFilterValueToken so that OnStockFilterEdited can index
        // SelectedFilterValues with it.
        StockFilterValueToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Ingredient);
        filterContext.SelectedFilterValues.Add(StockFilterValueToken, new HashSet<string>());
        filterContext.SelectedFilterValues[StockFilterValueToken].Add(StockFilterValueName);

        // Stored as a side effect, because OnStockFilterEdited changes the selection through this
        // property.
        StocklistFilterDropdownContext = filterContext;

        return StocklistFilterDropdownContext;
    }

    private Task OnStockFilterEdited(FilterArgs arg)
    {
        // Picking the view that is already active does nothing. Otherwise the new name is saved to
        // user settings, replaces the dropdown's single selected value and rebuilds the
        // stock-value filter. This relies on InitializeStock having set _stockViewKey,
        // FilterButtons and StocklistFilterDropdownContext.
        if (StockFilterValueName != arg.FilterFieldName)
        {
            StockFilterValueName = arg.FilterFieldName;
            UserSettingsService.Data.SetValueForKey(_stockViewKey.Name, StockFilterValueName);

            StocklistFilterDropdownContext.SelectedFilterValues[StockFilterValueToken].Clear();
            StocklistFilterDropdownContext.SelectedFilterValues[StockFilterValueToken].Add(StockFilterValueName);

            // The filter button shows the dropdown built in BuildFilterButtons, so it is the first
            // NorrorelMenuFilterButton in FilterButtons.
            FilterButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
            ApplyStockFilterView();
        }

        return Task.CompletedTask;
    }
}
