/*
 * Collects the output of preparing product communications for dispatch: logs, merged product
 * dispatch data, label dispatch data, pending-approval log data, and the ids that were sent.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.ImportExport;
using System.Collections.Generic;
namespace Bestmix.Domain.FunctionArguments.PostProcessing;

public class PrepareProductCommunicationsForDispatchResult 
    : CustomFunctionArgument
{
    public PrepareProductCommunicationsForDispatchResult()
    {
    }
    /// <summary>
    /// Logs and both id sets start out empty, while the two dispatch-data members and
    /// PendingApprovalLogData start as null.
    /// </summary>
    public List<ImportExportLog> Logs { get; set; } = new();
    
    public string MergedSendProductDispatchDataList { get; set; }
    public List<SendLabelDispatchData> SendLabelDispatchDataList { get; set; }
    /// <summary>
    /// Nullable, so null can be returned when there is no pending-approval data.
    /// </summary>
    public List<EntityCreationLoggingKeyData>? PendingApprovalLogData { get; set; }
    public HashSet<int> SuccessfullySentProductCommunicationIds { get; set; } = new();
    
    /// <summary>
    /// Do not save!! This property can contain masterIds if the product is not saved!
    /// </summary>
    public HashSet<int> SuccessFullySentProductIds { get; set; } = new();
}
