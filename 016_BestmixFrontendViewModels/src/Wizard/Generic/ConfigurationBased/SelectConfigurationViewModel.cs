/*
 * Wizard page that lets the user pick one stored configuration from a grid filtered by folder, or
 * work with a default configuration instead. The constructor only stores its inputs; OnInitialized
 * builds the rows, the grid context and the folder navigation, then restores the last choice. A
 * tick goes through OnRowIsSelectedEdited and OnEntityIsSelectedEdited. These untick the other
 * rows, open the new configuration through the API while closing the previous one, fill nutrient
 * ids, and add or remove dependent selection pages according to the configuration's type and
 * settings. The open configuration is kept only as _selectedConfigurationTask, and readers await
 * it through GetSelectedConfiguration.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.NutrientSelectionTables;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;


namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

[Obsolete("This class is obsolete and should not be used anymore for new SelectConfiguration view models!")]
public partial class SelectConfigurationViewModel : WizardPageViewModelBase
{
    private readonly NorrorelTranslateToken _displayToken;
    private readonly List<ListConfiguration> _configurations;
    private readonly ISelectConfigurationUserSettingKeys _userSettingKeys;
    private readonly SelectedEntitiesForConfiguration? _selectedEntitiesForConfiguration;
    /// <summary>
    /// Holds the open or close currently in progress. It starts as null (null! only silences
    /// nullability checks), which is why readers go through GetSelectedConfiguration.
    /// </summary>
    private Task<Configuration?> _selectedConfigurationTaskValue = null!;
    /// <summary>
    /// Compares task references and raises a property change only when a different task is
    /// assigned.
    /// </summary>
    private Task<Configuration?> _selectedConfigurationTask
    {
        get => _selectedConfigurationTaskValue;
        set
        {
            if (Equals(_selectedConfigurationTaskValue, value)) return;
            _selectedConfigurationTaskValue = value;
            OnPropertyChanged();
        }
    }

    private readonly Action? _onConfigurationChanged;
    private NorrorelTranslateToken _useExistingConfigurationToken = null!;
    public NorrorelTranslateToken UseExistingConfigurationToken
    {
        get => _useExistingConfigurationToken;
        set
        {
            if (Equals(_useExistingConfigurationToken, value)) return;
            _useExistingConfigurationToken = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Shared wizard state; PersistToSharedState writes the chosen configuration here, and its
    /// runtime type decides which extra steps run after a selection.
    /// </summary>
    public ISharedConfiguration SharedState { get; }
    /// <summary>
    /// Stands in for a selection when UseConfiguration is off; its type name and report-preview
    /// setting also drive the report finisher in SyncDynamicPages.
    /// </summary>
    public Configuration DefaultConfiguration { get; }
    private bool _hasConfigurations;
    /// <summary>
    /// Set once in the constructor from whether any configurations were passed; false makes
    /// OnInitialized switch UseConfiguration off.
    /// </summary>
    public bool HasConfigurations
    {
        get => _hasConfigurations;
        private set
        {
            if (_hasConfigurations == value) return;
            _hasConfigurations = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Holds one row per passed configuration. A user tick unticks all other rows, so normally at
    /// most one row is selected.
    /// </summary>
    public NorrorelObservableCollection<SelectionValue<ListConfiguration>> ConfigurationSelectionValues { get; }

    private NorrorelGridContext<SelectionValue<ListConfiguration>> _configurationSelectionGridContext = null!;
    public NorrorelGridContext<SelectionValue<ListConfiguration>> ConfigurationSelectionGridContext
    {
        get => _configurationSelectionGridContext;
        private set
        {
            if (Equals(_configurationSelectionGridContext, value)) return;
            _configurationSelectionGridContext = value;
            OnPropertyChanged();
        }
    }

    private FolderNavigationViewModel<ListConfiguration> _configurationFolderNavigation = null!;
    public FolderNavigationViewModel<ListConfiguration> ConfigurationFolderNavigation
    {
        get => _configurationFolderNavigation;
        private set
        {
            if (Equals(_configurationFolderNavigation, value)) return;
            _configurationFolderNavigation = value;
            OnPropertyChanged();
        }
    }

    private IControlUserSetting _configurationNavigationUserSettings = null!;
    public IControlUserSetting ConfigurationNavigationUserSettings
    {
        get => _configurationNavigationUserSettings;
        private set
        {
            if (Equals(_configurationNavigationUserSettings, value)) return;
            _configurationNavigationUserSettings = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => _displayToken;

    private bool _displayExtendedDescriptrionByDefault;
    /// <summary>
    /// Read only when CreateConfigurationSelectionContext builds the columns in OnInitialized, so a
    /// change after initialization leaves the existing grid as it is.
    /// </summary>
    public bool DisplayExtendedDescriptrionByDefault
    {
        get => _displayExtendedDescriptrionByDefault;
        set
        {
            if (_displayExtendedDescriptrionByDefault == value) return;
            _displayExtendedDescriptrionByDefault = value;
            OnPropertyChanged();
        }
    }

    private bool _displayIsPublic;
    /// <summary>
    /// Like the extended description flag, this takes effect only at grid creation and decides
    /// whether a read-only public column is added.
    /// </summary>
    public bool DisplayIsPublic
    {
        get => _displayIsPublic;
        set
        {
            if (_displayIsPublic == value) return;
            _displayIsPublic = value;
            OnPropertyChanged();
        }
    }

    private NorrorelUserSettingKey _configurationNavigationKey = null!;
    /// <summary>
    /// Read in OnInitialized to fetch the folder navigation's control setting; changing it later
    /// does not refetch that setting.
    /// </summary>
    public NorrorelUserSettingKey ConfigurationNavigationKey
    {
        get => _configurationNavigationKey;
        set
        {
            if (Equals(_configurationNavigationKey, value)) return;
            _configurationNavigationKey = value;
            OnPropertyChanged();
        }
    }

    public string ConfigurationToggleAutomationID => AutomationIdHelper.GetAutomationIdForToggleSwitch(BestmixToken.UiLabel_Configuration);

    /// <summary>
    /// Hook called from the UseConfiguration setter after the wizard page sync has been started;
    /// empty here.
    /// </summary>
    public virtual void OnUseConfigurationChanged()
    {
    }

    /// <summary>
    /// Delegates with no preselected entities, which makes Hydrate leave configurations unchanged.
    /// </summary>
    public SelectConfigurationViewModel(ISharedConfiguration sharedState, Configuration defaultConfiguration, List<ListConfiguration> configurations, ISelectConfigurationUserSettingKeys userSettingKeys, ITabManager tabManager, Action? onConfigurationChanged = null) : this(sharedState, defaultConfiguration, configurations, null!, userSettingKeys, tabManager, onConfigurationChanged)
    {

    }

    public SelectConfigurationViewModel(ISharedConfiguration sharedState, Configuration defaultConfiguration, List<ListConfiguration> configurations, SelectedEntitiesForConfiguration? selectedEntitiesForConfiguration, ISelectConfigurationUserSettingKeys userSettingKeys, ITabManager tabManager, Action? onConfigurationChanged = null)
    {
        // userSettingKeys is not checked, which is why the members that read keys use
        // null-conditional access on it.
        if (sharedState == null || defaultConfiguration == null || configurations == null)
        {
            throw new ArgumentNullException();
        }

        SharedState = sharedState;
        // The page title token comes from the ListConfiguration domain type rather than from the
        // arguments.
        _displayToken = NorrorelDomainType.GetByType<ListConfiguration>().TranslateToken;
        _configurations = configurations;
        DefaultConfiguration = defaultConfiguration;
        _userSettingKeys = userSettingKeys;
        _onConfigurationChanged = onConfigurationChanged;
        _selectedEntitiesForConfiguration = selectedEntitiesForConfiguration;

        TabManager = tabManager;
        Header = BestmixToken.Select_Configuration;
        // Computed once here; the configurations list is not watched afterwards.
        HasConfigurations = !_configurations.IsNullOrEmpty();
        ConfigurationSelectionValues = [];

        UseExistingConfigurationToken = BestmixToken.UILabel_UseExistingConfiguration;
        DisplayExtendedDescriptrionByDefault = false;
        DisplayIsPublic = true;
        ConfigurationNavigationKey = UserSettingKey.BatchProcessingConfigurationNavigation;
    }

    /// <summary>
    /// Without configurations no grid objects are created, and the page is forced into
    /// default-configuration mode through the UseConfiguration setter, which also stores false in
    /// settings.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        if (HasConfigurations)
        {
            PopulateConfigurationSelectionValues(_configurations);
            ConfigurationSelectionGridContext = CreateConfigurationSelectionContext();
            ConfigurationFolderNavigation = CreateConfigurationFolderNavigation(_configurations);
            ConfigurationNavigationUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ConfigurationNavigationKey);

            // Runs last because it needs the rows built above.
            await SelectLastChosenConfiguration(_userSettingKeys);
        }
        else 
        {
            UseConfiguration = false;
        }
    }

    /// <summary>
    /// Clears the rows first so a second call does not duplicate them; each row wraps one list
    /// object.
    /// </summary>
    private void PopulateConfigurationSelectionValues(List<ListConfiguration> configurations)
    {
        ConfigurationSelectionValues.Clear();
        foreach (var configuration in configurations)
        {
            ConfigurationSelectionValues.Add(new SelectionValue<ListConfiguration>(configuration));
        }
    }

    /// <summary>
    /// Builds the columns: an editable select box that is read-only while a row's IsReadOnly is
    /// set, then code and description, an extended description column whose visibility follows
    /// DisplayExtendedDescriptrionByDefault, and an optional public column. Rows are read live from
    /// ConfigurationSelectionValues, and the layout is saved under the batch-processing grid key.
    /// </summary>
    private NorrorelGridContext<SelectionValue<ListConfiguration>> CreateConfigurationSelectionContext()
    {
        var context = new NorrorelGridContext<SelectionValue<ListConfiguration>>();

        context.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.IsSelected, isEditable: true, onGridCellUserEdited: OnRowIsSelectedEdited)
               .WithDynamicIsReadonly<SelectionValue<ListConfiguration>>(r => r.IsReadOnly)
               .WithAllowReplace(false);

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Value.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Value.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Value.ExtendedDescriptionText).WithIsVisible(DisplayExtendedDescriptrionByDefault);
        if (DisplayIsPublic)
        {
            context.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.Value.IsPublic, isEditable: false);
        }

        context.DynamicItems = () => ConfigurationSelectionValues;
        context.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.BatchProcessingConfigurationGrid);

        return context;
    }

    private FolderNavigationViewModel<ListConfiguration> CreateConfigurationFolderNavigation(List<ListConfiguration> configurations)
    {
        return new FolderNavigationViewModel<ListConfiguration>(configurations, ConfigurationFolderChanged);
    }

    /// <summary>
    /// A folder whose HierarchicalId is not -1 filters rows to FolderId equal to that folder's Id;
    /// a null folder or HierarchicalId -1 filters to any of allFolderIds. Example: a folder with Id
    /// 5 and HierarchicalId 3 shows only rows whose FolderId is 5.
    /// </summary>
    private void ConfigurationFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
    {
        NorrorelFilter<SelectionValue<ListConfiguration>> filter = (folder != null && folder.HierarchicalId != -1) ? new(x => x.Value.FolderId, folder.Id) : new(x => x.Value.FolderId, allFolderIds);

        ConfigurationSelectionGridContext.FixedFilter = filter;
    }

    /// <summary>
    /// Locks every row's select box while the open and close run, so another tick cannot start
    /// overlapping API calls. The finally block unlocks the rows even when opening throws, and in
    /// that case the external callback is not reached.
    /// </summary>
    private async Task OnRowIsSelectedEdited(RowCellValue arg)
    {
        if (arg.CurrentRow is SelectionValue<ListConfiguration> selectionValue)
        {
            ConfigurationSelectionValues.ForEach(sv => sv.IsReadOnly = true);
            try
            {
                await OnEntityIsSelectedEdited(selectionValue);
            }
            finally
            {
                ConfigurationSelectionValues.ForEach(sv => sv.IsReadOnly = false);
            }
            _onConfigurationChanged?.Invoke();
        }
    }

    /// <summary>
    /// Core selection step, also used when restoring the last choice. Ticking a row unticks all
    /// others, and the row's own state then decides whether a configuration is opened. Every later
    /// step reads the new configuration through GetSelectedConfiguration, so the task must be
    /// assigned and awaited before them.
    /// </summary>
    protected virtual async Task OnEntityIsSelectedEdited(SelectionValue<ListConfiguration> selectionValue)
    {
        if (selectionValue.IsSelected)
        {
            ConfigurationSelectionValues.Where
                (
                    x => x.IsSelected && x.Value.Id != selectionValue.Value.Id
                )
                .ForEach
                (
                    x => x.IsSelected = false
                );
        }
        // OpenSelectedConfiguration reads the previous task before this assignment replaces it, so
        // the old configuration gets closed and the new one becomes current.
        _selectedConfigurationTask = OpenSelectedConfiguration(selectionValue);
        await _selectedConfigurationTask;
        await Wizard.TriggerPendingChanges();
        await FillObjectCollectionWithNutrientsIds();

        // Import/export states are told to rebuild their preview for the newly chosen
        // configuration.
        if (SharedState is ISharedImportExport sharedImport)
        {
            sharedImport.RefreshPreviewImport = true;
        }

        await SyncDynamicPages();
        await Wizard.SyncPages(false);
    }

    /// <summary>
    /// Opens the ticked row's configuration, or none for an unticked row, and only then closes the
    /// previous one. An opened configuration is flagged with RefreshSelection; the stored
    /// last-chosen id is not touched here.
    /// </summary>
    private async Task<Configuration?> OpenSelectedConfiguration(SelectionValue<ListConfiguration> selectionValue)
    {
        using IWaitCursor waitCursor = WaitCursor.CreateWaitCursor();
        {
            var previousConfiguration = await GetSelectedConfiguration();
            var newConfiguration = selectionValue.IsSelected ? await ApiClient.Open<Configuration?>(selectionValue.Value.Id) : null;

            if (previousConfiguration != null)
            {
                await ApiClient.Close(previousConfiguration);
            }

            if (newConfiguration != null)
            {
                newConfiguration.RefreshSelection = true;
            }
            return newConfiguration;
        }
    }

    /// <summary>
    /// Closes the currently open configuration and stores 0 as the last chosen id. The result is
    /// always null, so a task assigned from this method makes the page report no selection.
    /// </summary>
    private async Task<Configuration?> CloseSelectedConfiguration()
    {
        using IWaitCursor waitCursor = WaitCursor.CreateWaitCursor();
        {
            var previousConfiguration = await GetSelectedConfiguration();
            if (previousConfiguration != null)
            {
                await ApiClient.Close(previousConfiguration);
                UserSettingsService.Data.SetValueForKey(_userSettingKeys?.ChosenConfigurationKey, 0.ToJson(), false);
            }
            return null;
        }
    }

    /// <summary>
    /// Never returns null: before any task is assigned, it returns a finished task whose result is
    /// null.
    /// </summary>
    private Task<Configuration?> GetSelectedConfiguration()
    {
        return _selectedConfigurationTask ?? Task.FromResult<Configuration?>(null);
    }

    /// <summary>
    /// Applies only to states that are both spreadsheet states and able to fill nutrients. When the
    /// configuration names a nutrient selection table (the ingredient table is preferred over the
    /// lot table) and its second object collection is empty, the server is asked for that table's
    /// nutrient ids for the configuration's animal type, and they are stored there. A non-empty
    /// collection is kept, and a missing JSON result adds nothing.
    /// </summary>
    private async Task FillObjectCollectionWithNutrientsIds()
    {
        var selectedConfiguration = await GetSelectedConfiguration();
        var nutrientSelectionTableIdFromSettings = selectedConfiguration?.Settings?.NutrientSelectionTableForIngredientId ?? selectedConfiguration?.Settings?.NutrientSelectionTableForLotId;
        if (SharedState is ISpreadsheetState && SharedState is IHasFillableNutrients && nutrientSelectionTableIdFromSettings != null && !selectedConfiguration!.Selections.ObjectCollection2.EntityIds.Any())
        {
            selectedConfiguration.Selections.ObjectCollection2.EntityIds.Clear();
            var arg = new GetNutrientSelectionArg(nutrientSelectionTableIdFromSettings, selectedConfiguration!.Settings!.AnimalTypeId);
            var ids = (await ExecuteFunction(ApiFunction.NutrientSelectionTableGetNutrientSelection, new NutrientSelectionTable(), new FunctionArgument().WithJsonObject(arg))).Result.Json?.FromJson<List<int>>() ?? [];
            selectedConfiguration.Selections.ObjectCollection2.EntityIds.AddRange(ids);
        }
    }

    /// <summary>
    /// Adds or removes dependent wizard pages for import/export states; the composed type of the
    /// first passed configuration picks the branch. A page is added only when missing and removed
    /// only when present, so repeated calls leave the wizard unchanged. The report finisher is
    /// switched at the end for every state, using DefaultConfiguration's preview setting when
    /// nothing is selected.
    /// </summary>
    private async Task SyncDynamicPages()
    {
        var selectedConfiguration = await GetSelectedConfiguration();

        if (SharedState is ISharedImportExport && _configurations.Any())
        {
            // Ingredient export: a site page goes after the parameter page when site analysis
            // values are exported, and a customer page when customer values are exported. Both
            // lists keep readable entries other than id -1 and are then narrowed to those the user
            // may update on the matching overlay type.
            if (_configurations.First().ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
            {
                var hasListSiteSelectionPage = Wizard.HasPage<SelectWithListControlViewModel<ListSite>>();
                var hasListCustomerSelectionPage = Wizard.HasPage<SelectWithListControlViewModel<ListCustomer>>();

                if (selectedConfiguration != null)
                {
                    if (selectedConfiguration.Settings.ExportSiteAnalysisValues)
                    {
                        if (!hasListSiteSelectionPage)
                        {
                            var parametereSelectionViewModel = Wizard.GetPage<SelectWithListControlViewModel<ListParameter>>();
                            var pageIndex = parametereSelectionViewModel.PageIndex + 1;
                            var userSwitchableListSites = (await ApiClient.GetListObjects<ListSite>(null)).Where(x => x.HasReadPermission && x.Id != -1)!.ToList();
                            var finalListSites = Permissions.FilterForGivenDomainTypeSecurityProperty(userSwitchableListSites, BestmixDomainType.IngredientSiteOverlay, "SiteId", EntityPermission.Update);
                            var siteSelectionViewModel = new SelectWithListControlViewModel<ListSite>(SharedState, ConfigurationObjectIndex.Index3, EntityPermission.Update, true, finalListSites);
                            await AddSelectionPage(siteSelectionViewModel, pageIndex);
                        }
                    }
                    else if (hasListSiteSelectionPage)
                    {
                        await RemoveSelectionPage<ListSite>();
                    }

                    if (selectedConfiguration.Settings.ExportCustomerAnalysisValues)
                    {
                        if (!hasListCustomerSelectionPage)
                        {
                            // The position depends on whether the site page exists now, possibly
                            // because it was just added above; for example, a site page at index 5
                            // puts the customer page at 6.
                            int pageIndex = 0;
                            if (Wizard.HasPage<SelectWithListControlViewModel<ListSite>>())
                            {
                                var siteSelectionViewModel = Wizard.GetPage<SelectWithListControlViewModel<ListSite>>();
                                pageIndex = siteSelectionViewModel.PageIndex + 1;
                            }
                            else
                            {
                                var parametereSelectionViewModel = Wizard.GetPage<SelectWithListControlViewModel<ListParameter>>();
                                pageIndex = parametereSelectionViewModel.PageIndex + 1;
                            }
                            var userSwitchableListCustomers = (await ApiClient.GetListObjects<ListCustomer>(null)).Where(x => x.HasReadPermission && x.Id != -1)!.ToList();
                            var finalListCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(userSwitchableListCustomers, BestmixDomainType.IngredientCustomerOverlay, "CustomerId", EntityPermission.Update);
                            var customerSelectionViewModel = new SelectWithListControlViewModel<ListCustomer>(SharedState, ConfigurationObjectIndex.Index4, EntityPermission.Update, true, finalListCustomers);
                            await AddSelectionPage(customerSelectionViewModel, pageIndex);
                        }
                    }
                    else if (hasListCustomerSelectionPage)
                    {
                        await RemoveSelectionPage<ListCustomer>();
                    }
                }
                else
                {
                    if (hasListSiteSelectionPage)
                    {
                        await RemoveSelectionPage<ListSite>();
                    }
                    if (hasListCustomerSelectionPage)
                    {
                        await RemoveSelectionPage<ListCustomer>();
                    }
                }
            }
            else if (_configurations.First().ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name)
            {
                // Ingredient price export: the site page goes at fixed index 4 and lists readable
                // sites other than id -1, without the update-permission filter.
                var hasListSiteSelectionPage = Wizard.HasPage<SelectWithListControlViewModel<ListSite>>();

                if (selectedConfiguration != null)
                {
                    if (selectedConfiguration.Settings.ExportSitePrices)
                    {
                        if (!hasListSiteSelectionPage)
                        {
                            var userSwitchableListSites = (await ApiClient.GetListObjects<ListSite>(null)).Where(x => x.HasReadPermission && x.Id != -1)!.ToList();
                            var siteSelectionViewModel = new SelectWithListControlViewModel<ListSite>(SharedState, ConfigurationObjectIndex.Index3, EntityPermission.Update, false, userSwitchableListSites);
                            await AddSelectionPage(siteSelectionViewModel, 4);
                        }
                    }
                    else if (hasListSiteSelectionPage)
                    {
                        await RemoveSelectionPage<ListSite>();
                    }
                }
                else
                {
                    if (hasListSiteSelectionPage)
                    {
                        await RemoveSelectionPage<ListSite>();
                    }
                }
            }
            else if (_configurations.First().ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
            {
                // Recipe export keeps a parameter page only for the BestmixJSON layout. With no
                // selection the first comparison is true, so an existing parameter page is
                // removed.
                if (selectedConfiguration?.Settings.ExportFileLayoutName != BestmixImportExportFileLayoutType.BestmixJSON.Name && Wizard.HasPage<SelectWithListControlViewModel<ListParameter>>())
                {
                    await RemoveSelectionPage<ListParameter>();
                }
                else if (selectedConfiguration?.Settings.ExportFileLayoutName == BestmixImportExportFileLayoutType.BestmixJSON.Name && !Wizard.HasPage<SelectWithListControlViewModel<ListParameter>>())
                {
                    var userSwitchableParameter = (await ApiClient.GetListObjects<ListParameter>(null)).Where(x => x.HasReadPermission)!.ToList();
                    var parameterSelectionViewModel = new SelectWithListControlViewModel<ListParameter>(SharedState, ConfigurationObjectIndex.Index2, EntityPermission.Update, true, userSwitchableParameter);
                    await AddSelectionPage(parameterSelectionViewModel, 4);
                }
            }
            else if (_configurations.First().ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredientPrices.Name ||
                     _configurations.First().ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportForecastLists.Name ||
                     _configurations.First().ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportStockLists.Name ||
                     _configurations.First().ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredients.Name)
            {
                // Import types hand the preview page to the helper, which gets false when nothing
                // is selected.
                var helper = new ImportWizardPreviewHelper(this, (ISharedImportExport)SharedState);
                await helper.UpdateWizardFinisher(this, _configurations.First().ConfigurationComposedTypeName, selectedConfiguration?.Settings.ShowImportPreviewPage ?? false);
            }
        }
        // Runs for every shared state type, after any page changes above.
        await ConfigurationSettingsViewModel.SwitchReportFinisher(Wizard, DefaultConfiguration.ConfigurationTypeName, selectedConfiguration?.Settings.ShowReportPreview ?? DefaultConfiguration.Settings.ShowReportPreview);
    }

    /// <summary>
    /// Inserts before the first entry whose PageIndex is at least the new page's index, keeping
    /// entries in page order. Example: with entries at 2, 3 and 5 and pageIndex 4, the new entry
    /// goes before 5; when no entry matches, it is appended. Without the plugin nothing happens.
    /// </summary>
    private void AddToSaveConfigurationPlugin(IWizardContext wizardContext, IHasSelection hasSelection, int pageIndex)
    {
        var plugin = wizardContext.Plugins
                                  .OfType<SaveConfigurationPlugin>()
                                  .FirstOrDefault(x => x != null);

        if (plugin != null)
        {
            var insertionIndex = plugin.HasSelections.FindIndex(x => x.PageIndex >= pageIndex);
            if (insertionIndex > -1)
                plugin.HasSelections.Insert(insertionIndex, hasSelection);
            else
                plugin.HasSelections.Add(hasSelection);
        }
    }

    /// <summary>
    /// Finds the page by type in the wizard and removes it from the plugin's list only when it
    /// implements IHasSelection.
    /// </summary>
    private void RemoveFromSaveConfigurationPlugin<T>(IWizardContext wizardContext) where T : class, IWizardPageViewModel
    {
        var page = wizardContext.GetPage<T>();

        var plugin = wizardContext.Plugins
                                  .OfType<SaveConfigurationPlugin>()
                                  .FirstOrDefault(x => x != null);
        if (plugin != null)
        {
            if (page is IHasSelection hasSelection)
                plugin.HasSelections.Remove(hasSelection);
        }
    }
}
