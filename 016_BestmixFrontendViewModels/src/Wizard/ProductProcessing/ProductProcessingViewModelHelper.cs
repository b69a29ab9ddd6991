/*
 * Runs the three batch product jobs (refresh, substitute and recursive update) on the queued
 * backend, then does the follow-up work for each job. Each public entry point builds a function
 * argument from the wizard's shared state and user settings, enqueues it, and then starts report
 * processing, product sending and (for substitution) recipe unlocking. Each of those tasks waits
 * on the same job. Their combined task is stored in _lastStartedPostProcessingTask, and every
 * entry point checks IsPostProcessingInProgress first, so a second run throws while that combined
 * task is unfinished. Entity creation log events from progress messages, the final result and
 * product sending are merged into one log that drives the closing dialog or the returned result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Common;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Refresh;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.RecursiveUpdate;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Substitute;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Newtonsoft.Json;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;

/// <summary>
/// Holds no per-run state except the last combined post-processing task, so one instance can start
/// runs one after another but not overlap them once that task is stored.
/// </summary>
public sealed class ProductProcessingViewModelHelper
{

    private readonly IUserSettingsService _userSettingsService;
    private readonly INorrorelApiClient _apiClient;
    private readonly IQueuedBackendClient _queuedBackendClient;
    private readonly ProductReportProcessor.Factory _productReportProcessorFactory;
    /// <summary>
    /// Null until the first run reaches its combined-task step, and replaced on each later run. It
    /// is assigned only after the job is enqueued (and, for refresh and substitute, after its
    /// result is awaited), so the in-progress guard covers the report, send and unlock phase.
    /// </summary>
    private Task _lastStartedPostProcessingTask;

    public ProductProcessingViewModelHelper(IUserSettingsService userSettingsService, INorrorelApiClient apiClient, IQueuedBackendClient queuedBackendClient, ProductReportProcessor.Factory productReportProcessorFactory)
    {
        _userSettingsService = userSettingsService;
        _apiClient = apiClient;
        _queuedBackendClient = queuedBackendClient;
        _productReportProcessorFactory = productReportProcessorFactory;
    }

    /// <summary>
    /// A faulted or cancelled task counts as completed, so a failed run does not block the next
    /// one.
    /// </summary>
    public bool IsPostProcessingInProgress => _lastStartedPostProcessingTask != null && !_lastStartedPostProcessingTask.IsCompleted;

    public async Task RefreshProducts(SharedRefreshProductsInfo sharedState, ViewModelBase viewModel)
    {
        // Refuses to overlap with the follow-up tasks of a previous run.
        if (IsPostProcessingInProgress)
        {
            throw new InvalidOperationException("Cannot start refresh products when post processing is still in progress");
        }

        var refreshProductsPostProcessingArg = await CreateRefreshPostProcessingArg(sharedState, viewModel.Permissions);

        var refreshProductsJob = await _queuedBackendClient.EnqueueFunction(BestmixDomainType.Configuration, ApiFunction.ExecuteRefreshProductsPostProcessing, refreshProductsPostProcessingArg);

        EntityCreationLog entityCreationLog = new();
        // The handler instance is not kept. Its callback parses each progress message and merges
        // that message's creation log into the local log as the job reports progress.
        new QueuedFunctionProgressNotificationHandler(_queuedBackendClient,
            refreshProductsJob.Id, progressNotification =>
            {
                var executePostProcessingMsg = progressNotification.Message.FromJson<ExecuteProductPostProcessingProgress>();
                entityCreationLog.CombineCreationLogs(executePostProcessingMsg.EntityCreationLog);
                return Task.CompletedTask;
            });

        // Waits for the job's final result and adds its creation log to what the progress messages
        // already collected.
        var refreshProductsProgress = await refreshProductsJob.GetResult<ExecuteProductPostProcessingProgress>();
        entityCreationLog.CombineCreationLogs(refreshProductsProgress.EntityCreationLog);

        // Short-circuit order matters: Settings is read only when ReportConfiguration is non-null.
        // Reports run only when all three conditions hold.
        var processReports = sharedState.GenerateReports && sharedState.ReportConfiguration != null && sharedState.ReportConfiguration.Settings.AutoProcessReport;

        // Both helpers are always called. When their flag is false they finish at once (no
        // reports, or an empty log), which keeps the WhenAll shape the same.
        var processReportsTask = ProcessReports(refreshProductsJob, processReports, sharedState.ReportConfiguration, viewModel);
        var sendProductsTask = SendProducts(refreshProductsJob, sharedState.SendProducts, viewModel);
        var awaitAllTasks = Task.WhenAll([processReportsTask, sendProductsTask]);
        // Stored before awaiting, so IsPostProcessingInProgress is true while reports and sending
        // are still running.
        _lastStartedPostProcessingTask = awaitAllTasks;

        await awaitAllTasks;

        // By this point the send task has completed successfully, because a fault would have been
        // thrown by the await above. Reading Result therefore does not block.
        entityCreationLog.CombineCreationLogs(sendProductsTask.Result);

        // Any logged event switches the outcome to a log file plus a "succeeded with comments"
        // dialog. Otherwise a plain, hideable success dialog is shown.
        if (entityCreationLog.AnyLoggedEvents())
        {
            await EntityCreationLogHelper.WriteEventsToLogFileAndShowOpenLogFileDialog(viewModel,
                entityCreationLog, viewModel.SharedBusinessServices,
                BestmixToken.UILabel_RefreshProductsSucceededWithComments);
        }
        else
        {
            viewModel.DialogProvider.ShowHideableDialog(viewModel, BestmixDomainType.Product.TranslateToken,
                BestmixToken.UILabel_RefreshProductsSucceededTitle, BestmixToken.UILabel_Refresh);
        }
    }


    public async Task StartSubstituteProducts(SharedSubstituteProductInfo sharedState, ViewModelBase viewModel)
    {
        if (IsPostProcessingInProgress)
        {
            throw new InvalidOperationException("Cannot start substitute products when post processing is still in progress");
        }

        var substitutePostProcessingArg = await CreateSubstitutePostProcessingArg(sharedState, viewModel.Permissions);

        var substituteProductsJob = await _queuedBackendClient.EnqueueFunction(BestmixDomainType.Configuration, ApiFunction.ExecuteSubstituteProductsPostProcessing, substitutePostProcessingArg);

        EntityCreationLog entityCreationLog = new();
        new QueuedFunctionProgressNotificationHandler(_queuedBackendClient,
            substituteProductsJob.Id, progressNotification =>
            {
                var executePostProcessingMsg = progressNotification.Message.FromJson<ExecuteProductPostProcessingProgress>();
                entityCreationLog.CombineCreationLogs(executePostProcessingMsg.EntityCreationLog);
                return Task.CompletedTask;
            });

        var refreshProductsProgress = await substituteProductsJob.GetResult<ExecuteProductPostProcessingProgress>();
        entityCreationLog.CombineCreationLogs(refreshProductsProgress.EntityCreationLog);

        var processReports = sharedState.GenerateReports && sharedState.ReportConfiguration != null && sharedState.ReportConfiguration.Settings.AutoProcessReport;

        var processReportsTask = ProcessReports(substituteProductsJob, processReports, sharedState.ReportConfiguration, viewModel);
        var sendTask = SendProducts(substituteProductsJob, sharedState.SendProducts, viewModel);
        // Unlocking happens only when the wizard locked linked recipes. Otherwise a completed task
        // fills its place in WhenAll.
        var unlockTask = sharedState.LinkedRecipeLockHelper != null
            ? UnlockLinkedRecipes(substituteProductsJob, sharedState.LinkedRecipeLockHelper)
            : Task.CompletedTask;

        // Unlike refresh, the job task itself is part of the combined task, so the stored task
        // stays incomplete until the job, reports, sending and unlocking have all finished.
        var awaitAllTasks = Task.WhenAll([substituteProductsJob.Task, processReportsTask, sendTask, unlockTask]);
        _lastStartedPostProcessingTask = awaitAllTasks;

        await awaitAllTasks;

        entityCreationLog.CombineCreationLogs(sendTask.Result);

        if (entityCreationLog.AnyLoggedEvents())
        {
            await EntityCreationLogHelper.WriteEventsToLogFileAndShowOpenLogFileDialog(viewModel,
                entityCreationLog, viewModel.SharedBusinessServices,
                BestmixToken.UILabel_SubstitutionSucceededWithComments);
        }
        else
        {
            viewModel.DialogProvider.ShowHideableDialog(viewModel, BestmixDomainType.Product.TranslateToken,
                BestmixToken.UILabel_SubstitutionSucceededTitle, BestmixToken.UILabel_Substitution);
        }
    }

    public async Task<ExecuteProductRecursiveUpdateResult> RecursiveUpdateProducts(
        SharedRecursiveUpdateProductInfo sharedState, ViewModelBase viewModel)
    {
        if (IsPostProcessingInProgress)
        {
            // The message is translated at throw time, because this exception text can reach the
            // user.
            throw new InvalidOperationException(BestmixToken.ErrMsg_OnlyOneBatchProcessingProductsCanBeDoneAtATime.TokenTranslatedValue);
        }

        // Built synchronously from settings alone, with no API calls, unlike the refresh and
        // substitute arguments.
        var recursiveUpdateProductsPostProcessingArg = CreateRecursiveUpdatePostProcessingArg(sharedState);

        var recursiveUpdateProductsJob = await _queuedBackendClient.EnqueueFunction(
            BestmixDomainType.Configuration, ApiFunction.ExecuteProductRecursiveUpdate, recursiveUpdateProductsPostProcessingArg);

        EntityCreationLog entityCreationLog = new();

        // The post-processing configuration is used only when the recursive update is set to
        // refresh products. Otherwise every follow-up flag below ends up false.
        int? postProcessingConfigurationId = sharedState.Configuration.Settings.RecursiveUpdateRefreshProducts
            ? sharedState.Configuration.Settings.RecursiveUpdatePostProcessingConfigurationId
            : null;

        var postProcessingConfiguration = postProcessingConfigurationId.HasValue
            ? await _apiClient.Get<Domain.DomainObjects.Configuration>(postProcessingConfigurationId.Value)
            : null;

        // Requires the GenerateReports action to be selected and a report configuration id to be
        // set. A missing configuration or missing action gives false, not an exception.
        var shouldProcessReports = postProcessingConfiguration?.Settings.PostProcessingActions.FirstOrDefault(x => x.ActionNameProperty == PostProcessingAction.GenerateReports)?.IsSelected == true && postProcessingConfiguration.Settings.ReportConfigurationId.HasValue;
        var reportConfiguration = shouldProcessReports ? await _apiClient.Get<Domain.DomainObjects.Configuration>(postProcessingConfiguration!.Settings.ReportConfigurationId!.Value) : null;
        // The final decision rests on AutoProcessReport. Example: the action is selected and the
        // report id is set, but AutoProcessReport is false; the report configuration is still
        // fetched, yet no reports are processed.
        shouldProcessReports = reportConfiguration?.Settings.AutoProcessReport ?? false;

        var processReportsTask = ProcessReports(recursiveUpdateProductsJob, shouldProcessReports,
            reportConfiguration, viewModel);

        // True only when the post-processing configuration exists and its SendProducts action is
        // selected.
        var sendProducts =
            postProcessingConfiguration?.Settings.PostProcessingActions.FirstOrDefault(x => x.ActionNameProperty == PostProcessingAction.SendProducts)?.IsSelected == true;

        var sendProductsTask =
            SendProducts(recursiveUpdateProductsJob, sendProducts, viewModel);

        // No progress handler is attached here. The creation log comes only from the job's final
        // result and from sending.
        var awaitAllTasks = Task.WhenAll([recursiveUpdateProductsJob.Task, processReportsTask, sendProductsTask]);


        _lastStartedPostProcessingTask = awaitAllTasks;
        await awaitAllTasks;

        // The job is already complete at this point, so this only reads its typed result.
        var recursiveUpdateProductsProgress = await recursiveUpdateProductsJob.GetResult<ExecuteProductRecursiveUpdateResult>();

        // Sending's log is merged into the result's own log, and the result goes back to the
        // caller. No dialog is shown by this method.
        recursiveUpdateProductsProgress.EntityCreationLog.CombineCreationLogs(sendProductsTask.Result);
        return recursiveUpdateProductsProgress;
    }

    #region helper methods
    /// <summary>
    /// The arguments are positional and must follow the constructor's parameter order. Taking
    /// ISharedConfiguration lets the substitution argument builder reuse this method.
    /// ObjectCollection2 supplies the selected ingredient ids, and the five user-setting keys
    /// supply default constraint type names as stored strings.
    /// </summary>
    private ExecuteProductRecursiveUpdateArg CreateRecursiveUpdatePostProcessingArg(ISharedConfiguration sharedState)
    {
        return new ExecuteProductRecursiveUpdateArg(
            selectedIngredientIds: sharedState.Configuration.Selections.ObjectCollection2.EntityIds.ToList(),
            sharedState.Configuration.Settings.UpdateRecalculatePrices,
            sharedState.Configuration.Settings.RecursiveUpdateRecalculateRecipePrices,
            sharedState.Configuration.Settings.RecursiveUpdateRecalculatePremixIngredientPrices,
            sharedState.Configuration.Settings.RecursiveUpdateRecipePricelistId,
            sharedState.Configuration.Settings.UpdateIngredientPricelistId,
            sharedState.Configuration.Settings.SaveIngredientPriceTypeName,
            sharedState.Configuration.Settings.UpdateRecalculateAnalysis,
            sharedState.Configuration.Settings.SaveIngredientAnalysisTypeName,
            sharedState.Configuration.Settings.RecursiveUpdateRefreshProducts,
            sharedState.Configuration.Settings.RecursiveUpdatePostProcessingConfigurationId,
            GetAutomaticRunEvaluationEquationSetting(),
            GetAutomaticRunFinancialEquationSetting(),
            _userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeConcentrateName.Name),
            _userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name),
            _userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name),
            _userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name),
            _userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name),
            sharedState.Configuration.Settings.RecursiveUpdatePostProcessingConfigurationId,
            sharedState.Configuration.Settings.SharedLinkedTags);
    }

    private async Task<ExecuteRefreshProductsPostProcessingArg> CreateRefreshPostProcessingArg(SharedRefreshProductsInfo sharedState, PermissionSet permissions)
    {
        // Loads product masters for every key in ActiveProductByProductMasterId, not only the
        // selected ones, and indexes them by id for the lookups below.
        var productMastersById = _apiClient.ListObjectCache.Get<ListProductMaster>(sharedState.ActiveProductByProductMasterId.Keys).ToDictionary(x => x.Id);

        // Selected product masters without an active product are skipped. Each remaining one pairs
        // its active product id with the master's recipe id, or 0 when it has none. Example:
        // master 12 with active product 340 and no recipe gives (340, 0).
        var productsLinkedToRecipes = sharedState.Configuration.Selections.ObjectCollection1.EntityIds
            .Where(productMasterId => sharedState.ActiveProductByProductMasterId.ContainsKey(productMasterId))
            .Select(productMasterId => new ProductLinkedToRecipe(sharedState.ActiveProductByProductMasterId.GetValueForKey(productMasterId).Id,
                productMastersById.GetValueForKey(productMasterId).RecipeId ?? 0)).ToList();

        var recipeIdsWithDefaultConstraintType = new List<RecipeIdWithDefaultConstraintType>();

        // Recipe ids are taken from all loaded masters and de-duplicated. Each recipe gets the
        // default constraint type name that user settings give for that formula.
        _apiClient.ListObjectCache.Get<ListRecipe>(productMastersById.Values.Where(pm => pm.RecipeId.HasValue).Select(pm => pm.RecipeId.Value).Distinct())
            .ForEach(x => recipeIdsWithDefaultConstraintType.Add(new RecipeIdWithDefaultConstraintType(x.Id,
                BestmixFormulaMaterialConstraintType.GetDefaultConstraintTypeNameFromUserSettingsForFormula(x, _userSettingsService))));

        // Calls the backend function with an empty ComplianceFramework as argument and parses the
        // JSON result into the list of active frameworks.
        var activeComplianceFrameworks = (await _apiClient.ExecuteFunction(ApiFunction.GetActiveComplianceFrameworks, new ComplianceFramework())).Result.Json.FromJson<List<ComplianceFramework>>();

        //If the client has getAllergenData then we have to return allergens
        var allergen = permissions.HasFeature(BestmixFeature.GHS);

        // A null activation type in the post-processing configuration falls back to
        // SettingFromProductMaster.
        var executeProductPostProcessingArg = new ExecuteRefreshProductsPostProcessingArg(
            productsLinkedToRecipes, recipeIdsWithDefaultConstraintType,
            sharedState.UseTargetValuesFromRecipe,
            sharedState.PostProcessingConfiguration.Settings.PostProcessingProductActivationTypeName ?? BestmixProductActivationType.SettingFromProductMaster.Name,
                GetAutomaticRunEvaluationEquationSetting(),
            GetAutomaticRunFinancialEquationSetting(),
            ingredientPricelistIdOverride: sharedState.IngredientPricelist?.Id,
            sendMainProducts: sharedState.SendProducts,
            mainGenerateLabels: sharedState.GenerateLabels,
            activeComplianceFrameworks: activeComplianceFrameworks,
            hasGhsFeature: allergen,
            productMasterIdWithPriceListId: GetProductMasterIdWithPriceListId(sharedState, sharedState.PostProcessingConfiguration),
            linkedTags: sharedState.SharedProductTags.LinkedTags,
            setValidTillDateForPreviousProductVersion: sharedState.PostProcessingConfiguration.Settings.SetValidTillDateForPreviousProductVersion);

        return executeProductPostProcessingArg;
    }

    private async Task<ExecuteSubstituteProductsPostProcessingArg> CreateSubstitutePostProcessingArg(SharedSubstituteProductInfo sharedState, PermissionSet permissions)
    {
        // Only rows whose outcome is an actual substitution are processed. All other rows are
        // dropped before any id is read.
        var processingRows = sharedState.ProcessingRows.Where((BatchProcessingProductSubstitutionRow row) => row.Result == BatchProcessingProductSubstitutionRow.SubstitutionResult.Substitution).ToList();

        // ProductId.Value throws when a substitution row has no product id. A missing linked
        // recipe id becomes 0.
        var productsLinkedToRecipes = processingRows.Select(row => new ProductLinkedToRecipe(row.ProductId.Value, row.LinkedRecipeId.GetValueOrDefault())).ToList();

        // De-duplicated so that each linked recipe is loaded once, even when several products
        // share it.
        var linkedRecipeIds = processingRows.Where(x => x.LinkedRecipeId.HasValue).Select(x => x.LinkedRecipeId!.Value).Distinct().ToList();

        var linkedRecipes = _apiClient.ListObjectCache.Get<ListRecipe>(linkedRecipeIds);

        var recipeWithDefaultConstraintType = linkedRecipes.Select(recipeId => new RecipeIdWithDefaultConstraintType(recipeId.Id,
            BestmixFormulaMaterialConstraintType.GetDefaultConstraintTypeNameFromUserSettingsForFormula(recipeId, _userSettingsService))).ToList();

        var materialsToReplace = sharedState.MaterialsToReplace.ToList();

        var useTargetValuesFromRecipe = sharedState.Configuration.Settings.UseTargetValuesFromRecipe;

        var updateRecipesAfterSubstitution = sharedState.Configuration.Settings.UpdateRecipes;

        var recursiveUpdateAfterSubstitution = sharedState.Configuration.Settings.RecursiveUpdate;

        var postProcessingConfigurationId = sharedState.PostProcessingConfiguration.Id;

        // The configuration is fetched again from the API by id, and its settings (activation
        // type, price list, valid-till flag) are used instead of those on the shared state's
        // object.
        var postProcessingConf = await _apiClient.Get<Domain.DomainObjects.Configuration>(postProcessingConfigurationId);

        var postProcessingProductActivationTypeName = postProcessingConf.Settings.PostProcessingProductActivationTypeName ?? BestmixProductActivationType.SettingFromProductMaster.Name;

        var sendProductsAfterPostProcessing = sharedState.SendProducts;

        var updateRecalculateRecipePrice = GetAutomaticRunEvaluationEquationSetting();

        var updateRecalculateFinancial = GetAutomaticRunFinancialEquationSetting();

        var activeComplianceFrameworks = (await _apiClient.ExecuteFunction(ApiFunction.GetActiveComplianceFrameworks, new ComplianceFramework())).Result.Json.FromJson<List<ComplianceFramework>>();

        var allergen = permissions.HasFeature(BestmixFeature.GHS);

        // Always built and passed along, even when recursiveUpdateAfterSubstitution is false.
        var recursiveUpdateProductsPostProcessingArg = CreateRecursiveUpdatePostProcessingArg(sharedState);

        var substituteProductsPostProcessingArg = new ExecuteSubstituteProductsPostProcessingArg(
            productsLinkedToRecipes,
            materialsToReplace,
            useTargetValuesFromRecipe,
            updateRecipesAfterSubstitution,
            recipeWithDefaultConstraintType,
            postProcessingProductActivationTypeName,
            updateRecalculateRecipePrice,
            updateRecalculateFinancial,
            sendProductsAfterPostProcessing,
            sharedState.GenerateLabels,
            sharedState.ReasonForChange,
            activeComplianceFrameworks,
            allergen,
            GetProductMasterIdWithPriceListId(sharedState, postProcessingConf),
            sharedState.Configuration.Settings.SharedLinkedTags,
            recursiveUpdateAfterSubstitution,
            recursiveUpdateProductsPostProcessingArg,
            postProcessingConfigurationId,
            postProcessingConf.Settings.SetValidTillDateForPreviousProductVersion);

        return substituteProductsPostProcessingArg;
    }

    /// <summary>
    /// When shouldProcessReport is true, reportConfiguration must be non-null. The null-forgiving
    /// operator below does not check it.
    /// </summary>
    private async Task ProcessReports(IQueuedFunctionJob postProcessingJob, bool shouldProcessReport, Domain.DomainObjects.Configuration? reportConfiguration, ViewModelBase viewModel)
    {
        if (!shouldProcessReport) return;

        var productReportProcessor = _productReportProcessorFactory.Invoke();
        // Report definitions are chosen from the configuration before the job finishes, so this
        // step overlaps with the backend work.
        productReportProcessor.FetchReportDefinitionIdsToProcess(reportConfiguration!);

        // Waits for the job result. A failed job stops report processing here with an exception.
        var refreshProductsProgress = await postProcessingJob.GetResult<ExecuteProductPostProcessingProgress>();

        // The data source is fetched only when the result lists saved products. Report processing
        // still runs without it.
        if (refreshProductsProgress.SavedProductIdsWithDomainKey != null)
        {
            await productReportProcessor.FetchDataSource(refreshProductsProgress.SavedProductIdsWithDomainKey.Select(x => x.ProductId).ToList());
        }

        await productReportProcessor.ProcessReports(viewModel);
    }

    /// <summary>
    /// Returns an empty log when sending is off, so callers can always merge the result.
    /// </summary>
    private async Task<EntityCreationLog> SendProducts(IQueuedFunctionJob postProcessingJob, bool shouldSend, ViewModelBase viewModel)
    {
        if (!shouldSend)
        {
            return await Task.FromResult(new EntityCreationLog());
        }

        // Waits for the job to finish, because the data to send is read by job id. A faulted job
        // propagates from here.
        await postProcessingJob.Task;

        var importExportWizardHelper = new ImportExportWizardHelper(viewModel, onAfterImportExportHandler: null, actionBeforeWizardStart: null, tabManager: null);
        var getProductDataResult = await importExportWizardHelper.GetProductsDataToSend(postProcessingJob.Id);

        // Sending is skipped when the job produced nothing to send, but the log from the fetch is
        // still returned.
        if (getProductDataResult.ProductsDataToSend.IsNotNullOrEmpty())
        {
            await importExportWizardHelper.SendProductsAndLabelsMultiblendPostProcessing(
                getProductDataResult.ProductsDataToSend, shouldCleanUpProductCommunications: true);
        }

        return await Task.FromResult(getProductDataResult.EntityCreationLog);
    }

    /// <summary>
    /// The lock group is released once the job ends, whether it succeeded, failed or was cancelled.
    /// </summary>
    private async Task UnlockLinkedRecipes(IQueuedFunctionJob substituteProductsJob, EntityLockHelper linkedRecipesLockHelper)
    {
        try
        {
            // ConfigureAwait(false) lets the unlock continue without returning to the captured
            // context. The job's exception still propagates after the finally block runs.
            await substituteProductsJob.Task.ConfigureAwait(false);
        }
        finally
        {
            await linkedRecipesLockHelper.UnlockEntityGroup();
        }
    }

    private bool GetAutomaticRunFinancialEquationSetting()
    {
        // Reads the stored setting as a nullable bool parsed from JSON and defaults to true when
        // the parsed value is null. Example: a stored false gives false, and a null value gives
        // true.
        return _userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name).FromJson<bool?>() ?? true;
    }

    private bool GetAutomaticRunEvaluationEquationSetting()
    {
        // Same parsing and default as the financial setting, applied to the automatic evaluation
        // equation key.
        return _userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name).FromJson<bool?>() ?? true;
    }


    /// <summary>
    /// Maps every selected product master to the configuration's recipe price list, but only when a
    /// price list is set and price saving is on. Otherwise it returns an empty map. Example:
    /// selected ids 5 and 9 with price list 3 give {5: 3, 9: 3}.
    /// </summary>
    private Dictionary<int, int> GetProductMasterIdWithPriceListId(ISharedConfiguration sharedState, Domain.DomainObjects.Configuration postProcessingConf)
    {
        Dictionary<int, Int32> productMasterIdWithPriceListId = new Dictionary<int, Int32>();
        int? recipePricelistId = postProcessingConf.Settings.PostProcessingRecipePricelistId;
        if (recipePricelistId.HasValue && postProcessingConf.Settings.PostProcessingSavePrice)
        {
            foreach (int key in sharedState.Configuration.Selections.ObjectCollection1.EntityIds)
            {
                // Dictionary.Add throws ArgumentException when a selected id appears twice.
                productMasterIdWithPriceListId.Add(key, recipePricelistId.Value);
            }
        }
        return productMasterIdWithPriceListId;
    }

    #endregion
}
