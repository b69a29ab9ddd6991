/*
 * Shared state for queued backend notifications: function name, task id, message and elapsed
 * seconds. The constructor stamps the UTC creation time and the source session and addresses the
 * notification to the user. Each subclass decides how ExtraInfo renders.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Notifications;

public abstract class QueuedBackendNotification : NotificationBase
{
    public string FunctionName { get; set; }

    public string LongRunningTaskId { get; set; }

    public string Message { get; set; }

    public double SecondsElapsed { get; set; }

    public abstract string ExtraInfo { get; }

    protected QueuedBackendNotification()
    {
    }

    protected QueuedBackendNotification(string queuedFunction, string longRunningTaskId, string message, double secondsElapsed, string sessionToken)
    {
        FunctionName = queuedFunction;
        LongRunningTaskId = longRunningTaskId;
        Message = message;
        SecondsElapsed = secondsElapsed;
        SourceSessionToken = sessionToken;
        // Creation time is taken when the notification is built, not when it is delivered.
        CreatedOn = NorrorelDateTime.UtcNow;
        TargetType = NotificationTargetType.User;
    }
}
