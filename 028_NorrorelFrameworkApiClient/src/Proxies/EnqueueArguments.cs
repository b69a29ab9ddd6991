using Norrorel.Framework.Core;

namespace Norrorel.Framework.ApiClient.Proxies;

/// <summary>
/// Body of a "/Queue/Enqueue" request: the job id chosen by the client and what the queued
/// function runs on.
/// </summary>
public class EnqueueArguments
{
    public Guid JobId { get; set; }
    public string DomainTypeName { get; set; }
    public int EntityId { get; set; }
    public int WorkingCopyId { get; set; }
    public string FunctionName { get; set; }
    public FunctionArgument FunctionArgument { get; set; }
}
