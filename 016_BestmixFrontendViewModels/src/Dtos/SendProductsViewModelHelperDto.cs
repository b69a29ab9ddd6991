/*
 * Collects the data needed to send products. It can be built from a dispatch-preparation result or
 * from a save-labels argument, and both constructors fill the same five members. The merged
 * dispatch data is converted with FromJson into a typed list, the id sequences are copied into new
 * lists, and the other lists are taken over as they are. Property initializers run before the
 * constructor body, so the empty defaults are replaced. FailedFilePaths is filled by neither
 * constructor and starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.FunctionArguments.Products;
using Bestmix.ImportExport.Domain.ImportExportData;

namespace Bestmix.Frontend.ViewModels.Dtos;

public class SendProductsViewModelHelperDto
{
    public List<MergedSendProductDispatchData> MergedSendProductDispatchDataList { get; set; } = [];

    public List<SendLabelDispatchData> SendLabelDispatchDataList { get; set; } = [];

    public List<int> SuccessfullySendProductCommunicationIds { get; set; } = new();
    public List<int> DispatchedProductIds { get; set; } = new();

    public List<ImportExportLog> Logs { get; set; } = new();

    public List<string> FailedFilePaths { get; set; } = new();

    public SendProductsViewModelHelperDto(PrepareProductCommunicationsForDispatchResult prepareProductCommunicationsForDispatchResult)
    {
        MergedSendProductDispatchDataList = prepareProductCommunicationsForDispatchResult.MergedSendProductDispatchDataList.FromJson<List<MergedSendProductDispatchData>>();
        // Assigned by reference, so this DTO and the source share one list instance and see each
        // other's changes.
        SendLabelDispatchDataList = prepareProductCommunicationsForDispatchResult.SendLabelDispatchDataList;
        Logs = prepareProductCommunicationsForDispatchResult.Logs;
        // ToList makes an independent copy, so later changes to the source sequence do not reach
        // this list.
        SuccessfullySendProductCommunicationIds = prepareProductCommunicationsForDispatchResult.SuccessfullySentProductCommunicationIds.ToList();
        DispatchedProductIds = prepareProductCommunicationsForDispatchResult.SuccessFullySentProductIds.ToList();
        // Local time at construction, set after all data has been copied.
        StartTime = DateTime.Now;
    }

    public SendProductsViewModelHelperDto(ProductSaveProductLabelsArg productSaveProductLabelsArg)
    {
        // Same mapping as the other constructor, read from the label-saving argument's members.
        MergedSendProductDispatchDataList = productSaveProductLabelsArg.MergedSendProductDispatchDataList.FromJson<List<MergedSendProductDispatchData>>();
        SendLabelDispatchDataList = productSaveProductLabelsArg.SendLabelDispatchDataList;
        Logs = productSaveProductLabelsArg.Logs;
        SuccessfullySendProductCommunicationIds = productSaveProductLabelsArg.SuccessFullySentProductCommunicationIds.ToList();
        DispatchedProductIds = productSaveProductLabelsArg.SuccessFullySentProductIds.ToList();
        StartTime = DateTime.Now;
    }

    /// <summary>
    /// Only the constructors assign this.
    /// </summary>
    public DateTime StartTime { get; private set; }
}
