/*
 * Base class for monitoring events. It holds the timestamp, name, duration, and ids that link an
 * event to its parent and operation. CS8618 is disabled because the string properties have no
 * initializers.
 */
using System;
using System.ComponentModel;
using PropertyChanged;

namespace Norrorel.Framework.Tracking.Monitor.Events
{
    #pragma warning disable CS8618
    public abstract class MonitorEvent: INotifyPropertyChanged
    {
        public DateTime Timestamp { get; set; }
        public string Name { get; set; }
    
        public string Id{ get; set; }
        public string ParentId{ get; set; }
        public string OperationId{ get; set; }
        public double Duration { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
    #pragma warning restore CS8618
}
