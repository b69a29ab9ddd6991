/*
 * Click and field-update handlers for the application settings dialog. The two backend
 * notification checks report progress into percentage properties and keep a task id so that the
 * matching cancel handler can stop them: one runs as a direct function call, the other as a queued
 * job. The read-data sync is guarded by the SyncReadDataInProgress flag so that only one runs at a
 * time. Other buttons open sub-dialogs or export a comparison file. The Update handlers copy
 * edited values into WorkingCopy, storing only the Id of a chosen list item, or null when it is
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AutoMapper;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Startup.Tools;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Serialization;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Holding F5 while clicking sends true as the cleanup argument. Only success shows a dialog;
    /// an unsuccessful response returns without a message from this method.
    /// </summary>
    private async Task VerifyBackendNotificationsClicked()
    {
        VerifyBackendNotificationsProgressPercentage = 0;
        // Keyboard.IsKeyDown reads the key state at this moment, so F5 must be held during the
        // click itself.
        var cleanup = Keyboard.IsKeyDown(Key.F5);
        // The using declaration disposes the handler when the method returns, which is after the
        // response has arrived.
        using var progressNotificationHandler = new ProgressNotificationHandler(this,
            () => VerifyBackendNotificationsProgressPercentage);
        // The id is stored before the call is awaited, so CancelVerifyBackendNotificationsClicked
        // can use it while the call is still pending.
        _longRunningTaskIdForVerifyBackendNotifications = progressNotificationHandler.LongRunningTaskId;
        var verifyNotificationsResponse = await ExecuteFunction(ApiFunction.VerifyBackendNotifications, new User(),
            new FunctionArgument()
                .WithInt(5000)
                .WithBool(cleanup), progressNotificationHandler);

        if (verifyNotificationsResponse.Success)
            DialogProvider.ShowHideableDialog(this, BestmixDomainType.ApplicationSetting.TranslateToken,
                BestmixToken.MsgBox_VerifyBackendNotificationsSuccess);
        // Clearing the id makes later cancel clicks do nothing; this line runs only when the
        // awaited call returns without throwing.
        _longRunningTaskIdForVerifyBackendNotifications = null;
    }

    /// <summary>
    /// With no stored id, whether null or empty, the click does nothing.
    /// </summary>
    private async Task CancelVerifyBackendNotificationsClicked()
    {
        if (!string.IsNullOrEmpty(_longRunningTaskIdForVerifyBackendNotifications))
            await NotificationApiClient.CancelLongRunningTask(_longRunningTaskIdForVerifyBackendNotifications);
    }

    /// <summary>
    /// Queued variant: if enqueueing fails, a message box is shown and the method returns.
    /// Otherwise the job is registered with the task manager, its progress is tracked, and its
    /// response is awaited and reported.
    /// </summary>
    private async Task VerifyQueuedBackendNotificationsClicked()
    {
        var cleanup = Keyboard.IsKeyDown(Key.F5);
        VerifyQueuedBackendNotificationsProgressPercentage = 0;
        // Declared outside the try so the job can still be used after the catch block.
        IQueuedFunctionJob job;
        try
        {
            job = await QueuedBackendClient.EnqueueFunction(BestmixDomainType.User,
                ApiFunction.VerifyQueuedBackendNotifications,
                new FunctionArgument()
                    .WithInt(5000)
                    .WithBool(cleanup));
            // The job id is kept as a string because the cancel handler takes the same string id
            // as the direct variant.
            _longRunningTaskIdForVerifyQueuedBackendNotifications = job.Id.ToString();
        }
        catch (Exception exception)
        {
            // The exception message becomes the message text under a fixed title token. Returning
            // here leaves the progress at 0.
            DialogProvider.ShowMessageBox(this, exception.Message.AsToken(),
                BestmixToken.MsgBox_VerifyQueuedBackendEnqueueFailed);
            return;
        }

        // Registers the job's task under a name token, so the task manager tracks it alongside the
        // await below.
        ApplicationServices.TaskManager.RegisterRunningTask("VerifyQueuedBackendNotifications".AsToken(),
            job.Task);

        // The handler is not kept in a variable. Its two callbacks only set the percentage
        // property, and completion forces 100 whatever the last progress value was.
        new QueuedFunctionProgressNotificationHandler(
            QueuedBackendClient,
            job.Id,
            progressNotification =>
            {
                VerifyQueuedBackendNotificationsProgressPercentage = progressNotification.ProgressPercentage;
                return Task.CompletedTask;
            },
            completedNotification =>
            {
                VerifyQueuedBackendNotificationsProgressPercentage = 100;
                return Task.CompletedTask;
            });

        // The response is awaited on the calling context, so the dialogs are shown on the UI
        // thread. A fault of the job is rethrown here, for the command to report.
        var verifyNotificationsResponse = await job.GetFunctionResponse();
        // On failure, the backend's own reason and title are shown instead of the success dialog.
        if (verifyNotificationsResponse.Success)
        {
            DialogProvider.ShowHideableDialog(this, BestmixDomainType.ApplicationSetting.TranslateToken,
                BestmixToken.MsgBox_VerifyQueuedBackendNotificationsSuccess);
        }
        else
        {
            DialogProvider.ShowMessageBox(this, verifyNotificationsResponse.ReasonFailure,
                verifyNotificationsResponse.ReasonFailureTitle);
        }
    }

    private async Task CancelVerifyQueuedBackendNotificationsClicked()
    {
        if (!string.IsNullOrEmpty(_longRunningTaskIdForVerifyQueuedBackendNotifications))
            await NotificationApiClient.CancelLongRunningTask(_longRunningTaskIdForVerifyQueuedBackendNotifications);
    }

    /// <summary>
    /// The sync is started but not awaited, so the click handler returns at once while the task
    /// manager tracks the running sync.
    /// </summary>
    private Task UpdateReadDataClicked()
    {
        if (IsSyncReadDataInProgress())
            return Task.CompletedTask;

        var confirmResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ClearAndRefillReadData,
            BestmixToken.UILabel_SyncReadData, MsgBoxButton.OKCancel, MsgBoxImage.Question);

        // GetValueOrDefault treats a null result, meaning the dialog was closed without a choice,
        // as Cancel.
        if (confirmResult.GetValueOrDefault())
        {
            // The flag is set before the task starts, so a second click during the sync reaches
            // the warning in IsSyncReadDataInProgress.
            SyncReadDataInProgress = true;
            var syncReadDataTask = SyncReadData();
            ApplicationServices.TaskManager.RegisterRunningTask("ClearAndRefillReadData".AsToken(), syncReadDataTask);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The finally block clears the flag on both success and failure. An exception from the job
    /// propagates past it, so the completion dialog appears only after a successful run.
    /// </summary>
    private async Task SyncReadData()
    {
        try
        {
            var response = await QueuedBackendClient.EnqueueFunction(BestmixDomainType.Recipe,
                ApiFunction.SyncReadData);

            // This waits for the queued job itself, not only its enqueueing, before the flag is
            // cleared. If the job throws, the flag is still cleared.
            await response.Task;
        }
        finally
        {
            SyncReadDataInProgress = false;
        }
        DialogProvider.ShowHideableDialog(this, BestmixDomainType.ApplicationSetting.TranslateTokenPlural,
            BestmixToken.UILabel_ClearAndUpdateReadDataComplete, BestmixToken.UILabel_SyncReadData,
            MsgBoxButton.OK, MsgBoxImage.Warning);
    }

    /// <summary>
    /// Returns true and shows a warning while a sync is running; callers must stop when it returns
    /// true.
    /// </summary>
    private bool IsSyncReadDataInProgress()
    {
        if (SyncReadDataInProgress)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_SyncInProgress,
                BestmixToken.UILabel_SyncReadData, MsgBoxButton.OK, MsgBoxImage.Warning);
            return true;
        }

        return false;
    }


    /// <summary>
    /// The recalculation info is loaded before the dialog opens, so the dialog shows populated
    /// data.
    /// </summary>
    private async Task RecalculateAnalysisBatchClicked()
    {
        var dlg = new RecalculateAnalysisBatchViewModel();
        await dlg.SetRecalculateAnalysisInfo();
        await DialogProvider.ShowDialog(dlg, this);
    }

    private async Task RecalculateConsolidatedCompositionBatchClicked()
    {
        var dlg = new RecalculateConsolidatedCompositionBatchViewModel();
        await dlg.SetRecalculateConsolidatedCompositionInfo();
        await DialogProvider.ShowDialog(dlg, this);
    }

    private Task UpdateLeadingWeightInProductionOrderName(string arg)
    {
        WorkingCopy.LeadingWeightInProductionOrderName = arg;
        return Task.CompletedTask;
    }

    private async Task AuditTrailCleanUpClicked()
    {
        var dlg = new AuditTrailCleanUpViewModel();
        await DialogProvider.ShowDialog(dlg, this);
    }

    /// <summary>
    /// Collects every open ingredient edit tab across all tab managers and sends their ids to the
    /// backend comparison. The result is written as indented JSON to a temporary file, which is
    /// then opened.
    /// </summary>
    private async Task CompareIngredientAnalysisReadTablesClicked()
    {
        List<IngredientEditViewModel> openIngredientsEditViews = TabManagers
            .SelectMany(x => x.Tabs)
            .OfType<IngredientEditViewModel>().ToList();

        // HasPendingChanges runs for all tabs at once. The message box result is ignored, so the
        // comparison goes ahead even when changes are unsaved. With no open tabs, WhenAll yields
        // an empty array and no warning is shown.
        if ((await Task.WhenAll(openIngredientsEditViews.Select(x => x.HasPendingChanges()))).Any(hasPendingChanges => hasPendingChanges))
            DialogProvider.ShowMessageBox(this, BestmixToken.UILabel_IngredientsOpenThatHavePendingChanges, null,
                MsgBoxButton.OK, MsgBoxImage.Question);

        // Tabs without an entity are skipped. For example, three open tabs where one has no entity
        // send two ids.
        var ingredientIds = openIngredientsEditViews.Select(x => x.Entity?.Id).Where(x => x != null).ToList();

        var response = await ExecuteFunction(ApiFunction.CompareIngredientAnalysisOverlayReadData,
            new Ingredient(),
            new FunctionArgument()
                .WithIntList(ingredientIds));

        var compareResults =
            response.Result.Json.FromJson<List<CompareIngredientAnalysisOverlayReadDataResult>>();
        // GetTempFileName creates a unique empty file. ChangeExtension only alters the path
        // string, so the JSON is written to a new file with the same base name and a .json
        // extension.
        var tempFile = Path.ChangeExtension(Path.GetTempFileName(), "json");
        var jsonSettings = NorrorelJsonSettings.Default;
        jsonSettings.Formatting = Formatting.Indented;
        File.WriteAllText(tempFile,
            compareResults.ToJson(jsonSettings));
        NorrorelProcess.Start(tempFile);
    }

    private async Task TableParameterCleanUpClicked()
    {
        var dlg = new TableParameterCleanupViewModel();
        await DialogProvider.ShowDialog(dlg, this);
    }

    private async Task ParameterValuesCleanUpClicked()
    {
        var dlg = new ParameterValuesCleanupViewModel();
        await DialogProvider.ShowDialog(dlg, this);
    }

    /// <summary>
    /// After the user confirms, the on-premise expiry is set to the start of the next local day,
    /// converted to UTC. On a machine at UTC+2, this is 22:00 UTC of the current day. Only
    /// WorkingCopy changes here.
    /// </summary>
    private void ActivateGurobiClicked()
    {
        var confirmResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ActivateGurobiOnPremise,
            BestmixToken.Button_ActivateGurobiOnPremise, MsgBoxButton.OKCancel, MsgBoxImage.Information);

        if (confirmResult.GetValueOrDefault())
        {
            WorkingCopy.GurobiOnPremiseExpiresOn = DateTime.Now.Date.AddDays(1).ToUniversalTime();
            RefreshGurobiProperties();
        }
    }

    /// <summary>
    /// Builds a form with a title and one numeric field whose edits are written back into
    /// WorkingCopy. The context is returned to the caller rather than stored.
    /// </summary>
    private NorrorelFormContext<ApplicationSettings> CreateRecipeDeclarationSettingsContext()
    {
        var context = new NorrorelFormContext<ApplicationSettings>();

        context.AddFieldTitle(BestmixToken.Navigation_RecipeDeclarationSettings);
        context.AddFieldNumeric(BestmixToken.Field_MinimumDifferencePerc, x => x.VisualRecipeMinimumDifferencePerc, displayWidth: DisplayWidth.w150,
            onFieldUserEdited: arg =>
            {
                WorkingCopy.VisualRecipeMinimumDifferencePerc = arg;
                return Task.CompletedTask;
            });

        // The entity is attached only after all fields have been added.
        context.Entity = WorkingCopy;
        return context;
    }

    /// <summary>
    /// Unlike the recipe declaration context, this one is built with the view model passed in and
    /// is stored in a property rather than returned. The checkbox has no edit callback of its own.
    /// </summary>
    private void CreateDotNetFrameworkFormContext()
    {
        var context = new NorrorelFormContext<ApplicationSettings>(this);

        context.AddFieldCheckBox(BestmixToken.Field_SkipDotNetFrameworkCompliance, x => x.SkipDotNetFrameworkCompliance);
        context.Entity = WorkingCopy;
        SkipDotNetFrameworkComplianceContext = context;
    }

    /// <summary>
    /// Like the other list-based Update handlers, this stores only the selected item's Id, or null
    /// when the selection is cleared. The awaited Task.FromResult is already complete, so the
    /// method finishes synchronously.
    /// </summary>
    private async Task UpdateProcisionReferenceNutrient(ListNutrient x)
    {
        WorkingCopy.ProcisionReferenceNutrientId = x?.Id;
        await Task.FromResult(true);
    }

    private async Task UpdateProcisionMinWeightLotVisualValue(double? x)
    {
        WorkingCopy.ProcisionMinWeightLotVisualValue = x;
        await Task.FromResult(true);
    }

    private async Task UpdateProcisionToleranceOnTotalVisual(double? x)
    {
        WorkingCopy.ProcisionToleranceOnTotalVisual = x;
        await Task.FromResult(true);
    }

    private Task UpdateProcisionDryMatterToBePrintedOnReport(ListNutrient nutrient)
    {
        WorkingCopy.ProcisionDryMatterToBePrintedOnReportId = nutrient?.Id;
        return Task.CompletedTask;
    }

    private Task UpdateMinimalStatusForApprovalName(string arg)
    {
        WorkingCopy.MinimalStatusForApprovalName = arg;
        return Task.CompletedTask;
    }

    /// <summary>
    /// ProcisionUseValidityDates becomes true only when the chosen name equals the UseValidityDates
    /// name; any other value, or null, sets it to false.
    /// </summary>
    private Task UpdateDefaultProductVersionForProductionOrderName(string arg)
    {
        WorkingCopy.DefaultProductVersionForProductionOrderName = arg;
        ProcisionUseValidityDates =
            arg == BestmixDefaultProductVersion.UseValidityDates.Name;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Forwards to UpdateLeadingWeightInProductionOrderName, so both handlers write the same
    /// property.
    /// </summary>
    private Task UpdateLeadingWeightInProductionOrder(string arg)
    {
        return UpdateLeadingWeightInProductionOrderName(arg);
    }

    private Task UpdateParameterForBasal(ListParameter x)
    {
        WorkingCopy.ParameterForBasalId = x?.Id;
        return Task.CompletedTask;
    }

    private Task UpdateParameterForMeatMix(ListParameter x)
    {
        WorkingCopy.ParameterForMeatMixId = x?.Id;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Changing either end of the maintenance timeslot removes the timeslot validator, as the till
    /// handler below also does.
    /// </summary>
    private async Task UpdateTimeslotForMaintenanceFrom(DateTime? x)
    {
        WorkingCopy.TimeslotForMaintenanceFromLocalTime = x;
        RemoveMaintenanceTimeslotValidator();
        await Task.FromResult(true);
    }

    private async Task UpdateTimeslotForMaintenanceTill(DateTime? x)
    {
        WorkingCopy.TimeslotForMaintenanceTillLocalTime = x;
        RemoveMaintenanceTimeslotValidator();
        await Task.FromResult(true);
    }

    /// <summary>
    /// Task.FromResult(true) is returned as a plain Task that is already complete.
    /// </summary>
    private Task UpdateSingleblendLinearSolverName(string arg)
    {
        WorkingCopy.SingleblendLinearSolverName = arg;
        return Task.FromResult(true);
    }

    private Task UpdateSingleblendNonLinearSolverName(string arg)
    {
        WorkingCopy.SingleblendNonLinearSolverName = arg;
        return Task.FromResult(true);
    }

    private async Task UpdateSystemNutrientDryMatter(ListNutrient x)
    {
        WorkingCopy.SystemNutrientDryMatterId = x?.Id;
        await Task.FromResult(true);
    }

    private async Task UpdateSystemNutrientMoisture(ListNutrient x)
    {
        WorkingCopy.SystemNutrientMoistureId = x?.Id;
        await Task.FromResult(true);
    }

    private async Task UpdateSystemNutrientDensity(ListNutrient x)
    {
        WorkingCopy.SystemNutrientDensityId = x?.Id;
        await Task.FromResult(true);
    }

    private async Task UpdateDefaultUserSettingsProfile(ListUserSettingsProfile x)
    {
        WorkingCopy.DefaultUserSettingsProfileId = x?.Id;
        await Task.FromResult(true);
    }

    private async Task UpdateBatchWeightVisualValue(double? x)
    {
        WorkingCopy.BatchWeightVisualValue = x;
        await Task.FromResult(true);
    }

    private Task UpdateDefaultIngredientPriceInReports(double? arg)
    {
        WorkingCopy.DefaultIngredientPriceInReports = arg;
        return Task.FromResult(true);
    }

    private async Task UpdateReferenceExternalConstraint(ListExternalConstraint x)
    {
        WorkingCopy.ReferenceExternalConstraintId = x?.Id;
        await Task.FromResult(true);
    }

    private Task UpdateBestmixQueryEmptyValuesAsName(string arg)
    {
        WorkingCopy.BestmixQueryEmptyValuesAsName = arg;
        return Task.FromResult(true);
    }

    /// <summary>
    /// Only the weight unit refreshes the price postfix token; the volume and other unit handlers
    /// below do not.
    /// </summary>
    private async Task UpdateBaseUnitWeight(ListUnit x)
    {
        WorkingCopy.BaseUnitWeightId = x?.Id;
        SetPricePostfixToken();
        await Task.FromResult(true);
    }

    private async Task UpdateBaseUnitVolume(ListUnit x)
    {
        WorkingCopy.BaseUnitVolumeId = x?.Id;
        await Task.FromResult(true);
    }

    private async Task UpdateBaseUnitOther(ListUnit x)
    {
        WorkingCopy.BaseUnitOtherId = x?.Id;
        await Task.FromResult(true);
    }
}
