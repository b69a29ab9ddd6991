/*
 * Null-tolerant helpers that copy ambient trace ids and caller-supplied properties and metrics
 * onto Application Insights telemetry.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Norrorel.Framework.Extensions;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;

namespace Norrorel.Framework.Tracking
{
  public static class TelemetryExtensions
  {
    public static void SetOperationId(this ITelemetry telemetry, ActivityTraceId? operationId)
    {
      if (!operationId.HasValue)
      {
        return;
      }

      // A trace id is written as 32 lowercase hex characters, and a span id below as 16.
      telemetry.Context.Operation.Id = operationId.Value.ToHexString();
    }

    public static void SetParentId(this ITelemetry telemetry, ActivitySpanId? parentId)
    {
      if (!parentId.HasValue)
      {
        return;
      }

      telemetry.Context.Operation.ParentId = parentId.Value.ToHexString();
    }

    /// <summary>
    /// A null collection is a no-op, so callers may pass optional arguments straight through.
    /// </summary>
    public static void AddProperties(this ISupportProperties supportProperties, NorrorelTrackProperties properties)
    {
      if (properties == null)
      {
        return;
      }

      supportProperties.Properties.AddRange(properties);
    }

    public static void AddMetrics(this ISupportMetrics supportMetrics, NorrorelTrackMetrics metrics)
    {
      if (metrics == null)
      {
        return;
      }

      supportMetrics.Metrics.AddRange(metrics);
    }

  }

}
