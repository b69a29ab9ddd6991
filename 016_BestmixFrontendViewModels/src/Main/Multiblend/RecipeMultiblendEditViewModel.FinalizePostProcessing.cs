/*
 * Finishes multiblend post-processing for a recipe and builds the project data that project
 * creation needs. FinalizePostProcessing runs the optional consumption and price reports and the
 * project export, and adds any export log entries to the caller's EntityCreationLog. It then
 * closes the configuration, queues background report generation for the saved products, and queues
 * an optional follow-up task. Last, it writes logged events and shows a completion dialog. Each
 * step records a timing in _currentPerformanceTimings. PreparePropertiesForProjectCreationAsync
 * gathers the view model's settings into ProjectRelatedData and, unless the project skips
 * validation, runs the validators before refreshing ingredient names.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.ItemReports;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Multiblend;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Task = System.Threading.Tasks.Task;
using Bestmix.Domain.Dtos.Formulas;
using System.IO;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed partial class RecipeMultiblendEditViewModel :
        EditViewModelBase<RecipeMultiblend>, IHasRelatedData
    {
        /// <summary>
        /// Runs the post-processing steps in a fixed order: reports and export, then closing the
        /// configuration, then queued background work, then log output and user feedback. Entries
        /// from the export are added to entityCreationLog, so the caller's log is changed by this
        /// call.
        /// </summary>
        private async Task FinalizePostProcessing(SharedPostProcessingInfo sharedPostProcessingInfo, EntityCreationLog entityCreationLog,
            bool shouldProcessReportForSubs, ProductReportProcessor productReportProcessorForSubs,
            bool shouldProcessReportForMainRecipes, ProductReportProcessor productReportProcessorForMainRecipes,
            Configuration defaultConfiguration, List<ProductIdWithDomainKey> savedProductIdsWithDomainKey)
        {
            {
            // The extra block around this timing ends the "FinalizePostProcessing" timing when the
            // export finishes, before the configuration is closed and background work is queued.
            using var finalPerf = new PerformanceTiming(nameof(this.FinalizePostProcessing), _currentPerformanceTimings);

            // A null report configuration or a null ExportFile makes the length comparison false,
            // so the report runs only when its flag is set and an export path with at least one
            // character exists.
            if (sharedPostProcessingInfo.MainGenerateConsumptionReport &&
                sharedPostProcessingInfo.MainConsumptionReportConfiguration?.Settings.ExportFile?.Length > 0)
            {
                using var perf = new PerformanceTiming("PostProcessingConsumptionReport", _currentPerformanceTimings);
                await PostProcessingConsumptionReport(
                    sharedPostProcessingInfo.MainConsumptionReportConfiguration,
                    sharedPostProcessingInfo.MainRecipeIds);
            }

            if (sharedPostProcessingInfo.MainGeneratePricesReport &&
                sharedPostProcessingInfo.MainPriceReportConfiguration?.Settings.ExportFile?.Length > 0)
            {
                using var perf = new PerformanceTiming("PostProcessingPriceReport", _currentPerformanceTimings);
                // Price reports are saved to disk through UiThreadInvoker, passing this view
                // model, the main recipe ids and the price report configuration.
                await UiThreadInvoker.Invoke(async () =>
                 await Bestmix.Frontend.ViewModels.Helpers.PostProcessingReportAndFileHelper.SavePriceReportsOnDisk(
                     this,
                     sharedPostProcessingInfo.MainRecipeIds,
                     sharedPostProcessingInfo.MainPriceReportConfiguration));
            }

            if (sharedPostProcessingInfo.ExportMultiblendProject)
            {
                using var perf = new PerformanceTiming("ExportMultiblendProject", _currentPerformanceTimings);

                List<ImportExportLog>? importExportLogs =
                    await new ImportExportMultiblendHelper(this, this._viewModelHelper)
                    .Export(sharedPostProcessingInfo.Configuration);

                // The export's log entries are wrapped as ImportExportLogInfo only when the export
                // returned at least one entry.
                if (importExportLogs!.Any())
                {
                    var asLoggableImportExport = new List<ImportExportLogInfo>();
                    foreach (var importExportEvent in importExportLogs!)
                    {
                        var loggableEvent = new ImportExportLogInfo(importExportEvent);
                        asLoggableImportExport.Add(loggableEvent);
                    }

                    // Every category except importExportLogInfo is null, so combining this log
                    // adds only the export entries to entityCreationLog.
                    var importExportCreationLog = new EntityCreationLog(
                        recursiveLoopErrors: null,
                        productComplianceRecords: null,
                        productKeysWithClassifyErrors: null,
                        productKeysForProductChainMigrations: null,
                        preRecipeProductKeysWithClassifyErrors: null,
                        priceAnalysisRecalculationErrors: null,
                        productVersionsCreatedKeys: null,
                        productVersionsModifiedKeys: null,
                        productVersionsDeletedKeys: null,
                        multiblendSaveAsIngredientLogs: null,
                        importExportLogInfo: asLoggableImportExport,
                        multiblendLabelEquationLogs: null,
                        productVersionErrorInfos: null,
                        mismatchedCustomerErrorInfos: null,
                        recipeComplianceRecords: null);

                    entityCreationLog.CombineCreationLogs(importExportCreationLog);
                }
            }
        }

        // This runs after the export, which reads sharedPostProcessingInfo.Configuration, so the
        // configuration is closed only once every step above has used it.
        await ConfigurationHelper.CloseConfiguration(sharedPostProcessingInfo, defaultConfiguration);

        // Parent and the placeholder date are read now, so the queued task below uses these values
        // and not the ones present when it later runs.
        var vmParent = this.Parent;
        var placeHolderDateTime = this.PostProcessingQueuedState.PlaceHolderDateTime;

        // Background report work is queued only when products were saved and at least one of the
        // two report kinds is requested.
        if (savedProductIdsWithDomainKey.IsNotNullOrEmpty() &&
            (shouldProcessReportForMainRecipes || shouldProcessReportForSubs))
        {
            // Splits the saved products by IsMainProduct into the main-recipe list and the sub
            // list.
            var (savedProductKeysForMainRecipes, savedProductKeysForSubs) =
                savedProductIdsWithDomainKey.Partition(x => x.IsMainProduct);

            ApplicationServices.TaskManager.EnqueueTask(
                BestmixToken.Navigation_ItemReports, () => Task.Run(async () =>
                {
                    // A direct cast, so a Parent that is not an INorrorelViewModel throws here
                    // inside the queued task.
                    var headlessOwner = (INorrorelViewModel)vmParent;
                    var reportsToExport = new List<ExportReportDto>();


                    // Products are handled in batches: 250 subs become batches of 100, 100 and 50,
                    // each fetched and then processed before the next starts.
                    int chunkSize = 100;

                    if(shouldProcessReportForSubs)
                    {
                        var batchList = savedProductKeysForSubs
                            .Chunk(chunkSize)
                            .ToList();

                        foreach (var batch in batchList)
                        {
                            // The data source must be fetched for a batch before
                            // PostPostProcessReports runs, so the reports are built from that
                            // batch's products.
                            await productReportProcessorForSubs.FetchDataSource(
                                batch.Select(x => x.ProductId).ToList());

                            reportsToExport.AddRange(
                                await productReportProcessorForSubs.PostPostProcessReports(headlessOwner, sharedPostProcessingInfo.SubAutoPrintReport, placeHolderDateTime));
                                            }
                    }

                    if(shouldProcessReportForMainRecipes)
                    {
                        var batchList = savedProductKeysForMainRecipes
                            .Chunk(chunkSize)
                            .ToList();

                        foreach( var batch in batchList)
                        {
                            await productReportProcessorForMainRecipes.FetchDataSource(batch.Select(x => x.ProductId).ToList());

                            reportsToExport.AddRange(
                                await productReportProcessorForMainRecipes.PostPostProcessReports(headlessOwner, sharedPostProcessingInfo.MainAutoPrintReport, placeHolderDateTime));
                        }
                    }

                    // The above tasks have finished.

                    // Group by identical ExportFilePath.
                    var groupedReportsToExportByExportMergeFileName = reportsToExport
                        .GroupBy(s => s.ExportFilePath, StringComparer.OrdinalIgnoreCase);

                    // Reports whose ExportFilePath differs only in letter case fall into one
                    // group, so each group produces one merged file.
                    foreach (var exportMergeFileNameGroup in groupedReportsToExportByExportMergeFileName)
                    {
                        var exportFilePath = exportMergeFileNameGroup.Key;

                        // Within a file, reports are merged in order of site code, then product
                        // code.
                        var memoryStreamsFromReportsNeedingMerge = exportMergeFileNameGroup
                            .OrderBy(x => x.ProcessProductReportKey.SiteCode)
                            .ThenBy(x => x.ProcessProductReportKey.ProductCode)
                            .Select(g => g.MemoryStream)
                            .ToList();

                        // The layout name comes from the first report of the group and is used for
                        // the whole merged file.
                        var layoutTypeName = exportMergeFileNameGroup.First().ExportFileLayoutTypeName;

                        ReportCreatePrintExportHelper.MergeReportsFromPrnxStreams(
                            memoryStreamsFromReportsNeedingMerge,
                            exportFilePath,
                            layoutTypeName);
                    }
                }));
        }

        // An optional follow-up task runs after post-processing. Its definition is loaded from the
        // API by id, and its description appears in the queued task's title.
        if (sharedPostProcessingInfo.TaskAfterPP is not null)
        {
            var taskDefinition = await this.ApiClient.Get<TaskDefinition>(sharedPostProcessingInfo.TaskAfterPP.Id);

            ApplicationServices.TaskManager.EnqueueTask(
                BestmixToken.MsgBox_TaskDefinitionTitle.WithParams(taskDefinition.Description.TextOrNoDescription),
                () => _taskDefinitionActionHelper.ExecuteTaskDefinitionAction(taskDefinition));
        }

        // The log file and its open dialog appear only when some step logged events. Otherwise
        // only the completion dialog below is shown.
        if (entityCreationLog.AnyLoggedEvents())
        {
            await EntityCreationLogHelper.WriteEventsToLogFileAndShowOpenLogFileDialog(this, entityCreationLog,
                SharedBusinessServices, BestmixToken.MsgBox_PostProcessingSucceededWithComments);
        }

        // The completion message includes the entity code and is shown through a hideable dialog.
        this.DialogProvider.ShowHideableDialog(
            this,
            BestmixDomainType.RecipeMultiblend.TranslateToken,
            BestmixToken.UILabel_PostProcessingComplete.WithParams(Entity.Code),
            BestmixToken.UILabel_PostProcessingCompleteTitle,
            MsgBoxButton.Ok,
            MsgBoxImage.Information);

        // Easter eggs.
        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
        {
            // The Shift key is read at the moment this line runs, and holding it opens a grid of
            // the timings collected during this post-processing.
            this.DialogProvider.ShowDialog(GridDialogViewModel.CreateForPerformanceTimings(
                $"Multiblend PP for {this.Entity!.DisplayValue}", this._currentPerformanceTimings));
        }
    }

    private async Task<ProjectRelatedData<RecipeProjectTemplate>> PreparePropertiesForProjectCreationAsync()
    {
        // The result is built from the view model's current settings before any validation, and
        // this same object is returned whether validation passes or fails.
        var result = new ProjectRelatedData<RecipeProjectTemplate>(CodingFunction, ShouldRequirePassword,
                CalculationMethod, IsProductionSchema, TargetFamily, TargetFamilyMonitoringType, LayoutData,
                ArgumentNutrientNormMethod, ArgumentPerformanceMethod, ArgumentConcentrationMethod, Classification,
                NoIngredientsWarnValidator, ProductsToImportWarnValidator, RecipeProjectTemplate!, ArgumentPrimaryTypeGroups!);

        // When SkipValidationAndCompleteness is set, the result is returned without validation or
        // an ingredient name refresh.
        if (!EditModel.Project.SkipValidationAndCompleteness)
        {
            using var perf = new PerformanceTiming("Validations", _currentPerformanceTimings);

            var validator = await GetCommandValidator();

            var nutrientValidator = new NutrientValidateOrUpdatePanelCommand(
                this,
                result.CalculationMethod,
                result.ArgumentNutrientNormMethod);

            var sNutrientTable = await nutrientValidator.SyncFromSpecification();

            // Each protein validator is created only when its flag is set. A null validator means
            // that check is skipped below.
            var proteinEquationValidator = this.ShouldTargetProteinValidateEquation ? new ProteinEquationValidator(this) : null;
            var proteinIngredientValidator = this.ShouldTargetProteinValidateProteinIngredient ? new ProteinIngredientValidator(this) : null;

            // The fixed validators are followed by the template's additional validators, or by the
            // customer-specific ones when AdditionalValidatorsOptional returns null.
            var enumerable =
                new List<DomainViewValidator>
                {
                        validator,
                        nutrientValidator,
                        new StockValidator(this)
                }
                .Concat(result.AdditionalValidatorsOptional() ?? AdditionalProjectValidatorsForSpecificCustomers());

            // The group validates all listed validators together, passing a null configuration.
            var deivValidateResult = await new DomainViewValidationGroup(
                viewModel: this,
                enumerable)
                .Validate(configuration: null);

            deivValidateResult.LogEvents(injectedWorkflowState: _injectedWorkflowState, _logLevel); ;

            // Because && binds tighter than || and evaluation stops early, the protein equation
            // check runs only when the group succeeded, and the ingredient check only when both
            // earlier checks passed.
            if (!deivValidateResult.Success || proteinEquationValidator is not null && !await proteinEquationValidator.Validate(nutrientValidator.Value!.InputData) ||
                proteinIngredientValidator is not null && !await proteinIngredientValidator.Validate(IngredientStock, Entity!.Ingredients, Project.MinimumProteinIngredient))
            {
                // On any failure the splash screen is closed and the method returns early,
                // skipping the ingredient name update.
                ApplicationServices.WindowService.CloseSplashScreen(true);
                return result;
            }

            // Ingredient names are updated through UiThreadInvoker only after every check has
            // passed.
            await UiThreadInvoker.Invoke(async () => { await UpdateIngredientNames(); });
        }

        return result;
    }
}
}
