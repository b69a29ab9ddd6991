/*
 * Builds a W3C traceparent value (version-traceid-spanid-flags) from the current Activity, with
 * flags 01 when the Activity is recorded and 00 otherwise. It returns null when there is no
 * current Activity or its trace id is the default value.
 */
using System.Diagnostics;

namespace Norrorel.Framework.Helpers
{
    public static class TraceContextHelper
    {
        public static string GetTraceParentHeaderValue()
        {
            const string DefaultVersion = "00";

            var currentActivity = Activity.Current;
            if (currentActivity != null)
            {
                var traceId = currentActivity.TraceId;
                var spanId = currentActivity.SpanId;

                if (traceId != default(ActivityTraceId))
                {
                    var traceFlags = currentActivity.Recorded ? "01" : "00"; // Sampled=1 indicates that the trace is recorded

                    return $"{DefaultVersion}-{traceId.ToHexString()}-{spanId.ToHexString()}-{traceFlags}";
                }
            }

            return null;
        }
    }
}
