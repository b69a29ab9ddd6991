/*
 * Named dictionary types for numeric metrics and string properties, keyed by name.
 */
using System.Collections.Generic;

namespace Norrorel.Framework.Tracking {
    public class NorrorelTrackMetrics : Dictionary<string, double> { }

    public class NorrorelTrackProperties : Dictionary<string, string> { }
}
