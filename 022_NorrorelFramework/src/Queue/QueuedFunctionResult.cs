using System;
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

    /// <summary>
    /// When the job ended, with a response or a fault; null while it still runs.
    /// </summary>
    public DateTime? FinishedOn { get; set; }
}
