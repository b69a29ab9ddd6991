using Norrorel.Framework.Core;

namespace Norrorel.Framework.Queue;

/// <summary>
/// Outcome of a queued function: its response, or the exception it ended with.
/// </summary>
public class QueuedFunctionResult
{
    public FunctionResponse? FunctionResponse { get; set; }

    public bool IsFaulted { get; set; }

    public string? ExceptionMessage { get; set; }

    public string? ExceptionStackTrace { get; set; }
}
