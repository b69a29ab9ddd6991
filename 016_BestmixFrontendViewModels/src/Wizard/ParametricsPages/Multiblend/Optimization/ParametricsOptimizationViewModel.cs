/*
 * Hosts two child result grids on a wizard page, per-material consumption and consolidated
 * consumption, and keeps both in step with one shared set of options and filters. Every change to
 * the value option, the highlight flag, the site filter or the dimension filter is forwarded to
 * both controls in turn. Stored user settings are applied on initialization, and changes are
 * written back only after that point. The site list depends on which tab is active and on the
 * selected dimension, so tab switches and dimension choices rebuild it. On activation, rows are
 * rebuilt only when the shared state reports pending changes.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization;

public partial class ParametricsOptimizationViewModel : WizardPageViewModelBase, IWizardFinisher
{
    /// <summary>
    /// Passed to both child controls, so they work on the same data; its HasPendingChanges flag
    /// decides whether OnActivated rebuilds their rows.
    /// </summary>
    private readonly SharedBlendOptimizationParametrics _sharedState;
    private readonly MultiblendOptimizationParametricsConsumptionControlViewModel _materialsConsumptionControl;
    private readonly MultiblendOptimizationParametricsConsolidatedConsumptionControlViewModel
        _materialsConsolidatedConsumptionControl;

    /// <summary>
    /// Holds the Id -1 "all sites" entry when the user has the all-sites permission, otherwise a
    /// plain ListSite. It is put at the top of the site list and used as the fallback selection.
    /// </summary>
    private readonly ListSite _allSitesRow;

    /// <summary>
    /// Set only at the end of OnInitialized, so PersistUserSetting ignores the property writes made
    /// while stored settings are being applied.
    /// </summary>
    private bool _isInitialized;

    private NorrorelTranslateToken _displayToken;

    public ParametricsOptimizationViewModel(
        SharedBlendOptimizationParametrics sharedState,
        ListSite site
    )
    {
        ArgumentNullException.ThrowIfNull(sharedState);

        _sharedState = sharedState;

        _displayToken = Header = BestmixToken.UiLabel_Parametrics;

        _materialsConsumptionControl = new MultiblendOptimizationParametricsConsumptionControlViewModel(
            _sharedState,
            _sharedState.ViewModelHelper.GetOrCreateUserTemplateKey(
                UserSettingKey.Multiblend_OptimzationParametricsDialog_Consumption_Grid
            )
        );
        _materialsConsolidatedConsumptionControl = new MultiblendOptimizationParametricsConsolidatedConsumptionControlViewModel(
            _sharedState,
            _sharedState.ViewModelHelper.GetOrCreateUserTemplateKey(
                UserSettingKey.Multiblend_OptimzationParametricsDialog_ConsolidatedConsumption_Grid
            )
        );

        // Tracks which tab is active, because the sites offered in the filter depend on it; the
        // handlers are removed again in OnDeactivated when the page closes.
        _materialsConsolidatedConsumptionControl.Activated += OnConsolidatedMaterialsTabActivated;
        _materialsConsolidatedConsumptionControl.Deactivated += OnConsolidatedMaterialsTabDeactivated;

        // The order of Items sets the tab order, and the per-material grid is shown first.
        Items.Add(_materialsConsumptionControl);
        Items.Add(_materialsConsolidatedConsumptionControl);

        ActiveItem = _materialsConsumptionControl;

        MaterialsConsumptionControl = _materialsConsumptionControl;
        MaterialsConsolidatedConsumptionControl = _materialsConsolidatedConsumptionControl;

        IsMultiDimension = _sharedState.ViewModelHelper.Entity.IsMultiDimension;
        IsMultiSite = _sharedState.ViewModelHelper.Entity.IsMultiSite;

        SitesForFilter = new NorrorelObservableCollection<ListSite>();
        SiteFilterToken = BestmixToken.Button_SiteFilter.WithTooltipParams(
            BestmixToken.UILabel_ProjectSiteFilterGlobal.TokenTranslatedValue
        );

        DimensionsForFilter = new NorrorelObservableCollection<ListDimension>();
        DimensionFilterToken = BestmixToken.Button_DimensionFilter.WithTooltipParams(
            BestmixToken.UILabel_ProjectDimensionFilterGlobal.TokenTranslatedValue
        );

        // The all-sites entry gets Id -1, the same value the constructor and the dimension lookup
        // treat as "no single choice".
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.Site_AllSitesFiltering))
        {
            _allSitesRow = new ListSite
            {
                Id = -1,
                Code = BestmixToken.UiLabel_AllSites.TokenTranslatedValue,
                Permission = EntityPermission.Read,
            };
        }
        else
        {
            _allSitesRow = new ListSite();
        }

        // A null site or one with Id -1 selects the all-sites entry; any other site is used as
        // given.
        SelectedSiteForFilter = site == null || site.Id == -1
            ? _allSitesRow
            : site;

        // Example: with several dimensions and CurrentDimensionId -1, FirstDimensionId is used;
        // otherwise CurrentDimensionId is used. A result of 0 leaves SelectedDimensionForFilter
        // null.
        var filteringDimensionId = IsMultiDimension
            && _sharedState.ViewModelHelper.CurrentDimensionId == -1
                ? _sharedState.ViewModelHelper.FirstDimensionId
                : _sharedState.ViewModelHelper.CurrentDimensionId;

        if (filteringDimensionId != 0)
        {
            SelectedDimensionForFilter = ApiClient.ListObjectCache.Get<ListDimension>(
                filteringDimensionId,
                true
            );
        }
    }

    public override NorrorelTranslateToken DisplayToken => _displayToken;

    /// <summary>
    /// Order matters: settings are applied before the form and filter contexts exist, and
    /// _isInitialized is set last, so loading settings does not save them back.
    /// </summary>
    public override async Task OnInitialized()
    {
        await ApplyUserSettings();
        await InitializeShellFormContexts();
        _isInitialized = true;
    }

    /// <summary>
    /// Both controls are rebuilt with the current site Id and dimension Id (0 when no dimension is
    /// selected), and then the flag is cleared. Activating the page again does nothing until the
    /// shared state is marked pending once more.
    /// </summary>
    public override async Task OnActivated()
    {
        if (_sharedState.HasPendingChanges)
        {
            var selectedSiteId = SelectedSiteForFilter.Id;
            var selectedDimensionId = SelectedDimensionForFilter?.Id ?? 0;

            await MaterialsConsumptionControl.RebuildAndPopulateRows(
                selectedDimensionId,
                selectedSiteId,
                ValueOptionName
            );
            await MaterialsConsolidatedConsumptionControl.RebuildAndPopulateRows(
                selectedDimensionId,
                selectedSiteId,
                ValueOptionName
            );

            // Tells the user the optimization run stopped at its step limit; this is checked only
            // while pending changes are being applied.
            if (_sharedState.OptimizationParametricsResult.StoppedAtMaxStepCount)
            {
                DialogProvider.ShowMessageBox(
                    this,
                    BestmixToken.MsgBox_Multiblend_OptimizationParametrics_StoppedAtMaxSteps,
                    BestmixToken.MsgBox_OptimizationParametrics,
                    MsgBoxButton.OK,
                    MsgBoxImage.Information
                );
            }

            _sharedState.HasPendingChanges = false;
        }
    }

    /// <summary>
    /// Unsubscribes only on close, because a plain deactivation can be followed by reactivation of
    /// the same page.
    /// </summary>
    public override Task OnDeactivated(bool close)
    {
        if (close)
        {
            _materialsConsolidatedConsumptionControl.Activated -= OnConsolidatedMaterialsTabActivated;
            _materialsConsolidatedConsumptionControl.Deactivated -= OnConsolidatedMaterialsTabDeactivated;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The page has nothing to validate, so it never blocks wizard navigation.
    /// </summary>
    public override Task<bool> EvaluatePage() => Task.FromResult(true);

    // --- Option Shell FormContexts ---

    private NorrorelFormContext<ParametricsOptimizationViewModel> _optionValuesFormContext;

    public NorrorelFormContext<ParametricsOptimizationViewModel> OptionValuesFormContext
    {
        get => _optionValuesFormContext;
        private set
        {
            if (Equals(_optionValuesFormContext, value)) return;
            _optionValuesFormContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelFormContext<ParametricsOptimizationViewModel> _optionHighlightFormContext;

    public NorrorelFormContext<ParametricsOptimizationViewModel> OptionHighlightFormContext
    {
        get => _optionHighlightFormContext;
        private set
        {
            if (Equals(_optionHighlightFormContext, value)) return;
            _optionHighlightFormContext = value;
            OnPropertyChanged();
        }
    }

    // --- Option Shell Bindable Properties ---

    private string _valueOptionName;

    public string ValueOptionName
    {
        get => _valueOptionName;
        set
        {
            // Uses an ordinal comparison, so a value that differs only in case still counts as a
            // change and is persisted.
            if (string.Equals(_valueOptionName, value, StringComparison.Ordinal)) { return; }
            _valueOptionName = value;
            OnPropertyChanged();
            // The setting is stored as the raw option name; HighLight below stores its value as
            // JSON instead.
            PersistUserSetting(UserSettingKey.UserSettingsParametrics_Multiblend_ValueOptionName.Name, value);
        }
    }

    private bool _highlight;

    public bool HighLight
    {
        get => _highlight;
        set
        {
            if (_highlight == value) return;
            _highlight = value;
            OnPropertyChanged();
            // Stored as JSON so ApplyUserSettings can read it back as a nullable bool.
            PersistUserSetting(UserSettingKey.UserSettingsParametrics_Multiblend_Highlight.Name, value.ToJson());
        }
    }

    // --- User Settings ---

    private async Task ApplyUserSettings()
    {
        // If nothing is stored, the option defaults to the Value comparison name and highlighting
        // defaults to on.
        ValueOptionName = UserSettingsService.Data.GetValueForKey(
            UserSettingKey.UserSettingsParametrics_Multiblend_ValueOptionName.Name
        ) ?? BestmixSequenceComparisonValue.Value.Name;

        HighLight = UserSettingsService.Data.GetValueForKey(
            UserSettingKey.UserSettingsParametrics_Multiblend_Highlight.Name
        ).FromJson<bool?>() ?? true;

        // The property setters only store the values; these calls also push them to both child
        // controls.
        await ValueOptionNameChanged(ValueOptionName);
        await HighlightChanged(HighLight);
    }

    private void PersistUserSetting(string key, string value)
    {
        // Before initialization finishes, writes are dropped, so applying stored values cannot
        // overwrite the stored settings.
        if (_isInitialized)
        {
            UserSettingsService.Data.SetValueForKey(key, value, notifyControl: false);
        }
    }

    // --- Site Filter ---

    public bool IsMultiSite { get; }

    private bool _isConsolidatedTabSelected;

    public bool IsConsolidatedTabSelected
    {
        get => _isConsolidatedTabSelected;
        private set
        {
            if (_isConsolidatedTabSelected == value) { return; }
            _isConsolidatedTabSelected = value;
            OnPropertyChanged();
        }
    }

    public NorrorelImage SiteImage => BestmixImage.Site;

    private NorrorelGridContext<ListSite> _siteContext;

    public NorrorelGridContext<ListSite> SiteContext
    {
        get => _siteContext;
        set
        {
            if (Equals(_siteContext, value)) { return; }
            _siteContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelObservableCollection<ListSite> SitesForFilter { get; }

    private ListSite _selectedSiteForFilter;

    public ListSite SelectedSiteForFilter
    {
        get => _selectedSiteForFilter;
        set
        {
            if (Equals(_selectedSiteForFilter, value)) { return; }
            _selectedSiteForFilter = value;
            OnPropertyChanged();
        }
    }

    private NorrorelTranslateToken _siteFilterToken;

    public NorrorelTranslateToken SiteFilterToken
    {
        get => _siteFilterToken;
        set
        {
            if (Equals(_siteFilterToken, value)) { return; }
            _siteFilterToken = value;
            OnPropertyChanged();
        }
    }

    // --- Dimension Filter ---

    /// <summary>
    /// True when the project uses multiple dimensions.
    /// </summary>
    public bool IsMultiDimension { get; }

    public NorrorelImage DimensionImage => BestmixImage.Dimension;

    private NorrorelGridContext<ListDimension> _dimensionContext;

    public NorrorelGridContext<ListDimension> DimensionContext
    {
        get => _dimensionContext;
        set
        {
            if (Equals(_dimensionContext, value)) { return; }
            _dimensionContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelObservableCollection<ListDimension> DimensionsForFilter { get; }

    private ListDimension _selectedDimensionForFilter;

    public ListDimension SelectedDimensionForFilter
    {
        get => _selectedDimensionForFilter;
        set
        {
            if (Equals(_selectedDimensionForFilter, value)) { return; }
            _selectedDimensionForFilter = value;
            OnPropertyChanged();
        }
    }

    private NorrorelTranslateToken _dimensionFilterToken;

    public NorrorelTranslateToken DimensionFilterToken
    {
        get => _dimensionFilterToken;
        set
        {
            if (Equals(_dimensionFilterToken, value)) { return; }
            _dimensionFilterToken = value;
            OnPropertyChanged();
        }
    }

    // --- Shell Form Contexts ---

    private async Task InitializeShellFormContexts()
    {
        // Must run after ApplyUserSettings, because InitializeFilters forwards the filter
        // selections to controls that already hold the option settings.
        OptionValuesFormContext = CreateOptionValuesFormContext();
        OptionHighlightFormContext = CreateOptionHighlightFormContext();
        CreateFilterDropdowns();
        await InitializeFilters();
    }

    private NorrorelFormContext<ParametricsOptimizationViewModel> CreateOptionValuesFormContext()
    {
        var formContext = new NorrorelFormContext<ParametricsOptimizationViewModel>();
        // Lists every comparison value. ValueOptionNameChanged serves as the change callback, so a
        // pick in the UI reaches both controls as well as the property.
        formContext.AddFieldEnumLookup(
            NorrorelTranslateToken.Empty,
            x => x.ValueOptionName,
            BestmixSequenceComparisonValue.GetAll(),
            ValueOptionNameChanged,
            DisplayWidth.reg120px
        );
        formContext.ShowLabels = false;
        // Binds the form to this view model, so the field reads and writes ValueOptionName on it
        // directly.
        formContext.DynamicEntity = () => this;

        return formContext;
    }

    private NorrorelFormContext<ParametricsOptimizationViewModel> CreateOptionHighlightFormContext()
    {
        var formContext = new NorrorelFormContext<ParametricsOptimizationViewModel>();
        formContext.AddFieldCheckBox(
            BestmixToken.Field_HighlightChangedValues,
            x => x.HighLight,
            HighlightChanged
        );

        formContext.DynamicEntity = () => this;

        return formContext;
    }

    private void CreateFilterDropdowns()
    {
        SiteContext = BuildSiteContext();
        // The dimension dropdown exists only for multi-dimension projects, so DimensionContext
        // stays null otherwise.
        if (IsMultiDimension)
        {
            DimensionContext = BuildDimensionContext();
        }
    }

    private NorrorelGridContext<ListSite> BuildSiteContext()
    {
        var context = BuildFilterContext<ListSite>(BestmixToken.Field_Site);
        context.Items = SitesForFilter;
        context.SelectedItemChanged = SiteFilterSelected;
        return context;
    }

    private NorrorelGridContext<ListDimension> BuildDimensionContext()
    {
        var context = BuildFilterContext<ListDimension>(BestmixToken.Field_Dimension);
        context.Items = DimensionsForFilter;
        context.SelectedItemChanged = DimensionFilterSelected;
        return context;
    }

    /// <summary>
    /// Builds a bare single-select list with one star-width column that shows each item's
    /// DisplayValue, which is also used as the lookup text.
    /// </summary>
    private static NorrorelGridContext<TList> BuildFilterContext<TList>(NorrorelTranslateToken token)
        where TList : IListObject
    {
        var context = new NorrorelGridContext<TList>
        {
            ShowAutoFilterRow = false,
            ShowColumnHeaders = false,
            ShowGridLines = false,
            IsMultiSelect = false,
            AlternateRowColor = NorrorelColor.None,
            LookupDisplayMember = nameof(IHasDisplayValue.DisplayValue),
        };
        context.AddFieldLabel(token, x => x.DisplayValue).WithWidthInStars(1);
        return context;
    }

    private async Task InitializeFilters()
    {
        // Sites are listed first, using whatever dimension the constructor selected. In the
        // multi-dimension case, DimensionFilterSelected lists the sites again after the dimension
        // has been forwarded.
        await RepopulateSitesForFilter();
        await RepopulateDimensionsForFilter();

        if (IsMultiDimension && DimensionsForFilter.Any())
        {
            await DimensionFilterSelected(SelectedDimensionForFilter);
        }
        else
        {
            // This branch covers single-dimension projects and empty dimension lists, forwarding 0
            // when no dimension is selected.
            await DimensionIdSelected(SelectedDimensionForFilter?.Id ?? 0);
        }
    }

    /// <summary>
    /// Fills the dimension filter with the project's dimensions, ordered by Id.
    /// </summary>
    public async Task RepopulateDimensionsForFilter()
    {
        var dimensionIds = _sharedState.ViewModelHelper.GetDimensionIds();
        // Keeps only the list objects whose Id the helper reports for this project; the ordering
        // by Id fixes the dropdown order.
        var dimensions = (await ApiClient.GetListObjects<ListDimension>()).Where(x => dimensionIds.Contains(x.Id)).OrderBy(x => x.Id).ToList();

        DimensionsForFilter.Clear();
        DimensionsForFilter.AddRange(dimensions);
    }

    public async Task RepopulateSitesForFilter()
    {
        var siteList = new List<ListSite>();

        // Site Ids depend on the active tab and the selected dimension (0 when none is selected),
        // so this list is rebuilt whenever either of them changes.
        var siteIds = _sharedState.ViewModelHelper.GetSiteIds(
            IsConsolidatedTabSelected,
            true,
            SelectedDimensionForFilter?.Id ?? 0
        );

        // Example: for Ids {3, 7} the list is the all-sites entry, then sites 3 and 7 ordered by
        // description. For Id {3} only site 3 is listed. For no Ids only the all-sites entry is
        // listed.
        if (siteIds.Count == 0 || siteIds.Count > 1)
        {
            siteList.Add(_allSitesRow);
        }

        var allSites = await ApiClient.GetListObjects<ListSite>();
        siteList.AddRange(
            allSites
                .Where(x => siteIds.Contains(x.Id))
                .OrderBy(x => x.DescriptionText)
        );

        SitesForFilter.Clear();
        SitesForFilter.AddRange(siteList);

        // A selection whose Id is not in siteIds is replaced. With exactly one Id, the single
        // listed site is chosen; otherwise the all-sites entry is chosen. Either way the choice is
        // then forwarded to the controls.
        if (SelectedSiteForFilter == null || !siteIds.Contains(SelectedSiteForFilter.Id))
        {
            SelectedSiteForFilter = _allSitesRow;
            if (siteIds.Count == 1)
            {
                var site = siteList.SingleOrDefault();
                if (site != null)
                {
                    SelectedSiteForFilter = site;
                }
            }

            await SiteFilterUpdated(SelectedSiteForFilter);
        }

        // Single-site projects always show the project's own site. This only sets the property and
        // does not forward the site to the controls.
        if (!IsMultiSite)
        {
            SelectedSiteForFilter = _sharedState.ViewModelHelper.Entity.Site!;
        }
    }

    /// <summary>
    /// Refreshes the filter button tooltip from the chosen site's description, then applies the
    /// site like a direct selection.
    /// </summary>
    private async Task SiteFilterUpdated(object arg)
    {
        var site = arg.Cast<ListSite>();

        SiteFilterToken = BestmixToken.Button_SiteFilter.WithTooltipParams(
            site.DescriptionOrNoDescription
        );

        await SiteFilterSelected(site);
    }

    /// <summary>
    /// The grid's selection callback; the property is set even for null, but only a non-null site
    /// is forwarded to the controls.
    /// </summary>
    public async Task SiteFilterSelected(ListSite selectedSite)
    {
        SelectedSiteForFilter = selectedSite;
        if (selectedSite != null)
        {
            await SiteIdSelected(selectedSite.Id);
        }
    }

    private async Task OnConsolidatedMaterialsTabActivated(object sender, ActivationEventArgs e)
    {
        IsConsolidatedTabSelected = true;
        await RepopulateSitesForFilter();
    }

    private async Task OnConsolidatedMaterialsTabDeactivated(object sender, DeactivationEventArgs e)
    {
        // Skipped when the tab closes along with the page, so no site reload runs during shutdown.
        if (!e.WasClosed)
        {
            IsConsolidatedTabSelected = false;
            await RepopulateSitesForFilter();
        }
    }

    /// <summary>
    /// Refreshes the dimension button tooltip from the dimension's description, then applies it
    /// like a direct selection.
    /// </summary>
    private async Task DimensionFilterUpdated(object arg)
    {
        var selectedDimension = arg.Cast<ListDimension>();

        DimensionFilterToken = BestmixToken.Button_DimensionFilter.WithTooltipParams(
            selectedDimension.DescriptionOrNoDescription
        );
        await DimensionFilterSelected(selectedDimension);
    }

    public async Task DimensionFilterSelected(ListDimension selectedDimension)
    {
        SelectedDimensionForFilter = selectedDimension;
        if (selectedDimension != null)
        {
            await DimensionIdSelected(selectedDimension.Id);
            // Sites are listed again after the dimension is forwarded, because the valid site Ids
            // depend on the dimension Id.
            await RepopulateSitesForFilter();
        }
    }

    // --- Shell Event Handlers → Delegate to Controls ---

    private async Task<bool> ValueOptionNameChanged(string valueOptionName)
    {
        // Setting the property again is a no-op when the name is unchanged. It is needed when the
        // form callback delivers a new name, so that name is stored and persisted.
        ValueOptionName = valueOptionName;
        await MaterialsConsumptionControl.OnValueOptionChanged(valueOptionName);
        await MaterialsConsolidatedConsumptionControl.OnValueOptionChanged(valueOptionName);
        // Always reports success, so the lookup accepts every choice.
        return true;
    }

    private async Task HighlightChanged(bool highlight)
    {
        // Forwards the flag to the per-material control first, then the consolidated one, the same
        // order the other handlers use.
        HighLight = highlight;
        await MaterialsConsumptionControl.OnHighlightChanged(highlight);
        await MaterialsConsolidatedConsumptionControl.OnHighlightChanged(highlight);
    }

    private async Task DimensionIdSelected(int selectedDimensionId)
    {
        await MaterialsConsumptionControl.OnAfterDimensionFilterSelected(selectedDimensionId);
        await MaterialsConsolidatedConsumptionControl.OnAfterDimensionFilterSelected(selectedDimensionId);
    }

    /// <summary>
    /// Both controls get the same site Id, including -1 when the all-sites entry is selected.
    /// </summary>
    private async Task SiteIdSelected(int selectedSited)
    {
        await MaterialsConsumptionControl.OnAfterSiteFilterSelected(selectedSited);
        await MaterialsConsolidatedConsumptionControl.OnAfterSiteFilterSelected(selectedSited);
    }

    // --- Controls ---

    public IMultiblendOptimizationParametricsResultsControl MaterialsConsumptionControl { get; }
    public IMultiblendOptimizationParametricsResultsControl MaterialsConsolidatedConsumptionControl { get; }

    // --- IWizardFinisher (parent wizard navigation) ---

    public virtual Task<bool> OnFinish() => Task.FromResult(true);

    /// <summary>
    /// The wizard's "go to finish" button reuses the page header, and finishing always succeeds and
    /// just closes the page.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Close;
    public bool FinishFast => false;
}
