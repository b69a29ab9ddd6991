// ExecutePostProcessingInTask and FinalizePostProcessing(configuration, ...) of another generation of
// RecipeMultiblendEditViewModel: they follow a queued post-processing job through Norrorel.Framework.Tracking.Tracker
// and a BackendQueueHandler and build the price/product reports through ProductReportProcessor.ProcessReportForProductKeysAsync
// with ReportProcessOptions/ReportProcessorConfiguration and Configuration.WorkingListProcessOnExport/SpecificationProcessOnExport,
// none of which exist. Nothing calls ExecutePostProcessingInTask (post processing is staged by SavePostProcessingToStagingTable
// and followed by HandlePostProgressNotifications in RecipeMultiblendEditViewModel.StagingAndConsumptionReport), and only it called this
// FinalizePostProcessing, so both were moved here unchanged from RecipeMultiblendEditViewModel.PostProcessQueuedState.cs and this file is left
// out of the build.
using AutoMapper;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Common;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.Multiblend;
using Microsoft.Extensions.Logging;
using DevExpress.Xpf.Grid;
using Bestmix.Frontend.ViewModels.Dtos.ItemReports;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Wizard;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
    {
        /// <summary>
        /// Follows a queued post-processing job by its id. The first callback handles progress
        /// notifications and the second handles completion. All of the result handling,
        /// finalization, lock release and state reset runs inside the completion callback rather
        /// than in the body of this method. On completion the callback either reports a failure or
        /// finalizes the job once, then releases sub-recipe locks and clears the queued state.
        /// </summary>
        private async Task ExecutePostProcessingInTask(
            Guid jobId,
            SharedPostProcessingInfo sharedPostProcessingInfo,
            PostProcessingSettings postProcessingSettings)
        {
            // The timing starts before the subscription, so it spans both the wait in the queue
            // and the run itself. It is stopped only on the success path, so a faulted job never
            // reaches timing.Stop.
            var timing = Norrorel.Framework.Tracking.Tracker.StartPerformanceTiming(
                "Total_Execute_Post_Processing");

            await BackendQueueHandler.SubscribeToQueuedFunctionProgress(
                jobId,
                progressNotification =>
                {
                    // The percentage is copied exactly as the notification reports it; nothing
                    // here clamps it or checks its order.
                    PostProcessingProgressPercentage = progressNotification.ProgressPercentage;
                    return Task.CompletedTask;
                },
                async completedNotification =>
                {
                    // Completion sets the percentage to 100 whether the job succeeded or faulted,
                    // so the progress display ends full either way.
                    PostProcessingProgressPercentage = 100;
                    // The completion message body is JSON that deserializes to a
                    // QueuedFunctionResult. It carries either the fault details or the function
                    // response.
                    var queuedFunctionResult = completedNotification.Message.FromJson<QueuedFunctionResult>();

                    // On a fault, OnPostProcessingFaulted runs first, resetting state and writing
                    // the failed audit entry. Then the error goes to the exception handler with
                    // the server stack trace attached. The return means finalization and the lock
                    // release below do not run on this path.
                    if (queuedFunctionResult.IsFaulted)
                    {
                        await OnPostProcessingFaulted();

                        ExceptionHandler.Handle(new NorrorelException(
                            NorrorelExceptionCode.Queue,
                            $"Queued function failed. Job id: {jobId}. Exception message: {queuedFunctionResult.ExceptionMessage}")
                        {
                            ServerStackTrace = queuedFunctionResult.ExceptionStackTrace
                        });

                        return;
                    }

                    timing.Stop();

                    // The response JSON carries the saved product ids with their domain keys and
                    // the entity creation log, which are the two inputs finalization needs.
                    var result = queuedFunctionResult.FunctionResponse!.Result.Json
                        .FromJson<ExecuteRecipePostProcessingProgress>();

                    // The finalization error is held rather than thrown at once, so the lock
                    // release, state reset and flag clear below still run before it is rethrown.
                    Exception? postProcessingFinalizationException = null;

                    // IsFinalizingPostProcessing keeps a second completion callback from
                    // finalizing the same job while one is already in progress. A null queued
                    // state skips finalization, lock release and reset altogether.
                    if (!IsFinalizingPostProcessing && PostProcessingQueuedState != null)
                    {
                        IsFinalizingPostProcessing = true;

                        try
                        {
                            await FinalizePostProcessing(
                                PostProcessingQueuedState.DefaultConfiguration,
                                sharedPostProcessingInfo,
                                postProcessingSettings.ShouldProcessReportForMainRecipes,
                                postProcessingSettings.ShouldProcessReportForSubs,
                                postProcessingSettings.ProductReportProcessorForMainRecipes,
                                postProcessingSettings.ProductReportProcessorForSubs,
                                result.SavedProductIdsWithDomainKey,
                                result.EntityCreationLog);
                        }
                        catch (Exception exception)
                        {
                            postProcessingFinalizationException = exception;
                        }

                        // The queued state is read again with ?. after the await instead of being
                        // captured before it. Locks are released only when the list of locked
                        // fixed sub-recipe ids has at least one entry.
                        if (PostProcessingQueuedState?.LockedFixedSubRecipeIds?.Any() == true)
                        {
                            await _lockViewModelHelper.RemoveFixedSubRecipeLocksAfterPostProcessing(
                                PostProcessingQueuedState.LockedFixedSubRecipeIds);
                        }

                        // These two steps run whether finalization succeeded or threw, so the
                        // screen always leaves the finalizing mode and can start post processing
                        // again.
                        ResetPostProcessingState();
                        IsFinalizingPostProcessing = false;

                        if (postProcessingFinalizationException != null)
                        {
                            // ExceptionDispatchInfo rethrows the held exception with its original
                            // stack trace, after cleanup has finished. The exception then surfaces
                            // from the completion callback.
                            System.Runtime.ExceptionServices.ExceptionDispatchInfo
                                .Capture(postProcessingFinalizationException).Throw();
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Runs the finishing steps of a completed job in a fixed order. The main price report
        /// comes first, then the product reports for main recipes, then those for sub-recipes, and
        /// last the product communications. Each report step runs only if its flag is set. Every
        /// step is awaited before the next starts, so an exception stops all later steps.
        /// </summary>
        private async Task FinalizePostProcessing(
            Configuration configuration,
            SharedPostProcessingInfo sharedPostProcessingInfo,
            bool shouldProcessReportForMainRecipes,
            bool shouldProcessReportForSubs,
            ProductReportProcessor? productReportProcessorForMainRecipes,
            ProductReportProcessor? productReportProcessorForSubs,
            List<ProductIdWithDomainKey> savedProductKeysForMainRecipes,
            EntityCreationLog entityCreationLog)
        {
            var placeHolderDateTime = PostProcessingQueuedState!.PlaceHolderDateTime;

            // Parent is captured before any await, and the communication step at the end uses this
            // captured value.
            var vmParent = Parent;

            // Sub-recipe products are taken from the same saved list by excluding main products.
            // The main-recipe report later receives only the main products.
            var savedProductKeysForSubs = savedProductKeysForMainRecipes
                .Where(x => !x.IsMainProduct)
                .ToList();

            // Each step is wrapped in Task.Run to move it off the calling context, but it is still
            // awaited, so the order of the steps is kept.
            await Task.Run(async () =>
            {
                // The price report for the main recipe ids runs unconditionally, before either
                // flag-gated product report.
                await PostProcessingPriceReport(
                    sharedPostProcessingInfo.MainPriceReportConfiguration,
                    sharedPostProcessingInfo.MainRecipeIds);
            });

            if (shouldProcessReportForMainRecipes)
            {
                // The using declaration disposes the timing at the end of the if block, so it
                // measures only the main-recipe reports.
                using var performanceTiming = Norrorel.Framework.Tracking.Tracker.StartPerformanceTiming(
                    "Post_Processing_Reports_For_Main_Recipes");

                await Task.Run(async () =>
                {
                    // Precondition: productReportProcessorForMainRecipes must be non-null whenever
                    // shouldProcessReportForMainRecipes is true. Only main products are passed.
                    // Working-list and specification processing follow the export settings, and
                    // file hashes are always included.
                    await productReportProcessorForMainRecipes!.ProcessReportForProductKeysAsync(
                        savedProductKeysForMainRecipes!.Where(x => x.IsMainProduct).ToList(),
                        Norrorel.Framework.Frontend.ViewModels.NorrorelEnums.ReportTargetType.PostProcessing,
                        new ReportProcessOptions(1, false),
                        new ReportProcessorConfiguration
                        {
                            ShouldProcessWorkingList =
                                sharedPostProcessingInfo.Configuration.WorkingListProcessOnExport,
                            ShouldProcessSpecificsList =
                                sharedPostProcessingInfo.Configuration.SpecificationProcessOnExport,
                            IncludeFileHashes = true
                        });
                });
            }

            if (shouldProcessReportForSubs)
            {
                using var performanceTiming = Norrorel.Framework.Tracking.Tracker.StartPerformanceTiming(
                    "Post_Processing_Reports_For_Sub_Recipes");

                await Task.Run(async () =>
                {
                    // The sub list was filtered earlier from the same saved list. For example, a
                    // saved list of 3 main and 2 sub products sends 3 keys to the main report and
                    // 2 here. The same non-null precondition applies, tied to
                    // shouldProcessReportForSubs.
                    await productReportProcessorForSubs!.ProcessReportForProductKeysAsync(
                        savedProductKeysForSubs,
                        Norrorel.Framework.Frontend.ViewModels.NorrorelEnums.ReportTargetType.PostProcessing,
                        new ReportProcessOptions(1, false),
                        new ReportProcessorConfiguration
                        {
                            ShouldProcessWorkingList =
                                sharedPostProcessingInfo.Configuration.WorkingListProcessOnExport,
                            ShouldProcessSpecificsList =
                                sharedPostProcessingInfo.Configuration.SpecificationProcessOnExport,
                            IncludeFileHashes = true
                        });
                });
            }

            // The job id is taken from the queued state after the reports have run, and it
            // identifies the job for the product communications.
            var jobId = PostProcessingQueuedState.JobId;

            await Task.Run(async () =>
            {
                // Communications go out for the main recipe ids with separate send permissions for
                // main recipes and sub-recipes, using the entity creation log of the job.
                await SendProductsViewModelHelper.SendProductCommunications(
                    (ViewModelBase)vmParent!,
                    jobId,
                    sharedPostProcessingInfo.MainRecipeIds,
                    sharedPostProcessingInfo.MainCanSendProducts,
                    sharedPostProcessingInfo.SubCanSendProducts,
                    entityCreationLog);
            });
        }

        // From RecipeMultiblendEditViewModel.StagingAndConsumptionReport.cs (moved here unchanged): its OnPostProcessingFaulted writes a
        // "post processing failed" audit entry, and its FinalizePostProcessing (same signature as the .PostProcessQueuedState one
        // above, also called only by ExecutePostProcessingInTask) downloads documents and reports and writes the
        // "post processing executed" audit entry. The audit write goes through DialogProvider.TryExecuteIfUserSettingEnabled,
        // ApiClient.Execute, SharedFunction.AuditTrailLoggingMisc, AuditTrailLoggingMiscArg, AuditLogType, AuditTrailLogArgs,
        // AuditLogStatus and AuditTrailReasonForChange.Unknown, which exist nowhere in the tree (no client path runs a shared
        // function through the API client, and no server function or store for misc audit entries exists).
    /// <summary>
    /// State is reset before the audit write, so the screen leaves the in-progress mode even if the
    /// audit call is slow or throws.
    /// </summary>
    private async Task OnPostProcessingFaulted()
    {
        ResetPostProcessingState();
        // The lambda hands the audit call to TryExecuteIfUserSettingEnabled, which decides whether
        // it runs. The result of ApiClient.Execute is invoked inside that lambda, so no API call
        // is made unless the lambda runs.
        await DialogProvider.TryExecuteIfUserSettingEnabled(
            () => ApiClient.Execute(SharedFunction.AuditTrailLoggingMisc, new AuditTrailLoggingMiscArg(
                AuditLogType.MultiblendPostProcessing,
                new AuditTrailLogArgs(
                    Audit_ServiceId: Entity.Id,
                    Status: AuditLogStatus.Failed,
                    ReasonForChange: AuditTrailReasonForChange.Unknown,
                    AuditRecordDescription: "Post processing failed during batch processing")))());
    }

    /// <summary>
    /// Downloads the documents and reports a completed job produced, then writes the succeeded
    /// audit entry and resets the state. Downloads follow a fixed order: tag entries, part entries,
    /// sub-part entries, and then the report downloads. The topics fetched once for the
    /// configuration apply to every document download.
    /// </summary>
    private async Task FinalizePostProcessing(
        Configuration defaultConfiguration,
        SharedPostProcessingInfo sharedPostProcessingInfo,
        bool shouldProcessReportForMainRecipes,
        bool shouldProcessReportForSubs,
        ProductReportProcessor productReportProcessorForMainRecipes,
        ProductReportProcessor productReportProcessorForSubs,
        List<ProductIdWithDomainKey> savedProductIdsWithDomainKey,
        EntityCreationLog entityCreationLog)
    {
        // Early exit: with an empty creation log, 0 linked tags and both report flags false, only
        // the audit entry and the reset happen. A single linked tag is enough to take the full
        // path, even when the log is empty.
        if (entityCreationLog.IsEmpty &&
            sharedPostProcessingInfo.LinkedTags.Count == 0 &&
            shouldProcessReportForMainRecipes == false &&
            shouldProcessReportForSubs == false)
        {
            await DialogProvider.TryExecuteIfUserSettingEnabled(
                () => ApiClient.Execute(SharedFunction.AuditTrailLoggingMisc, new AuditTrailLoggingMiscArg(
                    AuditLogType.MultiblendPostProcessing,
                    new AuditTrailLogArgs(
                        Audit_ServiceId: Entity.Id,
                        Status: AuditLogStatus.Succeeded,
                        ReasonForChange: AuditTrailReasonForChange.Unknown,
                        AuditRecordDescription: "Post processing executed during batch processing")))());

            ResetPostProcessingState();
            return;
        }

        // Topics are fetched once and reused for every DownloadDocument call below.
        var topics = await GetAllowedAutoPrintTopicsForPostProcessing(defaultConfiguration);

        // Tag PU
        foreach (var entry in entityCreationLog.ForTags)
        {
            await DownloadDocument(entry, topics);
        }

        // Part
        if (shouldProcessReportForMainRecipes == false)
        {
            // Part documents download right away when main-recipe reports are processed. Without
            // those reports they download only when SaveIngredient is set, and then only after a
            // two-second pause.
            if (sharedPostProcessingInfo.SaveIngredient)
            {
                // A fixed two-second pause comes before these part downloads.
                await Task.Delay(TimeSpan.FromSeconds(2));
                foreach (var entry in entityCreationLog.ForPart)
                {
                    await DownloadDocument(entry, topics);
                }
            }
        }
        else
        {
            foreach (var entry in entityCreationLog.ForPart)
            {
                await DownloadDocument(entry, topics);
            }
        }

        // Subpart
        if (shouldProcessReportForSubs == false)
        {
            // Sub-part documents download only when SubSaveIngredient is set if sub reports are
            // off, and always if they are on. Both paths pause two seconds first, unlike the part
            // branch when main reports are on.
            if (sharedPostProcessingInfo.SubSaveIngredient)
            {
                await Task.Delay(TimeSpan.FromSeconds(2));
                foreach (var entry in entityCreationLog.ForSubPart)
                {
                    await DownloadDocument(entry, topics);
                }
            }

        }
        else
        {
            await Task.Delay(TimeSpan.FromSeconds(2));
            foreach (var entry in entityCreationLog.ForSubPart)
            {
                await DownloadDocument(entry, topics);
            }
        }

        // Report
        var reportGenerationTimeout = 8;
        // Main report downloads always run, even when shouldProcessReportForMainRecipes is false.
        // They are filtered to products whose domain type is RecipeUmo, with the 8-second timeout
        // set above.
        await productReportProcessorForMainRecipes.DownloadReportsForProducts(
            savedProductIdsWithDomainKey.Where(it => it.DomainTypeId == (int)BestmixDomainType.RecipeUmo).ToList(),
            timeout: TimeSpan.FromSeconds(reportGenerationTimeout));

        if (shouldProcessReportForSubs)
        {
            await Task.Delay(TimeSpan.FromSeconds(2));
            // Sub report downloads run only when the sub flag is set, after a two-second pause.
            // They are filtered to the RecipeIngredientMaster domain type and use the same
            // 8-second timeout.
            await productReportProcessorForSubs.DownloadReportsForProducts(
                savedProductIdsWithDomainKey.Where(it => it.DomainTypeId == (int)BestmixDomainType.RecipeIngredientMaster).ToList(),
                timeout: TimeSpan.FromSeconds(reportGenerationTimeout));
        }

        // The success entry is written only after every download has finished. An exception in any
        // download skips both this entry and the reset below.
        await DialogProvider.TryExecuteIfUserSettingEnabled(
                () => ApiClient.Execute(SharedFunction.AuditTrailLoggingMisc, new AuditTrailLoggingMiscArg(
                    AuditLogType.MultiblendPostProcessing,
                    new AuditTrailLogArgs(
                        Audit_ServiceId: Entity.Id,
                        Status: AuditLogStatus.Succeeded,
                        ReasonForChange: AuditTrailReasonForChange.Unknown,
                        AuditRecordDescription: "Post processing executed during batch processing")))());
        ResetPostProcessingState();
    }

        // From RecipeMultiblendEditViewModel.EntityLifecycle.cs: OnAfterEntityOpened of another generation. After the open function it set
        // up the project itself (InitializeProject, InitializeLists, a RecipeMultiblendLockViewModelHelper built from the
        // view model helper, SetReverse, and the premix/project views' SetColorReverse, SyncColSpan and
        // FixColumnWidthAfterDataChanged, which exist nowhere); the compiled .EntityLifecycle runs the open function and then
        // HandleProjectTemplateUpdate (.HandleProjectTemplateUpdate), which does the project set-up of this generation.
        public override async Task OnAfterEntityOpened()
        {
            // The open function runs first. Every later step, including the read of
            // Entity.DimensionSelectionsForProject, comes after it.
            await ExecuteFunction(ApiFunction.RecipeMultiblendOpen);
            await InitializeProject();

            await InitializeLists();
            // Runs after the lists are initialized, so the dimension-sequence handling sees the
            // loaded project and lists.
            await OnDimensionSequenceForProjectChanged();

            _lockViewModelHelper = new RecipeMultiblendLockViewModelHelper(_viewModelHelper);
            // AddLockGroups is started without being awaited, so the rest of this method continues
            // while the lock groups are added.
            _ = _lockViewModelHelper.AddLockGroups();

            // Reverse settings are applied from the project's dimension selections once the
            // project has been initialized.
            _viewModelHelper.SetReverse(Entity.DimensionSelectionsForProject);
            // The color reverse is pushed to the premix view only when a color setup exists. With
            // no setup, the premix view keeps whatever it had.
            if (_viewModelHelper.ColorSetup != null)
                ViewState.PremixView.SetColorReverse(_viewModelHelper.ColorSetup.ColorReverse);

            ViewState.PremixView.SyncColSpan(500);

            // Set last, after the project and lists have loaded, so the formula grid adjusts its
            // column widths from then on whenever its data changes.
            ViewState.ProjectView.Formula.FormulaView.AutoColumnWidthGridViewBehaviourEx.FixColumnWidthAfterDataChanged = true;
        }
    }
}
