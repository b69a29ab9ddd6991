/*
 * Completes the approve-production-order wizard by clearing report data for the shared production
 * order, asking the server to approve it, and showing a message box if approval is refused. It
 * then copies the server's approval result onto the shared order and onto every included order.
 * Export runs only when the shared state asks for it and names an export configuration, and only
 * for an order that is approved and not archived. Before exporting, it checks that the target
 * directory exists and is writable, and each failed check writes a log file. Every return in
 * OnFinish yields true, so a refusal or an export problem still lets the wizard finish.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business;
using Bestmix.Business.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;

namespace Bestmix.Frontend.ViewModels.Wizard.ApproveProductionOrder;

public sealed class FinishViewModel : WizardExPageViewModelBase, IWizardExFinisher
{

    /// <summary>
    /// Supplies the included production orders, the pending-changes checkpoint and the export
    /// itself.
    /// </summary>
    private readonly ProductionOrderStateHelper _viewModelStateHelper;

    /// <summary>
    /// Both button texts resolve to the same finish token.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
    public ISharedApproveProductionOrder SharedState { get; }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Finish;
    

    public FinishViewModel(ProductionOrderStateHelper viewModelStateHelper, ISharedApproveProductionOrder sharedState)
    {
        _viewModelStateHelper = viewModelStateHelper;
        SharedState = sharedState;
        Header = DisplayToken;
    }

    public async Task<bool> OnFinish()
    {
        // Both locals are captured by PrintExportError and hold real values only after the export
        // configuration is opened; the local function is called only after that point.
        Configuration exportConfig = null!;
        var startTime = default(DateTime);

        // Closes the opened export configuration, then writes a log file named from
        // "ExportProductionOrders" and the start time. The log holds a header with start time,
        // user name, path and a count of 1, followed by the error text. Answering Yes in the
        // dialog opens the log. It returns true so each caller can return its result directly.
        async Task<bool> PrintExportError(NorrorelTranslateToken token)
        {
            await ApiClient.Close(exportConfig);
            var exportFilePath =LogFileHelper.GetLogFilePath( "ExportProductionOrders", startTime);
            var content = BestmixToken.UiLabel_ExportLogHeader
                .WithParams(startTime.ToString(), ClientContext.Session.UserFullname, exportFilePath, 1.ToString())
                .TokenTranslatedValue;
            content += "\n";
            content += token.TokenTranslatedValue;
            File.WriteAllText(exportFilePath, content);
            if (DialogProvider.ShowMessageBox(this, BestmixToken.UiLabel_ProductionOrdersAreNotSuccessfullyExported
                    .WithParams(
                        1.ToString(), exportFilePath), BestmixToken.UiLabel_ExportProductionOrders, MsgBoxButton.YesNo,
                    MsgBoxImage.Error) == true)
                NorrorelProcess.Start(exportFilePath);
            return true;
        }

        // Report data is cleared before the approval call changes the order.
        await ExecuteSharedFunction(SharedFunction.ClearReportData, SharedState.ProductionOrder);
        var approvalArg = new ProductionOrderApprovalArg(true, SharedState.ProductionOrder);
        var approvalResultResponse = await ExecuteFunction(ApiFunction.ProductionOrderChangeApprovalEntityFromDetail,
            SharedState.ProductionOrder, approvalArg);
        // The response JSON is deserialized into flags plus the approval stamp and save data used
        // below.
        var approvalResult = approvalResultResponse.Result.Json.FromJson<ProductionOrderApprovalResult>();
        // Only the first matching refusal is shown, checked in this order: lot permissions, lot
        // amounts, then order permissions. None of them returns early.
        if (approvalResult.InsufficientPermissionsLots)
        {
            DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_ProductionOrdersHaveNotBeenApproved_LotPermissions,
                BestmixToken.MsgBox_ApprovalCancelled, MsgBoxButton.Ok, MsgBoxImage.Stop);
        }
        else if (approvalResult.LotsHaveInsufficientAvailableAmounts)
        {
            DialogProvider.ShowMessageBox(this,
                BestmixToken.MsgBox_ProductionOrdersHaveNotBeenApproved_CanNotAllocateLotAmounts,
                BestmixToken.MsgBox_ApprovalCancelled, MsgBoxButton.Ok, MsgBoxImage.Stop);
        }
        else if (approvalResult.InsufficientPermissionsProductionOrders)
        {
            DialogProvider.ShowMessageBox(this,
                BestmixToken
                    .MsgBox_OneOrMoreProductionOrderHaveNotBeenApproved_ProductionOrderPermissions,
                NorrorelTranslateToken.NullToken, MsgBoxButton.Ok, MsgBoxImage.Stop);
        }

        // Save data and the approval stamp are applied only when the server reports a change;
        // included orders receive only ApprovedOn and ApprovedBy.
        if (approvalResult.ApprovalChanged)
        {
            SharedState.ProductionOrder.RestoreSaveData(approvalResult.GenericSaveData);
            SharedState.ProductionOrder.ApprovedOn = approvalResult.ApprovedOn;
            SharedState.ProductionOrder.ApprovedBy = approvalResult.ApprovedBy;

            foreach (var productionOrder in _viewModelStateHelper.IncludedProductionOrders)
            {
                productionOrder.ApprovedOn = approvalResult.ApprovedOn;
                productionOrder.ApprovedBy = approvalResult.ApprovedBy;
            }
        }

        // The checkpoint is reset whatever the approval outcome, so the order's current state
        // counts as having no pending changes.
        _viewModelStateHelper.ResetPendingChangesCheckpoint(SharedState.ProductionOrder);

        // A missing Configuration or Settings makes the comparison false and skips export.
        if (SharedState.Export && SharedState.Configuration?.Settings?.ExportProductionOrdersConfigurationId !=
            null)
        {
            // This is checked after the approval attempt, so an order whose approval was refused
            // stops here.
            if (!SharedState.ProductionOrder.IsApproved)
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_ApproveFirstToExportProductionOrder,
                    SharedState.ProductionOrder.GetMappedDomainType().TranslateToken,
                    MsgBoxButton.Ok, MsgBoxImage.Stop);
                return true;
            }

            if (SharedState.ProductionOrder.IsArchived)
            {
                DialogProvider.ShowMessageBox(this,
                    BestmixToken.MsgBox_UnarchiveFirstToExportProductionOrder,
                    SharedState.ProductionOrder.GetMappedDomainType().TranslateToken,
                    MsgBoxButton.Ok, MsgBoxImage.Stop);
                return true;
            }

            // Value cannot be null here because of the check above. The opened configuration is
            // closed either by PrintExportError or after a successful export.
            exportConfig = await ApiClient.Open<Configuration>(SharedState.Configuration.Settings
                .ExportProductionOrdersConfigurationId!.Value);
            startTime = NorrorelDateTime.UtcNow.ToLocalTime();
            if (string.IsNullOrEmpty(exportConfig.Settings.ExportFile))
                return await PrintExportError(BestmixToken.UiLabel_ProductionOrdersExportNoFilePath);

            if (!Directory.Exists(Path.GetDirectoryName(exportConfig.Settings.ExportFile!)))
                return await PrintExportError(BestmixToken.UILabel_ExportPathDoesNotExists);
            
            if (!FileHelper.HasWritePermissionOnDir(Path.GetDirectoryName(exportConfig.Settings.ExportFile!)))
                return await PrintExportError(BestmixToken.UILabel_ExportPathNoAccess);
            
            // The order's id is added to the configuration's main object collection before the
            // export runs.
            await ExecuteFunction(ApiFunction.AddIdsToMainObjectCollection, exportConfig,
                new FunctionArgument().WithIntList(new List<int> { SharedState.ProductionOrder.Id }));
            await _viewModelStateHelper.ExportProductionOrder(exportConfig);
            await ApiClient.Close(exportConfig);
        }

        return true;
    }
}
