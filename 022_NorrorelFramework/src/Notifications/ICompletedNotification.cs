/*
 * Completion report for a long-running task: a message, the elapsed seconds and the task id.
 */
namespace Norrorel.Framework.Notifications;

public interface ICompletedNotification
{
    string Message { get; set; }
    double SecondsElapsed { get; set; }
    string LongRunningTaskId { get; set; }
}
