/*
 * Builds and opens the multiblend recipe editor's report wizards and handles the steps around
 * them. PricesReport and ItemReport follow the same path. Each reads whether the solver result is
 * stale and asks a report helper for the selectable recipes and defaults. It then loads the saved
 * configurations plus a default configuration seeded from those defaults, builds an ordered list
 * of wizard pages sharing one state object, and hands it with save plugins to the dialog provider.
 * PostProcessingPriceReport writes a prices report using the layout from GetSpreadSheetLayout, and
 * ShowExportWizard and KeepPreviousSolution gate export and solver work on the project's status.
 */
using System.Data;
using System.Windows.Controls;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendItemReport;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendPricesReport;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaDetail;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.Multiblend.Report;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Multiblend;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    /// <summary>
    /// Opens the prices report wizard for this project. The recipes offered depend on whether the
    /// current solution is still the optimized one. The default configuration's third object
    /// collection is overwritten with the helper's dimension ids, and its forecast list is taken
    /// from the edited entity.
    /// </summary>
    private async Task PricesReport()
    {
        // True when the change tracker marks the Optimized solver status as dirty; it is passed on
        // to GetSelectableRecipes so the offered recipes can reflect that state.
        var NotOptimized = _viewModelHelper.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Optimized);
        var pricesReportHelper = _multiblendPricesReportHelperFactory();
        // Every page and plugin created below receives this same shared state, so they all work on
        // one configuration state.
        var sharedState = pricesReportHelper.ReportSharedState;

        var selectableRecipes = await pricesReportHelper.GetSelectableRecipes(NotOptimized);
        var defaultSelectedRecipes = pricesReportHelper.GetDefaultSelectedRecipes(selectableRecipes);
        
        var configurations = (await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.ListReportRecipePrices)).ToList();
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(defaultSelectedRecipes);
        var configuration =
            await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(this, BestmixConfigurationComposedType.ListReportRecipePrices, selectedEntitiesForConfiguration);
        // Clearing first replaces whatever dimension ids the default configuration carried;
        // without it the helper's ids would be appended to the old ones and could repeat.
        configuration.Selections.ObjectCollection3.EntityIds.Clear();
        configuration.Selections.ObjectCollection3.EntityIds.AddRange(pricesReportHelper.GetDimensionIds());
        // A null forecast list on the entity is stored as 0.
        configuration.Settings.ForecastListId = Entity.ForecastListId ?? 0;

        var selectWithListViewModelForSelectConfiguration = new SelectConfigurationPerfViewModel(sharedState, configuration, configurations, selectedEntitiesForConfiguration,
            UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.RecipeMultiblend.Name), TabManager)
        {
            Header = BestmixToken.Select_Configuration,
            DisplayIsPublic = false,
            ConfigurationNavigationKey = UserSettingKey.ListReportsConfigurationNavigation
        };
        
        var configurationSettingsPageViewModel = new ConfigurationSettingsPerfViewModel(sharedState, BestmixToken.UiLabel_Settings);
        // Recipe picker bound to the Main configuration index and fed the prepared
        // selectableRecipes list.
        var selectWithListViewModel = new SelectWithListControlPerfViewModel<ListRecipe>(sharedState, ConfigurationObjectIndex.Main, 
            EntityPermission.Read, true, selectableRecipes);
        // The price list picker gets no preset list, only this filter built from the edited entity
        // by CommonFilters.
        var baseAndSpecificCustomerFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity, true);
        var selectWithListViewModel2 = new SelectWithListControlPerfViewModel<ListIngredientPricelist>(sharedState, ConfigurationObjectIndex.Index2, 
            EntityPermission.Read, true, filter:baseAndSpecificCustomerFilter);

        var previewControlViewModel = new SpreadsheetControlViewModel<SharedMultiblendPricesReport>(sharedState);

        // The list order sets the page sequence handed to the wizard: configuration choice,
        // recipes, price lists, settings, then the spreadsheet preview.
        var pageViewModels = new List<IWizardPageViewModel>() {
            selectWithListViewModelForSelectConfiguration,
            selectWithListViewModel,
            selectWithListViewModel2,
            configurationSettingsPageViewModel,
            previewControlViewModel};
        
        // Narrows the pages to those implementing IHasSelection, which are the ones whose
        // selections the save plugin stores.
        var pagesWithIHasSelectionInterface = pageViewModels.OfType<IHasSelection>().ToList();

        // The third argument is the plugin's sequence (its button's place), not a configuration
        // index; each selection page saves under its own index, Object0 for recipes and Object1
        // for price lists.
        var saveConfigurationPlugin = new SaveConfigurationPerfPlugin(selectWithListViewModelForSelectConfiguration, pagesWithIHasSelectionInterface, (int) ConfigurationObjectIndex.Index3);
        // The title carries the project code and description; the window setting is created with
        // an 800 by 600 size when none exists for this key.
        var wizardSettings = new WizardSettings(BestmixToken.UILabel_MultiblendProjectsRecipePricesReport.WithParams(Entity.Code, Entity.DescriptionOrNoDescription),
            BestmixImage.Price, UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                UserSettingKey.Multiblend_PricesReport_WizardWindow, 800, 600), UserSettingKey.WizardProgressBarIsCollapsed);

        // Besides saving the configuration, the second plugin stores the preview's spreadsheet
        // definition as a RecipePrices definition.
        var wizardContext2 = new WizardContext(pageViewModels, new List<IWizardPlugin>
        {
            saveConfigurationPlugin,
            new SaveSpreadsheetDefinitionConfigurationPlugin<SharedMultiblendPricesReport>(previewControlViewModel, sharedState,
                BestmixSpreadsheetDefinitionType.RecipePrices, (int) ConfigurationObjectIndex.Index2)
        }, wizardSettings);

        // Awaiting here keeps this method pending until the wizard dialog finishes; no result from
        // it is read.
        await DialogProvider.ShowWizard(wizardContext2, this);        
    }

    /// <summary>
    /// Exports a prices report for the given recipes. It loads the layout and data sheets and
    /// resolves placeholders in the configured export path against the session. It writes only when
    /// the path can be written and the file is not in use; otherwise it shows a message and writes
    /// nothing.
    /// </summary>
    private async Task PostProcessingPriceReport(Configuration configuration, List<int> recipeIds)
    {
        // Layout and report data are both fetched before the path checks, so they are loaded even
        // when the export is then refused.
        var layout = await GetSpreadSheetLayout(configuration);
        var reportData = await _multiblendPricesReportHelperFactory().CreateDataSheets(configuration, recipeIds);
        var exportFile = FileHelper.ApplyGeneralPlaceholders(configuration.Settings.ExportFile, ClientContext.Session);
        
        if (!FileHelper.CanWrite(exportFile))
        {
            // The message names the price field, lower-cased, as the report whose file path does
            // not exist.
            var msgToken = BestmixToken.MsgBox_ReportFilePathDoesNotExist.WithParamsToLower(BestmixToken.Field_Price.TokenTranslatedValue);
            ApplicationServices.DialogProvider.ShowMessageBox(this, msgToken);
        }
        else if (FileHelper.IsFileInUse(exportFile))
        {
            ApplicationServices.DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CannotSaveReportBecauseIsOpen);
        }
        else
        {
            // A new spreadsheet control is created for this export alone and handed to the helper
            // that writes the file.
            var spreadsheetControl = new NorrorelSpreadsheetControl();
            var spreadSheetHelper = new SpreadSheetHelper(spreadsheetControl, UiThreadInvoker);
            spreadSheetHelper.ExportSpreadSheetReport(layout, reportData, exportFile);
        }
    }

    /// <summary>
    /// Returns an empty string when no spreadsheet definition id is set, otherwise the Layout of
    /// the definition fetched through the API client; the caller passes it straight to the export.
    /// </summary>
    private async Task<string> GetSpreadSheetLayout(Configuration configuration)
    {
        var layout = string.Empty;
        
        if(configuration.Settings.SpreadsheetDefinitionId.HasValue)
        {
            var spreadsheetDefinition = await ApiClient.Get<SpreadsheetDefinition>(configuration.Settings.SpreadsheetDefinitionId.Value);
            layout = spreadsheetDefinition.Layout;
        }

        return layout;
    }

    /// <summary>
    /// Opens the item report wizard. Unlike the prices report, it first syncs data for optimization
    /// and creates its own SharedConfiguration instead of taking one from the helper. It seeds the
    /// default configuration with both report definition ids and recipe ids.
    /// </summary>
    private async Task ItemReport()
    {
        await _viewModelHelper.SyncDataForOptimization();
        // Read only after the sync has completed, then passed to the helper to choose the
        // selectable recipes.
        var NotOptimized = _viewModelHelper.ChangeManagement.SolverStatus.IsDirty(MultiblendSolverStatus.Optimized);
        var itemReportHelper = await _multiblendItemReportHelperFactory();
        var sharedState = new SharedConfiguration();
        var multiblendRecipes = itemReportHelper.GetSelectableRecipeIds(NotOptimized);
        var reportDefaultDefinitionIds = itemReportHelper.GetDefaultReportDefinitionIds();
        var reportDefinitions = itemReportHelper.GetReportDefinitions();

        var configurations = (await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.ItemReportRecipes)).ToList();
        // Seeded with the helper's default report definition ids and the ids of all selectable
        // recipes.
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(reportDefaultDefinitionIds, multiblendRecipes.Select(x => x.Id).ToList());
        var configuration =
            await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(this, BestmixConfigurationComposedType.ItemReportRecipes, selectedEntitiesForConfiguration);
        
        var selectWithListViewModelForSelectConfiguration = new SelectConfigurationPerfViewModel(sharedState, configuration, configurations, selectedEntitiesForConfiguration,
            UserSettingKey.CreateSelectConfigurationUserSettingKeysForItemReports(BestmixDomainType.RecipeMultiblend.Name), TabManager)
        {
            Header = BestmixToken.Select_Configuration,
            DisplayIsPublic = false,
            ConfigurationNavigationKey = UserSettingKey.ItemReportsConfigurationNavigation
        };

        // Keeps only report definitions whose HasReadPermission equals true.
        var formulaFilter = new NorrorelFilter<ListReportDefinition>(x => x.HasReadPermission, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.Equal, true);
        var configurationSettingsPageViewModel = new ConfigurationSettingsPerfViewModel(sharedState, BestmixToken.UiLabel_Settings);
        // Recipe picker bound to Index2. The Forecast column is hidden from its grid, and chosen
        // recipes go through the status validation of ReportWizardHelper.
        var selectWithListViewModel = new SelectWithListControlPerfViewModel<ListRecipe>(sharedState, ConfigurationObjectIndex.Index2, 
            EntityPermission.Read, true, multiblendRecipes, null, null, null, true, false, null, null, false, false, null, gridOptions:new SelectGridOptions()
            .WithExcludeHeaders(BestmixToken.Field_Forecast), ReportWizardHelper<Recipe, ListRecipe>.ExecuteCustomValidationForStatus);
        
        // Report definition picker bound to Main. It shows only code and description columns and
        // is limited by the read-permission filter.
        var selectWithListViewModel2 = new SelectWithListControlPerfViewModel<ListReportDefinition>(sharedState, ConfigurationObjectIndex.Main,
            EntityPermission.Read, false, reportDefinitions, formulaFilter, gridOptions:new SelectGridOptions().WithOnlyCodeAndDescriptionHeaders());

        // Besides the shared state, the preview also receives the item report helper and the view
        // model helper.
        var recipeMultiblendReportPreview = new RecipeItemReportPreviewViewModel(itemReportHelper, _viewModelHelper, sharedState);

        var pageViewModels = new List<IWizardPageViewModel>() {
            selectWithListViewModelForSelectConfiguration,
            selectWithListViewModel,
            selectWithListViewModel2,
            configurationSettingsPageViewModel,
            recipeMultiblendReportPreview
        };
        
        var pagesWithIHasSelectionInterface = pageViewModels.OfType<IHasSelection>().ToList();

        // The third argument is the plugin's sequence (its button's place), not a configuration
        // index; each selection page saves under its own index.
        var saveConfigurationPlugin = new SaveConfigurationPerfPlugin(selectWithListViewModelForSelectConfiguration, pagesWithIHasSelectionInterface, (int) ConfigurationObjectIndex.Index2);
        // The window setting key is built from the report definition, recipe and item report type
        // names, with a 1400 by 800 default size.
        var wizardSettings = new WizardSettings(BestmixToken.UILabel_ItemReportEntities.WithParamsToLower(BestmixDomainType.Recipe.TranslateTokenPlural.TokenTranslatedValue),
            BestmixImage.Report, UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.ReportDefinition.Name, BestmixDomainType.Recipe.Name, BestmixConfigurationType.ItemReport.Name), 1400, 800), UserSettingKey.WizardProgressBarIsCollapsed);
        
        // Only the configuration save plugin is attached; this wizard has no spreadsheet
        // definition plugin.
        var wizardContext = new WizardContext(pageViewModels, new List<IWizardPlugin>{saveConfigurationPlugin }, wizardSettings);

        await DialogProvider.ShowWizard(wizardContext, this);
    }

    /// <summary>
    /// Starts the export wizard only when the project optimization status is not Infeasible; an
    /// infeasible project gets an error message instead and nothing is exported.
    /// </summary>
    private async Task ShowExportWizard()
    {
        if (_viewModelHelper.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Infeasible)
        {
            var exhel = new ImportExportMultiblendHelper(this, _viewModelHelper);
            await exhel.ShowExportWizard();
        }
        else
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CannotExportInfeasibleMultiblendProject, NorrorelTranslateToken.NullToken, MsgBoxButton.OK, MsgBoxImage.Question);
        }
    }

    /// <summary>
    /// Runs the keep-previous-solution shared function when comparison with the previous solution
    /// is on, and returns whether the caller may go on. It returns false only when no nutrient
    /// selection table is active and the reason is Optimization. With no active table for any other
    /// reason, it returns true without calling the function, and when comparison is off it returns
    /// true at once.
    /// </summary>
    internal async Task<bool> KeepPreviousSolution(PreviousSolutionReason previousSolutionReason)
    {
        if (CompareWithPreviousSolution)
        {
            var nutrientSelectionTable = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_viewModelHelper.ProjectTemplate);
            // Chooses the selected table among those the project template allows, looked up under
            // _analysisNstKey; null means none is selected.
            var activeNst = await NutrientSelectionTableHelper.GetSelectedNutrientSelectionTable(this, nutrientSelectionTable, _analysisNstKey);

            if(activeNst == null && previousSolutionReason == PreviousSolutionReason.Optimization)
            {
                var declarationNstNotSet = BestmixToken.MsgBox_KeepPreviousSolutionOptimizeNotPossibleNoNST;
                DialogProvider.ShowMessageBox(this, declarationNstNotSet, BestmixToken.MsgBox_KeepPreviousSolutionOptimizeTitle,  MsgBoxButton.OK, MsgBoxImage.Exclamation);
                return false;
            }

            if (activeNst != null)
            {
                // The argument carries the names of the five usages, the active table id, whether
                // loaded results are used, and the reason.
                var keepPreviousFunctionArg = new RecipeMultiblendKeepPreviousSolutionArg(_viewModelHelper.ConsumptionUsage.Name, _viewModelHelper.MarketUsage.Name, _viewModelHelper.StockUsage.Name,
                    _viewModelHelper.ContractStockUsage.Name, _viewModelHelper.ContractUsage.Name, activeNst.Id, _viewModelHelper.UsesLoadedResults, previousSolutionReason);
                await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendKeepPreviousSolution, keepPreviousFunctionArg);
            }
        }
        return true;
    }

    private partial class PostProcessingSettings
    {
        /// <summary>
        /// Bundle of post-processing choices: whether reports run for main recipes and for subs,
        /// the processor for each, and whether the evaluation and financial equations run
        /// automatically. The shown properties are get-only, so their values are fixed by this
        /// constructor.
        /// </summary>
        public PostProcessingSettings(
            bool shouldProcessReportForMainRecipes,
            bool shouldProcessReportForSubs,
            ProductReportProcessor productReportProcessorForMainRecipes,
            ProductReportProcessor productReportProcessorForSubs,
            bool automaticRunEvaluationEquation,
            bool automaticRunFinancialEquation,
            bool hasGhsFeature)
        {
            ShouldProcessReportForMainRecipes = shouldProcessReportForMainRecipes;
            ShouldProcessReportForSubs = shouldProcessReportForSubs;
            ProductReportProcessorForMainRecipes = productReportProcessorForMainRecipes;
            ProductReportProcessorForSubs = productReportProcessorForSubs;
            AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
            AutomaticRunFinancialEquation = automaticRunFinancialEquation;
            HasGhsFeature = hasGhsFeature;
        }

        public bool ShouldProcessReportForMainRecipes { get; }
        public bool ShouldProcessReportForSubs { get; }
        public ProductReportProcessor ProductReportProcessorForMainRecipes { get; }
        public ProductReportProcessor ProductReportProcessorForSubs { get; }
        public bool AutomaticRunEvaluationEquation { get; }
        public bool AutomaticRunFinancialEquation { get; }
    }

}
