/*
 * Queues multiblend post-processing into a staging table batch by batch, resets the screen's
 * post-processing state when the queued job finishes or fails to start, and runs the material
 * consumption report wizard and its spreadsheet export. SavePostProcessingToStagingTable sends one
 * shared-function call per queued batch, all under the same job id.
 * HandlePostProgressNotifications waits for that job's completion notification and then calls
 * ResetPostProcessingState, which OnPostProcessingFaulted also calls. MaterialConsumptionReport
 * builds wizard pages and plugins that all work on one SharedMultiblendConsumptionReport.
 * PostProcessingConsumptionReport writes a report for given recipe ids to the configured file, but
 * only after the path checks pass.
 */
using System.Diagnostics;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendConsumptionReport;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Multiblend;
using Microsoft.ApplicationInsights;
using Microsoft.Extensions.Configuration;
using SpreadSheetHelper = Norrorel.Framework.Helpers.SpreadSheetHelper;
using NorrorelSpreadsheetControl = Norrorel.Framework.Frontend.WpfControls.Controls.NorrorelSpreadsheetControl;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    /// <summary>
    /// Builds the settings shared by all batches once, then sends each queued batch in queue order,
    /// awaiting each call before building the next batch's argument.
    /// </summary>
    private async Task SavePostProcessingToStagingTable(
        PostProcessQueuedState queuedState,
        SharedPostProcessingInfo sharedPostProcessingInfo,
        PostProcessingSettings postProcessingSettings)
    {
        // A current dimension id of 0 is sent as null, so the backend gets no dimension filter
        // rather than dimension 0.
        var formulaDimensionId = _viewModelHelper.CurrentDimensionId == 0 ? null as int? : _viewModelHelper.CurrentDimensionId;
        // Product masters linked to a recipe take part in recipe price saving (the argument's map is
        // keyed by product master id). The list is fetched once and reused for every batch.
        var productMasters = (await ApiClient
            .GetListObjects<ListProductMaster>())
            .Where(it => it.RecipeId.HasValue)
            .ToList();
        // Reads the user's "equations always execute" setting as JSON. A missing or null value
        // means false, and the result applies to both the main and the sub save-as-ingredient
        // settings.
        var runCalculation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationsAlwaysExecute.Name).FromJson<bool?>() ?? false;
        // Main and sub settings differ only in their analysis mode, price mode, price and price
        // list source fields. Both objects are reused unchanged by every batch.
        var mainSaveAsIngredientSettings = new SaveAsIngredientSettings(
               sharedPostProcessingInfo.MainSaveAsIngredient,
               sharedPostProcessingInfo.PPMBAnalysisModeName,
               sharedPostProcessingInfo.PPMBPriceModeName,
               runCalculation,
               sharedPostProcessingInfo.MainSaveAsIngredientPrice,
               sharedPostProcessingInfo.MainSaveAsIngredientPriceListId);

        var subSaveAsIngredientSettings = new SaveAsIngredientSettings(
                sharedPostProcessingInfo.SubSaveAsIngredient,
                sharedPostProcessingInfo.PPMBSubAnalysisModeName,
                sharedPostProcessingInfo.PPMBSubPriceModeName,
                runCalculation,
                sharedPostProcessingInfo.SubSaveAsIngredientPrice,
                sharedPostProcessingInfo.SubSaveAsIngredientPriceListId);

        // Each iteration makes one backend call, so a queue of N batches produces N staging writes
        // that share queuedState.JobId.
        for (var indexBatch = 0; indexBatch < queuedState.QueuedBatches.Count; ++indexBatch)
        {
            var postProcessingBatch = queuedState.QueuedBatches[indexBatch];
            // A new map is built per batch, so price list assignments from one batch never carry
            // into the next.
            Dictionary<int, int> priceListRecipeIdsByMasterProductId = new Dictionary<int, int>();
            // SaveRecipePrice gates both the main and the sub flags. When it is false the map
            // stays empty and no recipe prices are requested for this batch.
            if (sharedPostProcessingInfo.SaveRecipePrice)
            {
                if (sharedPostProcessingInfo.MainSaveRecipePrice)
                {
                    // RecipeId!.Value cannot fail here because productMasters was filtered to
                    // masters with a recipe id. Dictionary.Add throws if the same product master
                    // id is added twice.
                    foreach(var productMasterId in productMasters
                        .Where(it => postProcessingBatch.MainRecipeIds.Contains(it.RecipeId!.Value))
                        .Select(it => it.Id)
                        .ToList())
                    {
                        // Main and sub product masters can't collide in this map because the sub
                        // set excludes the main recipe ids.
                        priceListRecipeIdsByMasterProductId.Add(productMasterId, sharedPostProcessingInfo.MainRecipePriceListId);
                    }
                }
                if (sharedPostProcessingInfo.SubSaveRecipePrice)
                {
                    // Sub recipes are the batch's recipes minus its main recipes. For example,
                    // RecipeIds {1,2,3} with MainRecipeIds {1} gives {2,3}, so only masters linked
                    // to recipes 2 or 3 get the sub price list.
                    var subRecipeIds = postProcessingBatch.RecipeIds
                        .Except(postProcessingBatch.MainRecipeIds)
                        .ToHashSet();

                    foreach (var productMasterId in productMasters
                        .Where(it => subRecipeIds.Contains(it.RecipeId!.Value))
                        .Select(it => it.Id)
                        .ToList())
                    {
                        priceListRecipeIdsByMasterProductId.Add(productMasterId, sharedPostProcessingInfo.SubRecipePriceListId);
                    }
                }
            }

            // Batch-specific data comes from postProcessingBatch, shared choices from
            // sharedPostProcessingInfo, and BatchWeight and IngredientPricelistId from the recipe
            // being edited.
            var executeArg = new RecipeMultiblendExecutePostProcessingArg(
               postProcessingBatch.RecipeIdsWithDefaultConstraintType,
               postProcessingBatch.MainRecipeIds.ToList(), //Because of somehow dapper has problem with mapping large array of numbers to HashSet<int>, so we must convert it to List<int>
               formulaDimensionId,
               postProcessingBatch.OrphanedIncludedRecipeIds.ToList(), //Because of somehow dapper has problem with mapping large array of numbers to HashSet<int>, so we must convert it to List<int>
               postProcessingBatch.MainRecipeIdByOrphanedIncludedRecipeId,
               sharedPostProcessingInfo.ValidFrom,
               sharedPostProcessingInfo.ValidTill,
               sharedPostProcessingInfo.PostProcessingProductActivationTypeName,
               sharedPostProcessingInfo.VersionInformation,
               sharedPostProcessingInfo.MainCanGenerateLabels,
               sharedPostProcessingInfo.SubCanGenerateLabels,
               sharedPostProcessingInfo.MainSendProducts,
               sharedPostProcessingInfo.SubSendProducts,
               Entity.BatchWeight,
               Entity.IngredientPricelistId,
               postProcessingSettings.AutomaticRunEvaluationEquation,
               postProcessingSettings.AutomaticRunFinancialEquation,
               postProcessingSettings.HasGhsFeature,
               priceListRecipeIdsByMasterProductId,
               sharedPostProcessingInfo.LinkedTags,
               mainSaveAsIngredientSettings,
               subSaveAsIngredientSettings,
               sharedPostProcessingInfo.ReasonForChange!.ReasonForChange,
               sharedPostProcessingInfo.SetValidTillDateForPreviousProductVersion);

            // The staging call carries the job id and the batch's root size together with the
            // argument, so each staged batch is tied to the job the completion handler later
            // watches.
            await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendSavePostProcessingData,
                new RecipeMultiblendSavePostProcessingDataArg(
                    queuedState.JobId,
                    executeArg,
                    postProcessingBatch.BatchRootSize));
        }
    }

    /// <summary>
    /// Starts a timing entry when the handler is registered, so the measured duration runs until
    /// the job's completion notification arrives. Progress notifications are received but ignored
    /// here.
    /// </summary>
    private void HandlePostProgressNotifications(Guid jobId, SharedPostProcessingInfo sharedPostProcessingInfo, PostProcessingSettings postProcessingSettings)
    {
        var timing = new PerformanceTiming($"Multiblend Post Processing for jobId:{jobId})", _currentPerformanceTimings);
        new QueuedFunctionProgressNotificationHandler(
            QueuedBackendClient,
            jobId,
            progressHandleDelegate: async notification => { },
            completionHandleDelegate: async notification =>
            {
                // The timing is stopped before the timings are written out, so this job's entry
                // has its final duration when it is printed.
                timing.Stop();
                Debug.WriteLine($"Total timings for MultiblendSavePostProcessingData for JobId: {jobId}");
                // Writes every entry in _currentPerformanceTimings to debug output, one
                // "description: duration" line each.
                Debug.WriteLine(string.Join(Environment.NewLine, _currentPerformanceTimings.Select(x => $"{x.Description}: {x.Duration}")));
                // Completion leaves the in-progress mode the same way a failed start does.
                ResetPostProcessingState();
            });
    }

    /// <summary>
    /// Resets the post-processing state, so the screen leaves the in-progress mode when starting the
    /// post processing failed.
    /// </summary>
    private Task OnPostProcessingFaulted()
    {
        ResetPostProcessingState();
        return Task.CompletedTask;
    }

    /// <summary>
    /// PostProcessingQueuedState must be set when this runs, because the null-forgiving call
    /// dereferences it. Reset runs before the field is cleared so the state can still reach this
    /// view model. The flag and percentage are then returned to their idle values.
    /// </summary>
    private void ResetPostProcessingState()
    {
        PostProcessingQueuedState!.Reset(this);
        PostProcessingQueuedState = null;
        IsPostProcessingInProgress = false;
        PostProcessingProgressPercentage = 0;
    }

    /// <summary>
    /// Wrap the start to end of consumption report in 1 method to simplify using it and passing recipeIds around
    /// </summary>
    private async Task MaterialConsumptionReport()
    {
        // Each run creates a new helper from the factory, and every wizard page and plugin below
        // shares it through sharedState.
        var consumptionReportHelper = _multiblendConsumptionReportHelperFactory();
        var sharedState = new SharedMultiblendConsumptionReport(consumptionReportHelper);

        var selectableRecipes = await consumptionReportHelper.GetSelectableRecipes();
        // The default selection is taken from the selectable recipes just fetched, and it seeds
        // both the default configuration lookup and the selection page.
        var defaultSelectedRecipes = consumptionReportHelper.GetDefaultSelectedRecipes(selectableRecipes);
        var configurations = (await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport))
            .ToList();
        // The same entity object is passed to the default configuration lookup and to the select
        // configuration page.
        var entity = new SelectedEntitiesForConfiguration(defaultSelectedRecipes, null, false);
        var defaultConfiguration = await ConfigurationHelper
            .GetDefaultConfigurationNonWorkingCopy(this, BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport, entity);

        var pageSelectConfigurationPerf = new SelectConfigurationPerfViewModel(
            sharedState,
            defaultConfiguration,
            configurations,
            entity,
            UserSettingKey.CreateSelectConfigurationUserSettingKeysForListReports(BestmixDomainType.RecipeMultiblend.Name),
            TabManager)
        {
            Header = BestmixToken.Select_Configuration,
            DisplayIsPublic = false,
            ConfigurationNavigationKey = UserSettingKey.ListReportsConfigurationNavigation,
        };
        // The settings page and the spreadsheet definition page work on the same sharedState as
        // the selection pages, so choices made earlier in the wizard are visible to later pages.
        var pageConfigurationSettings = new ConfigurationSettingsPerfViewModel(sharedState, BestmixToken.UiLabel_Settings);
        var pageProducts = new SelectWithListControlPerfViewModel<ListRecipe>(
            sharedState,
            objectIndex: ConfigurationObjectIndex.Main,
            configurationEntitiesDataPermission: EntityPermission.Read,
            multiSelectFolderNavigation: true,
            entities: selectableRecipes);
        var pageDefinition = new SpreadsheetControlViewModel<SharedMultiblendConsumptionReport>(sharedState);

        // Page order is configuration selection, then recipe selection if allowed, then settings,
        // then the spreadsheet definition.
        var pagesInWizard = new List<IWizardPageViewModel>
        {
            pageSelectConfigurationPerf,
        };

        // Don't allow choosing recipes in case of multidimension recipe type
        if (IsMultiDimensionType == false)
        {
            // For multidimension recipe types the recipe page is left out, and the recipes
            // selected by default are used.
            pagesInWizard.Add(pageProducts);
        }

        pagesInWizard.AddRange(new List<IWizardPageViewModel>
        {
            pageConfigurationSettings,
            pageDefinition
        });

        // Only pages that implement IHasSelection are given to the save configuration plugin, so
        // it can store what they selected.
        var hasSelectionViewModels = pagesInWizard.OfType<IHasSelection>().ToList();

        var pluginSaveConfiguration = new SaveConfigurationPerfPlugin(pageSelectConfigurationPerf, hasSelectionViewModels, 2);
        // This plugin saves the definition page's spreadsheet layout as a multiblend project
        // material consumption definition, using the same shared state as the pages.
        var pluginSaveDefinition = new SaveSpreadsheetDefinitionConfigurationPlugin<SharedMultiblendConsumptionReport>(pageDefinition, sharedState, BestmixSpreadsheetDefinitionType.MultiblendProjectMaterialConsumption);

        // The window title carries the recipe's code and description, and the window and progress
        // bar states are read from user settings.
        var settings = new WizardSettings(BestmixToken.UILabel_MultiblendProjectsMaterialConsumption.WithParams(Entity.Code, Entity.DescriptionOrNoDescription), BestmixImage.MaterialConsumption, UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Multiblend_MaterialConsumption_WizardWindow), UserSettingKey.WizardProgressBarIsCollapsed);
        var context = new WizardContext(pagesInWizard, new List<IWizardPlugin> {  pluginSaveConfiguration, pluginSaveDefinition  }, settings);

        // The wizard is shown with this view model as its owner, and the method completes when the
        // wizard call returns.
        await DialogProvider.ShowWizard(context, this);
    }

    /// <summary>
    /// Builds the layout and data sheets for the given recipes and exports them to the
    /// configuration's export file. It stops with a message box when the file cannot be written or
    /// is open.
    /// </summary>
    private async Task PostProcessingConsumptionReport(Configuration configuration, List<int> recipeIds)
    {
        // Layout and data are fetched before the path checks, so they are built even when the
        // export is then refused.
        var layout = await GetSpreadSheetLayout(configuration);
        var sheets = await _multiblendConsumptionReportHelperFactory().CreateDataSheets(recipeIds, configuration.Settings);
        // General placeholders in the configured path are resolved against the current session
        // before any check runs.
        var exportFile = FileHelper.ApplyGeneralPlaceholders(configuration.Settings.ExportFile, ClientContext.Session);
        if (FileHelper.CanWrite(exportFile) == false)
        {
            // Shown when the resolved path cannot be written. The message is filled with the
            // lower-cased translation of the consumption field name.
            var message = BestmixToken.MsgBox_ReportFilePathDoesNotExist.WithParamsToLower(BestmixToken.Field_Consumption.TokenTranslatedValue);
            ApplicationServices.DialogProvider.ShowMessageBox(this, message);
            return;
        }

        // A file that another process holds open is reported and left untouched rather than
        // overwritten.
        var isFileInUse = FileHelper.IsFileInUse(exportFile);
        if (isFileInUse)
        {
            ApplicationServices.DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CannotSaveReportBecauseIsOpen);
            return;
        }

        // A new spreadsheet control is created for each export, and the UI thread invoker is
        // passed along with it.
        var helper = new SpreadSheetHelper(new NorrorelSpreadsheetControl(), UiThreadInvoker);

        helper.ExportSpreadSheetReport(layout, sheets, exportFile);
    }
}
