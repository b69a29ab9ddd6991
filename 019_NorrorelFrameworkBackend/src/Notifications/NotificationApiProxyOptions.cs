/*
 * Settings for the notification hub connection: where to connect and as whom, plus the time limits
 * used when starting and sending.
 */
namespace Norrorel.Framework.Backend.Notifications;

public class NotificationApiProxyOptions
{
	public string ServiceUrl { get; set; }

	public string ApiServerName { get; set; }

	public string ApiKey { get; set; }

	public TimeSpan StartTimeout { get; set; } = TimeSpan.FromSeconds(30L);

	public TimeSpan SendTimeout { get; set; } = TimeSpan.FromSeconds(10L);

	public TimeSpan SlowSendThreshold { get; set; } = TimeSpan.FromSeconds(2L);
}
