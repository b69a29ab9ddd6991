/*
 * Final notification of a queued backend function. It reuses the shared constructor and renders a
 * completed text, reporting 100/100 when there is no message. It carries the function's result
 * only in memory, because Newtonsoft ignores that property.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Queue;

namespace Norrorel.Framework.Notifications;

public class QueuedBackendCompletedNotification : QueuedBackendNotification, ICompletedNotification
{
    [Newtonsoft.Json.JsonIgnore]
    public override string DisplayValue => "Completed - " + Message + $" in {SecondsElapsed:F1}sec. ";

    [Newtonsoft.Json.JsonIgnore]
    public override string ExtraInfo
    {
        get
        {
            if (Message is not null)
            {
                return $"{Message} in {SecondsElapsed:F1}sec. ";
            }

            // With no message, this always reports 100/100, which none of the progress
            // notifications reach because they cap at 99.
            return $"100/100 in {SecondsElapsed:F1}sec. ";
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public QueuedFunctionResult QueuedFunctionResult { get; set; }

    public QueuedBackendCompletedNotification()
    {
    } // default constructor for serialization.

    public QueuedBackendCompletedNotification(string queuedFunction, string longRunningTaskId, string? message, double secondsElapsed, string sessionToken)
        : base(queuedFunction, longRunningTaskId, message, secondsElapsed, sessionToken)
    {
    }

    public override string ToString()
    {
        return $"QueuedBackendCompletedNotification: {FunctionName} ({LongRunningTaskId}@{TargetType}.{TargetName}) ({CreatedBy} @ {SourceTenantName} @ {CreatedOn.ToShortTimeString()} {CreatedOn.ToShortDateString()}) ";
    }
}
