/*
 * Progress report for a long-running task: a percentage, the amounts progressed and total, a
 * message, the elapsed seconds and the task id.
 */
namespace Norrorel.Framework.Notifications;

public interface IProgressNotification
{
    int ProgressPercentage { get; set; }
    int AmountProgressed { get; set; }
    int AmountTotal { get; set; }

    string Message { get; set; }
    double SecondsElapsed { get; set; }
    string LongRunningTaskId { get; set; }
}
