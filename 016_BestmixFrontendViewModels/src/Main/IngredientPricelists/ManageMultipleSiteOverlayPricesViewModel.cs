/*
 * Edits one ingredient pricelist's overlay prices for several sites side by side, using a
 * site-selection tab and a price-grid tab. OnInitialized reads the saved site ids and layouts,
 * then builds the button bar, the site picker, the currency lookup and the price-view filter
 * button. OnViewLoaded opens the grid tab when saved site ids exist. Activating that tab reloads
 * rows through the overlay helper only after the site selection has changed, then rebuilds the
 * grid with one band per selected site. Rows, SelectedSiteIds and the _siteSelectionChanged flag
 * are shared by all these paths, and saving both writes the rows and stores the site selection.
 */
using System.Collections;
using System.Runtime.CompilerServices;

using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Helpers;

using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientPricelistOverlayPrices;

using Caliburn.Micro;

using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.IngredientPricelists;

public class ManageMultipleSiteOverlayPricesViewModel : ViewModelBase, ICanSaveAndClose, IHasButtonBarAutomationID, IHasWindowUserSetting
{
    /// <summary>
    /// Number of decimals given to every numeric price and fixed-cost column built in
    /// SetDataGridContext.
    /// </summary>
    private readonly int _priceValuesDecimals;
    /// <summary>
    /// Site ids read from user settings in OnInitialized, or an empty list when none are stored.
    /// OnViewLoaded and CreateSiteSelectionViewModel read this field, so OnInitialized has to run
    /// before them.
    /// </summary>
    private List<int>? _siteSelectionUserSettings;
    /// <summary>
    /// Loads, recalculates, decorates and saves overlay values, and reapplies inheritance between
    /// sites; this view model passes it rows, site ids and the pricelist.
    /// </summary>
    private readonly IngredientPricelistSiteOverlayPricesHelper _overlayPricesHelper;
    private WindowUserSetting? _windowUserSetting;
    private IControlUserSetting? _gridLayoutUserSetting;
    private NorrorelMenuItemCollection? _buttons;
    private string? _priceViewName;
    private NorrorelEnum? _priceViewToken;
    private NorrorelFilterDropdownContext? _ingredientPricesFilterDropdownContext;
    private ISelectEntityViewModel<ListSite>? _entitySelectionViewModel;
    private FolderNavigationViewModel<ListIngredient>? _ingredientFolderNavigation;
    private NorrorelFormContext2<ManageMultipleSiteOverlayPricesViewModel>? _visualCurrencyContext;
    private ListUnit? _visualCurrency;
    private NorrorelMenuItemCollection? _ingredientPricesButtons;
    private NorrorelFilter<SitePriceOverlayIngredientRow>? _ingredientPricesFolderFilter;
    private NorrorelFilter<SitePriceOverlayIngredientRow>? _ingredientPricesPriceViewFilter;
    private NorrorelGridContext<SitePriceOverlayIngredientRow>? _dataGridContext;
    private int _selectedTabIndex;
    public NorrorelTranslateToken SelectionTabToken => BestmixDomainType.Site.TranslateTokenPlural;
    public NorrorelImage SelectionTabImage => BestmixDomainType.Site.Image;
    public NorrorelTranslateToken DataTabToken => BestmixToken.Navigation_Prices;
    public NorrorelImage DataTabImage => BestmixImage.Price;
    /// <summary>
    /// Like the other bindable properties here, the setter returns early when the value is equal
    /// and raises a change notification otherwise.
    /// </summary>
    public WindowUserSetting? WindowUserSetting
    {
        get => _windowUserSetting;
        set
        {
            if (Equals(_windowUserSetting, value))
            {
                return;
            }

            _windowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }

    public IControlUserSetting? GridLayoutUserSetting
    {
        get => _gridLayoutUserSetting;
        set
        {
            if (Equals(_gridLayoutUserSetting, value))
            {
                return;
            }

            _gridLayoutUserSetting = value;
            OnPropertyChanged(nameof(GridLayoutUserSetting));
        }
    }

    public NorrorelMenuItemCollection? Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value))
            {
                return;
            }

            _buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }

    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

    public string? PriceViewName
    {
        get => _priceViewName;
        private set
        {
            // Uses an ordinal comparison, so names differing only in case count as different and
            // trigger a notification.
            if (string.Equals(_priceViewName, value, StringComparison.Ordinal))
            {
                return;
            }

            _priceViewName = value;
            OnPropertyChanged(nameof(PriceViewName));
        }
    }

    public NorrorelEnum? PriceViewToken
    {
        get => _priceViewToken;
        private set
        {
            if (Equals(_priceViewToken, value))
            {
                return;
            }

            _priceViewToken = value;
            OnPropertyChanged(nameof(PriceViewToken));
        }
    }

    public NorrorelFilterDropdownContext? IngredientPricesFilterDropdownContext
    {
        get => _ingredientPricesFilterDropdownContext;
        private set
        {
            if (Equals(_ingredientPricesFilterDropdownContext, value))
            {
                return;
            }

            _ingredientPricesFilterDropdownContext = value;
            OnPropertyChanged(nameof(IngredientPricesFilterDropdownContext));
        }
    }

    public ISelectEntityViewModel<ListSite>? EntitySelectionViewModel
    {
        get => _entitySelectionViewModel;
        set
        {
            if (Equals(_entitySelectionViewModel, value))
            {
                return;
            }

            _entitySelectionViewModel = value;
            OnPropertyChanged(nameof(EntitySelectionViewModel));
        }
    }

    /// <summary>
    /// Working set of chosen sites. It is passed to the site picker as its preselection, drives the
    /// grid bands and the row loading, gates the reset action, and is saved as a user setting.
    /// </summary>
    private HashSet<int> SelectedSiteIds { get; } = new HashSet<int>();

    private NorrorelUserSettingKey SiteSelectionUserSettingsKey => UserSettingKey.UserSettingsIngredientPricelist_OverlaySiteSelection;

    public FolderNavigationViewModel<ListIngredient>? IngredientFolderNavigation
    {
        get => _ingredientFolderNavigation;
        set
        {
            if (Equals(_ingredientFolderNavigation, value))
            {
                return;
            }

            _ingredientFolderNavigation = value;
            OnPropertyChanged(nameof(IngredientFolderNavigation));
        }
    }

    public NorrorelFormContext2<ManageMultipleSiteOverlayPricesViewModel>? VisualCurrencyContext
    {
        get => _visualCurrencyContext;
        set
        {
            if (Equals(_visualCurrencyContext, value))
            {
                return;
            }

            _visualCurrencyContext = value;
            OnPropertyChanged(nameof(VisualCurrencyContext));
        }
    }

    public ListUnit? VisualCurrency
    {
        get => _visualCurrency;
        set
        {
            if (Equals(_visualCurrency, value))
            {
                return;
            }

            _visualCurrency = value;
            OnPropertyChanged(nameof(VisualCurrency));
        }
    }

    /// <summary>
    /// Reads and writes the user-settings store directly rather than a field. The getter parses the
    /// stored JSON into an int, and the setter writes the id as decimal text, so 42 is stored as
    /// "42".
    /// </summary>
    public int VisualCurrencyUserSetting
    {
        get => UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_VisualCurrencyId.Name).FromJson<int>();
        set
        {
            if (VisualCurrencyUserSetting == value)
            {
                return;
            }

            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_VisualCurrencyId.Name, value.ToString());
            OnPropertyChanged(nameof(VisualCurrencyUserSetting));
        }
    }

    public NorrorelMenuItemCollection? IngredientPricesButtons
    {
        get => _ingredientPricesButtons;
        set
        {
            if (Equals(_ingredientPricesButtons, value))
            {
                return;
            }

            _ingredientPricesButtons = value;
            OnPropertyChanged(nameof(IngredientPricesButtons));
        }
    }

    /// <summary>
    /// PricesFilter is computed from this value, so a change also raises a notification for
    /// PricesFilter.
    /// </summary>
    private NorrorelFilter<SitePriceOverlayIngredientRow>? IngredientPricesFolderFilter
    {
        get => _ingredientPricesFolderFilter;
        set
        {
            if (Equals(_ingredientPricesFolderFilter, value))
            {
                return;
            }

            _ingredientPricesFolderFilter = value;
            OnPropertyChanged(nameof(PricesFilter));
            OnPropertyChanged(nameof(IngredientPricesFolderFilter));
        }
    }

    /// <summary>
    /// Also raises a notification for PricesFilter, which combines this filter with the folder
    /// filter.
    /// </summary>
    private NorrorelFilter<SitePriceOverlayIngredientRow>? IngredientPricesPriceViewFilter
    {
        get => _ingredientPricesPriceViewFilter;
        set
        {
            if (Equals(_ingredientPricesPriceViewFilter, value))
            {
                return;
            }

            _ingredientPricesPriceViewFilter = value;
            OnPropertyChanged(nameof(PricesFilter));
            OnPropertyChanged(nameof(IngredientPricesPriceViewFilter));
        }
    }

    /// <summary>
    /// Builds a new AND filter from the folder and price-view filters on every read; callers
    /// reassign it to DataGridContext.FixedFilter after either part changes.
    /// </summary>
    public NorrorelFilter<SitePriceOverlayIngredientRow>? PricesFilter => new(NorrorelBooleanOperator.And, IngredientPricesFolderFilter, IngredientPricesPriceViewFilter);

    public NorrorelGridContext<SitePriceOverlayIngredientRow>? DataGridContext
    {
        get => _dataGridContext;
        set
        {
            if (Equals(_dataGridContext, value))
            {
                return;
            }

            _dataGridContext = value;
            OnPropertyChanged(nameof(DataGridContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken { get; }

    public override NorrorelImage Image => BestmixImage.SitePrice;

    private List<SitePriceOverlayIngredientRow> _rows = new ();

    /// <summary>
    /// List equality here is by reference. Any newly assigned list notifies, even one with the same
    /// rows, which ResetOverlays relies on when it assigns a copy.
    /// </summary>
    public List<SitePriceOverlayIngredientRow> Rows
    {
        get => _rows;
        set
        {
            if (Equals(_rows, value))
            {
                return;
            }

            _rows = value;
            OnPropertyChanged(nameof(CanExecuteFunction));
            OnPropertyChanged(nameof(Rows));
        }
    }

    /// <summary>
    /// Also notifies IsTabIndexDataSelected and CanExecuteFunction, because both are derived from
    /// the tab index.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value)
            {
                return;
            }

            _selectedTabIndex = value;
            OnPropertyChanged(nameof(IsTabIndexDataSelected));
            OnPropertyChanged(nameof(CanExecuteFunction));
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    private bool IsTabIndexDataSelected => SelectedTabIndex == TabIndexData;

    public IngredientPricelist Entity { get; }

    /// <summary>
    /// The pricelist is kept as Entity for loading and saving rows. The window title is built from
    /// the site type token and the pricelist's display value.
    /// </summary>
    public ManageMultipleSiteOverlayPricesViewModel(IngredientPricelist priceList, int priceValuesDecimals)
    {
        Entity = priceList;
        DisplayToken = BestmixToken.UiLabel_IngredientPricelistOverlayTitle.WithParams(BestmixDomainType.Site.TranslateToken, priceList.DisplayValue);
        _priceValuesDecimals = priceValuesDecimals;
        _overlayPricesHelper = new IngredientPricelistSiteOverlayPricesHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
    }

    /// <summary>
    /// Tab order of the view: 0 is site selection, 1 is the price grid.
    /// </summary>
    private const int TabIndexSelection = 0;
    private const int TabIndexData      = 1;

    /// <summary>
    /// async void, so callers such as OnViewLoaded cannot await it, and they return before the rows
    /// finish loading. Only the data tab triggers any work.
    /// </summary>
    public async void SelectedTabChanged()
    {
        if (SelectedTabIndex == TabIndexData)
        {
            await OnDataTabActivated();
        }
    }

    /// <summary>
    /// The order of these steps matters. The saved site ids must be read before
    /// CreateSiteSelectionViewModel filters them, and VisualCurrency must be set before
    /// LoadDataRows reads VisualCurrency.Id.
    /// </summary>
    public override async Task OnInitialized()
    {
        using (WaitCursor.CreateWaitCursor())
        {
            using (new BusyIndicator(this))
            {
                await base.OnInitialized();
                _siteSelectionUserSettings = UserSettingsService.Data.GetValueForKey(SiteSelectionUserSettingsKey.Name).FromJson<List<int>>() ?? new List<int>();

                GridLayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientPricelistOverlay_Prices_LayoutGrid);
                NorrorelUserSettingKey key = UserSettingKey.GetOrCreateKeyForEntityProcessingGrid(BestmixDomainType.IngredientPricelist.Name, BestmixDomainType.Ingredient.Name);
                // Uses a window setting keyed for the pricelist/ingredient processing grid, with a
                // default size of 800 by 600.
                WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(key, 800, 600);

                CreateButtonBar();
                await CreateSiteSelectionViewModel();
                await InitializeVisualCurrency();
                BuildIngredientPricesButtons();
            }
        }
    }

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();

        // Tests the raw saved list, not the permission-filtered SelectedSiteIds. For example,
        // saved ids [3, 7] open tab 1, and an empty list opens tab 0.
        SelectedTabIndex = _siteSelectionUserSettings.Any()
            ? TabIndexData
            : TabIndexSelection;

        // Assigning SelectedSiteIndex does not load anything, so the tab handler is invoked
        // explicitly to load rows when the data tab is chosen.
        SelectedTabChanged();
    }

    /// <summary>
    /// Starts as true so the first activation of the data tab loads rows. OnSiteSelectionChanged
    /// sets it again so the next activation reloads.
    /// </summary>
    private bool _siteSelectionChanged = true;

    /// <summary>
    /// Rows are loaded before SetDataGridContext, because the site bands are built from the first
    /// row's overlays. The grid context must exist before folders are selected, because
    /// IngredientFolderChanged writes its FixedFilter. Folder navigation is created only once.
    /// </summary>
    private async Task OnDataTabActivated()
    {
        if (_siteSelectionChanged)
        {
            // The flag is cleared before the awaited load, so a second activation during loading
            // does not start another load.
            _siteSelectionChanged = false;
            await LoadDataRows();
            SetDataGridContext();

            if (IngredientFolderNavigation is null)
            {
                await CreateIngredientFolderNavigation();
            }

            IngredientFolderNavigation!.SelectFolders();
        }
    }

    #region ButtonBar

    /// <summary>
    /// Save &amp; close, save and close are always enabled. The reset-overlays button is added only
    /// when the user has that function permission.
    /// </summary>
    private void CreateButtonBar()
    {
        NorrorelMenuItemCollection menu = new NorrorelMenuItemCollection();

        NorrorelMenuButton saveCloseButton = ButtonBuilder.CreateSaveCloseButton(this, () => true, 10);
        NorrorelMenuButton saveButton = ButtonBuilder.CreateSaveButton(this, () => true, 20);
        NorrorelMenuButton closeButton = ButtonBuilder.CreateCloseButton(this, () => true, 50);

        menu.Add(saveCloseButton);
        menu.Add(saveButton);
        menu.Add(closeButton);

        if (HasFunctionResetOverlays)
        {
            menu.Add(new NorrorelMenuButton(BestmixToken.UILabel_ResetOverlays, BestmixImage.ResetOverlay,
                    CommandBuilder.Create(ResetOverlays, () => true), () => true, false
            ).WithIsVisible(HasFunctionResetOverlays)
           );
        }

        Buttons = menu;
    }

    #endregion

    #region TabIndexSelection

    /// <summary>
    /// True only while the price tab is shown and at least one row is loaded.
    /// </summary>
    public bool CanExecuteFunction => IsTabIndexDataSelected && Rows.Any();

    public bool CanResetOverlays => SelectedSiteIds.Any();

    /// <summary>
    /// Checks the permission without throwing, so a missing permission simply hides the reset
    /// button.
    /// </summary>
    private bool HasFunctionResetOverlays => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_MultipleSite_ResetOverlays, throwExceptionIfNoPermission: false);

    /// <summary>
    /// Clears the price and fixed-cost overlays of every loaded row for all selected sites, then
    /// recomputes inheritance for each row. Only NorrorelException is caught and passed to the
    /// exception handler.
    /// </summary>
    private void ResetOverlays()
    {
        try
        {
            // With no site selected, an information box is shown and nothing changes.
            if (!CanResetOverlays)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysNoSelectedSite, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.OK, MsgBoxImage.Information);

                return;
            }

            // A null dialog result counts as cancel.
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllPriceOverlays, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.OKCancel, MsgBoxImage.Question) ?? false)
            {
                using (WaitCursor.CreateWaitCursor())
                {
                    using (new BusyIndicator(this))
                    {
                        // Works on a copy, so the final assignment is a new list reference and the
                        // Rows setter raises its notifications.
                        var copiedList = Rows.ToList();

                        foreach (var row in copiedList)
                        {
                            foreach (var rowValue in row.OverlaysBySiteId.Values)
                            {
                                // Entries whose SiteId is -1 are left untouched, in line with the
                                // site list, which also drops id -1.
                                if (rowValue.SiteId != -1)
                                {
                                    rowValue.ReplacePriceValue(NorrorelReplaceDialogOption.ReplaceWith.Name, null, null);
                                    rowValue.ReplaceFixedCostValue(NorrorelReplaceDialogOption.ReplaceWith.Name, null, null);
                                }
                            }

                            // Inherited values can depend on the cleared overlays, so inheritance
                            // is reapplied per row after its overlays are reset.
                            _overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysBySiteId);
                        }

                        Rows = copiedList;
                    }
                }
            }
        }
        catch (NorrorelException ex)
        {
            ExceptionHandler.Handle(ex);
        }
    }

    /// <summary>
    /// Offers only sites with read permission, excluding id -1, and further filters them by the
    /// SiteId security property of the overlay type. Saved ids outside that set are dropped: saved
    /// [3, 7, 9] with allowed {3, 9} gives SelectedSiteIds {3, 9}.
    /// </summary>
    private async Task CreateSiteSelectionViewModel()
    {
        List<ListSite> sites = (await ApiClient.GetListObjects<ListSite>()).Where(s => s.Permission.HasFlag(EntityPermission.Read) && s.Id != -1).ToList();
        sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientPricelistSiteOverlay, "SiteId", EntityPermission.Read);

        var allowedSiteIds = new HashSet<int>(sites.Select(s => s.Id));

        List<int> filteredSelectedSiteIds = _siteSelectionUserSettings!.Where(s => allowedSiteIds.Contains(s)).ToList();
        SelectedSiteIds.Clear();
        SelectedSiteIds.AddRange(filteredSelectedSiteIds);

        SelectFromListContext<ListSite>? gridContext = new SelectFromListContext<ListSite>
                                                              {
                                                                  CustomItems = sites,
                                                                  GridOptions = new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()
                                                              };

        // SelectedSiteIds is passed in as the preselected ids, and OnSiteSelectionChanged is
        // hooked up as the callback for selection updates.
        var selectEntityViewModel = SelectEntityViewModelFactory.CreateInstance<ListSite>(true, null, null, null, null, null, gridContext, false, false, SelectedSiteIds, null, false, null, false, true);
        selectEntityViewModel.EntitySelectionUpdated = OnSiteSelectionChanged;
        selectEntityViewModel.SetParentConductor(this);

        EntitySelectionViewModel = selectEntityViewModel;
    }

    /// <summary>
    /// When unsaved edits exist, Yes saves them and No restores each overlay's current price and
    /// fixed cost from its persisted originals in memory. Cancel unchecks everything, re-checks the
    /// previous SelectedSiteIds and returns, so neither the reload flag nor the selection changes.
    /// </summary>
    private async Task OnSiteSelectionChanged()
    {
        if (await HasPendingChanges())
        {
            var result = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SavePendingChanges_Default, NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel, MsgBoxImage.Information);

            // A nullable result: true is Yes, false is No, and null, the remaining case, is
            // Cancel.
            if (result ?? false)
            {
                await SaveChanges();
            }
            else if (result == false)
            {
                foreach (var row in Rows)
                {
                    foreach (var rowValue in row.OverlaysBySiteId.Values)
                    {
                        rowValue.CurrentPersistedValue = rowValue.OriginalPersistedValue;
                        rowValue.CurrentFixedCostValue = rowValue.OriginalFixedCostValue;
                    }
                }
            }
            else
            {
                EntitySelectionViewModel!.ClearSelection();
                await EntitySelectionViewModel.ApplyCheckedStateForSelection(SelectedSiteIds.ToList());

                return;
            }
        }

        // Marks the rows as stale; they reload the next time the data tab is activated, not
        // immediately.
        _siteSelectionChanged = true;

        // SelectedSiteIds is replaced only when the picker reports a non-null selection.
        if (EntitySelectionViewModel!.SelectedItems is not null)
        {
            SelectedSiteIds.Clear();
            SelectedSiteIds.AddRange(EntitySelectionViewModel.SelectedItems.Select(entity => entity.Id));
        }
    }

    /// <summary>
    /// Loads all ingredients for the folder tree and routes folder changes to
    /// IngredientFolderChanged.
    /// </summary>
    private async Task CreateIngredientFolderNavigation()
    {
        List<ListIngredient> listIngredients = (await ApiClient.GetListObjects<ListIngredient>()).ToList();
        IngredientFolderNavigation = new FolderNavigationViewModel<ListIngredient>(listIngredients, IngredientFolderChanged);
    }

    /// <summary>
    /// A real folder, one that is non-null with HierarchicalId not -1, filters rows on that folder
    /// id. Otherwise rows are filtered on the given folder id list. The combined filter is then
    /// pushed to the grid.
    /// </summary>
    private void IngredientFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
    {
        IngredientPricesFolderFilter = folder is not null && folder.HierarchicalId != -1
            ? new NorrorelFilter<SitePriceOverlayIngredientRow>(x => x.Ingredient.FolderId, folder.Id)
            : new NorrorelFilter<SitePriceOverlayIngredientRow>(x => x.Ingredient.FolderId, allFoldersIds, false);

        DataGridContext!.FixedFilter = PricesFilter;
    }

    #endregion

    #region TabIndexData

    #region Currency

    /// <summary>
    /// Loads only the units whose sub type is the currency unit type.
    /// </summary>
    private async Task InitializeVisualCurrency()
    {
        var allCurrencies = await ApiClient.GetListObjects<ListUnit>(new ApiFilter { { "DomainSubTypeName", BestmixUnitType.CurrencyUnit.Name } });

        int visualCurrencyId = VisualCurrencyUserSetting;
        // The saved currency id is looked up among the currency units; when none matches, the
        // first currency unit is shown.
        VisualCurrency = allCurrencies.FirstOrDefault(x => x.Id == visualCurrencyId) ?? allCurrencies.FirstOrDefault();

        CreateVisualCurrencyFormContext(allCurrencies);
    }

    /// <summary>
    /// Builds a single label-less lookup field bound to VisualCurrency. Clearing and null input are
    /// disabled, so a currency stays selected, and each choice is handled by
    /// OnVisualCurrencySelected.
    /// </summary>
    private void CreateVisualCurrencyFormContext(IEnumerable<ListUnit> currencies)
    {
        NorrorelFormContext2<ManageMultipleSiteOverlayPricesViewModel>? formContext = new NorrorelFormContext2<ManageMultipleSiteOverlayPricesViewModel>(this);

        NorrorelGridContext<ListUnit>? currencyContext = GridContextBuilder.CreateLookupEditContext(currencies);

        _ = formContext.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.VisualCurrency, currencyContext, DisplayWidth.Units150, false, OnVisualCurrencySelected)
           .WithWatermarkToken(BestmixToken.Field_Currency)
           .WithHideClear(true)
           .WithAllowNullInput(false);

        formContext.ShowLabels = false;

        VisualCurrencyContext = formContext;
    }

    /// <summary>
    /// Picking the shown currency again does nothing. Otherwise the choice is stored in the
    /// property and the user setting, one conversion factor is calculated for the pricelist and new
    /// currency, and it is written to every loaded overlay without reloading the rows.
    /// </summary>
    private Task OnVisualCurrencySelected(ListUnit currency)
    {
        if (currency.Id == VisualCurrency?.Id)
        {
            return Task.CompletedTask;
        }

        using (WaitCursor.CreateWaitCursor())
        {
            using (new BusyIndicator(this))
            {
                VisualCurrency = currency;
                VisualCurrencyUserSetting = currency.Id;

                double? conversionFactor = CalculateConversionFactor();

                foreach (var row in Rows)
                {
                    // Each row's CurrencyId is set to the new currency alongside the factor of its
                    // overlays.
                    row.CurrencyId = VisualCurrency.Id;

                    foreach (SitePriceOverlayValue? siteOverlay in row.OverlaysBySiteId.Values)
                    {
                        siteOverlay.ConversionFactor = conversionFactor;
                    }
                }
            }
        }

        return Task.CompletedTask;
    }

    #endregion

    /// <summary>
    /// Only one item is placed on the price-tab bar: the price-view filter button, whose context is
    /// notified of an edit once before it is added.
    /// </summary>
    private void BuildIngredientPricesButtons()
    {
        NorrorelMenuItemCollection menu = new NorrorelMenuItemCollection();

        NorrorelMenuFilterButton filter = CreateIngredientPricesFilterButton();
        filter.Filtercontext.FilterEdited();
        menu.Add(filter);

        IngredientPricesButtons = menu;
    }

    private NorrorelMenuFilterButton CreateIngredientPricesFilterButton()
    {
        // Falls back to the All view when no price view has been saved.
        PriceViewName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_PriceView.Name) ?? BestmixEntityViewFilter.All.Name;
        NorrorelFilterDropdownContext filter = new NorrorelFilterDropdownContext();

        filter.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(PriceViewName), BestmixToken.UiLabel_PriceView, OnPriceViewFilterEdited);

        // All is registered as the default value of the filter.
        filter.DefaultFilterValues.Add(BestmixEntityViewFilter.All);

        PriceViewToken = BestmixToken.UiLabel_PriceView;
        // The selected values are keyed by PriceViewToken and seeded with the current view name,
        // so the dropdown opens with the saved view checked.
        filter.SelectedFilterValues.Add(PriceViewToken, new HashSet<string>());
        filter.SelectedFilterValues[PriceViewToken].Add(PriceViewName);

        IngredientPricesFilterDropdownContext = filter;

        return new NorrorelMenuFilterButton(IngredientPricesFilterDropdownContext);
    }

    /// <summary>
    /// Ignores re-selection of the current view. Otherwise it saves the new name, refilters the
    /// grid, resets the dropdown's selection to that single name, and notifies the filter button's
    /// context.
    /// </summary>
    private async Task OnPriceViewFilterEdited(FilterArgs arg)
    {
        if (PriceViewName == arg.FilterFieldName)
        {
            return;
        }

        PriceViewName = arg.FilterFieldName;
        UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_PriceView.Name, PriceViewName);

        ApplyFilterPriceView();

        IngredientPricesFilterDropdownContext!.SelectedFilterValues[PriceViewToken!].Clear();
        IngredientPricesFilterDropdownContext.SelectedFilterValues[PriceViewToken!].Add(PriceViewName);

        IngredientPricesButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        // Awaits an already finished task; the handler does all its work synchronously.
        await Task.FromResult(true);
    }

    /// <summary>
    /// Does nothing until the grid exists, which is why SetDataGridContext calls it at its end.
    /// WithValues keeps only rows with HasPrices true, and any other view uses an empty filter.
    /// </summary>
    private void ApplyFilterPriceView()
    {
        if (DataGridContext is not null)
        {
            IngredientPricesPriceViewFilter = PriceViewName == BestmixEntityViewFilter.WithValues.Name ? new NorrorelFilter<SitePriceOverlayIngredientRow>(x => x.HasPrices, NorrorelFilterOperator.Equal, true) : new NorrorelFilter<SitePriceOverlayIngredientRow>();
            // PricesFilter returns a new object each time, so the grid's FixedFilter is reassigned
            // to pick up the change.
            DataGridContext.FixedFilter = PricesFilter;
        }
    }

    /// <summary>
    /// Clears Rows first, then assigns the rows loaded for the selected sites, the pricelist and
    /// the shown currency; both assignments raise notifications.
    /// </summary>
    private async Task LoadDataRows()
    {
        using (new BusyIndicator(this, DataGridContext!))
        {
            Rows = new List<SitePriceOverlayIngredientRow>();
            Rows = await _overlayPricesHelper.LoadDataRowsForMultipleSitePrices(SelectedSiteIds.ToList(), Entity, VisualCurrency!.Id);
        }
    }

    /// <summary>
    /// Returns a nullable factor computed by the helper for this pricelist and the shown currency,
    /// which may itself be null.
    /// </summary>
    private double? CalculateConversionFactor()
    {
        return _overlayPricesHelper.CalculateConversionFactor(Entity, VisualCurrency?.Id);
    }

    /// <summary>
    /// Builds the grid from scratch each time. A fixed band holds the ingredient columns, then each
    /// selected site gets a band with a price column and, if fixed costs are enabled, a fixed-cost
    /// column. The site bands are built from the first row, so with no rows only the ingredient
    /// columns appear.
    /// </summary>
    private void SetDataGridContext()
    {
        NorrorelGridContext<SitePriceOverlayIngredientRow>? context = new NorrorelGridContext<SitePriceOverlayIngredientRow>()
                                                                   {
                                                                       GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
                                                                   };

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed(true);
        // This runs before any site column exists, so only the five ingredient columns land in the
        // fixed empty band.
        context.GridFields.ForEach(x => x.Band = emptyBand);

        context.GridBands.Add(emptyBand);
        ApplicationSettings applicationSettings = new ApplicationSettings(ApplicationServices!.ClientContext);

        var firstRow = Rows.FirstOrDefault();

        if (firstRow is not null)
        {
            foreach (int siteId in SelectedSiteIds)
            {
                // The lambdas below capture this copy, so each site column keeps reading its own
                // site's overlay.
                int escapeSiteId = siteId;
                string siteIdString = siteId.ToString();

                // Expects each selected site id to be a key in the first row's OverlaysBySiteId.
                var siteArg = firstRow.OverlaysBySiteId[escapeSiteId];
                // A caption such as "code - description" serves as both the band header and the
                // title of the replace dialog.
                string caption = siteArg.Site.Code + " - " + siteArg.Site.DescriptionOrNoDescription;

                // The site id keys the per-site dynamic user setting, so the column layout is
                // stored per site.
                NorrorelGridBand band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption)).WithHasDynamicUserSetting(siteIdString);
                context.GridBands.Add(band);

                // Shows the overlay's VisualValue, is read-only per overlay, is decorated by the
                // helper with the row's InheritedFromSiteId as a second input, and cannot be
                // sorted.
                var priceField = context.AddFieldNumeric(BestmixToken.Field_Price, x => x.OverlaysBySiteId[escapeSiteId].VisualValue, true, _priceValuesDecimals)
                                        .WithDynamicIsReadonly<SitePriceOverlayIngredientRow>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly)
                                        .WithDecorator<SitePriceOverlayIngredientRow>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysBySiteId[escapeSiteId]),
                                                       x => x.OverlaysBySiteId[escapeSiteId].InheritedFromSiteId
                                                      )
                                        .WithIsSortable(false)
                                        .WithHasDynamicUserSetting(siteIdString, BestmixToken.Field_Price);

                // Bulk price replacement goes through the local dialog below, while cell edits go
                // to the helper for this site.
                priceField.OnColumnReplaceValues = x => ReplacePriceValue(x, escapeSiteId, caption);
                priceField.OnGridCellUserEdited = x => _overlayPricesHelper.ValueEdited(x, escapeSiteId);

                priceField.Band = band;

                // Fixed-cost columns are added only when the application settings enable fixed
                // costs; their replacement and cell edits are handled by the helper.
                if (applicationSettings.UseFixedCosts)
                {
                    var fixedCostField = context.AddFieldNumeric(BestmixToken.Field_FixedCost, x => x.OverlaysBySiteId[escapeSiteId].VisualFixedCostValue, true, _priceValuesDecimals)
                                                .WithDynamicIsReadonly<SitePriceOverlayIngredientRow>(x => x.OverlaysBySiteId[escapeSiteId].IsReadonly)
                                                .WithIsSortable(false)
                                                .WithHasDynamicUserSetting(siteIdString, BestmixToken.Field_FixedCost);

                    fixedCostField.OnColumnReplaceValues = x => _overlayPricesHelper.ReplaceFixedCostValue(x, escapeSiteId, caption);
                    fixedCostField.OnGridCellUserEdited = x => _overlayPricesHelper.FixedCostValueEdited(x, escapeSiteId);

                    fixedCostField.Band = band;
                }
            }
        }

        context.ShowAutoFilterRow = true;

        // Returns the current Rows on every call, so the grid sees a reassigned list.
        context.DynamicItems = () => Rows;

        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientPricelistOverlay_MultipleSitePricesGrid);
        DataGridContext = context;

        // Applies the saved price view now that DataGridContext is set.
        ApplyFilterPriceView();
    }

    /// <summary>
    /// Does nothing for a null or empty selection. Otherwise it opens a numeric replace dialog
    /// whose callback applies the chosen option and values to this site's overlay in each selected
    /// row, then reapplies that row's inheritance.
    /// </summary>
    private async Task ReplacePriceValue(IList rows, int siteId, string caption)
    {
        if (rows is not null && rows.Count > 0)
        {
            var args = new ReplaceNumericalDialogViewModel(BestmixToken.UiLabel_ReplacePriceValue.WithParams(caption),
                                                           ReplaceInputType.ReplaceOption,
                                                           inputFields =>
                                                           {
                                                               // The rows and overlays are paired into a list
                                                               // before any value changes.
                                                               foreach ((SitePriceOverlayIngredientRow row, SitePriceOverlayValue siteOverlay) in rows.Cast<SitePriceOverlayIngredientRow>().Select(x => (x, x.OverlaysBySiteId[siteId])).ToList()
                                                                       )
                                                               {
                                                                   siteOverlay.ReplacePriceValue(inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                                                                   _overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysBySiteId);
                                                               }

                                                               return Task.CompletedTask;
                                                           });

            await DialogProvider.ShowDialog(args);
        }
    }

    #endregion

    #region ICanSave, ICanSaveAndClose, IHasPendingChanges

    /// <summary>
    /// True when at least one loaded row reports HasChanges.
    /// </summary>
    public override Task<bool> HasPendingChanges()
    {
        return Task.FromResult(Rows.Where(x => x.HasChanges).ToList().Any());
    }

    /// <summary>
    /// Passes Save as the confirmation action to the base handling. After a true result, the
    /// current site selection is saved as a JSON list of ids, for example sites 3 and 9 as an array
    /// of those two ids, which OnInitialized reads back next time.
    /// </summary>
    public override async Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
    {
        if (await base.HandlePendingChanges(Save))
        {
            UserSettingsService.Data.SetValueForKey(SiteSelectionUserSettingsKey.Name, SelectedSiteIds.ToList().ToJson());

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true without calling the helper when nothing changed, and true after saving
    /// otherwise.
    /// </summary>
    public async Task<bool> Save()
    {
        if (!await HasPendingChanges())
        {
            return true;
        }

        await SaveChanges();

        return true;
    }

    /// <summary>
    /// Hands every loaded row and the pricelist id to the helper while the grid shows a busy
    /// indicator.
    /// </summary>
    private async Task SaveChanges()
    {
        using (new BusyIndicator(this, DataGridContext!))
        {
            await _overlayPricesHelper.SaveChanges(Rows, Entity.Id);
        }
    }

    /// <summary>
    /// Saving is always allowed; Save itself skips the work when no changes exist.
    /// </summary>
    public bool CanSave => true;

    /// <summary>
    /// Closes only when Save returns true.
    /// </summary>
    public async Task SaveAndClose()
    {
        bool result = await Save();

        if (result)
        {
            await TryCloseAsync();
        }
    }

    #endregion
}
