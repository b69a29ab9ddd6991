/*
 * Monitor event that adds a response size and a resource id and filter to the base fields.
 */
namespace Norrorel.Framework.Tracking.Monitor.Events
{
    public class MonitorWebRequestEvent: MonitorEvent
    {
        public double ResponseSize { get; set; }

        public string ResourceId { get; set; }

        public string ResourceFilter { get; set; }
    }
}
