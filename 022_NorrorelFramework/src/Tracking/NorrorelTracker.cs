/*
 * Holds the process-wide telemetry client plus debug and monitor loggers, set up by one of the
 * Initialize overloads, and routes traces, exceptions, requests and dependencies through them.
 * Every member that uses the client first checks that initialization has happened and throws
 * InvalidOperationException otherwise. Traces and exceptions are sent to Application Insights and
 * echoed to the debug logger, while StartRequest and StartDependency return disposable trackers
 * that share the same client and loggers. Calling Initialize again replaces all three with new
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Tracking.Debug;
using Norrorel.Framework.Tracking.Monitor;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;

namespace Norrorel.Framework.Tracking
{
  public static class NorrorelTracker
  {
    private static bool _isInitialized;
    private static TelemetryClient _telemetryClient;

    public static TelemetryClient TelemetryClient
    {
      get
      {
        ThrowIfNotInitialized();
        return _telemetryClient;
      }
    }

    /// <summary>
    /// Debug and Monitor are not guarded and stay null until Initialize runs.
    /// </summary>
    public static DebugLogger Debug { get; private set; }
    public static MonitorLogger Monitor { get; private set; }

    /// <summary>
    /// Uses a client supplied by the caller, and settings.ConnectionString is ignored here.
    /// </summary>
    public static void Initialize(NorrorelTrackerSettings settings, TelemetryClient telemetryClient, string cloudRoleName)
    {
      _telemetryClient = telemetryClient;

      Debug = new DebugLogger(settings.AllowDebugOutput, settings.AllowConsoleOutput, cloudRoleName);
      Monitor = new MonitorLogger(settings.AllowMonitorOutput);

      // Set through the SDK's TelemetryDebugWriter to keep it from writing each telemetry item to
      // debug output.
      TelemetryDebugWriter.IsTracingDisabled = true;
      _isInitialized = true;
    }

    public static void Initialize(NorrorelTrackerSettings settings,
        IEnumerable<ITelemetryInitializer> telemetryInitializers, string cloudRoleName)
    {
      _telemetryClient = CreateTelemetryClient(settings.ConnectionString, telemetryInitializers);

      Debug = new DebugLogger(settings.AllowDebugOutput, settings.AllowConsoleOutput, cloudRoleName);
      Monitor = new MonitorLogger(settings.AllowMonitorOutput);

      TelemetryDebugWriter.IsTracingDisabled = true;
      _isInitialized = true;
    }

    public static void InitializeForTesting(NorrorelTrackerSettings settings = null, string cloudRoleName = null)
    {
      // The cast selects the initializer overload for the null argument. With TrackNothing the
      // connection string is null, so the client keeps the default configuration.
      Initialize(settings ?? NorrorelTrackerSettings.TrackNothing, (IEnumerable<ITelemetryInitializer>)null, cloudRoleName);
    }

    private static TelemetryClient CreateTelemetryClient(string connectionString, IEnumerable<ITelemetryInitializer> telemetryInitializers)
    {
      // A null connection string leaves whatever the default configuration supplies, and null
      // initializers add nothing.
      TelemetryConfiguration telemetryConfiguration = TelemetryConfiguration.CreateDefault();
      if (connectionString != null)
      {
        telemetryConfiguration.ConnectionString = connectionString;
      }
      if (telemetryInitializers != null)
      {
        foreach (ITelemetryInitializer telemetryInitializer in telemetryInitializers)
        {
          telemetryConfiguration.TelemetryInitializers.Add(telemetryInitializer);
        }
      }

      return new TelemetryClient(telemetryConfiguration);
    }

    private static void ThrowIfNotInitialized()
    {
      if (!_isInitialized)
      {
        throw new InvalidOperationException("The NorrorelTracker is not initialized yet.");
      }
    }

    /// <summary>
    /// Every NorrorelTrackSeverity passed to TrackTrace must have an entry here, or the indexer
    /// throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<NorrorelTrackSeverity, SeverityLevel> _severityMapping = new Dictionary<NorrorelTrackSeverity, SeverityLevel>
    {
      {NorrorelTrackSeverity.Verbose, SeverityLevel.Verbose},
      {NorrorelTrackSeverity.Information, SeverityLevel.Information},
      {NorrorelTrackSeverity.Warning, SeverityLevel.Warning},
      {NorrorelTrackSeverity.Error, SeverityLevel.Error},
      {NorrorelTrackSeverity.Critical, SeverityLevel.Critical}
    };

    public static void TrackTrace(
        NorrorelTrackCategory category,
        string message,
        NorrorelTrackSeverity severity = NorrorelTrackSeverity.Information,
        NorrorelTrackProperties properties = null)
    {
      ThrowIfNotInitialized();

      // TraceTelemetry takes the Application Insights severity looked up from the mapping, and the
      // category is stored as a custom property alongside any caller properties.
      TraceTelemetry traceTelemetry = new TraceTelemetry(message, _severityMapping[severity]);
      traceTelemetry.Properties["Category"] = category.ToString();
      traceTelemetry.AddProperties(properties);
      _telemetryClient.TrackTrace(traceTelemetry);

      Debug.Log(category, message);
    }

    /// <summary>
    /// Wrong-password NorrorelExceptions are dropped silently, with no telemetry and no debug line.
    /// </summary>
    public static void TrackException(Exception exception, NorrorelTrackProperties properties = null, NorrorelTrackMetrics metrics = null)
    {
      ThrowIfNotInitialized();
      
      if (exception is NorrorelException norrorelException && norrorelException.Code == NorrorelEnums.NorrorelExceptionCode.WrongItemPassword)
        return;

      var telemetry = new ExceptionTelemetry(exception);
      // For a NorrorelException the code name and message token are added to the properties. When
      // the caller passed a properties object, that object is the one changed, so the caller sees
      // these keys afterwards.
      if (exception is NorrorelException norrorelExceptionOriginal)
      {
        if (properties == null)
          properties = new NorrorelTrackProperties();

        if (norrorelExceptionOriginal.Code != null)
          properties.TryAdd("NorrorelExceptionCode", norrorelExceptionOriginal.Code.Name);

        if (norrorelExceptionOriginal.MessageToken != null)
          properties.TryAdd("Message", norrorelExceptionOriginal.MessageToken.Token);
      }

      // Null properties or metrics are skipped by the extension methods.
      telemetry.AddProperties(properties);
      telemetry.AddMetrics(metrics);
      _telemetryClient.TrackException(telemetry);

      Debug.Log(NorrorelTrackCategory.Exception, exception.Message);
    }

    public static NorrorelTrackRequest StartRequest(string requestDescription)
    {
      ThrowIfNotInitialized();
      // Without a current Activity both ids are null, and the request's ids are left for
      // StartOperation to fill.
      return new NorrorelTrackRequest(_telemetryClient, Debug, Monitor, requestDescription, Activity.Current?.TraceId, Activity.Current?.SpanId);
    }

    public static NorrorelTrackDependency StartDependency(NorrorelTrackDependencyType type, string name)
    {
      ThrowIfNotInitialized();
      return new NorrorelTrackDependency(_telemetryClient, Debug, Monitor, type, name);
    }

    public static void Flush()
    {
      ThrowIfNotInitialized();
      // Sends any telemetry still buffered by the client.
      _telemetryClient.Flush();
    }
  }

}
