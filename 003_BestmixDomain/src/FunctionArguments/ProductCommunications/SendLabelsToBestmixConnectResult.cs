/*
 * Reports the outcome of sending labels: a success flag, import/export log entries and the ids of
 * the product communications to mark as sent.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.ImportExport;

namespace Bestmix.Domain.FunctionArguments.ProductCommunications;

public class SendLabelsToBestmixConnectResult : CustomFunctionArgument
{
    /// <summary>
    /// Both collections start empty rather than null, so callers can add to them at once, and the
    /// HashSet keeps each id only once.
    /// </summary>
    public SendLabelsToBestmixConnectResult()
    {
        Logs = new List<ImportExportLog>();
        ProductCommunicationIdsToBeMarkedAsSent = new HashSet<int>();
    }

    public bool Success { get; set; }
    
    public List<ImportExportLog> Logs { get; set; }
    
    public HashSet<int> ProductCommunicationIdsToBeMarkedAsSent { get; set; }
}
