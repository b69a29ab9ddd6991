/*
 * Progress of a queued backend function, either as counts or as a message with a percentage. In
 * both constructors the percentage is capped at 99, so only the completed notification's text
 * shows 100/100. ExtraInfo prefers the message and otherwise shows the counts.
 */
using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Notifications;

public class QueuedBackendProgressNotification : QueuedBackendNotification, IProgressNotification
{
    [Newtonsoft.Json.JsonIgnore]
    public override string DisplayValue => ProgressPercentage + "% - " + ExtraInfo;

    [Newtonsoft.Json.JsonIgnore]
    public override string ExtraInfo
    {
        get
        {
            if (Message is not null)
            {
                return $"{Message} in {SecondsElapsed:F1}sec. ";
            }

            return $"{AmountProgressed}/{AmountTotal} in {SecondsElapsed:F1}sec. ";
        }
    }

    public int ProgressPercentage { get; set; }

    public int AmountProgressed { get; set; }

    public int AmountTotal { get; set; }

    public QueuedBackendProgressNotification()
    {
    } // default constructor for serialization.

    public QueuedBackendProgressNotification(string queuedFunction, string longRunningTaskId, int amountProgressed, int amountTotal, double secondsElapsed, string sessionToken)
        : base(queuedFunction, longRunningTaskId, null, secondsElapsed, sessionToken)
    {
        AmountProgressed = amountProgressed;
        AmountTotal = amountTotal;
        // For example, 10 of 10 gives 100, which is capped to 99. 2 of 3 truncates to 66, and a
        // total of 0 gives 0.
        ProgressPercentage = Math.Min(99, amountTotal == 0 ? 0 : (int)((double)amountProgressed / (double)amountTotal * 100));
    }

    public QueuedBackendProgressNotification(string queuedFunction, string longRunningTaskId, string message, int progressPercentage, double secondsElapsed, string sessionToken)
        : base(queuedFunction, longRunningTaskId, message, secondsElapsed, sessionToken)
    {
        // Only the upper bound is applied: 150 becomes 99, while a negative value passes through
        // unchanged.
        ProgressPercentage = Math.Min(99, progressPercentage);
    }

    public override string ToString()
    {
        return $"QueuedBackendProgressNotification: {FunctionName} {ProgressPercentage}% ({LongRunningTaskId}@{TargetType}.{TargetName}) ({CreatedBy} @ {SourceTenantName} @ {CreatedOn.ToShortTimeString()} {CreatedOn.ToShortDateString()}) ";
    }
}
