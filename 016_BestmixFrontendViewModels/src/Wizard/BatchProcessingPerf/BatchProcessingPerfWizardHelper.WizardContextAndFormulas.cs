/*
 * Builds and shows batch-processing wizards over formulas and sites. Each wizard follows the same
 * path: it loads configurations, builds the filter and page list, closes the calling view model,
 * shows the dialog, then closes the configuration through ConfigurationHelper. State is shared
 * through fields rather than parameters: _sharedState, _selectedItemIds, _viewModelBase and
 * _wizardOwner are read by the page constructors and the show steps. _selectedItemIds is derived
 * from _selectedItems by ValidateSelectedItemIds. The menu-button getters, and the final display
 * step of both public wizards, forward to _innerWizardHelper.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.FormulasEquationExecution;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;

public partial class BatchProcessingPerfWizardHelper
{
    /// <summary>
    /// Returns a context with a save-configuration plugin only when the configuration step is
    /// shown; otherwise the context has pages and settings alone.
    /// </summary>
    private WizardContext CreateWizardContext(List<IWizardPageViewModel> wizardPages,
        NorrorelTranslateToken displayToken,
        NorrorelUserSettingKey userSettingKey,
        bool isConfigurationStepDisplayed = true)
    {
        // Settings combine the title token, the batch-processing image, the window user setting
        // for the given key (fetched or created), and the key for the collapsed progress bar.
        var wizardSettings = new WizardSettings(displayToken, BestmixImage.BatchProcessing,
            UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey), UserSettingKey.WizardProgressBarIsCollapsed);

        if (isConfigurationStepDisplayed)
        {
            // First() throws on an empty page list, and the cast throws InvalidCastException
            // unless the first page is a SelectConfigurationPerfViewModel.
            var configurationViewModel = (SelectConfigurationPerfViewModel)wizardPages.First();
            // Every page implementing IHasSelection is passed to the plugin.
            var hasSelectionPages = wizardPages.OfType<IHasSelection>().ToList();
            var savePlugin = new SaveConfigurationPerfPlugin(configurationViewModel, hasSelectionPages, 1);
            return new WizardContext(wizardPages, new List<IWizardPlugin> { savePlugin }, wizardSettings);
        }

        // Without the configuration step no plugin is attached.
        return new WizardContext(wizardPages, wizardSettings);
    }

    /// <summary>
    /// Narrows the selection to entities the user may update and rebuilds the id list from that
    /// result, so the two fields stay aligned.
    /// </summary>
    private void ValidateSelectedItemIds()
    {
        // With a null _selectedItems both fields stay null, and an empty list yields empty lists.
        _selectedItems =
            _selectedItems?
                .Where(x => x.HasUpdatePermission)
                .ToList();

        // Ids come from the already filtered list; for example, three selected items with one
        // lacking update permission leave two ids.
        _selectedItemIds =
            _selectedItems?
                .Select(x => x.Id)
                .ToList();
    }

    /// <summary>
    /// Shows pages without any plugin. Only the processing page of type TProcessingViewModel is
    /// saved.
    /// </summary>
    private async Task ShowWizardWithoutConfiguration<TProcessingViewModel>(List<IWizardPageViewModel> wizardPages,
        NorrorelTranslateToken displayToken,
        NorrorelUserSettingKey userSettingKey,
        Configuration defaultConfiguration)
        where TProcessingViewModel : class, ICanSave, IWizardPageViewModel
    {
        var wizardSettings = new WizardSettings(displayToken, BestmixImage.BatchProcessing,
            UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey), UserSettingKey.WizardProgressBarIsCollapsed);

        var wizardContext = new WizardContext(wizardPages, wizardSettings);

        // The calling view model is closed before the dialog opens.
        await _viewModelBase!.TryCloseAsync();

        if (await DialogProvider.ShowWizard(wizardContext, _wizardOwner!))
        {
            // Save runs only when ShowWizard returns true; GetPage resolves the page by its type.
            await wizardContext.GetPage<TProcessingViewModel>().Save();
        }

        // Runs whether the wizard returned true or false, as long as nothing before it threw.
        await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);
    }

    /// <summary>
    /// Attaches two plugins, one saving the configuration and one saving the spreadsheet
    /// definition. The first page must be a SelectConfigurationViewModel and the last a
    /// SpreadsheetControlViewModel of the state type, otherwise the casts throw.
    /// </summary>
    private async Task ShowWizardWithSpreadsheetStep<SharedState>(List<IWizardPageViewModel> wizardPages,
        NorrorelTranslateToken displayToken,
        NorrorelUserSettingKey userSettingKey,
        Configuration defaultConfiguration,
        BestmixSpreadsheetDefinitionType definitionType)
        where SharedState : class, ISharedConfiguration, ISpreadsheetState
    {
        var configurationViewModel = (SelectConfigurationViewModel)wizardPages.First();
        var hasSelectionPages = wizardPages.OfType<IHasSelection>().ToList();
        var savePlugin = new SaveConfigurationPlugin(configurationViewModel, hasSelectionPages, 2);
        // _sharedState must implement ISpreadsheetState, or the cast throws.
        var saveSpreadsheetDefinitionPlugin = new SaveSpreadsheetDefinitionConfigurationPlugin<SharedState>(
            (SpreadsheetControlViewModel<SharedState>)wizardPages.Last(), (ISpreadsheetState)_sharedState!, definitionType, 1);

        // This wizard uses the CalculatePrice image, not the BatchProcessing image used by the
        // other contexts.
        var wizardSettings = new WizardSettings(displayToken, BestmixImage.CalculatePrice,
            UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey), UserSettingKey.WizardProgressBarIsCollapsed);
        var wizardContext = new WizardContext(wizardPages, new List<IWizardPlugin> { savePlugin, saveSpreadsheetDefinitionPlugin }, wizardSettings);

        await _viewModelBase!.TryCloseAsync();
        // The dialog result is ignored here; saving relies on the two plugins.
        await DialogProvider.ShowWizard(wizardContext, _wizardOwner!);
        await ConfigurationHelper.CloseConfiguration(_sharedState, defaultConfiguration);

        // Both fields are cleared afterwards, so any later wizard needs them set again.
        _viewModelBase = null;
        _wizardOwner = null;
    }

    /// <summary>
    /// Each of these getters returns the menu collection built by _innerWizardHelper unchanged.
    /// </summary>
    public NorrorelMenuItemCollection GetCustomerBatchProcessingButtons()
    {
        return _innerWizardHelper.GetCustomerBatchProcessingButtons();
    }

    public NorrorelMenuItemCollection GetIngredientPricelistBatchProcessingButtons()
    {
        return _innerWizardHelper.GetIngredientPricelistBatchProcessingButtons();
    }

    public NorrorelMenuItemCollection GetUnitSystemBatchProcessingButtons(string domainTypeName)
    {
        return _innerWizardHelper.GetUnitSystemBatchProcessingButtons(domainTypeName);
    }

    public NorrorelMenuItemCollection GetSecurityRoleBatchProcessingButtons()
    {
        return _innerWizardHelper.GetSecurityRoleBatchProcessingButtons();
    }

    public NorrorelMenuItemCollection GetSampleBatchProcessingButtons()
    {
        return _innerWizardHelper.GetSampleBatchProcessingButtons();
    }

    public NorrorelMenuItemCollection GetProductionOrderBatchProcessingButtons()
    {
        return _innerWizardHelper.GetProductionOrderBatchProcessingButtons();
    }

    /// <summary>
    /// Shows a wizard that copies formulas to sites: configuration, formula list, site list,
    /// selections and processing pages, finished through _innerWizardHelper.ShowWizardThatFinishes.
    /// </summary>
    public async Task ShowFormulaCopyToSitesWizard<TListFormula, TFormula>(
        NorrorelTranslateToken displayToken,
        Expression<Func<BatchProcessingCopyToSitesRow<TListFormula>, object>> templatePath)
        where TListFormula : class, IListFormula, IHasAnimalType, IHasSite, IHasCopyDescriptions, IHasFolder, IHasStatus, IHasCustomer, new() where TFormula : Formula, new()
    {
        var tabManager = _wizardOwner!.TabManager;
        // The formula domain type name picks the configuration composed type, the selection
        // user-setting keys and the wizard setting key.
        var formulaDomainType = NorrorelDomainType.GetByType(typeof(TFormula));
        var configurationComposedType =
            BestmixConfigurationComposedType.GetConfigurationComposedTypeCopyToSites(formulaDomainType.Name);

        // The current selected ids seed the default configuration, with null for the second
        // argument.
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds, null);

        var configurations =
            await ConfigurationHelper.GetConfigurations(configurationComposedType);

        var defaultConfiguration =
            await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, selectedEntitiesForConfiguration);

        // The copy helper builds the default formula selection hierarchy for this domain type.
        var selectiveFormulaCopyHelper = new SelectiveFormulaCopyHelper<TFormula>(_viewModelBase);
        var hierarchyItems = selectiveFormulaCopyHelper.CreateHierarchy(null, formulaDomainType.Name,
            SelectiveFormulaCopyHelper<TFormula>.FormulaSelectionItemPopulationType.Default);

        // Every hierarchy item starts selected before it is appended to the default configuration.
        hierarchyItems.ForEach(x => x.IsSelected = true);

        defaultConfiguration.Selections.FormulaSelectionItems.AddRange(hierarchyItems);
        // The sequence is set over the whole FormulaSelectionItems list, including any items it
        // held before the append.
        selectiveFormulaCopyHelper.SetSequence(defaultConfiguration.Selections.FormulaSelectionItems!);

        // The list shows only formulas with update permission, and the filter is asked to exclude
        // blocked recipes.
        var formulaFilter = FilterHelper.CreateFilter<TListFormula>(
            Norrorel.Framework.Enums.EntityPermission.Update, addBlockedRecipeFilter: true);

        if (formulaDomainType.Name == BestmixDomainType.Recipe.Name)
        {
            // Only for recipes, and only when the working data set has a dimension, rows must also
            // have PushPullFrameworkId equal to true.
            if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
            {
                formulaFilter.AddFilterField(NorrorelBooleanOperator.And,
                nameof(Recipe.PushPullFrameworkId), NorrorelFilterOperator.IsEqualTo, true);
            }
        }

        // Entities are preloaded only for recipes, keeping those that StatusSettingsHelper allows
        // to be copied; for other formula types null goes to the list page.
        List<TListFormula>? entities = null;
        if (formulaDomainType.Name == BestmixDomainType.Recipe.Name)
        {
            var formulas = await ApiClient.GetListObjects<ListRecipe>();
            // Cast throws InvalidCastException if TListFormula is not compatible with ListRecipe.
            entities = formulas
                .Where(x => StatusSettingsHelper.CanCopyToSites(x))
                .Cast<TListFormula>()
                .ToList();
        }

        // Sites need read permission, and the site with Id -1 is excluded.
        var sites = (await ApiClient.GetListObjects<ListSite>())
            .Where(s => s.HasReadPermission && s.Id != -1)
            .ToList();

        // The sites are narrowed again by update permission on the SiteId security property of the
        // formula domain type.
        sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, formulaDomainType, nameof(IHasSiteId.SiteId),
            Norrorel.Framework.Enums.EntityPermission.Update);

        // Page order matters: the configuration page comes first, and the formula and site
        // selections map to ConfigurationObjectIndex.Main and Second.
        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(_sharedState!, defaultConfiguration, configurations, selectedEntitiesForConfiguration,
                UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(formulaDomainType.Name),
                _wizardOwner.TabManager),
            new global::Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased.SelectWithListControlViewModel<TListFormula>(_sharedState!, ConfigurationObjectIndex.Main, Norrorel.Framework.Enums.EntityPermission.Update, true,
                entities, filter: formulaFilter),
            new global::Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased.SelectWithListControlViewModel<ListSite>(_sharedState!, ConfigurationObjectIndex.Index2,
                Norrorel.Framework.Enums.EntityPermission.Update, true, sites, gridOptions: new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders()),
            new SelectionsViewModel<TFormula>(_sharedState!),
            new CopyToSitesProcessingViewModel<TListFormula, TFormula>(_sharedState!, templatePath, tabManager, _wizardOwner)
        };

        // The wizard user-setting key pairs the formula type name with the site type name.
        await _innerWizardHelper.ShowWizardThatFinishes(wizardPages, displayToken,
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(formulaDomainType.Name, BestmixDomainType.Site.Name), defaultConfiguration);
    }

    /// <summary>
    /// Runs the equation wizard over formulas and returns the shared state that its pages filled
    /// in, so the caller can read the outcome.
    /// </summary>
    public async Task<SharedFormulasEquationExecution> ShowFormulasEquationWizard<TListFormula, TFormula>(NorrorelEnum configurationComposedType,
        NorrorelTranslateToken displayToken, EntityLockHelper entityLockHelper)
        where TListFormula : class, IListFormula, new() where TFormula : Formula
    {
        // A fresh shared state replaces any previous one, and every page built below receives it.
        _sharedState = new SharedFormulasEquationExecution();

        // The lock group task starts with an empty id list and is awaited later, so it overlaps
        // the configuration loading.
        var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing,
            new List<NorrorelTypedId>(), _viewModelBase!);

        var formulaDomainType = NorrorelDomainType.GetByType(typeof(TFormula));

        // The current selected ids seed the default configuration, with null for the second
        // argument.
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds, null);

        var configurations =
            await ConfigurationHelper.GetConfigurations(configurationComposedType);

        var defaultConfiguration =
            await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, selectedEntitiesForConfiguration);

        // Same filter as the copy wizard, including the recipe-only PushPullFrameworkId condition
        // when a dimension is set.
        var formulaFilter = FilterHelper.CreateFilter<TListFormula>(
            Norrorel.Framework.Enums.EntityPermission.Update, addBlockedRecipeFilter: true);

        if (formulaDomainType.Name == BestmixDomainType.Recipe.Name)
        {
            if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId.HasValue)
            {
                formulaFilter.AddFilterField(NorrorelBooleanOperator.And,
                nameof(Recipe.PushPullFrameworkId), NorrorelFilterOperator.IsEqualTo, true);
            }
        }

        // The lock group task finishes before the pages are built, and the formula list page
        // receives the same entityLockHelper.
        await tryCreateLockGroupTask;

        var wizardPages = new List<IWizardPageViewModel>
        {
            new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations,
                UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(formulaDomainType.Name,
                    BestmixDomainType.Equation.Name), _wizardOwner!.TabManager),
            new global::Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased.SelectWithListControlViewModel<TListFormula>(_sharedState, ConfigurationObjectIndex.Main,
                Norrorel.Framework.Enums.EntityPermission.Update, true, filter: formulaFilter,
                entityLockHelper: entityLockHelper),
            new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheSettings),
            new FormulasEquationProcessingViewModel((SharedFormulasEquationExecution)_sharedState),
        };

        // ShowWizard<FormulasEquationProcessingViewModel> shows these pages using the key built
        // from the formula and equation type names.
        await _innerWizardHelper.ShowWizard<FormulasEquationProcessingViewModel>(wizardPages, displayToken,
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(formulaDomainType.Name, BestmixDomainType.Equation.Name), defaultConfiguration);

        // The cast succeeds because _sharedState was set to a SharedFormulasEquationExecution at
        // the start of this method.
        return (SharedFormulasEquationExecution)_sharedState!;
    }
}
