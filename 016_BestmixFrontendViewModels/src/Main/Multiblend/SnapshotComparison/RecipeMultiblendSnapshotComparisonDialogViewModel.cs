/*
 * Runs a dialog that compares snapshots of a multiblend recipe across up to seven tab view models.
 * All tabs share one MultiblendSnapshotComparisonController, and only the tabs allowed by
 * permissions and template settings are added as conductor items. The dialog forwards each site
 * filter, dimension filter, value option, highlight and snapshot reset change to the tabs.
 * OnInitialized runs the setup in a fixed order: default tab, site list and site push, dimension
 * list and dimension push, filter buttons, option forms, then the default value option and
 * highlighting. Activating the consolidated consumption tab switches which site ids feed the site
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Caliburn.Micro;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.SnapshotComparison;

/// <summary>
/// Conductor dialog that owns the tab view models and forwards shared filter and option state to
/// them.
/// </summary>
public class RecipeMultiblendSnapshotComparisonDialogViewModel : DialogViewModelBase, ICanConfirm
{
    private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
    /// <summary>
    /// Built from the client context and handed only to the info-on-top tab.
    /// </summary>
    private readonly WorkingDataSet _wds;
    private readonly MultiblendSnapshotComparisonInfoOnTopControlViewModel _infoOnTopControl;
    private readonly MultiblendSnapshotComparisonRecipesControlViewModel _recipesControl;
    private readonly MultiblendSnapshotComparisonConsumptionControlViewModel _consumptionControl;
    private readonly MultiblendSnapshotComparisonConsolidatedConsumptionControlViewModel _consolidatedConsumptionControl;
    private readonly MultiblendSnapshotComparisonMarketControlViewModel _marketControl;
    private readonly MultiblendSnapshotComparisonStockControlViewModel _stockControl;
    private readonly MultiblendSnapshotComparisonContractStockControlViewModel _contractStockControl;

    public RecipeMultiblendSnapshotComparisonDialogViewModel(RecipeMultiblendViewModelHelper viewModelHelper) : base()
    {
        _viewModelHelper = viewModelHelper;
        // ClientContext comes from the base class, so it is already usable inside this
        // constructor.
        _wds = new WorkingDataSet(ClientContext);

        UseModernStyle = false;
        DialogTitle = NorrorelTranslateToken.FromText(BestmixToken.Dialog_Snapshot_Comparison_Multiblend.TokenTranslatedValue + " " + _viewModelHelper.Entity.DisplayValue);
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(Bestmix.Domain.NorrorelEnums.UserSettingKey.Multiblend_Snapshot_Comparison_Dialog, 800, 600);

        // Created before any tab because every tab constructor takes this same controller
        // instance.
        SnapshotComparisonController = new MultiblendSnapshotComparisonController(this, viewModelHelper);

        // Both filter lists start empty. RepopulateSitesForFilter and
        // RepopulateDimensionsForFilter fill them during OnInitialized.
        SitesForFilter = new NorrorelObservableCollection<ListSite>();
        // Until a site is picked, the tooltip names the global site filter.
        SiteFilterToken = BestmixToken.Button_SiteFilter.WithTooltipParams(BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue);

        DimensionsForFilter = new NorrorelObservableCollection<ListDimension>();
        DimensionFilterToken = BestmixToken.Button_DimensionFilter.WithTooltipParams(BestmixToken.UILabel_ProjectDimensionFilterGlobal.TokenTranslatedValue);

        // These five flags are read once here and never refreshed. The tab-visibility properties
        // further down are recomputed on every read.
        IsMultiSite = _viewModelHelper.IsMultiSiteType;
        IsMultiDimension = _viewModelHelper.IsMultiDimensionType;
        IsMarketVisible = _viewModelHelper.MarketUsage.IsVisible();
        IsStockVisible = _viewModelHelper.StockUsage.IsVisible();
        IsContractStockVisible = _viewModelHelper.ContractStockUsage.IsVisible();


        // Each tab gets its own per-user template key so each grid keeps separate layout settings.
        _infoOnTopControl = new MultiblendSnapshotComparisonInfoOnTopControlViewModel(SnapshotComparisonController, _wds, _viewModelHelper.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.Multiblend_SnapshotComparisonDialog_InfoOnTop_Grid));
        _recipesControl = new MultiblendSnapshotComparisonRecipesControlViewModel(SnapshotComparisonController, _viewModelHelper.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.Multiblend_SnapshotComparisonDialog_Recipes_Grid));
        _consumptionControl = new MultiblendSnapshotComparisonConsumptionControlViewModel(SnapshotComparisonController, _viewModelHelper.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.Multiblend_SnapshotComparisonDialog_Consumption_Grid));
        _consolidatedConsumptionControl = new MultiblendSnapshotComparisonConsolidatedConsumptionControlViewModel(SnapshotComparisonController, _viewModelHelper.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.Multiblend_SnapshotComparisonDialog_ConsolidatedConsumption_Grid));
        _marketControl = new MultiblendSnapshotComparisonMarketControlViewModel(SnapshotComparisonController, _viewModelHelper.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.Multiblend_SnapshotComparisonDialog_Market_Grid));
        _stockControl = new MultiblendSnapshotComparisonStockControlViewModel(SnapshotComparisonController, _viewModelHelper.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.Multiblend_SnapshotComparisonDialog_Stock_Grid));
        _contractStockControl = new MultiblendSnapshotComparisonContractStockControlViewModel(SnapshotComparisonController, _viewModelHelper.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.Multiblend_SnapshotComparisonDialog_ContractStock_Grid));


        // The info-on-top tab is always added. Market, stock and contract stock need both the
        // materials tab and their own usage flag. Tabs left out of Items still exist and still
        // receive the forwarded filter and option calls below.
        Items.Add(_infoOnTopControl);
        if (IsFormulasVisible)
            Items.Add(_recipesControl);
        if (IsMaterialsVisible)
            Items.Add(_consumptionControl);
        if (IsConsolidatedMaterialsVisible)
            Items.Add(_consolidatedConsumptionControl);
        if (IsMaterialsVisible && IsMarketVisible)
            Items.Add(_marketControl);
        if (IsMaterialsVisible && IsStockVisible)
            Items.Add(_stockControl);
        if (IsMaterialsVisible && IsContractStockVisible)
            Items.Add(_contractStockControl);

        // The interface-typed properties are what the forwarding methods call, so every tab is
        // reachable through them whether or not it was added to Items.
        InfoOnTopControl = _infoOnTopControl;
        RecipesControl = _recipesControl;
        ConsumptionControl = _consumptionControl;
        ConsolidatedConsumptionControl = _consolidatedConsumptionControl;
        MarketControl = _marketControl;
        StockControl = _stockControl;
        ContractStockControl = _contractStockControl;

        // Switches the site filter source when the consolidated tab is shown or hidden. Cleanup
        // removes both handlers.
        ConsolidatedConsumptionControl.Activated += OnConsolidatedMaterialsTabActivated;
        ConsolidatedConsumptionControl.Deactivated += OnConsolidatedMaterialsTabDeactivated;
    }

    /// <summary>
    /// Runs the base cleanup first, then detaches the two handlers added in the constructor.
    /// </summary>
    public override async Task Cleanup()
    {
        await base.Cleanup();
        ConsolidatedConsumptionControl.Activated -= OnConsolidatedMaterialsTabActivated;
        ConsolidatedConsumptionControl.Deactivated -= OnConsolidatedMaterialsTabDeactivated;
    }


    public override NorrorelImage Image => BestmixImage.CompareSnapshot;

    #region Properties

    public MultiblendSnapshotComparisonController SnapshotComparisonController { get; }


    public bool IsMultiSite { get; }
    public bool IsMultiDimension { get; }

    /// <summary>
    /// Set once by CreateAndSetFilterButtonBar during initialization.
    /// </summary>
    private NorrorelMenuItemCollection filterButtons;

    public NorrorelMenuItemCollection FilterButtons
    {
        get => filterButtons;
        private set
        {
            if (Equals(filterButtons, value)) return;
            filterButtons = value;
            OnPropertyChanged(nameof(FilterButtons));
        }
    }

    /// <summary>
    /// Passed as the first argument to GetSiteIds, so it decides which site ids
    /// RepopulateSitesForFilter offers.
    /// </summary>
    private bool isConsolidatedTabSelected;

    public bool IsConsolidatedTabSelected
    {
        get => isConsolidatedTabSelected;
        private set
        {
            if (isConsolidatedTabSelected == value) return;
            isConsolidatedTabSelected = value;
            OnPropertyChanged(nameof(IsConsolidatedTabSelected));
        }
    }

    public NorrorelObservableCollection<ListSite> SitesForFilter { get; }

    private ListSite selectedSiteForFilter;

    /// <summary>
    /// Setting this only updates the bindings, including SiteFilterDisplayValue. Tabs learn about a
    /// site only through SiteFilterSelected.
    /// </summary>
    public ListSite SelectedSiteForFilter
    {
        get => selectedSiteForFilter;
        set
        {
            if (Equals(selectedSiteForFilter, value)) return;
            selectedSiteForFilter = value;
            OnPropertyChanged(nameof(SiteFilterDisplayValue));
            OnPropertyChanged(nameof(SelectedSiteForFilter));
        }
    }

    /// <summary>
    /// Empty when nothing is selected or the global entry (Id -1) is. Otherwise it reads " - ", the
    /// "filter on" label and the site description.
    /// </summary>
    public string SiteFilterDisplayValue => SelectedSiteForFilter is not { Id: not -1 } ? "" : " - " + BestmixToken.UILabel_ProjectSiteFilterOn.TokenTranslatedValue + " " + SelectedSiteForFilter?.DescriptionOrNoDescription;

    private NorrorelTranslateToken siteFilterToken;

    /// <summary>
    /// The filter button reads this through a lambda, so reassigning it updates the button's text
    /// and tooltip.
    /// </summary>
    public NorrorelTranslateToken SiteFilterToken
    {
        get => siteFilterToken;
        set
        {
            if (Equals(siteFilterToken, value)) return;
            siteFilterToken = value;
            OnPropertyChanged(nameof(SiteFilterToken));
        }
    }

    public NorrorelObservableCollection<ListDimension> DimensionsForFilter { get; }

    private ListDimension selectedDimensionForFilter;

    /// <summary>
    /// Like the site selection, setting this notifies no tab. DimensionFilterSelected does that.
    /// </summary>
    public ListDimension SelectedDimensionForFilter
    {
        get => selectedDimensionForFilter;
        set
        {
            if (Equals(selectedDimensionForFilter, value)) return;
            selectedDimensionForFilter = value;
            OnPropertyChanged(nameof(DimensionFilterDisplayValue));
            OnPropertyChanged(nameof(SelectedDimensionForFilter));
        }
    }

    /// <summary>
    /// Empty for no selection or Id -1. Otherwise it shows the "filter on" label followed by the
    /// dimension description.
    /// </summary>
    public string DimensionFilterDisplayValue => SelectedDimensionForFilter is not { Id: not -1 } ? "" : " - " + BestmixToken.UILabel_ProjectDimensionFilterOn.TokenTranslatedValue + " " + SelectedDimensionForFilter?.DescriptionOrNoDescription;

    private NorrorelTranslateToken dimensionFilterToken;

    /// <summary>
    /// Read by the dimension filter button through a lambda.
    /// </summary>
    public NorrorelTranslateToken DimensionFilterToken
    {
        get => dimensionFilterToken;
        set
        {
            if (Equals(dimensionFilterToken, value)) return;
            dimensionFilterToken = value;
            OnPropertyChanged(nameof(DimensionFilterToken));
        }
    }

    #endregion

    #region Tabs

    public IMultiblendSnapshotComparisonTabViewModel InfoOnTopControl { get; }
    public IMultiblendSnapshotComparisonTabViewModel RecipesControl { get; }
    public IMultiblendSnapshotComparisonTabViewModel ConsumptionControl { get; }
    public IMultiblendSnapshotComparisonTabViewModel ConsolidatedConsumptionControl { get; }
    public IMultiblendSnapshotComparisonTabViewModel MarketControl { get; }
    public IMultiblendSnapshotComparisonTabViewModel StockControl { get; }
    public IMultiblendSnapshotComparisonTabViewModel ContractStockControl { get; }

    #endregion

    #region Rights

    /// <summary>
    /// Needs both the function permission and the template's tab settings. A null template or
    /// missing settings makes the comparison with true false.
    /// </summary>
    public bool IsFormulasVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendEdit_Tab_Recipes) &&
                                     ((FormulaProjectTemplate)_viewModelHelper.ProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.FormulaProjectTabKey.Recipes.Name) == true;

    public bool IsMaterialsVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendEdit_Tab_Materials) &&
                                      ((FormulaProjectTemplate)_viewModelHelper.ProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.FormulaProjectTabKey.Materials.Name) == true;

    public bool IsConsolidatedMaterialsVisible => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendEdit_Tab_ConsolidatedMaterials) &&
                                                  ((FormulaProjectTemplate)_viewModelHelper.ProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(TabKeys.FormulaProjectTabKey.ConsolidatedMaterials.Name) == true;

    public bool HasFunctionClearSnapshot => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_ClearSnapshot, false);

    /// <summary>
    /// Fixed at construction from the helper's usage settings.
    /// </summary>
    public bool IsMarketVisible { get; }
    public bool IsStockVisible { get; }
    public bool IsContractStockVisible { get; }

    /// <summary>
    /// These two permissions decide whether CreateAndSetFilterButtonBar creates each filter button
    /// at all.
    /// </summary>
    private bool HasFunctionSiteFilter => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_SiteFilter, false);
    private bool HasFunctionDimensionFilter => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeMultiblendFunction_DimensionFilter, false);

    #endregion

    #region CreateOnInitialize Methods

    /// <summary>
    /// The order matters. The default tab is activated first; if that is the consolidated tab, its
    /// Activated handler may already repopulate the sites once. SiteFilterSelected then pushes the
    /// current site to every tab even when the selection did not change. Filter buttons and option
    /// forms are built only after both lists are filled. The closing two calls set the default
    /// value option and turn highlighting on.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await ActivateDefaultTab();
        await RepopulateSitesForFilter();
        await SiteFilterSelected(SelectedSiteForFilter);
        await RepopulateDimensionsForFilter();

        // The dimension list is sorted by Id, so with ids 1, 2 and 3 this picks Id 2. With a
        // single dimension it picks that one.
        if (IsMultiDimension && DimensionsForFilter.Any())
        {
            var secondDimension = DimensionsForFilter.Count > 1 ? DimensionsForFilter[1] : DimensionsForFilter[0];
            await DimensionFilterSelected(secondDimension);
        }
        else
            await DimensionIdSelected(_viewModelHelper.CurrentDimensionId);

        CreateAndSetFilterButtonBar();
        CreateAndSetOptionFormContexts();
        await OnValueOptionChanged(BestmixSequenceComparisonValue.Value.Name);
        await OnHighlightCheckboxChanged(true);
    }

    /// <summary>
    /// The materials tab wins whenever it is visible, whatever DefaultTabName says. Otherwise the
    /// template's default name is matched case-sensitively against "Recipes" or
    /// "ConsolidatedMaterials", and only when that tab is visible.
    /// </summary>
    private async Task ActivateDefaultTab()
    {
        if (IsMaterialsVisible)
            await ActivateItemAsync(_consumptionControl);
        else
        {
            // Like the visibility properties, this cast and chain are null-checked. Without a
            // template with TabSettings the info-on-top tab is activated.
            var defaultTabName = ((FormulaProjectTemplate)_viewModelHelper.ProjectTemplate)?.TemplateSettings?.TabSettings?.DefaultTabName;
            if (IsFormulasVisible && defaultTabName == "Recipes")
                await ActivateItemAsync(_recipesControl);
            else if (IsConsolidatedMaterialsVisible && defaultTabName == "ConsolidatedMaterials")
                await ActivateItemAsync(_consolidatedConsumptionControl);
            else
                await ActivateItemAsync(_infoOnTopControl);
        }
    }

    #endregion

    #region Site Filter

    /// <summary>
    /// Rebuilds the site choices from the helper's site ids for the current tab context. A global
    /// pseudo-site with Id -1 comes first when there are zero or several ids. The real sites
    /// follow, sorted by description text. The selection is replaced only when it is null or its Id
    /// is not among the current ids.
    /// </summary>
    public async Task RepopulateSitesForFilter()
    {
        var globalSite = new ListSite { Id = -1, Description = new MultiLanguageTextDto(BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue) };

        var sites = new List<ListSite>();

        var siteIds = _viewModelHelper.GetSiteIds(IsConsolidatedTabSelected, true);
        if (siteIds.Count == 0 || siteIds.Count > 1)
            sites.Add(globalSite);

        // Fetches all sites and keeps only those whose Id is in siteIds.
        sites.AddRange((await ApiClient.GetListObjects<ListSite>()).Where(x => siteIds.Contains(x.Id)).OrderBy(x => x.DescriptionText));

        // Cleared and refilled in place, so the filter button's list, which holds this same
        // collection, updates without being rebuilt.
        SitesForFilter.Clear();
        SitesForFilter.AddRange(sites);

        // A global selection has Id -1, which normally is not in siteIds. For example, with ids
        // {3, 7} the global entry is selected again and Id -1 is pushed to the tabs on every
        // repopulate.
        if (SelectedSiteForFilter == null || !siteIds.Contains(SelectedSiteForFilter.Id))
        {
            SelectedSiteForFilter = globalSite;
            // With exactly one id no global entry was added, so the list holds at most that site.
            // If the API did not return it, the selection stays global.
            if (siteIds.Count == 1)
            {
                var theSite = sites.SingleOrDefault();
                if (theSite != null)
                    SelectedSiteForFilter = theSite;
            }

            // Updates the tooltip and forwards the new selection to the tabs.
            await SiteFilterUpdated(SelectedSiteForFilter);
        }

        // For single-site entities the selection is overwritten with the entity's site after the
        // tabs were notified, and this assignment notifies no tab.
        if (!IsMultiSite)
            SelectedSiteForFilter = _viewModelHelper.Entity.Site;
    }

    /// <summary>
    /// Command target of the site list in the filter button. The argument is the clicked list item.
    /// The tooltip is updated before the tabs are told.
    /// </summary>
    private async Task SiteFilterUpdated(object arg)
    {
        var selectedSite = arg.Cast<ListSite>();
        SiteFilterToken = BestmixToken.Button_SiteFilter.WithTooltipParams(selectedSite.DescriptionOrNoDescription);
        
        await SiteFilterSelected(selectedSite);
    }
    
    /// <summary>
    /// Stores the selection. For a non-null site it forwards the Id to each tab, with -1 meaning
    /// global. A null site clears the selection and notifies nothing. Market, stock and contract
    /// stock are skipped when their usage is hidden.
    /// </summary>
    public async Task SiteFilterSelected(ListSite selectedSite)
    {
        SelectedSiteForFilter = selectedSite;

        if (selectedSite != null)
        {
            await InfoOnTopControl.OnAfterSiteFilterSelected(selectedSite.Id);
            await RecipesControl.OnAfterSiteFilterSelected(selectedSite.Id);
            await ConsumptionControl.OnAfterSiteFilterSelected(selectedSite.Id);
            await ConsolidatedConsumptionControl.OnAfterSiteFilterSelected(selectedSite.Id);
            if (IsMarketVisible)
                await MarketControl.OnAfterSiteFilterSelected(selectedSite.Id);
            if (IsStockVisible)
                await StockControl.OnAfterSiteFilterSelected(selectedSite.Id);
            if (IsContractStockVisible)
                await ContractStockControl.OnAfterSiteFilterSelected(selectedSite.Id);
        }
    }

    /// <summary>
    /// Marks the consolidated context so GetSiteIds returns that tab's sites, then rebuilds the
    /// list.
    /// </summary>
    private async Task OnConsolidatedMaterialsTabActivated(object sender, ActivationEventArgs e)
    {
        IsConsolidatedTabSelected = true;
        await RepopulateSitesForFilter();
    }

    /// <summary>
    /// Skipped when the tab deactivates because it is closing, so no repopulate runs while the
    /// dialog shuts down.
    /// </summary>
    private async Task OnConsolidatedMaterialsTabDeactivated(object sender, DeactivationEventArgs e)
    {
        if (!e.WasClosed)
        {
            IsConsolidatedTabSelected = false;
            await RepopulateSitesForFilter();
        }
    }

    #endregion

    #region Dimension Filter

    /// <summary>
    /// Builds the optional site and dimension filter buttons, depending on permissions. Each button
    /// is shown only for multi-site or multi-dimension entities. Each holds a dropdown bound to the
    /// live filter collection and shows the description or its fallback. FilterButtons is replaced
    /// as a whole.
    /// </summary>
    public void CreateAndSetFilterButtonBar()
    {
        var buttons = new NorrorelMenuItemCollection();

        if (HasFunctionSiteFilter)
        {
            var siteFilterButton = new NorrorelMenuButton(() => SiteFilterToken, () => BestmixImage.SiteFilter, null, () => true, 80, BestmixToken.Button_SiteFilter.Name) { Type = Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton.ButtonType.DynamicFilteredList };

            siteFilterButton.WithDynamicIsVisible(() => IsMultiSite);
            var siteFilterList = new NorrorelMenuButtonList(SitesForFilter, null, NorrorelImage.None, CommandBuilder.CreateAsync(SiteFilterUpdated), () => true) { DisplayMemberPath = nameof(ListSite.DescriptionOrNoDescription) };
            
            siteFilterButton.Items.Add(siteFilterList);
            buttons.Add(siteFilterButton);
        }

        if (HasFunctionDimensionFilter)
        {
            var dimensionFilterButton = new NorrorelMenuButton(() => DimensionFilterToken, () => BestmixImage.DimensionFilter, null, () => true, 82, BestmixToken.Button_DimensionFilter.Name) { Type = Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton.ButtonType.DynamicFilteredList };

            dimensionFilterButton.WithDynamicIsVisible(() => IsMultiDimension);
            var dimensionFilterList = new NorrorelMenuButtonList(DimensionsForFilter, null, NorrorelImage.None, CommandBuilder.CreateAsync(DimensionFilterUpdated), () => true) { DisplayMemberPath = nameof(ListDimension.DescriptionOrNoDescription)};

            dimensionFilterButton.Items.Add(dimensionFilterList);
            buttons.Add(dimensionFilterButton);
        }

        FilterButtons = buttons;
    }

    /// <summary>
    /// Keeps only the dimensions the helper reports, ordered by Id, with no global entry. The
    /// current selection is not checked or reset here.
    /// </summary>
    public async Task RepopulateDimensionsForFilter()
    {
        var dimensions = (await ApiClient.GetListObjects<ListDimension>()).ToList();

        var dimensionIds = _viewModelHelper.GetDimensionIds();

        dimensions = dimensions.Where(x => dimensionIds.Contains(x.Id)).OrderBy(x => x.Id).ToList();

        DimensionsForFilter.Clear();
        DimensionsForFilter.AddRange(dimensions);
    }

    /// <summary>
    /// Command target of the dimension list. It updates the tooltip, then selects and forwards the
    /// dimension.
    /// </summary>
    private async Task DimensionFilterUpdated(object arg)
    {
        var selectedDimension = arg.Cast<ListDimension>();
        DimensionFilterToken = BestmixToken.Button_DimensionFilter.WithTooltipParams(selectedDimension.DescriptionOrNoDescription);
        
        await DimensionFilterSelected(selectedDimension);
    }

    /// <summary>
    /// Stores the selection and forwards its Id to the tabs. A null dimension notifies no tab.
    /// </summary>
    public async Task DimensionFilterSelected(ListDimension selectedDimension)
    {
        SelectedDimensionForFilter = selectedDimension;

        if (selectedDimension != null)
            await DimensionIdSelected(selectedDimension.Id);
    }

    /// <summary>
    /// Forwards a dimension id to every tab, and to market, stock and contract stock only when
    /// their usage is visible. OnInitialized also calls it directly with the helper's current id.
    /// </summary>
    private async Task DimensionIdSelected(int selectedDimensionId)
    {
        await InfoOnTopControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        await RecipesControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        await ConsumptionControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        await ConsolidatedConsumptionControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        if (IsMarketVisible)
            await MarketControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        if (IsStockVisible)
            await StockControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        if (IsContractStockVisible)
            await ContractStockControl.OnAfterDimensionFilterSelected(selectedDimensionId);
    }

    #endregion

    #region Option FormButtons and Highlight Checkbox

    /// <summary>
    /// All three form contexts edit this dialog itself. The value lookup offers every
    /// BestmixSequenceComparisonValue and shows no labels. The reset button exists only with the
    /// clear-snapshot permission, so OptionResetButtonFormContext stays null without it. The
    /// highlight checkbox is the one form that shows its label.
    /// </summary>
    private void CreateAndSetOptionFormContexts()
    {
        OptionValuesFormContext = new NorrorelFormContext<RecipeMultiblendSnapshotComparisonDialogViewModel>() { Entity = this, ShowLabels = false };
        OptionValuesFormContext.AddFieldEnumLookup(NorrorelTranslateToken.Empty, x => x.ValueOptionName, BestmixSequenceComparisonValue.GetAll(), OnValueOptionChanged, (DisplayWidth)150, false);

        if (HasFunctionClearSnapshot)
        {
            OptionResetButtonFormContext = new NorrorelFormContext<RecipeMultiblendSnapshotComparisonDialogViewModel>() { Entity = this, ShowLabels = false };
            OptionResetButtonFormContext.AddFieldRoundedButton(NorrorelTranslateToken.Empty, BestmixToken.Button_ClearSnapshots, (DisplayWidth)150, _ => ResetSnapshots());
        }

        OptionHighlightFormContext = new NorrorelFormContext<RecipeMultiblendSnapshotComparisonDialogViewModel>() { Entity = this };
        OptionHighlightFormContext.AddFieldCheckBox(BestmixToken.Field_HighlightChangedValues, x => x.HighLight, OnHighlightCheckboxChanged);
    }

    /// <summary>
    /// Used as the lookup's change callback and at startup with the default value option. It stores
    /// the name for the binding, then awaits each tab in turn.
    /// </summary>
    private async Task OnValueOptionChanged(string valueOptionName)
    {
        ValueOptionName = valueOptionName;

        await InfoOnTopControl.OnValueOptionChanged(valueOptionName);
        await RecipesControl.OnValueOptionChanged(valueOptionName);
        await ConsumptionControl.OnValueOptionChanged(valueOptionName);
        await ConsolidatedConsumptionControl.OnValueOptionChanged(valueOptionName);
        if (IsMarketVisible)
            await MarketControl.OnValueOptionChanged(valueOptionName);
        if (IsStockVisible)
            await StockControl.OnValueOptionChanged(valueOptionName);
        if (IsContractStockVisible)
            await ContractStockControl.OnValueOptionChanged(valueOptionName);
    }
    
    /// <summary>
    /// The helper's snapshots are reset before the tabs refresh, so the tabs reload from the reset
    /// state. The wait cursor and busy indicator stay up until the last tab finishes, and are
    /// disposed even if a tab throws.
    /// </summary>
    private async Task ResetSnapshots()
    {
        using (WaitCursor.CreateWaitCursor(false))
        using (new BusyIndicator(this))
        {
            _viewModelHelper.OnResetSnapshots();
            await InfoOnTopControl.OnAfterResetSnapshots();
            await RecipesControl.OnAfterResetSnapshots();
            await ConsumptionControl.OnAfterResetSnapshots();
            await ConsolidatedConsumptionControl.OnAfterResetSnapshots();
            if (IsMarketVisible)
                await MarketControl.OnAfterResetSnapshots();
            if (IsStockVisible)
                await StockControl.OnAfterResetSnapshots();
            if (IsContractStockVisible)
                await ContractStockControl.OnAfterResetSnapshots();
        }
    }
    
    /// <summary>
    /// Calls every tab synchronously and returns a completed task so it fits the checkbox's
    /// Task-returning callback.
    /// </summary>
    private Task OnHighlightCheckboxChanged(bool highLight)
    {
        HighLight = highLight;
        
        InfoOnTopControl.OnHighlightCheckboxChanged(highLight);
        RecipesControl.OnHighlightCheckboxChanged(highLight);
        ConsumptionControl.OnHighlightCheckboxChanged(highLight);
        ConsolidatedConsumptionControl.OnHighlightCheckboxChanged(highLight);
        if (IsMarketVisible)
            MarketControl.OnHighlightCheckboxChanged(highLight);
        if (IsStockVisible)
            StockControl.OnHighlightCheckboxChanged(highLight);
        if (IsContractStockVisible)
            ContractStockControl.OnHighlightCheckboxChanged(highLight);

        return Task.CompletedTask;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Like the two form contexts below, set only by CreateAndSetOptionFormContexts.
    /// </summary>
    private NorrorelFormContext<RecipeMultiblendSnapshotComparisonDialogViewModel> optionValuesFormContext;

    public NorrorelFormContext<RecipeMultiblendSnapshotComparisonDialogViewModel> OptionValuesFormContext
    {
        get => optionValuesFormContext;
        private set
        {
            if (Equals(optionValuesFormContext, value)) return;
            optionValuesFormContext = value;
            OnPropertyChanged(nameof(OptionValuesFormContext));
        }
    }

    private NorrorelFormContext<RecipeMultiblendSnapshotComparisonDialogViewModel> optionResetButtonFormContext;

    public NorrorelFormContext<RecipeMultiblendSnapshotComparisonDialogViewModel> OptionResetButtonFormContext
    {
        get => optionResetButtonFormContext;
        private set
        {
            if (Equals(optionResetButtonFormContext, value)) return;
            optionResetButtonFormContext = value;
            OnPropertyChanged(nameof(OptionResetButtonFormContext));
        }
    }

    private NorrorelFormContext<RecipeMultiblendSnapshotComparisonDialogViewModel> optionHighlightFormContext;

    public NorrorelFormContext<RecipeMultiblendSnapshotComparisonDialogViewModel> OptionHighlightFormContext
    {
        get => optionHighlightFormContext;
        private set
        {
            if (Equals(optionHighlightFormContext, value)) return;
            optionHighlightFormContext = value;
            OnPropertyChanged(nameof(OptionHighlightFormContext));
        }
    }

    private string valueOptionName;

    /// <summary>
    /// Bound by the enum lookup, and compared ordinally so that only a real change raises the
    /// notification.
    /// </summary>
    public string ValueOptionName
    {
        get => valueOptionName;
        set
        {
            if (string.Equals(valueOptionName, value, StringComparison.Ordinal)) return;
            valueOptionName = value;
            OnPropertyChanged(nameof(ValueOptionName));
        }
    }

    private bool highLight;

    /// <summary>
    /// Bound by the highlight checkbox and first set to true at the end of OnInitialized.
    /// </summary>
    public bool HighLight
    {
        get => highLight;
        set
        {
            if (highLight == value) return;
            highLight = value;
            OnPropertyChanged(nameof(HighLight));
        }
    }

    #endregion
}
