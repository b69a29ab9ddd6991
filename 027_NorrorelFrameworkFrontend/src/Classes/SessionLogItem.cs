/*
 * Holds one log entry's fields as plain settable properties, with no validation or behaviour, so
 * any consumer may fill or change them freely. ElapsedTime has no stated unit in the code.
 */
using System;

namespace Norrorel.Framework.Frontend.Classes
{
    public class SessionLogItem
    {
        public DateTime DateTime { get; set; }

        public string User { get; set; }

        public string Server { get; set; }

        public string Tenant { get; set; }

        public string Name { get; set; }

        public string ExtraInfo { get; set; }

        public SessionLogItemType SessionLogItemType { get; set; }

        public int SizeInBytes { get; set; }

        public int ElapsedTime { get; set; }

        public int MemoryUsageInKb { get; set; }
    }
}
