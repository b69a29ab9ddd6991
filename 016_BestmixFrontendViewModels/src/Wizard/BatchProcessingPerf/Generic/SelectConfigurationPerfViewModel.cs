/*
 * Implements a wizard page where the user either picks one saved configuration from a
 * folder-filtered grid or goes on without one, and hands the result to the shared wizard state.
 * OnInitialized builds one selection row per configuration, the grid and the folder navigation,
 * and then re-selects the configuration whose id was last stored in user settings. A checkbox edit
 * goes through OnRowIsSelectedEdited and OnEntityIsSelectedEdited. These keep a single row
 * checked, load the full configuration through the API, run shared functions that fill entity ids,
 * and then add or remove dependent wizard pages in SyncDynamicPages according to the
 * configuration's composed type and settings. The use-configuration flag has no field: it is read
 * from and written to user settings data on every access. On UpdateState, or when the page closes,
 * the selected configuration (or the default one) is merged with preselected entity ids and stored
 * in SharedState.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IHasEquationPreview;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Domain.TranslateTokens;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;

/// <summary>
/// View model for selecting a configuration.
/// </summary>
public class SelectConfigurationPerfViewModel : WizardPageViewModelBase
{
    #region Init
    /// <summary>
    /// The configurations offered in the grid. SyncDynamicPages also reads the first entry's
    /// composed type to decide whether the export site and customer pages are handled.
    /// </summary>
    private readonly List<ListConfiguration> _configurations;
    /// <summary>
    /// Entity ids that Hydrate merges into the configuration before it reaches the shared state.
    /// Hydrate skips merging when this is null.
    /// </summary>
    private readonly SelectedEntitiesForConfiguration _selectedEntitiesForConfiguration;
    /// <summary>
    /// Supplies the user-setting keys for the use-configuration flag and the last chosen
    /// configuration id. Every access uses ?., so a null value passes a null key to the settings
    /// service.
    /// </summary>
    private readonly ISelectConfigurationUserSettingKeys _userSettingKeys;
    /// <summary>
    /// Optional callback that OnRowIsSelectedEdited invokes after a checkbox edit has been
    /// processed and the rows are unlocked.
    /// </summary>
    private readonly Action? _onConfigurationChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectConfigurationPerfViewModel"/> class.
    /// </summary>
    /// <param name="sharedState">The shared configuration.</param>
    /// <param name="defaultConfiguration">The default configuration.</param>
    /// <param name="configurations">The configurations that can safely be used.</param>
    /// <param name="selectedEntitiesForConfiguration">The selected entities to use.</param>
    /// <param name="userSettingKeys">The user setting keys.</param>
    /// <param name="tabManager">The instance of the TabManager.</param>
    /// <param name="onConfigurationChanged">Action that triggers when the configuration is changed.</param>
    public SelectConfigurationPerfViewModel(ISharedConfiguration sharedState, Configuration defaultConfiguration, List<ListConfiguration> configurations, SelectedEntitiesForConfiguration selectedEntitiesForConfiguration, ISelectConfigurationUserSettingKeys userSettingKeys, ITabManager tabManager, Action? onConfigurationChanged = default)
    {
        SharedState = sharedState;
        DefaultConfiguration = defaultConfiguration;
        DisplayToken = BestmixDomainType.Configuration.TranslateToken;
        Header = BestmixToken.Select_Configuration;

        _configurations = configurations;
        _selectedEntitiesForConfiguration = selectedEntitiesForConfiguration;
        _userSettingKeys = userSettingKeys;
        TabManager = tabManager;
        _onConfigurationChanged = onConfigurationChanged;

        // Computed once here. OnInitialized uses it to choose between building the selection UI
        // and switching UseConfiguration off.
        HasConfigurations = !_configurations.IsNullOrEmpty();

        // Starts empty and is filled in OnInitialized. The grid's DynamicItems delegate reads this
        // same instance, so it is cleared and refilled rather than replaced.
        ConfigurationSelectionValues = [];
        UseExistingConfigurationToken = BestmixToken.UILabel_UseExistingConfiguration;
        // This value and DisplayIsPublic are read only when CreateConfigurationSelectionContext
        // builds the grid, so they must be set before OnInitialized to affect the columns.
        DisplayExtendedDescriptionByDefault = false;
        DisplayIsPublic = true;
        // OnInitialized reads this key to load the folder navigation's user settings, so a
        // different key must be set before initialization.
        ConfigurationNavigationKey = Domain.NorrorelEnums.UserSettingKey.BatchProcessingConfigurationNavigation;
    }

    /// <summary>
    /// Called when this viewmodel is initialized.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        if (HasConfigurations)
        {
            // Rows are created before the selection is restored, because
            // SelectLastChosenConfiguration looks up the stored id among these rows.
            PopulateConfigurationSelectionValues(_configurations);
            // The grid is created before the folder navigation because ConfigurationFolderChanged
            // writes into this grid context's FixedFilter.
            ConfigurationSelectionGridContext = CreateConfigurationSelectionContext();
            ConfigurationFolderNavigation = CreateConfigurationFolderNavigation(_configurations);
            ConfigurationNavigationUserSettings = UserSettingsService!.Controls.GetOrCreateUserSetting(ConfigurationNavigationKey);
            // Runs last, once rows, grid and navigation exist, since restoring a selection runs
            // the full load and page sync of a user edit.
            await SelectLastChosenConfiguration(_userSettingKeys);
        }
        else
        {
            // With nothing to choose, the flag is forced off. The setter stores false and syncs
            // pages, but only if the stored value was not already false.
            UseConfiguration = false;
        }
    }

    /// <summary>
    /// Clears first, so repeated calls do not duplicate rows. It then adds one SelectionValue per
    /// configuration in the given order.
    /// </summary>
    private void PopulateConfigurationSelectionValues(List<ListConfiguration> configurations)
    {
        ConfigurationSelectionValues.Clear();
        foreach (ListConfiguration listConfiguration in configurations)
        {
            ConfigurationSelectionValues.Add(new SelectionValue<ListConfiguration>(listConfiguration));
        }
    }

    /// <summary>
    /// The checkbox column routes edits to OnRowIsSelectedEdited and takes its read-only state from
    /// each row's IsReadOnly, which is the flag used to lock rows during a load. Label columns show
    /// code, description and extended description. A public column is added only when
    /// DisplayIsPublic is set.
    /// </summary>
    private NorrorelGridContext<SelectionValue<ListConfiguration>> CreateConfigurationSelectionContext()
    {
        NorrorelGridContext<SelectionValue<ListConfiguration>> context = new();

        context
            .AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.IsSelected, true, OnRowIsSelectedEdited, false)
            .WithDynamicIsReadonly<SelectionValue<ListConfiguration>>(r => r.IsReadOnly)
            .WithAllowReplace(false);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Value.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Value.DescriptionText);
        // Visibility is fixed here from DisplayExtendedDescriptionByDefault when the grid is
        // built.
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Value.ExtendedDescriptionText)
            .WithIsVisible(DisplayExtendedDescriptionByDefault);

        if (DisplayIsPublic)
        {
            context.AddFieldCheckBox(NorrorelTranslateToken.Field_Public, x => x.Value.IsPublic, false);
        }

        // A delegate rather than a copied list, so the grid always sees the live row collection.
        context.DynamicItems = () => ConfigurationSelectionValues;
        // Grid layout settings are stored under a fixed grid key, separate from
        // ConfigurationNavigationKey.
        context.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(Domain.NorrorelEnums.UserSettingKey.BatchProcessingConfigurationGrid);

        return context;
    }

    private FolderNavigationViewModel<ListConfiguration> CreateConfigurationFolderNavigation(List<ListConfiguration> configurations)
    {
        // Every folder change in the navigation is forwarded to ConfigurationFolderChanged, which
        // filters the grid.
        return new FolderNavigationViewModel<ListConfiguration>(configurations, ConfigurationFolderChanged);
    }

    /// <summary>
    /// Replaces the grid's fixed filter according to the folder. For example, a folder with Id 12
    /// and HierarchicalId 3 gives a filter of FolderId equal to 12. A null folder, or one with
    /// HierarchicalId -1, gives a filter on FolderId built from allFolderIds instead.
    /// </summary>
    private void ConfigurationFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder? folder, IEnumerable<int> allFolderIds)
    {
        NorrorelFilter<SelectionValue<ListConfiguration>> folderFilter =
            folder != null && folder.HierarchicalId != -1
                ? new NorrorelFilter<SelectionValue<ListConfiguration>>(x => x.Value.FolderId, folder.Id)
                : new NorrorelFilter<SelectionValue<ListConfiguration>>(x => x.Value.FolderId, allFolderIds, false);
        // Overwrites any earlier folder filter instead of combining with it.
        ConfigurationSelectionGridContext.FixedFilter = folderFilter;
    }

    private async Task OnRowIsSelectedEdited(RowCellValue arg)
    {
        // Edits on rows of any other type are ignored entirely, and the change callback does not
        // run for them.
        if (arg.CurrentRow is SelectionValue<ListConfiguration> selectionValue)
        {
            // Every row is locked while the selection is processed, so a second checkbox click
            // cannot start a competing load. They are unlocked again once the load and the
            // page sync finish, also when OnEntityIsSelectedEdited throws.
            ConfigurationSelectionValues.ForEach(sv => { sv.IsReadOnly = true;});
            try
            {
                await OnEntityIsSelectedEdited(selectionValue);
            }
            finally
            {
                ConfigurationSelectionValues.ForEach(sv => { sv.IsReadOnly = false;});
            }
            // Reached only when OnEntityIsSelectedEdited completed without throwing. An exception
            // still unlocks the rows in finally, but it skips this callback.
            _onConfigurationChanged?.Invoke();
        }
    }

    /// <summary>
    /// Update selections and potentially the page count
    /// </summary>
    /// <param name="selectionValue">The selectionvalue.</param>
    protected virtual async Task OnEntityIsSelectedEdited(SelectionValue<ListConfiguration> selectionValue)
    {
        // Enforces single selection. If rows with Ids 4 and 9 exist and 9 is checked while 4 is
        // checked, row 4 is cleared here.
        if (selectionValue.IsSelected)
        {
            ConfigurationSelectionValues.Where(x => x.IsSelected && x.Value.Id != selectionValue.Value.Id).ForEach(x => x.IsSelected = false);
        }

        // Waits for fetches started by earlier edits, so they finish before this edit sets
        // SelectedConfiguration.
        await Task.WhenAll(GetConfigurationTasks);
        if (!selectionValue.IsSelected)
        {
            // Unchecking clears the selection. The shared functions below then do nothing, and
            // SyncDynamicPages treats the state as having no selected configuration.
            SelectedConfiguration = null;
        }
        else
        {
            // Each task is kept in GetConfigurationTasks while it runs, so the next edit can wait
            // for it. A fetch that throws is removed from the list as well, so a later WhenAll
            // does not rethrow its error.
            var getTask = ApiClient!.Get<Configuration>(selectionValue.Value.Id);
            GetConfigurationTasks.Add(getTask);
            try
            {
                SelectedConfiguration = await getTask;
                // The flag is set on each freshly fetched configuration before the pages are
                // synced.
                if (SelectedConfiguration != null) SelectedConfiguration.RefreshSelection = true;
            }
            finally
            {
                GetConfigurationTasks.Remove(getTask);
            }
        }

        // The order matters: pending changes are pushed, then the shared functions fill ids, then
        // dynamic pages are added or removed, and only then are the wizard pages synced, so the
        // sync sees the final page list.
        await Wizard!.TriggerPendingChanges();
        await FillObjectCollectionWithNutrientsIds();
        await FillObjectCollectionWithAllergensIds();

        await SyncDynamicPages();
        await Wizard!.SyncPages();
    }

    /// <summary>
    /// The nutrient selection table id prefers NutrientSelectionTableForIngredientId and falls back
    /// to NutrientSelectionTableForLotId. For example, null and 7 give 7.
    /// </summary>
    private async Task FillObjectCollectionWithNutrientsIds()
    {
        int? tableSelection = SelectedConfiguration?.Settings?.NutrientSelectionTableForIngredientId ?? SelectedConfiguration?.Settings?.NutrientSelectionTableForLotId ;
        // A non-null tableSelection implies that SelectedConfiguration is non-null. The shared
        // function runs only when SharedState implements both interfaces and ObjectCollection2 has
        // no ids yet, so ids already present are kept.
        if (SharedState is ISpreadsheetState && SharedState is IHasFillableNutrients && tableSelection is not null && !SelectedConfiguration!.Selections.ObjectCollection2.EntityIds.Any())
        {
            await ExecuteSharedFunction<Configuration>(SharedFunction.ApplySettingsNutrientSelectionTable, SelectedConfiguration!, new());
        }
    }

    private async Task FillObjectCollectionWithAllergensIds()
    {
        // Unlike the nutrient case, only the spreadsheet state is required here. The same
        // ObjectCollection2 emptiness check applies.
        int? tableSelection = SelectedConfiguration?.Settings?.AllergenSelectionTableId;
        if (SharedState is ISpreadsheetState && tableSelection is not null && !SelectedConfiguration!.Selections.ObjectCollection2.EntityIds.Any())
        {
            await ExecuteSharedFunction<Configuration>(SharedFunction.ApplySettingsAllergenSelectionTable, SelectedConfiguration!, new());
        }
    }

    /// <summary>
    /// Adds the equation preview page at pageIndex when ShowEquationPreview is on and the page is
    /// missing. Removes the page when the setting is off and the page is present. The finisher is
    /// registered again after each change to the page list. Settings must be non-null.
    /// </summary>
    private async Task HideOrShowEquationPreview(int pageIndex, Configuration configuration)
    {
        if (configuration.Settings!.ShowEquationPreview)
        {
            if (!Wizard!.HasPage<IngredientEquationPreviewViewModel>())
            {
                // The preview page requires SharedState to also implement ISharedEquationPreview,
                // or this cast throws.
                IngredientEquationPreviewViewModel viewModel = new((ISharedEquationPreview)SharedState);
                await Wizard!.RegisterPage(viewModel, pageIndex);
                Wizard!.RegisterFinisher();
            }
        }
        else
        {
            if (Wizard!.HasPage<IngredientEquationPreviewViewModel>())
            {
                await Wizard!.UnregisterPage<IngredientEquationPreviewViewModel>();
                Wizard!.RegisterFinisher();
            }
        }
    }

    /// <summary>
    /// SharedState must be a SharedForecastListCompare here. The recipe page (Index2) is chosen
    /// unless the report was opened from the ration overview, in which case the ration page
    /// (Index3) is chosen. When the chosen page is missing it is inserted at pageIndex and the
    /// other page is removed. When the chosen page already exists, nothing changes.
    /// </summary>
    private async Task ShowRecipeOrRationSelections(int pageIndex, Configuration configuration)
    {
        bool showRecipeSelection = (SharedState as SharedForecastListCompare)!.OpenedFrom is not ForecastListCompareReportOpenedFrom.RationOverview;
        if (showRecipeSelection && !Wizard!.HasPage<SelectWithListControlPerfViewModel<ListRecipe>>())
        {
            NorrorelFilter<ListRecipe> forecastListCompareRecipeFilter = GetDefaultEntityFilter<ListRecipe>();
            SelectWithListControlPerfViewModel<ListRecipe> viewModel = new((SharedForecastListCompare)SharedState, ConfigurationObjectIndex.Index2, EntityPermission.Update, multiSelectFolderNavigation: true, null, forecastListCompareRecipeFilter, null, null, true);
            await Wizard!.RegisterPage(viewModel, pageIndex);
            if (Wizard!.HasPage<SelectWithListControlPerfViewModel<ListRation>>())
            {
                await Wizard!.UnregisterPage<SelectWithListControlPerfViewModel<ListRation>>();
            }
        }
        else if (!showRecipeSelection && !Wizard!.HasPage<SelectWithListControlPerfViewModel<ListRation>>())
        {
            NorrorelFilter<ListRation> forecastListCompareRationFilter = GetDefaultEntityFilter<ListRation>();
            SelectWithListControlPerfViewModel<ListRation> viewModel = new((SharedForecastListCompare)SharedState, ConfigurationObjectIndex.Index3, EntityPermission.Update, multiSelectFolderNavigation: true, null, forecastListCompareRationFilter, null, null, true);
            await Wizard!.RegisterPage(viewModel, pageIndex);
            if (Wizard!.HasPage<SelectWithListControlPerfViewModel<ListRecipe>>())
            {
                await Wizard!.UnregisterPage<SelectWithListControlPerfViewModel<ListRecipe>>();
            }
        }
    }

    /// <summary>
    /// Combines filters with AND. A read-permission filter is always present. A site filter is
    /// added when TList implements IHasSite, and a customer filter when it implements IHasCustomer,
    /// so a type implementing both gets three parts.
    /// </summary>
    private NorrorelFilter<TList> GetDefaultEntityFilter<TList>() where TList : class, IListObject, new()
    {
        // Built from the client context, it supplies the working site and customer values that
        // FilterHelper appends.
        WorkingDataSet Settings = new(ClientContext!);
        List<INorrorelFilter> filters = [];

        // Apply standaard read permission-filter
        filters.Add(new NorrorelFilter<TList>(x => x.HasReadPermission, true));

        // Apply Site-filter if applicable
        if (typeof(TList).Is<IHasSite>())
        {
            FilterHelper.AddWorkingDataSetSiteFilter(Settings, filters);
        }

        // Apply Customer-filter if applicable
        if (typeof(TList).Is<IHasCustomer>())
        {
            FilterHelper.AddWorkingDataSetCustomerFilter(Settings, filters);
        }

        return new NorrorelFilter<TList>(NorrorelBooleanOperator.And, [.. filters]);
    }

    private async Task SyncDynamicPages()
    {
        // With use-configuration on but nothing selected, only the equation preview page is
        // removed. The method returns early, so no other page and no report finisher is touched.
        if (UseConfiguration && SelectedConfiguration is null && SharedState is ISharedEquationPreview && Wizard!.HasPage<IngredientEquationPreviewViewModel>())
        {
            await Wizard.UnregisterPage<IngredientEquationPreviewViewModel>();
            Wizard!.RegisterFinisher();
            return;
        }

        // Falls back to DefaultConfiguration, so when nothing is selected the default
        // configuration's type and settings drive the pages.
        Configuration? configuration = SelectedConfiguration ?? DefaultConfiguration;

        // The three ingredient analysis types only toggle the equation preview, at index 5 for
        // base analysis and index 6 for site or customer analysis. Each returns before the report
        // finisher switch at the end.
        if (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsBaseAnalysis.Name)
        {
            await HideOrShowEquationPreview(5, configuration);
            return;
        }
        else if (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsSiteAnalysis.Name)
        {
            await HideOrShowEquationPreview(6, configuration);
            return;
        }
        else if (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsCustomerAnalysis.Name)
        {
            await HideOrShowEquationPreview(6, configuration);
            return;
        }
        else if (SharedState is ISharedImportExport
            && _configurations.Any()
            && _configurations.First().ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name
        )
        {
            // Page presence is captured once, before any change. The customer branch checks the
            // site page again directly, because the site page may have just been added.
            bool hasListSiteSelectionPage = Wizard!.HasPage<SelectWithListControlPerfViewModel<ListSite>>();
            bool hasListCustomerSelectionPage = Wizard!.HasPage<SelectWithListControlPerfViewModel<ListCustomer>>();
            if (SelectedConfiguration is not null)
            {
                int pageIndex;
                // The site page is placed right after the parameter page, which is expected to
                // exist in this wizard.
                if (SelectedConfiguration.Settings.ExportSiteAnalysisValues)
                {
                    if (!hasListSiteSelectionPage)
                    {
                        SelectWithListControlPerfViewModel<ListParameter> parameterPage = Wizard.GetPage<SelectWithListControlPerfViewModel<ListParameter>>();
                        pageIndex = parameterPage.PageIndex + 1;

                        // First, get all sites:
                        List<ListSite> listSites = (await ApiClient!.GetListObjects<ListSite>()).Where(x => x.HasReadPermission && x.Id != -1).ToList();  // Exclude -1, since site -1 doesn't have any analysis values
                        // Keeps only sites for which the user has update permission on the
                        // ingredient site overlay, matched through the SiteId property.
                        List<ListSite> filteredSites = Permissions!.FilterForGivenDomainTypeSecurityProperty(listSites, BestmixDomainType.IngredientSiteOverlay, "SiteId", EntityPermission.Update);
                        SelectWithListControlPerfViewModel<ListSite> viewModel = new(SharedState, ConfigurationObjectIndex.Index3, EntityPermission.Update, multiSelectFolderNavigation: true, filteredSites);

                        if (Wizard is IWizardContext context)
                        {
                            // The page is added to the save-configuration plugin, ordered by
                            // pageIndex, before it is registered with the wizard.
                            AddToSaveConfigurationPlugin(context, viewModel, pageIndex);
                        }

                        await Wizard!.RegisterPage(viewModel, pageIndex);
                    }
                }
                else
                {
                    if (hasListSiteSelectionPage)
                    {
                        if (Wizard is IWizardContext context)
                        {
                            RemoveFromSaveConfigurationPlugin<SelectWithListControlPerfViewModel<ListSite>>(context);
                        }

                        await Wizard!.UnregisterPage<SelectWithListControlPerfViewModel<ListSite>>();
                    }
                }

                if (SelectedConfiguration.Settings.ExportCustomerAnalysisValues)
                {
                    if (!hasListCustomerSelectionPage)
                    {
                        // The customer page follows the site page when one exists, otherwise the
                        // parameter page. For example, with the parameter page at 3 and a site
                        // page just added at 4, the customer page goes to 5.
                        pageIndex = 0;
                        if (Wizard.HasPage<SelectWithListControlPerfViewModel<ListSite>>())
                        {
                            SelectWithListControlPerfViewModel<ListSite> sitePage = Wizard.GetPage<SelectWithListControlPerfViewModel<ListSite>>();
                            pageIndex = sitePage.PageIndex + 1;
                        }
                        else
                        {
                            SelectWithListControlPerfViewModel<ListParameter> parameterPage = Wizard.GetPage<SelectWithListControlPerfViewModel<ListParameter>>();
                            pageIndex = parameterPage.PageIndex + 1;
                        }

                        // First, get all customers:
                        List<ListCustomer> listCustomers = (await ApiClient!.GetListObjects<ListCustomer>()).Where(x => x.HasReadPermission && x.Id != -1).ToList();
                        List<ListCustomer> filteredCustomers = Permissions!.FilterForGivenDomainTypeSecurityProperty(listCustomers, BestmixDomainType.IngredientCustomerOverlay, "CustomerId", EntityPermission.Update);
                        // Bound to Index3, the same index the site page uses.
                        SelectWithListControlPerfViewModel<ListCustomer> viewModel = new(SharedState, ConfigurationObjectIndex.Index3, EntityPermission.Update, multiSelectFolderNavigation: true, filteredCustomers);

                        if (Wizard is IWizardContext context)
                        {
                            AddToSaveConfigurationPlugin(context, viewModel, pageIndex);
                        }

                        await Wizard!.RegisterPage(viewModel, pageIndex);
                    }
                }
                else
                {
                    if (hasListCustomerSelectionPage)
                    {
                        if (Wizard is IWizardContext context)
                        {
                            RemoveFromSaveConfigurationPlugin<SelectWithListControlPerfViewModel<ListCustomer>>(context);
                        }

                        await Wizard!.UnregisterPage<SelectWithListControlPerfViewModel<ListCustomer>>();
                    }
                }
            }
            else
            {
                // Without a selected configuration, both export pages and their save-plugin
                // entries are removed if present.
                if (hasListSiteSelectionPage)
                {
                    if (Wizard is IWizardContext context)
                    {
                        RemoveFromSaveConfigurationPlugin<SelectWithListControlPerfViewModel<ListSite>>(context);
                    }

                    await Wizard!.UnregisterPage<SelectWithListControlPerfViewModel<ListSite>>();
                }

                if (hasListCustomerSelectionPage)
                {
                    if (Wizard is IWizardContext context)
                    {
                        RemoveFromSaveConfigurationPlugin<SelectWithListControlPerfViewModel<ListCustomer>>(context);
                    }

                    await Wizard!.UnregisterPage<SelectWithListControlPerfViewModel<ListCustomer>>();
                }
            }
        }

        // Also reached after the export branch, since that branch does not return. Forecast list
        // compare configurations get the recipe or ration page at index 4.
        if (configuration.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportForecastListCompare.Name)
        {
            await ShowRecipeOrRationSelections(4, configuration);
        }

        // The finisher is chosen from the default configuration's type name and the effective
        // configuration's ShowReportPreview, which counts as false when Settings is null.
        await ConfigurationSettingsViewModel.SwitchReportFinisher(Wizard!, DefaultConfiguration!.ConfigurationTypeName, configuration.Settings?.ShowReportPreview ?? false);
    }

    /// <summary>
    /// Inserts before the first entry whose PageIndex is at least pageIndex, or appends otherwise,
    /// which keeps HasSelections ordered by page. For example, with entries at pages 2 and 5, a new
    /// page at 4 goes to position 1. Nothing happens when no plugin is present.
    /// </summary>
    private void AddToSaveConfigurationPlugin(IWizardContext wizardContext, IHasSelection hasSelection, int pageIndex)
    {
        SaveConfigurationPlugin? saveConfigurationPlugin = wizardContext.Plugins.OfType<SaveConfigurationPlugin>().FirstOrDefault(x => x is not null);
        if (saveConfigurationPlugin is not null)
        {
            int indexForInsert = saveConfigurationPlugin.HasSelections.FindIndex(x => x.PageIndex >= pageIndex);
            if (indexForInsert > -1)
            {
                saveConfigurationPlugin.HasSelections.Insert(indexForInsert, hasSelection);
            }
            else
            {
                saveConfigurationPlugin.HasSelections.Add(hasSelection);
            }
        }
    }

    /// <summary>
    /// Looks up the wizard's page of type T and removes it from the plugin's HasSelections. Nothing
    /// is removed when there is no plugin or the page does not implement IHasSelection.
    /// </summary>
    private void RemoveFromSaveConfigurationPlugin<T>(IWizardContext wizardContext) where T : class, IWizardPageViewModel
    {
        T selectionPage = wizardContext.GetPage<T>();

        SaveConfigurationPlugin? saveConfigurationPlugin = wizardContext.Plugins.OfType<SaveConfigurationPlugin>().FirstOrDefault(x => x is not null);
        if (saveConfigurationPlugin is not null)
        {
            if (selectionPage is IHasSelection hasSelection)
            {
                saveConfigurationPlugin.HasSelections.Remove(hasSelection);
            }
        }
    }
    #endregion

    #region Bindings

    /// <summary>
    /// Gets the shared state.
    /// </summary>
    public ISharedConfiguration SharedState { get; }

    /// <summary>
    /// Gets the default configuration.
    /// </summary>
    public Configuration DefaultConfiguration { get; }

    /// <summary>
    /// Gets the translation token of the listreport.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken { get; }

    /// <summary>
    /// Like every bound property here, the setter raises PropertyChanged only when the value
    /// actually changes.
    /// </summary>
    private NorrorelTranslateToken useExistingConfigurationToken = default!;

    /// <summary>
    /// Gets or sets the use configuration property.
    /// </summary>
    public NorrorelTranslateToken UseExistingConfigurationToken
    {
        get => useExistingConfigurationToken;
        set
        {
            if (Equals(useExistingConfigurationToken, value))
            {
                return;
            }

            useExistingConfigurationToken = value;
            OnPropertyChanged(nameof(UseExistingConfigurationToken));
        }
    }

    private bool hasConfigurations;

    /// <summary>
    /// Gets or sets a value whether there are configurations.
    /// </summary>
    public bool HasConfigurations
    {
        get => hasConfigurations;
        // Private, so only the constructor decides whether configurations exist.
        private set
        {
            if (hasConfigurations == value)
            {
                return;
            }

            hasConfigurations = value;
            OnPropertyChanged(nameof(HasConfigurations));
        }
    }

    /// <summary>
    /// Gets the configuration selection values.
    /// </summary>
    public NorrorelObservableCollection<SelectionValue<ListConfiguration>> ConfigurationSelectionValues { get; }

    /// <summary>
    /// Left null unless OnInitialized ran with configurations, so ConfigurationFolderChanged
    /// depends on that path.
    /// </summary>
    private NorrorelGridContext<SelectionValue<ListConfiguration>> configurationSelectionGridContext = default!;

    /// <summary>
    /// Gets or sets the grid context
    /// </summary>
    public NorrorelGridContext<SelectionValue<ListConfiguration>> ConfigurationSelectionGridContext
    {
        get => configurationSelectionGridContext;
        private set
        {
            if (Equals(configurationSelectionGridContext, value))
            {
                return;
            }

            configurationSelectionGridContext = value;
            OnPropertyChanged(nameof(ConfigurationSelectionGridContext));
        }
    }

    private FolderNavigationViewModel<ListConfiguration> configurationFolderNavigation = default!;

    /// <summary>
    /// The lists folder navigation.
    /// </summary>
    public FolderNavigationViewModel<ListConfiguration> ConfigurationFolderNavigation
    {
        get => configurationFolderNavigation;
        private set
        {
            if (Equals(configurationFolderNavigation, value))
            {
                return;
            }

            configurationFolderNavigation = value;
            OnPropertyChanged(nameof(ConfigurationFolderNavigation));
        }
    }

    private IControlUserSetting configurationNavigationUserSettings = default!;

    /// <summary>
    /// Gets or sets the folder navigations user settings.
    /// </summary>
    public IControlUserSetting ConfigurationNavigationUserSettings
    {
        get => configurationNavigationUserSettings;
        private set
        {
            if (Equals(configurationNavigationUserSettings, value))
            {
                return;
            }

            configurationNavigationUserSettings = value;
            OnPropertyChanged(nameof(ConfigurationNavigationUserSettings));
        }
    }

    private bool displayExtendedDescriptionByDefault;

    /// <summary>
    /// Gets or sets a value whether extended description has to be displayed by default.
    /// </summary>
    public bool DisplayExtendedDescriptionByDefault
    {
        get => displayExtendedDescriptionByDefault;
        set
        {
            if (displayExtendedDescriptionByDefault == value)
            {
                return;
            }

            displayExtendedDescriptionByDefault = value;
            OnPropertyChanged(nameof(DisplayExtendedDescriptionByDefault));
        }
    }

    private bool displayIsPublic;

    /// <summary>
    /// Gets or sets a value whether the IsPublic should be displayed.
    /// </summary>
    public bool DisplayIsPublic
    {
        get => displayIsPublic;
        set
        {
            if (displayIsPublic == value)
            {
                return;
            }

            displayIsPublic = value;
            OnPropertyChanged(nameof(DisplayIsPublic));
        }
    }

    private NorrorelUserSettingKey configurationNavigationKey = default!;

    /// <summary>
    /// The key used to designate the user setting to use with the folder navigation.
    /// </summary>
    public NorrorelUserSettingKey ConfigurationNavigationKey
    {
        get => configurationNavigationKey;
        set
        {
            if (Equals(configurationNavigationKey, value))
            {
                return;
            }

            configurationNavigationKey = value;
            OnPropertyChanged(nameof(ConfigurationNavigationKey));
        }
    }

    /// <summary>
    /// Null means that no configuration is loaded. EvaluatePage blocks the page in that state while
    /// UseConfiguration is on.
    /// </summary>
    private Configuration? selectedConfiguration;

    /// <summary>
    /// Gets or sets the selected configuration.
    /// </summary>
    protected Configuration? SelectedConfiguration
    {
        get => selectedConfiguration;
        set
        {
            if (Equals(selectedConfiguration, value))
            {
                return;
            }

            selectedConfiguration = value;
            OnPropertyChanged(nameof(SelectedConfiguration));
        }
    }

    /// <summary>
    /// Gets the configuration toggle switch automation ID.
    /// </summary>
    public string ConfigurationToggleAutomationID => AutomationIdHelper.GetAutomationIdForToggleSwitch(BestmixToken.UiLabel_Configuration);

    /// <summary>
    /// Holds the fetches currently running in OnEntityIsSelectedEdited, so a later edit can await
    /// them. Each task is removed when it completes.
    /// </summary>
    private List<Task> getConfigurationTasks = [];

    /// <summary>
    /// Gets or sets the running get configuration tasks
    /// </summary>
    protected List<Task> GetConfigurationTasks
    {
        get => getConfigurationTasks;
        set
        {
            if (Equals(getConfigurationTasks, value))
            {
                return;
            }

            getConfigurationTasks = value;
            OnPropertyChanged(nameof(GetConfigurationTasks));
        }
    }

    /// <summary>
    /// Gets or sets a flag indicating if a configuration is to be used.
    /// </summary>
    public bool UseConfiguration
    {
        get
        {
            // A missing stored value reads as false. A stored value is parsed as a JSON boolean on
            // every read.
            bool useConfiguration = false;
            string? readValue = UserSettingsService.Data.GetValueForKey(_userSettingKeys?.UseConfigurationKey);
            if (readValue != null)
            {
                useConfiguration = readValue.FromJson<bool>();
            }

            return useConfiguration;
        }

        set
        {
            // Compared against the stored setting, so setting the same value again neither writes
            // nor syncs.
            if (UseConfiguration == value)
            {
                return;
            }

            UserSettingsService.Data.SetValueForKey(_userSettingKeys?.UseConfigurationKey, value.ToJson());
            if (!value)
            {
                // Turning the flag off unchecks every row and clears the selection. The stored
                // chosen id is reset to 0 only when a configuration was selected, so that id
                // matches no row the next time the page starts.
                ConfigurationSelectionValues.ForEach(x => x.IsSelected = false);
                if (SelectedConfiguration is not null)
                {
                    UserSettingsService.Data.SetValueForKey(_userSettingKeys?.ChosenConfigurationKey, 0.ToJson());
                }

                SelectedConfiguration = null!;
            }

            // Not awaited, so PropertyChanged is raised before the page sync started here has
            // finished.
            OnUseConfigurationChanged(value);
            OnPropertyChanged(nameof(UseConfiguration));
        }
    }

    /// <summary>
    /// Pushes pending changes and then syncs the wizard pages, with error handling only when the
    /// flag was turned off. SyncDynamicPages runs after that sync, unlike the order used in
    /// OnEntityIsSelectedEdited.
    /// </summary>
    private async void OnUseConfigurationChanged(bool value)
    {
        await Wizard!.TriggerPendingChanges();
        await Wizard!.SyncPages(errorHandling: !value);
        await SyncDynamicPages();
    }

    /// <summary>
    /// Selects the configuration with the last chosen ID from the configurations
    /// </summary>
    /// <param name="userSettingKeys">The userSettingKeys for the configuration</param>
    private async Task SelectLastChosenConfiguration(ISelectConfigurationUserSettingKeys userSettingKeys)
    {
        // Nothing happens when no id has been stored. When a stored id matches no row, for example
        // 0 after the flag was turned off, all rows are unchecked.
        string? readValue = UserSettingsService!.Data.GetValueForKey(userSettingKeys?.ChosenConfigurationKey);
        if (readValue != null)
        {
            int lastChosenConfigurationId = readValue.FromJson<int>();
            SelectionValue<ListConfiguration>? configurationToUse = ConfigurationSelectionValues.FirstOrDefault(x => x.Value.Id == lastChosenConfigurationId);
            if (configurationToUse is null)
            {
                ConfigurationSelectionValues.ForEach(x => x.IsSelected = false);
            }
            else
            {
                configurationToUse.IsSelected = true;
                // Runs the same load and page sync as a user edit, but without the row lock and
                // without the change callback.
                await OnEntityIsSelectedEdited(configurationToUse);
            }
        }
    }
    #endregion

    #region Interface implementations

    /// <inheritdoc/>
    public override async Task UpdateState()
    {
        // Synchronous. The await only satisfies the async signature.
        PersistToSharedState();
        await Task.CompletedTask;
    }

    /// <inheritdoc/>
    public override async Task OnDeactivated(bool close)
    {
        // The shared state is updated only when the page closes, not on every deactivation.
        if (close)
        {
            PersistToSharedState();
        }
        await base.OnDeactivated(close);
    }

    private void PersistToSharedState()
    {
        // When use-configuration is off, the default configuration is used even if a row is still
        // selected.
        Configuration? selectedConfiguration = UseConfiguration ? SelectedConfiguration : DefaultConfiguration;

        if (UseConfiguration && selectedConfiguration is not null)
        {
            // The id is remembered so that SelectLastChosenConfiguration can restore this
            // selection next time.
            UserSettingsService.Data.SetValueForKey(_userSettingKeys?.ChosenConfigurationKey, ((DomainObject)selectedConfiguration).Id.ToJson());
        }

        // Only a change of object triggers hydration and the pending-changes flag. Calling this
        // again with the same configuration only stores the id.
        if (!ReferenceEquals(selectedConfiguration, SharedState.Configuration))
        {
            // Hydrate changes the configuration's own id collections, so the merged ids are part
            // of the object stored in the shared state.
            SharedState.Configuration = Hydrate(selectedConfiguration);
            SharedState.HasPendingChanges = true;
        }
    }

    /// <summary>
    /// Hydrate a configuration according to the given SelectedEntitiesForConfiguration class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <returns>The hydrated configuration.</returns>
    private Configuration Hydrate(Configuration? configuration)
    {
        // A null configuration passes through unchanged. When main entities apply, existing main
        // ids are cleared if ShouldReplaceMainEntitiesFromConfig is set. For example, ids {1,2}
        // with MainIds {5} become {5}, but only if the Main index does not use a selection or
        // query definition. Without replacement, the ids {1,2} stay.
        if (_selectedEntitiesForConfiguration is not null && configuration is not null)
        {
            NorrorelObservableCollection<int> mainIds = configuration.GetEntityIdCollection(ConfigurationObjectIndex.Main).EntityIds;
            if (_selectedEntitiesForConfiguration.ContainsMainEntities)
            {
                if (mainIds is not null && _selectedEntitiesForConfiguration.ShouldReplaceMainEntitiesFromConfig)
                {
                    mainIds.RemoveAll();
                }

                if (mainIds.IsNullOrEmpty() && !configuration.IndexUsesSelectionOrQueryDefinition(ConfigurationObjectIndex.Main))
                {
                    mainIds.AddRange(_selectedEntitiesForConfiguration.MainIds);
                }
            }

            NorrorelObservableCollection<int> subIds = configuration.GetEntityIdCollection(ConfigurationObjectIndex.Index2).EntityIds;
            // Sub ids have no replace option. They are filled only when the collection is empty
            // and Index2 uses no selection or query definition.
            if (_selectedEntitiesForConfiguration.ContainsSubEntities && subIds.IsNullOrEmpty() && !configuration.IndexUsesSelectionOrQueryDefinition(ConfigurationObjectIndex.Index2))
            {
                subIds.AddRange(_selectedEntitiesForConfiguration.SubIds);
            }
        }

        return configuration;
    }

    /// <inheritdoc/>
    public override async Task<bool> EvaluatePage()
    {
        // Errors are rebuilt on each evaluation. The page passes when use-configuration is off or
        // a configuration has been loaded.
        Errors.Clear();
        bool canContinue = !UseConfiguration || SelectedConfiguration != null;
        if (!canContinue)
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelectAConfiguration);
        }

        await Task.CompletedTask;
        return canContinue;
    }
    #endregion
}
