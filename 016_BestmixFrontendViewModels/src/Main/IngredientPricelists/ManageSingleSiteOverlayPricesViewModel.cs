/*
 * Lets a user view and edit the site price overlays of one ingredient pricelist, with one chosen
 * site editable at a time. OnInitialized builds the button bar, loads the sites the user may
 * update and picks one, builds the site picker, loads readable ingredients for folder navigation,
 * restores the stored display currency and price view, and then loads the rows through the shared
 * helper. The Rows list is the shared state: the grid reads it, while cell edits, column replace,
 * reset and currency changes alter the overlays inside it, and saving passes it to the helper. The
 * grid's fixed filter joins a folder filter and a price-view filter. Changing the site asks about
 * pending changes and then reloads the rows and rebuilds the grid.
 */
using System.Collections;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientPricelistOverlayPrices;
using Newtonsoft.Json;
using AutomationIdHelper = Norrorel.Framework.Helpers.AutomationIdHelper;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Frontend.ViewModels.Main.IngredientPricelists;

/// <summary>
/// Builds a grid with one band per shown site. Only the selected site's band gets the edit handler
/// and the fixed-cost and minimum/maximum columns.
/// </summary>
public class ManageSingleSiteOverlayPricesViewModel : ViewModelBase, ICanSaveAndClose, IHasButtonBar, IHasWindowUserSetting
{
    /// <summary>
    /// Created from ClientContext in the constructor. Only its SiteId is read, in
    /// LoadPossibleSites, to preselect a site.
    /// </summary>
    private readonly WorkingDataSet _workingDataSet;
    /// <summary>
    /// Decimal places for the price and fixed-cost columns.
    /// </summary>
    private readonly int _priceValuesDecimals;
    /// <summary>
    /// Decimal places for the minimum and maximum consumption columns.
    /// </summary>
    private readonly int _consumptionDecimals;
    /// <summary>
    /// Placed into the minimum/maximum column captions. When it is null or empty, the generic
    /// Minimum/Maximum tokens are used.
    /// </summary>
    private readonly string _unitDescription;
    /// <summary>
    /// Controls whether the minimum/maximum columns are added. It also decides whether the "with
    /// values" price view filters on HasValues or on HasPrices.
    /// </summary>
    private readonly bool _hasRequiredMultiblendOption;
    /// <summary>
    /// Does the data work: loading rows, conversion factors, permission checks, cell-edit and
    /// replace handlers, inheritance between sites, and saving.
    /// </summary>
    private readonly IngredientPricelistSiteOverlayPricesHelper _overlayPricesHelper;

    /// <summary>
    /// Derived from DisplayToken, so it changes with the pricelist shown in the title.
    /// </summary>
    public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(DisplayToken);

