/*
 * Times one incoming request as an Application Insights operation, optionally parented to an
 * ambient trace and span, from construction until Dispose. In between, callers can attach user,
 * session and tenant context, record the HTTP outcome, fill Properties and Metrics, or cancel
 * tracking so that Dispose does nothing. When not cancelled, Dispose sends the telemetry and
 * reports a summary to the monitor logger.
 */
using Norrorel.Framework.Tracking.Debug;
using Norrorel.Framework.Tracking.Monitor;
using Norrorel.Framework.Tracking.Monitor.Events;
using System;
using System.Diagnostics;
using System.Net.Http;
using Norrorel.Framework.Extensions;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Norrorel.Framework.Tracking
{

  public class NorrorelTrackRequest : IDisposable
  {
    private readonly DebugLogger _debugLogger;
    private readonly RequestTelemetry _telemetry;
    private readonly IOperationHolder<RequestTelemetry> _operationHolder;
    private readonly MonitorLogger _monitorLogger;
    private bool _trackingCancelled;

    public NorrorelTrackProperties Properties { get; } = new NorrorelTrackProperties();
    public NorrorelTrackMetrics Metrics { get; } = new NorrorelTrackMetrics();

    public NorrorelTrackRequest(TelemetryClient telemetryClient, DebugLogger debugLogger, MonitorLogger monitorLogger, string name, ActivityTraceId? operationId, ActivitySpanId? parentId)
    {
      _debugLogger = debugLogger;
      _monitorLogger = monitorLogger;

      _telemetry = new RequestTelemetry
      {
        Name = name,
      };
      // Null ids leave the operation and parent ids unset on the telemetry before it starts.
      _telemetry.SetOperationId(operationId);
      _telemetry.SetParentId(parentId);
      _operationHolder = telemetryClient.StartOperation(_telemetry);
    }

    /// <summary>
    /// User and session ids go both into the standard context fields and into custom properties,
    /// with the tenant only as a property.
    /// </summary>
    public void SetContextInformation(string tenant, string username, string sessionToken)
    {
      _telemetry.Context.User.Id = username;
      _telemetry.Context.Session.Id = sessionToken;

      _telemetry.Properties["Tenant"] = tenant;
      _telemetry.Properties["UserName"] = username;
      _telemetry.Properties["SessionToken"] = sessionToken;
    }

    public void SetResponse(HttpResponseMessage response)
    {
      // Success follows the 2xx range, and ResponseCode holds the enum name, such as "NotFound",
      // not the number.
      _telemetry.Success = response.IsSuccessStatusCode;
      _telemetry.ResponseCode = response.StatusCode.ToString();
    }

    public void CancelTracking()
    {
      this._trackingCancelled = true;
    }

    /// <summary>
    /// After CancelTracking the operation holder is never disposed, so the request telemetry is not
    /// sent from here and no monitor event is added.
    /// </summary>
    public void Dispose()
    {
      if (_trackingCancelled)
        return;

      _telemetry.AddProperties(Properties);
      _telemetry.AddMetrics(Metrics);

      _operationHolder.Dispose();

      Properties["Response code"] = _telemetry.ResponseCode;

      // The cast truncates the milliseconds toward zero, so 8.9 becomes 8.
      long duration = (long)_telemetry.Duration.TotalMilliseconds;

      _monitorLogger.AddEvent(() => new MonitorWebRequestEvent
      {
        Timestamp = _telemetry.Timestamp.LocalDateTime,
        Name = _telemetry.Name,
        Id = _telemetry.Id,
        ParentId = _telemetry.Context.Operation.ParentId,
        OperationId = _telemetry.Context.Operation.Id,
        Duration = duration,
      });
    }

    [Conditional("DEBUG")]
    private void DebugLogStart()
    {
      string flag = $" {"START"}".PadLeft(9);
      _debugLogger?.Log($"{NorrorelTrackCategory.Request}{flag}", _telemetry.Name);
    }

    [Conditional("DEBUG")]
    private void DebugLogEnd(long duration)
    {
      string flag = $" {"END"}".PadLeft(9);
      _debugLogger?.Log($"{NorrorelTrackCategory.Request}{flag}", _telemetry.Name, duration);
    }

    [Conditional("DEBUG")]
    private void DebugStopTelemetryAndLogEnd()
    {
      _telemetry.Stop();
    }
  }
}
