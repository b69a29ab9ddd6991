/*
 * A monitor event type that adds no fields to the base event.
 */
namespace Norrorel.Framework.Tracking.Monitor.Events
{
	public class MonitorUserInterfaceEvent: MonitorEvent
	{
	}
}