    private NorrorelMenuItemCollection? _buttons;
    public NorrorelMenuItemCollection? Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value)) return;
            _buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }

    private INorrorelFormContext? _selectSiteFormContext;
    public INorrorelFormContext? SelectSiteFormContext
    {
        get => _selectSiteFormContext;
        set
        {
            if (Equals(_selectSiteFormContext, value)) return;
            _selectSiteFormContext = value;
            OnPropertyChanged(nameof(SelectSiteFormContext));
        }
    }

    private ListSite? _selectedSite;
    public ListSite? SelectedSite
    {
        get => _selectedSite;
        set
        {
            if (Equals(_selectedSite, value)) return;
            _selectedSite = value;
            // CanSave and CanExecuteFunction are both computed from the selected site's id.
            // Raising them here makes bound buttons query them again after a site switch.
            OnPropertyChanged(nameof(CanSave));
            OnPropertyChanged(nameof(CanExecuteFunction));
            OnPropertyChanged(nameof(SelectedSite));
        }
    }

    /// <summary>
    /// Sites the user can read and may update overlays for, as filtered in LoadPossibleSites. It is
    /// passed to the site picker as its item list.
    /// </summary>
    private List<ListSite> _cachedListSites = new();
    public List<ListSite> CachedListSites
    {
        get => _cachedListSites;
        set
        {
            if (Equals(_cachedListSites, value)) return;
            _cachedListSites = value;
            OnPropertyChanged(nameof(CachedListSites));
        }
    }

    private FolderNavigationViewModel<ListIngredient>? _ingredientFolderNavigation;
    public FolderNavigationViewModel<ListIngredient>? IngredientFolderNavigation
    {
        get => _ingredientFolderNavigation;
        set
        {
            if (Equals(_ingredientFolderNavigation, value)) return;
            _ingredientFolderNavigation = value;
            OnPropertyChanged(nameof(IngredientFolderNavigation));
        }
    }

    /// <summary>
    /// Only ingredients with read permission. This list feeds the folder navigation.
    /// </summary>
    private List<ListIngredient> _cachedListIngredients = new();
    public List<ListIngredient> CachedListIngredients
    {
        get => _cachedListIngredients;
        set
        {
            if (Equals(_cachedListIngredients, value)) return;
            _cachedListIngredients = value;
            OnPropertyChanged(nameof(CachedListIngredients));
        }
    }

    private NorrorelFormContext2<ManageSingleSiteOverlayPricesViewModel>? _visualCurrencyContext;
    public NorrorelFormContext2<ManageSingleSiteOverlayPricesViewModel>? VisualCurrencyContext
    {
        get => _visualCurrencyContext;
        set
        {
            if (Equals(_visualCurrencyContext, value)) return;
            _visualCurrencyContext = value;
            OnPropertyChanged(nameof(VisualCurrencyContext));
        }
    }
      
    private ListUnit? _visualCurrency;
    public ListUnit? VisualCurrency
    {
        get => _visualCurrency;
        set
        {
            if (Equals(_visualCurrency, value)) return;
            _visualCurrency = value;
            OnPropertyChanged(nameof(VisualCurrency));
        }
    }

    public int VisualCurrencyUserSetting
    {
        // Read from user settings on every access and parsed as JSON into an int.
        get => UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_VisualCurrencyId.Name).FromJson<int>();
        set
        {
            if (VisualCurrencyUserSetting == value) return;
            // Stored as the plain decimal string, for example id 5 becomes "5", which
            // FromJson<int> reads back as 5. The equality check above reads the setting once more,
            // so an unchanged id writes nothing.
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_VisualCurrencyId.Name, value.ToString());
            OnPropertyChanged(nameof(VisualCurrencyUserSetting));
        }
    }

    /// <summary>
    /// Decides only whether the reset button is visible. Whether it is enabled comes from
    /// CanExecuteFunction.
    /// </summary>
    private bool HasFunctionResetOverlays => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientPricelist_PerSite_ResetOverlays);

    private NorrorelMenuItemCollection? _ingredientPricesButtons;
    public NorrorelMenuItemCollection? IngredientPricesButtons
    {
        get => _ingredientPricesButtons;
        set
        {
            if (Equals(_ingredientPricesButtons, value)) return;
            _ingredientPricesButtons = value;
            OnPropertyChanged(nameof(IngredientPricesButtons));
        }
    }

    private NorrorelFilterDropdownContext? _ingredientPricesFilterDropdownContext;
    public NorrorelFilterDropdownContext? IngredientPricesFilterDropdownContext
    {
        get => _ingredientPricesFilterDropdownContext;
        private set
        {
            if (Equals(_ingredientPricesFilterDropdownContext, value)) return;
            _ingredientPricesFilterDropdownContext = value;
            OnPropertyChanged(nameof(IngredientPricesFilterDropdownContext));
        }
    }

    private string? _priceViewName;
    public string? PriceViewName
    {
        get => _priceViewName;
        private set
        {
            if (string.Equals(_priceViewName, value, StringComparison.Ordinal)) return;
            _priceViewName = value;
            OnPropertyChanged(nameof(PriceViewName));
        }
    }

    private NorrorelEnum? _priceViewToken;
    public NorrorelEnum? PriceViewToken
    {
        get => _priceViewToken;
        private set
        {
            if (Equals(_priceViewToken, value)) return;
            _priceViewToken = value;
            OnPropertyChanged(nameof(PriceViewToken));
        }
    }

    private NorrorelGridContext<SitePriceOverlayIngredientRow>? _dataGridContext;
    public NorrorelGridContext<SitePriceOverlayIngredientRow>? DataGridContext
    {
        get => _dataGridContext;
        set
        {
            if (Equals(_dataGridContext, value)) return;
            _dataGridContext = value;
            OnPropertyChanged(nameof(DataGridContext));
        }
    }

    private List<SitePriceOverlayIngredientRow> _rows = new();
    
    public List<SitePriceOverlayIngredientRow> Rows
    {
        get => _rows;
        set
        {
            if (Equals(_rows, value)) return;
            _rows = value;
            OnPropertyChanged(nameof(Rows));
        }
    }
    
    private NorrorelFilter<SitePriceOverlayIngredientRow>? _ingredientPricesFolderFilter;
    private NorrorelFilter<SitePriceOverlayIngredientRow>? IngredientPricesFolderFilter
    {
        get => _ingredientPricesFolderFilter;
        set
        {
            if (Equals(_ingredientPricesFolderFilter, value)) return;
            _ingredientPricesFolderFilter = value;
            // PricesFilter is built from this value, so its change is announced as well.
            OnPropertyChanged(nameof(PricesFilter));
            OnPropertyChanged(nameof(IngredientPricesFolderFilter));
        }
    }
    
    private NorrorelFilter<SitePriceOverlayIngredientRow>? _ingredientPricesPriceViewFilter;
    private NorrorelFilter<SitePriceOverlayIngredientRow>? IngredientPricesPriceViewFilter
    {
        get => _ingredientPricesPriceViewFilter;
        set
        {
            if (Equals(_ingredientPricesPriceViewFilter, value)) return;
            _ingredientPricesPriceViewFilter = value;
            // PricesFilter is built from this value, so its change is announced as well.
            OnPropertyChanged(nameof(PricesFilter));
            OnPropertyChanged(nameof(IngredientPricesPriceViewFilter));
        }
    }

    /// <summary>
    /// Returns a new And-combination on every read. It relies on both parts having been set: the
    /// folder part by IngredientFolderChanged and the price-view part by ApplyFilterPriceView.
    /// </summary>
    public NorrorelFilter<SitePriceOverlayIngredientRow> PricesFilter => new(
        NorrorelBooleanOperator.And, 
        IngredientPricesFolderFilter!, 
        IngredientPricesPriceViewFilter!);

    public IngredientPricelist Entity { get; }
    
    public override NorrorelTranslateToken DisplayToken { get; }

    public override NorrorelImage Image => BestmixDomainType.IngredientPricelistSiteOverlay.Image;

    public WindowUserSetting WindowUserSetting { get; }

    /// <summary>
    /// Stores the formatting and option inputs. The window setting defaults to 1400 by 700, and the
    /// title shows the pricelist as "code - description".
    /// </summary>
    public ManageSingleSiteOverlayPricesViewModel(IngredientPricelist entity, int priceValuesDecimals, int consumptionDecimals, string unitDescription, bool hasRequiredMultiblendOption)
    {
        Entity = entity;
        _priceValuesDecimals = priceValuesDecimals;
        _consumptionDecimals = consumptionDecimals;
        _unitDescription = unitDescription;
        _hasRequiredMultiblendOption = hasRequiredMultiblendOption;
        _workingDataSet = new WorkingDataSet(ClientContext);
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.IngredientPricelistOverlay_Dialog, 1400, 700);
        DisplayToken = BestmixToken.UiLabel_IngredientPricelistOverlayTitle
            .WithParams(BestmixDomainType.Site.TranslateToken, $"{Entity.Code} - {Entity.DescriptionOrNoDescription}");
        // The helper gets the shared business services wrapped for this domain. Every load, check
        // and save in this view model goes through it.
        _overlayPricesHelper = new IngredientPricelistSiteOverlayPricesHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
    }

    /// <summary>
    /// Order matters. Sites must be loaded before the picker, which uses CachedListSites, and
    /// before LoadDataRows, which reads SelectedSite. The currency must be set before LoadDataRows,
    /// which reads VisualCurrency. The price-view buttons must set PriceViewName before the grid
    /// build applies the price-view filter.
    /// </summary>
    public override async Task OnInitialized()
    {
        using (WaitCursor.CreateWaitCursor(false))
        using (new BusyIndicator(this))

        {
            await base.OnInitialized();
            CreateButtonBar();
            await LoadPossibleSites();
            await CreateAndSetSiteSelectionFormContext();
            
            var listIngredients = await ApiClient.GetListObjects<ListIngredient>(null, false);
            CachedListIngredients = listIngredients
                .Where(x => x.HasReadPermission)
                .ToList();
            
            // IngredientFolderChanged is called whenever the user picks a folder in the
            // navigation.
            IngredientFolderNavigation = new FolderNavigationViewModel<ListIngredient>(CachedListIngredients, IngredientFolderChanged);

            await InitializeVisualCurrency();
            BuildIngredientPricesButtons();
            await LoadDataRows();
        }
    }
    
    /// <summary>
    /// For a chosen folder whose HierarchicalId is not -1, only rows whose ingredient sits in that
    /// folder are kept. Otherwise the filter matches the ids of all folders. Before the grid
    /// exists, the filter is only stored, and ApplyFilterPriceView applies it once the grid is
    /// built.
    /// </summary>
    private void IngredientFolderChanged(NorrorelTranslateToken token, IFolder? folder, IEnumerable<int> allFoldersIds)
    {
        IngredientPricesFolderFilter = folder is not null && folder.HierarchicalId != -1
            ? new NorrorelFilter<SitePriceOverlayIngredientRow>(x => x.Ingredient.FolderId, folder.Id)
            : new NorrorelFilter<SitePriceOverlayIngredientRow>(x => x.Ingredient.FolderId, allFoldersIds, false);
        
        if (DataGridContext != null)
            DataGridContext.FixedFilter = PricesFilter;
    }
    
    /// <summary>
    /// Rows are emptied first so the grid shows no stale rows while the helper loads. The grid is
    /// rebuilt on every load, because its columns depend on the returned site ids and on the
    /// selected site.
    /// </summary>
    private async Task LoadDataRows()
    {
        using var busyIndicator = new BusyIndicator(this, DataGridContext!);
        Rows = [];

        // SelectedSite and VisualCurrency must both be set before this call.
        var rowsAndSites = await _overlayPricesHelper.LoadDataRowsForSingleSitePrices(SelectedSite!.Id, Entity, VisualCurrency!.Id);
        Rows = rowsAndSites.Rows;
        SetDataGridContext(rowsAndSites.SiteIds);
    }

    /// <summary>
    /// Passes a null currency id when no display currency is set. The result may be null.
    /// </summary>
    private double? CalculateConversionFactor()
    {
        return _overlayPricesHelper.CalculateConversionFactor(Entity, VisualCurrency?.Id);
    }
    
    /// <summary>
    /// Adds five ingredient columns in a fixed band with an empty caption, then one band per site
    /// that the helper allows. Band captions and site data come from the first row, so with no rows
    /// no site bands are created. Every row must hold an overlay for each shown site id, because
    /// the columns index OverlaysBySiteId directly.
    /// </summary>
    private void SetDataGridContext(List<int> siteIds)
    {
        var dataGridContext = new NorrorelGridContext<SitePriceOverlayIngredientRow>();

        dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);        
        dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText)
            .WithIsVisible(false);
        dataGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
        dataGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);
        
        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed(true);
        // Only the five ingredient columns exist at this point, so only they go into the empty
        // band.
        dataGridContext.GridFields.ForEach(x => x.Band = emptyBand);
        dataGridContext.GridBands.Add(emptyBand);

        var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        
        var firstRow = Rows.FirstOrDefault();
        if (firstRow is not null)
        {
            foreach (var siteId in siteIds)
            {
                // The helper decides per site and pricelist whether the site's overlay column is
                // shown.
                if (!_overlayPricesHelper.CanShowOverlay(siteId, Entity.Id)) continue;
                
                // The column lambdas below capture this local.
                var siteIdEscaped = siteId;
                // This key stores the column layout per pricelist and site. For example, pricelist
                // 12 and site 7 give "12_7". The site id -1 uses the General token instead.
                var persistUserSettingsId = siteId == -1 ? (string)BestmixToken.Field_General : $"{Entity.Id}_{siteIdEscaped}";
                
                var siteOverlay = firstRow.OverlaysBySiteId[siteIdEscaped];
                // The site id -1 becomes the General band. Other sites are captioned "code -
                // description" from the first row's overlay.
                var siteBandCaption = siteId == -1 ? BestmixToken.Field_General.TokenTranslatedValue : $"{siteOverlay.Site.Code} - {siteOverlay.Site.DescriptionOrNoDescription}";
                var band = new NorrorelGridBand(NorrorelTranslateToken.FromText(siteBandCaption)).WithHasDynamicUserSetting(persistUserSettingsId);
                dataGridContext.GridBands.Add(band);

                // The column is offered as editable if at least one row's overlay for this site is
                // not read-only. Each cell is then locked or unlocked by its own IsReadonly.
                var isAnyRowNotReadonly = Rows.FirstOrDefault(x => !x.OverlaysBySiteId[siteIdEscaped].IsReadonly) != null;
                // The decorator styles each price through the helper, keyed on the site the value
                // is inherited from.
                var field = dataGridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.OverlaysBySiteId[siteIdEscaped].VisualValue, isAnyRowNotReadonly, _priceValuesDecimals)
                    .WithDynamicIsReadonly<SitePriceOverlayIngredientRow>(x => x.OverlaysBySiteId[siteIdEscaped].IsReadonly)
                    .WithDecorator<SitePriceOverlayIngredientRow>(x => _overlayPricesHelper.ValueDecorating(x.CurrentRow.OverlaysBySiteId[siteIdEscaped]), x => x.OverlaysBySiteId[siteIdEscaped].InheritedFromSiteId)
                    .WithIsSortable(false)
                    .WithHasDynamicUserSetting(persistUserSettingsId, BestmixToken.Field_Price);

                // The General column gets no column replace action.
                if (siteId != -1)
                {
                    // Replacing on another site's column writes into the selected site, as
                    // ReplacePriceValue shows.
                    field.OnColumnReplaceValues = async rows => await ReplacePriceValue(rows, siteIdEscaped, siteBandCaption);
                }
                
                // Direct cell edits are routed to the helper only for the selected site's column.
                if (siteId == SelectedSite!.Id)
                {
                    field.OnGridCellUserEdited = async args => await _overlayPricesHelper.ValueEdited(args, siteIdEscaped);
                }
            
                field.Band = band;

                // Extra columns are added only to the selected site's band, and each is gated by
                // its own setting or option.
                if (siteId == SelectedSite!.Id)
                {
                    // Site specific: Fixed Cost
                    if (applicationSettings.UseFixedCosts)
                    {
                        var fixedCostField = dataGridContext.AddFieldNumeric(BestmixToken.Field_FixedCost, x => x.OverlaysBySiteId[siteIdEscaped].VisualFixedCostValue, true, _priceValuesDecimals)
                            .WithDynamicIsReadonly<SitePriceOverlayIngredientRow>(x => x.OverlaysBySiteId[siteIdEscaped].IsReadonly)
                            .WithIsSortable(false)
                            .WithHasDynamicUserSetting(persistUserSettingsId, BestmixToken.Field_FixedCost);
                        fixedCostField.OnColumnReplaceValues = async rows => await _overlayPricesHelper.ReplaceFixedCostValue(rows, siteIdEscaped, siteBandCaption); 
                        fixedCostField.OnGridCellUserEdited = async args => await _overlayPricesHelper.FixedCostValueEdited(args, siteIdEscaped); 
                        fixedCostField.Band = band;
                    }

                    // Site specific: Min - Max consumption
                    if (_hasRequiredMultiblendOption)
                    {
                        // With a unit description such as "kg", the unit is passed into the
                        // Minimum/Maximum-with-unit tokens.
                        var minTranslateToken = _unitDescription.IsNotNullOrEmpty() ? BestmixToken.Field_Minimum_Unit.WithParams(_unitDescription) : NorrorelTranslateToken.Minimum;
                        var maxTranslateToken = _unitDescription.IsNotNullOrEmpty() ? BestmixToken.Field_Maximum_Unit.WithParams(_unitDescription) : NorrorelTranslateToken.Maximum; 
                        dataGridContext.AddFieldNumeric(minTranslateToken, x => x.OverlaysBySiteId[siteIdEscaped].VisualMinimumValue, true, _consumptionDecimals)
                            .WithDynamicIsReadonly<SitePriceOverlayIngredientRow>(x => x.OverlaysBySiteId[siteIdEscaped].IsReadonly)
                            .WithIsSortable(false)
                            .WithHasDynamicUserSetting(persistUserSettingsId, NorrorelTranslateToken.Minimum)
                            .WithBand(band);
                        dataGridContext.AddFieldNumeric(maxTranslateToken, x => x.OverlaysBySiteId[siteIdEscaped].VisualMaximumValue, true, _consumptionDecimals)
                            .WithDynamicIsReadonly<SitePriceOverlayIngredientRow>(x => x.OverlaysBySiteId[siteIdEscaped].IsReadonly)
                            .WithIsSortable(false)
                            .WithHasDynamicUserSetting(persistUserSettingsId, NorrorelTranslateToken.Maximum)
                            .WithBand(band);
                    }
                }
            }
        }
        
        dataGridContext.ShowAutoFilterRow = true;

        // The lambda reads Rows on each call. Assigning a new list to Rows, as ResetOverlays does,
        // is therefore picked up without rebuilding the grid.
        dataGridContext.DynamicItems = () => Rows;
        dataGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientPricelistOverlayEdit_PricesGrid_v2);
        DataGridContext = dataGridContext;
        // Must run after DataGridContext is assigned, because ApplyFilterPriceView does nothing
        // while it is null.
        ApplyFilterPriceView();
    }
    
    /// <summary>
    /// Opens a numeric replace dialog for a site column. The result is always written into the
    /// selected site's overlays. On the selected site's own column, each overlay replaces its own
    /// value. On another site's column, that site's shown value is the base. After each row,
    /// inheritance across the row's sites is recomputed and the UI is notified.
    /// </summary>
    private async Task ReplacePriceValue(IList rows, int siteId, string caption)
    {
        // An empty or null selection returns without showing the dialog.
        if (rows == null || rows.Count == 0) return;

        var dialog = new ReplaceNumericalDialogViewModel(
            BestmixToken.UiLabel_ReplacePriceValue.WithParams(caption),
            ReplaceInputType.NumericWithDouble,
            async inputFields =>
            {
                if (siteId == SelectedSite!.Id)
                {
                    // Replace in the selected site
                    foreach (var (row, overlay) in rows.Cast<SitePriceOverlayIngredientRow>().Select(x => (x, x.OverlaysBySiteId[siteId])))
                    {
                        overlay.ReplacePriceValue(inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                        // Recomputes the inherited values of the row's other sites after the
                        // selected site's value changed.
                        _overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysBySiteId);
                        
                        // Notify UI of change
                        row.NotifyOfPropertyChange(nameof(row.OverlaysBySiteId));
                    }
                }
                else
                {
                    // Replace in another site than the SelectedSite
                    foreach (var (row, overlay) in rows.Cast<SitePriceOverlayIngredientRow>().Select(x => (x, x.OverlaysBySiteId[SelectedSite!.Id])))
                    {
                        // NOTE: Use row.OverlaysBySiteId[siteId] and not overlay.SiteId because when other replace options are used, we need the original value, not the calculated value of any overlay!
                        overlay.ReplacePriceValue(row.OverlaysBySiteId[siteId].VisualValue, inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
                        _overlayPricesHelper.ApplyOverlayInheritance(row.OverlaysBySiteId);
                        
                        // Notify UI of change
                        row.NotifyOfPropertyChange(nameof(row.OverlaysBySiteId));
                    }
                }
            });

        await DialogProvider.ShowDialog(dialog);
    }
    
    /// <summary>
    /// Keeps sites with read permission, then those for which the user has Update permission on the
    /// overlay's SiteId security property. The site from the working data set is preselected when
    /// its id is neither -1 nor -2 and it is in the list. Otherwise the first site with another id
    /// is taken, or null if there is none.
    /// </summary>
    private async Task LoadPossibleSites()
    {
        var possibleSites = (await ApiClient.GetListObjects<ListSite>()).Where(x => x.HasReadPermission).ToList();
        var possibleSitesFiltered = Permissions.FilterForGivenDomainTypeSecurityProperty(possibleSites, BestmixDomainType.IngredientPricelistSiteOverlay,
            nameof(SitePriceOverlay.SiteId), EntityPermission.Update);
        
        CachedListSites = possibleSitesFiltered;
        
        if (_workingDataSet.SiteId != -1 && _workingDataSet.SiteId != -2)
            SelectedSite = CachedListSites.FirstOrDefault(s => s.Id == _workingDataSet.SiteId)
                           ?? CachedListSites.FirstOrDefault(x => x.Id != -1 && x.Id != -2);
        else
            SelectedSite = CachedListSites.FirstOrDefault(x => x.Id != -1 && x.Id != -2);
    }

    /// <summary>
    /// A single-select site lookup over CachedListSites, excluding the id -1. It keeps the
    /// selection after choosing and calls SelectedSiteChanged on each pick.
    /// </summary>
    private async Task CreateAndSetSiteSelectionFormContext()
    {
        var formContext = await CommonFormContexts.CreateFormContextForLookupWithSelect<ManageSingleSiteOverlayPricesViewModel, ListSite>
            (this, BestmixDomainType.Site.TranslateToken, x => x.SelectedSite,
                multiSelectMode: false, clearOnSelect: false,
                onSelectItemChanged: SelectedSiteChanged,
                filter: new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.Different, -1),
                listItemsOverride: CachedListSites);
        formContext.ShowLabels = true;
        SelectSiteFormContext = formContext;
    }

    /// <summary>
    /// With pending changes, Yes saves first, and No resets every overlay's current price and fixed
    /// cost to the original values before switching. Cancel restores the previous site and stops.
    /// Without pending changes, it switches directly and reloads the rows.
    /// </summary>
    private async Task SelectedSiteChanged(IEnumerable<ListSite> arg)
    {
        if (await HasPendingChanges())
        {
            var messageBoxResult = DialogProvider.ShowMessageBox(this, 
                NorrorelTranslateToken.MsgBox_SavePendingChanges_Default, NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel);
            if (messageBoxResult == true)
            {
                await SaveChanges();
            }
            else if (messageBoxResult == false)
            {
                // Undo changes by resetting the current persisted values to the original
                foreach (var row in Rows)
                    foreach (var overlay in row.OverlaysBySiteId.Values)
                    {
                        overlay.CurrentPersistedValue = overlay.OriginalPersistedValue;
                        overlay.CurrentFixedCostValue = overlay.OriginalFixedCostValue;
                    }
            }
            else
            {
                // Old selected value must be set to the combobox again, because it is no longer the value on UI:
                var sitePrevious = SelectedSite;
                // The setter ignores an equal value. Going through null makes the second
                // assignment raise PropertyChanged, so the combobox shows the previous site again.
                SelectedSite = null;
                SelectedSite = sitePrevious;
                
                return;
            }
        }
        
        // Takes the first chosen site, or null if the selection is empty.
        SelectedSite = arg.FirstOrDefault();
        await LoadDataRows();
    }

    /// <summary>
    /// Loads the currency units through an ApiFilter on DomainSubTypeName. The stored setting must
    /// name one of them, because First throws when none matches.
    /// </summary>
    private async Task InitializeVisualCurrency()
    {
        var currencies = await ApiClient.GetListObjects<ListUnit>(new ApiFilter()
        {
            { nameof(ListUnit.DomainSubTypeName), BestmixUnitType.CurrencyUnit.Name }
        });
        
        var visualCurrencyId = VisualCurrencyUserSetting;
        var visualCurrency = currencies.First(x => x.Id == visualCurrencyId);
        VisualCurrency = visualCurrency;
        
        CreateVisualCurrencyFormContext(currencies);
    }

    /// <summary>
    /// A lookup with no clear button and no null input, so a currency stays selected. Its caption
    /// comes from a watermark instead of a label.
    /// </summary>
    private void CreateVisualCurrencyFormContext(IEnumerable<ListUnit> currencies)
    {
        var formContext = new NorrorelFormContext2<ManageSingleSiteOverlayPricesViewModel>(this);

        var currencyGridContext = GridContextBuilder.CreateLookupEditContext(currencies);
        formContext.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.VisualCurrency, currencyGridContext, displayWidth: DisplayWidth.W150, onFieldUserEdited: OnVisualCurrencySelected)
            .WithWatermarkToken(BestmixToken.Field_Currency)
            .WithHideClear(true)
            .WithAllowNullInput(false);
        formContext.ShowLabels = false;

        VisualCurrencyContext = formContext;
    }

    /// <summary>
    /// Returns at once for the currency already shown. Otherwise it stores the choice in memory and
    /// in user settings, computes the conversion factor once, and gives each row the new currency
    /// id and each overlay that factor. Rows are not reloaded. The work is synchronous, so a
    /// completed task is returned.
    /// </summary>
    private Task OnVisualCurrencySelected(ListUnit currency)
    {
        if (currency.Id == VisualCurrency?.Id)
        {
            return Task.CompletedTask;
        }

        using (WaitCursor.CreateWaitCursor(false))
        using (new BusyIndicator(this))
        {
            VisualCurrency = currency;
            VisualCurrencyUserSetting = currency.Id;

            var conversionFactor = CalculateConversionFactor();
            
            foreach (var row in Rows)
            {
                row.CurrencyId = VisualCurrency.Id;
                
                foreach (var overlay in row.OverlaysBySiteId.Values)
                {
                    overlay.ConversionFactor = conversionFactor;
                }
            }
        }
        
        return Task.CompletedTask;
    }

    private void BuildIngredientPricesButtons()
    {
        var buttonCollection = new NorrorelMenuItemCollection();

        // FilterEdited is called on the new button's context, as OnPriceViewFilterEdited does
        // after each change.
        var filterButton = CreateIngredientPricesFilterButton();
        filterButton.Filtercontext.FilterEdited();
        
        buttonCollection.Add(filterButton);

        IngredientPricesButtons = buttonCollection;
    }
    
    /// <summary>
    /// The price view comes from user settings and defaults to the All view. The dropdown's
    /// selected values, keyed by PriceViewToken, hold that single view name.
    /// </summary>
    private NorrorelMenuFilterButton CreateIngredientPricesFilterButton()
    {
        PriceViewName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_PriceView.Name) ?? BestmixEntityViewFilter.All.Name;
        
        var priceViewContext = new NorrorelFilterDropdownContext();
        priceViewContext.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(PriceViewName!), BestmixToken.UiLabel_PriceView, OnPriceViewFilterEdited);
        priceViewContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);

        PriceViewToken = BestmixToken.UiLabel_PriceView;
        priceViewContext.SelectedFilterValues.Add(PriceViewToken, []);
        priceViewContext.SelectedFilterValues[PriceViewToken].Add(PriceViewName!);
        IngredientPricesFilterDropdownContext = priceViewContext;
        
        return new NorrorelMenuFilterButton(IngredientPricesFilterDropdownContext);
    }
    
    /// <summary>
    /// Ignores a pick of the current view. Otherwise it stores the view, filters the grid, resets
    /// the dropdown's selection to just this name, and refreshes the first filter button in
    /// IngredientPricesButtons.
    /// </summary>
    private async Task OnPriceViewFilterEdited(FilterArgs arg)
    {
        if (PriceViewName == arg.FilterFieldName) return;

        PriceViewName = arg.FilterFieldName;
        UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_PriceView.Name, PriceViewName);

        ApplyFilterPriceView();

        IngredientPricesFilterDropdownContext!.SelectedFilterValues[PriceViewToken!].Clear();
        IngredientPricesFilterDropdownContext.SelectedFilterValues[PriceViewToken!].Add(PriceViewName);
        IngredientPricesButtons!.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        
        await Task.FromResult(true);
    }
    
    /// <summary>
    /// Only the "with values" view filters rows. It uses HasValues when the multiblend option is on
    /// and HasPrices otherwise. Every other view gets an empty filter.
    /// </summary>
    private void ApplyFilterPriceView()
    {
        if (DataGridContext != null)
        {
            IngredientPricesPriceViewFilter = PriceViewName == BestmixEntityViewFilter.WithValues.Name 
                ? (_hasRequiredMultiblendOption 
                    ? new NorrorelFilter<SitePriceOverlayIngredientRow>(x => x.HasValues, NorrorelFilterOperator.Equal, true) 
                    : new NorrorelFilter<SitePriceOverlayIngredientRow>(x => x.HasPrices, NorrorelFilterOperator.Equal, true)) 
                : new NorrorelFilter<SitePriceOverlayIngredientRow>();
            DataGridContext.FixedFilter = PricesFilter;
        }
    }
    
    /// <summary>
    /// Without update permission for the selected site, this reports no pending changes, so such a
    /// user is never asked to save. Otherwise any row with HasChanges counts.
    /// </summary>
    public override Task<bool> HasPendingChanges()
    {
        if (!CanSave)
        {
            return Task.FromResult(false);
        }
        
        return Task.FromResult(Rows.Where(x => x.HasChanges).ToList().Any());
    }
    
    public override Task<bool> CanClose()
    {
        using (UiThreadInvoker.FocusCleaner)
        {
            // SaveChanges is passed as the save action used when pending changes are handled on
            // close.
            return HandlePendingChanges(SaveChanges);
        }
    }
    
    /// <summary>
    /// Returns true in both paths. With nothing pending, the helper is not called.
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

    private async Task SaveChanges()
    {
        using (new BusyIndicator(this, DataGridContext!))
        {
            await _overlayPricesHelper.SaveChanges(Rows, Entity.Id);
        }
    }

    /// <summary>
    /// The helper checks update permission for the selected site on this pricelist. SelectedSite
    /// must not be null.
    /// </summary>
    public bool CanSave => _overlayPricesHelper.HasUpdatePermissionForSiteOverlay(SelectedSite!.Id, Entity.Id);
    
    public async Task SaveAndClose()
    {
        if (await Save())
        {
            await TryCloseAsync();
        }
    }

    private void CreateButtonBar()
    {
        var buttons = new NorrorelMenuItemCollection();

        // Save, save-and-close and close are always enabled by their lambdas.
        var saveAndClose = ButtonBuilder.CreateSaveCloseButton(this, () => true, 10);
        var save = ButtonBuilder.CreateSaveButton(this, () => true, 20);
        var close = ButtonBuilder.CreateCloseButton(this, () => true, 50);
        buttons.Add(saveAndClose);
        buttons.Add(save);
        buttons.Add(close);
        
        // The reset button is shown only with the reset permission and enabled only through
        // CanExecuteFunction.
        buttons.Add(new NorrorelMenuButton(BestmixToken.UILabel_ResetOverlays, BestmixImage.ResetOverlay, CommandBuilder.Create(ResetOverlays, () => CanExecuteFunction))
            .WithIsVisible(HasFunctionResetOverlays));
        
        Buttons = buttons;
    }

    /// <summary>
    /// Uses the same permission check as CanSave. It also enables the reset button.
    /// </summary>
    public bool CanExecuteFunction => _overlayPricesHelper.HasUpdatePermissionForSiteOverlay(SelectedSite!.Id, Entity.Id);
    
    /// <summary>
    /// After OK, every row's overlay for the selected site has its price and fixed cost replaced
    /// with null. Inheritance is then recomputed per row, so other sites' inherited values follow.
    /// Other sites' own values are left as they are.
    /// </summary>
    private void ResetOverlays()
    {
        if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllPriceOverlays, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.OKCancel, MsgBoxImage.Question) == true)
        {
            using (WaitCursor.CreateWaitCursor(false))
            using (new BusyIndicator(this))
            {
                // IMPORTANT! Fully recreate rows, so it shows that the rows are still there, but have new values
                var newOverlayRows = Rows.ToList();
                
                foreach (var overlayRow in newOverlayRows)
                {
                    foreach (var overlaySitePrice in overlayRow.OverlaysBySiteId.Values)
                    {
                        if (overlaySitePrice.SiteId == SelectedSite!.Id)
                        {
                            overlaySitePrice.ReplacePriceValue(NorrorelReplaceDialogOption.ReplaceWith.Name, null, null);
                            overlaySitePrice.ReplaceFixedCostValue(NorrorelReplaceDialogOption.ReplaceWith.Name, null, null);
                        }
                    }
                    
                    _overlayPricesHelper.ApplyOverlayInheritance(overlayRow.OverlaysBySiteId);
                }

                // Assigning a new list instance gets past the setter's equality check, so Rows
                // raises PropertyChanged even though the row objects are the same.
                Rows = newOverlayRows;
            }
        }
    }
}
