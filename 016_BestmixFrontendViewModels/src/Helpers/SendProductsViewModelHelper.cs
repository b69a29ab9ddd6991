/*
 * Sends product communications to their export destinations and records the outcome. An API call
 * prepares the dispatch data, product files are written or appended, then label files are written,
 * and the communication IDs that reached their files are reported back to the API as sent. A log
 * dialog is shown at the end. The helper DTO carries the shared state through every step: `Logs`,
 * `FailedFilePaths`, `SuccessfullySendProductCommunicationIds` and `DispatchedProductIds`. The
 * order of steps matters because the label step removes IDs that the product step added.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.FunctionArguments.ProductCommunications;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers.AppendHelpers.Factories;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.ImportExport.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Bestmix.ImportExport.Domain.ImportExportData;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Helpers;

internal class SendProductsViewModelHelper
{
    /// <summary>
    /// Full pipeline, starting from the job and recipe IDs. The caller's `entityCreationLog` is
    /// updated with the pending-approval data that comes back from preparation.
    /// </summary>
    public static async Task SendProductCommunications(ViewModelBase ownerViewModel, Guid jobId, List<int> mainRecipeIds, bool mainCanSendProducts, bool subCanSendProducts, EntityCreationLog entityCreationLog)
    {
        var sendProductsViewModelHelperDto = await PrepareSendProductCommunicationsData(ownerViewModel.ApiClient, jobId, mainRecipeIds, mainCanSendProducts, subCanSendProducts, entityCreationLog);
        await SendProducts(sendProductsViewModelHelperDto);
        SendLabels(sendProductsViewModelHelperDto);
        await SetProductCommunicationsAsSend(ownerViewModel.ApiClient, sendProductsViewModelHelperDto);
        ShowLogs(ownerViewModel, sendProductsViewModelHelperDto);
    }

    /// <summary>
    /// Runs the same steps as the other overload but skips preparation, so the caller must supply a
    /// DTO that was already prepared.
    /// </summary>
    public static async Task SendProductCommunications(ViewModelBase ownerViewModel, SendProductsViewModelHelperDto sendProductsViewModelHelperDto)
    {
        await SendProducts(sendProductsViewModelHelperDto);
        SendLabels(sendProductsViewModelHelperDto);
        await SetProductCommunicationsAsSend(ownerViewModel.ApiClient, sendProductsViewModelHelperDto);
        ShowLogs(ownerViewModel, sendProductsViewModelHelperDto);
    }

    private static async Task<SendProductsViewModelHelperDto> PrepareSendProductCommunicationsData(ICanExecuteApiFunction apiClient, Guid jobId,
        List<int> mainRecipeIds, bool mainCanSendProducts, bool subCanSendProducts, EntityCreationLog entityCreationLog)
    {
        // The current Windows user name goes to the server with the arguments. The JSON reply is
        // deserialized into the preparation result, which seeds the DTO.
        var result = (await apiClient.ExecuteFunction(ApiFunction.PrepareProductCommunicationsForDispatch,
                new ProductCommunication(),
                new PrepareProductCommunicationsForDispatchArg(jobId, mainRecipeIds, mainCanSendProducts, subCanSendProducts, Environment.UserName))).Result.Json
            .FromJson<PrepareProductCommunicationsForDispatchResult>();

        var info = new SendProductsViewModelHelperDto(result);

        // Merges into the caller's log object instead of returning the data, so the caller sees
        // the pending-approval entries after this call.
        entityCreationLog.CombineCreationLogs(new EntityCreationLog(
            null, pendingApprovalLogData: result.PendingApprovalLogData));

        return info;
    }

    /// <summary>
    /// Processes one dispatch entry at a time. IDs are recorded only when an entry passes the path
    /// check and its write does not throw.
    /// </summary>
    private static async Task SendProducts(SendProductsViewModelHelperDto sendProductsViewModelHelperDto)
    {
        foreach (var mergedSendProductDispatchData in sendProductsViewModelHelperDto.MergedSendProductDispatchDataList)
        {
            // A `true` result means the path is unusable and a log entry was already added. The
            // entry is skipped without being added to `FailedFilePaths`.
            if (VerifyFilePath(sendProductsViewModelHelperDto, mergedSendProductDispatchData.CommunicationRouteCode,
                    mergedSendProductDispatchData.CommunicationRouteDisplayValue, mergedSendProductDispatchData.ExportFilePath))
            {
                continue;
            }

            try
            {
                // Appending happens only when the action is Append and the file already exists. An
                // Append action whose file is missing falls through to a full write, which creates
                // the file.
                if (mergedSendProductDispatchData.FileActionName == BestmixFileActionType.Append.Name && File.Exists(mergedSendProductDispatchData.ExportFilePath))
                {
                    var appendHelperFactory = new AppendHelperFactory();
                    await appendHelperFactory.Get(BestmixImportExportFileLayoutType.GetByName(mergedSendProductDispatchData.FileLayoutName)).AppendAsync(
                        mergedSendProductDispatchData.ExportFilePath,
                        mergedSendProductDispatchData.MergedSendProductData,
                        mergedSendProductDispatchData.MergedSendProductData.DataLanguage,
                        mergedSendProductDispatchData.ConfigurationSettings);
                }
                else
                {
                    var json = mergedSendProductDispatchData.MergedSendProductData.ToJson(ImportExportSettings.ExportSettings);
                    await ImportExportFileIOHelper.WriteToFile(BestmixDomainType.Product, mergedSendProductDispatchData.ExportFilePath, null, json,
                        BestmixImportExportFileLayoutType.GetByName(mergedSendProductDispatchData.FileLayoutName),
                        mergedSendProductDispatchData.DataLanguageCode ?? mergedSendProductDispatchData.MergedSendProductData.DataLanguage, mergedSendProductDispatchData.ConfigurationSettings);
                }
            }
            catch (Exception e)
            {
                // The exception text goes into the log, which later marks the whole send as not
                // successful. The IDs of this entry are not recorded, so they are not reported as
                // sent.
                sendProductsViewModelHelperDto.Logs.Add(new ImportExportLog()
                {
                    DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                    DomainKey = mergedSendProductDispatchData.CommunicationRouteCode,
                    OverrideToken = new TokenWithParameters($"{BestmixToken.UILabel_ExportError.TokenTranslatedValue}: {e}")
                });
                sendProductsViewModelHelperDto.FailedFilePaths.Add(mergedSendProductDispatchData.ExportFilePath);
                continue;
            }

            // These are the IDs that `SetProductCommunicationsAsSend` later reports to the API.
            sendProductsViewModelHelperDto.SuccessfullySendProductCommunicationIds.AddRange(mergedSendProductDispatchData.ProductCommunicationIds);
            sendProductsViewModelHelperDto.DispatchedProductIds.AddRange(mergedSendProductDispatchData.ProductIds);
        }
    }

    /// <summary>
    /// Runs after `SendProducts` because, for products-and-labels routes, a label failure withdraws
    /// the communication ID that the product step recorded.
    /// </summary>
    private static void SendLabels(SendProductsViewModelHelperDto sendProductsViewModelHelperDto)
    {
        foreach (var sendLabelDispatchData in sendProductsViewModelHelperDto.SendLabelDispatchDataList)
        {
            if (VerifyFilePath(sendProductsViewModelHelperDto, sendLabelDispatchData.CommunicationRouteCode, sendLabelDispatchData.CommunicationRouteDisplayValue, sendLabelDispatchData.ExportLabelFilePath))
            {
                continue;
            }

            try
            {
                // Held in a local so it can change after the first XML label.
                var labelActionName = sendLabelDispatchData.LabelActionName;
                foreach (var sendLabelDispatchDataLabelData in sendLabelDispatchData.SendLabelDataByLabelId)
                {
                    // For XML, every label is added to one tree in the same file. The first label
                    // uses the configured action. Later labels are forced to Append so they do not
                    // replace the labels written before them in this loop.
                    if (sendLabelDispatchData.FileLayoutName == Norrorel.Framework.NorrorelEnums.BestmixFileLayoutType.XML.Name)
                    {
                        WriteLabelXmlToFile(sendLabelDispatchData.ExportLabelFilePath, sendLabelDispatchDataLabelData.Value.XmlData, labelActionName, sendLabelDispatchData.XmlRootPlural);
                        labelActionName = BestmixFileActionType.Append.Name;
                    }
                    else
                    {
                        // For non-XML layouts, the label arrives as Base64 `PrnxData`, which is
                        // decoded into a stream and exported with the route's layout name.
                        ReportCreatePrintExportHelper.ExportLabelMemoryStream(new MemoryStream(Convert.FromBase64String(sendLabelDispatchDataLabelData.Value.PrnxData)), sendLabelDispatchData.ExportLabelFilePath,
                            sendLabelDispatchData.FileLayoutName);
                    }
                }
            }
            catch (Exception e)
            {
                sendProductsViewModelHelperDto.Logs.Add(new ImportExportLog()
                {
                    DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                    DomainKey = sendLabelDispatchData.CommunicationRouteCode,
                    OverrideToken = new TokenWithParameters($"{BestmixToken.UILabel_ExportError.TokenTranslatedValue}: {e}")
                });
                // On a products-and-labels route, the product write has already recorded this ID.
                // Removing it keeps the communication from being marked as sent when its label
                // failed.
                if (sendLabelDispatchData.BestmixCommunicationRouteTypeName == BestmixCommunicationRouteType.ProductsAndLabels.Name)
                {
                    sendProductsViewModelHelperDto.SuccessfullySendProductCommunicationIds.Remove(sendLabelDispatchData.ProductCommunicationId);
                }
                sendProductsViewModelHelperDto.FailedFilePaths.Add(sendLabelDispatchData.ExportLabelFilePath);
                continue;
            }

            // A products-and-labels route already got its ID from the product step, so only
            // label-only routes add it here. This avoids adding the same ID twice.
            if (sendLabelDispatchData.BestmixCommunicationRouteTypeName != BestmixCommunicationRouteType.ProductsAndLabels.Name)
            {
                sendProductsViewModelHelperDto.SuccessfullySendProductCommunicationIds.Add(sendLabelDispatchData.ProductCommunicationId);
            }
            sendProductsViewModelHelperDto.DispatchedProductIds.AddRange(sendLabelDispatchData.ProductIds);
        }
    }

    /// <summary>
    /// Reports only the IDs collected by the two send steps. Failed and skipped entries are left
    /// out.
    /// </summary>
    private static async Task SetProductCommunicationsAsSend(ICanExecuteApiFunction apiClient, SendProductsViewModelHelperDto sendResult)
    {
        await apiClient.ExecuteFunction(ApiFunction.SetProductCommunicationsAsSent,
            new ProductCommunication(),
            new SetProductCommunicationsAsSentArg(sendResult.SuccessfullySendProductCommunicationIds, sendResult.DispatchedProductIds));
    }

    private static void ShowLogs(ViewModelBase ownerViewModel, SendProductsViewModelHelperDto sendProductsViewModelHelperDto)
    {
        // Lists the distinct product export paths joined by " - ". For example, paths a.json,
        // a.json and b.json become "a.json - b.json". Label paths are not included.
        var information = string.Join(" - ", sendProductsViewModelHelperDto.MergedSendProductDispatchDataList.Select(x => x.ExportFilePath).Distinct());

        var importExportWizardHelper = new ImportExportWizardHelper(ownerViewModel);
        var frontendTaskResult = importExportWizardHelper.CreateResult(
            titleToken: BestmixToken.UILabel_SendProducts,
            successfullToken: BestmixToken.UiLabel_ProductsAreSuccessfullySent, //Products are successfully sent.
            notSuccessfullToken: BestmixToken.UiLabel_ProductsAreNotSuccessfullySent, //Products are not successfully sent
            successfullyImportedWithCommentsToken: BestmixToken.UiLabel_ProductsAreSuccesfullySentWithComments, //Products are successfully sent but with comments.
            logFilePrefix: "SendProducts",
            startTime: sendProductsViewModelHelperDto.StartTime,
            logs: sendProductsViewModelHelperDto.Logs,
            headerToken: BestmixToken.UiLabel_ExportLogHeader,
            importExportFilePath: information, success: sendProductsViewModelHelperDto.Logs.IsNullOrEmpty());
        // `CreateResult` can return null, in which case no message is shown.
        if (frontendTaskResult == null)
        {
            return;
        }

        frontendTaskResult.ShowMessage(ownerViewModel.DialogProvider, ownerViewModel);
    }

    /// <summary>
    /// Returns `true` when the entry must be skipped, which is the reverse of what the name
    /// suggests. It logs a reason for each failing check.
    /// </summary>
    private static bool VerifyFilePath(SendProductsViewModelHelperDto sendProductsViewModelHelperDto, string communicationRouteCode, string communicationRouteDisplayValue, string exportFilePath)
    {
        // Catches a path with no directory part, such as a bare file name, as well as a directory
        // that does not exist.
        if (Path.GetDirectoryName(exportFilePath).IsNullOrEmpty() || !Directory.Exists(Path.GetDirectoryName(exportFilePath)))
        {
            sendProductsViewModelHelperDto.Logs.Add(new ImportExportLog()
            {
                DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                DomainKey = communicationRouteCode,
                OverrideToken = new TokenWithParameters($"{communicationRouteDisplayValue}: {exportFilePath} {BestmixToken.UILabel_ExportPathDoesNotExists.TokenTranslatedValue}")
            });
            return true;
        }

        // Runs only after the directory is known to exist, and checks write permission on that
        // directory.
        if (!FileHelper.HasWritePermissionOnDir(Path.GetDirectoryName(exportFilePath)))
        {
            sendProductsViewModelHelperDto.Logs.Add(new ImportExportLog()
            {
                DomainTypeName = BestmixDomainType.CommunicationRoute.Name,
                DomainKey = communicationRouteCode,
                OverrideToken = new TokenWithParameters($"{communicationRouteDisplayValue}: {exportFilePath} {BestmixToken.UILabel_ExportPathNoAccess.TokenTranslatedValue}")
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts from the configured plural root element. An existing file is loaded instead only when
    /// appending, so any other action replaces the file's content with this one label.
    /// </summary>
    private static void WriteLabelXmlToFile(string exportFilePath, string xmlLabelContent, string labelActionName, XElement xmlRootPlural)
    {
        var xmlTree = new XmlTree(xmlRootPlural);

        if (File.Exists(exportFilePath) && labelActionName == BestmixFileActionType.Append.Name)
        {
            xmlTree = new XmlTree(exportFilePath);
        }

        xmlTree.Append(xmlLabelContent);
        // Writes the complete rebuilt tree, not just the new label, so the file always holds one
        // well-formed document.
        File.WriteAllText(exportFilePath, xmlTree.GetConstructedTree(true));
    }
}
