/*
 * Gives both SignalR automatic reconnects and ConnectAsync one backoff that doubles from one
 * second up to a 30-second cap and never stops.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace Norrorel.Framework.Backend.Notifications;

public class RetryForeverPolicy : IRetryPolicy
{
	public TimeSpan? NextRetryDelay(RetryContext retryContext)
	{
		return GetDelay(retryContext.PreviousRetryCount);
	}

	/// <summary>
	/// 2^n seconds capped at 30: counts 0, 3 and 5 give 1 s, 8 s and 30 s.
	/// </summary>
	public static TimeSpan GetDelay(long previousRetryCount)
	{
		return TimeSpan.FromSeconds(Math.Min(30.0, Math.Pow(2.0, previousRetryCount)));
	}
}
