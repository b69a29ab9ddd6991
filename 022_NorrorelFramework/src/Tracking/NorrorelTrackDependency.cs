/*
 * Times one outgoing dependency call as an Application Insights operation that starts at
 * construction and ends at Dispose, so it fits a using block. Dispose copies the caller's
 * Properties and Metrics onto the telemetry, stops and sends it, and then hands a summary to the
 * monitor logger.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking.Debug;
using Norrorel.Framework.Tracking.Monitor;
using Norrorel.Framework.Tracking.Monitor.Events;
using System;
using System.Diagnostics;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Norrorel.Framework.Tracking
{

  public class NorrorelTrackDependency : IDisposable
  {
    private readonly DebugLogger _debugLogger;
    private readonly MonitorLogger _monitorLogger;
    private readonly DependencyTelemetry _telemetry;
    private readonly NorrorelTrackDependencyType _dependencyType;
    private readonly IOperationHolder<DependencyTelemetry> _operationHolder;

    public NorrorelTrackProperties Properties { get; } = new NorrorelTrackProperties();
    public NorrorelTrackMetrics Metrics { get; } = new NorrorelTrackMetrics();

    public NorrorelTrackDependency(TelemetryClient telemetryClient, DebugLogger debuglogger, MonitorLogger monitorLogger, NorrorelTrackDependencyType type, string name)
    {
      _debugLogger = debuglogger;
      _monitorLogger = monitorLogger;

      _telemetry = new DependencyTelemetry()
      {
        Type = type.ToString(),
        Name = name,
      };
      _dependencyType = type;
      // StartOperation stamps the start time and makes this telemetry the current operation until
      // the holder is disposed.
      _operationHolder = telemetryClient.StartOperation(_telemetry);
    }

    public void Dispose()
    {
      _telemetry.AddProperties(Properties);
      _telemetry.AddMetrics(Metrics);

      // Properties and metrics are attached first because disposing the holder stops the timer and
      // tracks the telemetry, and Duration is only filled in after this call.
      _operationHolder.Dispose();

      // Floor drops the fraction, so 12.7 ms is logged as 12.
      double duration = Math.Floor(_telemetry.Duration.TotalMilliseconds);

      // The factory runs only if monitoring is enabled. A non-default dependency type is put
      // before the name, so a call named GetItems becomes "<type> GetItems", while the default
      // type leaves just the name. Response size and resource fields are looked up by key in the
      // caller's metrics and properties.
      _monitorLogger.AddEvent(() => new MonitorWebRequestEvent
      {
        Timestamp = _telemetry.Timestamp.LocalDateTime,
        Name = _dependencyType != default(NorrorelTrackDependencyType) ? $"{_telemetry.Type} {_telemetry.Name}" : _telemetry.Name,
        Id = _telemetry.Id,
        ParentId = _telemetry.Context.Operation.ParentId,
        OperationId = _telemetry.Context.Operation.Id,
        Duration = duration,
        ResponseSize = Metrics.GetValueForKey("Response size"),
        ResourceId = Properties.GetValueForKey("Resource id"),
        ResourceFilter = Properties.GetValueForKey("Resource filter"),
      });
    }

    [Conditional("DEBUG")]
    private void DebugLogStart()
    {
      string flag = $" {"START"}".PadLeft(6);
      NorrorelTracker.Debug.Log($"{NorrorelTrackCategory.Dependency}{flag}", _telemetry.Name);
    }

    [Conditional("DEBUG")]
    private void DebugLogEnd(double duration)
    {
      string flag = $" {"END"}".PadLeft(6);
      NorrorelTracker.Debug.Log($"{NorrorelTrackCategory.Dependency}{flag}", _telemetry.Name, (long)duration);
    }
  }
}
