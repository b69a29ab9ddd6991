/*
 * Progress update for a long-running task, addressed to a user. One constructor takes counts and
 * derives the percentage. The other takes a message and an explicit percentage. ExtraInfo and
 * DisplayValue render whichever form was used, and ToString adds task, target, creator, tenant and
 * time for logs.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Notifications;

public class ProgressNotification : NotificationBase, IProgressNotification
{
    [Newtonsoft.Json.JsonIgnore]
    public override string DisplayValue => ProgressPercentage + "% - " + ExtraInfo;

    [Newtonsoft.Json.JsonIgnore]
    public string ExtraInfo
    {
        get
        {
            if (Message is not null)
            {
                // A message takes precedence, and the counts are not shown.
                return $"{Message} in {SecondsElapsed:F1}sec. ";
            }

            // For example, 3 of 10 after 2.46 seconds reads "3/10 in 2.5sec. ".
            return $"{AmountProgressed}/{AmountTotal} in {SecondsElapsed:F1}sec. ";
        }
    }

    public int ProgressPercentage { get; set; }

    public int AmountProgressed { get; set; }

    public int AmountTotal { get; set; }

    public string? Message { get; set; }

    public double SecondsElapsed { get; set; }

    public string LongRunningTaskId { get; set; } = null!;

    public ProgressNotification()
    {
    } // default constructor for serialization.

    public ProgressNotification(string longRunningTaskId, int amountprogressed, int amounttotal, double secondsElapsed, string sessionToken)
    {
        LongRunningTaskId = longRunningTaskId;
        AmountProgressed = amountprogressed;
        AmountTotal = amounttotal;
        // A total of 0 yields 0 instead of dividing by zero. The cast truncates, so 1 of 3 gives
        // 33. There is no cap: 15 of 10 gives 150.
        ProgressPercentage = (int)(amounttotal == 0 ? 0 : (double)AmountProgressed / (double)AmountTotal * 100);
        SecondsElapsed = secondsElapsed;
        SourceSessionToken = sessionToken;
        // Creation time is stamped in UTC at construction.
        CreatedOn = NorrorelDateTime.UtcNow;
        TargetType = NotificationTargetType.User;
    }

    public ProgressNotification(string longRunningTaskId, string message, int progressPercentage, double secondsElapsed, string sessionToken)
    {
        LongRunningTaskId = longRunningTaskId;
        // The caller's percentage is stored unchanged, and AmountProgressed and AmountTotal stay
        // 0.
        ProgressPercentage = progressPercentage;
        Message = message;
        SecondsElapsed = secondsElapsed;
        SourceSessionToken = sessionToken;
        CreatedOn = NorrorelDateTime.UtcNow;
        TargetType = NotificationTargetType.User;
    }

    public override string ToString()
    {
        return $"ProgressNotification: {ProgressPercentage}% ({LongRunningTaskId}@{TargetType}.{TargetName}) ({CreatedBy} @ {SourceTenantName} @ {CreatedOn.ToShortTimeString()} {CreatedOn.ToShortDateString()}) ";
    }
}
