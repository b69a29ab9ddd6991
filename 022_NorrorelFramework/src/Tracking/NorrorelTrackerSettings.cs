/*
 * Builds the tracker's settings either from app settings or from a JSON file, and also supplies
 * two preset instances. Flags parse with Boolean.TryParse, so a missing or unparsable value keeps
 * the default false, and a connection string is only set when non-empty.
 */
using System;
using Norrorel.Framework.Core;
using Microsoft.Extensions.Configuration;

namespace Norrorel.Framework.Tracking
{

  public class NorrorelTrackerSettings
  {
    public string ConnectionString { get; private set; }
    public bool AllowDebugOutput { get; private set; }
    public bool AllowConsoleOutput { get; private set; }
    public bool AllowMonitorOutput { get; private set; }

    private NorrorelTrackerSettings()
    {
    }

    public static NorrorelTrackerSettings FromConfiguration()
    {
      NorrorelTrackerSettings settings = new NorrorelTrackerSettings();

      bool resultAsBool = false;

      // An empty or missing connection string leaves ConnectionString null, which
      // CreateTelemetryClient treats as no override.
      string value = ConfigurationAppSettings.Get("APPLICATIONINSIGHTS_CONNECTION_STRING");
      if (!String.IsNullOrEmpty(value))
        settings.ConnectionString = value;

      value = ConfigurationAppSettings.Get("DEBUG_LOGGING_ENABLED");
      // TryParse ignores case, so "TRUE" enables output, but "1" or "yes" fail and keep false.
      if (Boolean.TryParse(value, out resultAsBool))
        settings.AllowDebugOutput = resultAsBool;

      value = ConfigurationAppSettings.Get("CONSOLE_LOGGING_ENABLED");
      if (Boolean.TryParse(value, out resultAsBool))
        settings.AllowConsoleOutput = resultAsBool;

      value = ConfigurationAppSettings.Get("DEBUG_MONITOR_ENABLED");
      if (Boolean.TryParse(value, out resultAsBool))
        settings.AllowMonitorOutput = resultAsBool;

      return settings;
    }

    public static NorrorelTrackerSettings FromConfiguration(string configPath)
    {
      NorrorelTrackerSettings settings = new NorrorelTrackerSettings();

      bool resultAsBool = false;

      // AddJsonFile without the optional flag throws if the file at configPath does not exist.
      IConfigurationRoot root = new ConfigurationBuilder()
        .AddJsonFile(configPath)
        .Build();

      string value = root["APPLICATIONINSIGHTS_CONNECTION_STRING"];
      // Unlike the parameterless overload, this one requires a connection string and throws when
      // it is missing or empty.
      if (String.IsNullOrEmpty(value))
        throw new InvalidOperationException("The configuration should contain a value for 'APPLICATIONINSIGHTS_CONNECTION_STRING'.");

      settings.ConnectionString = value;

      value = root["DEBUG_LOGGING_ENABLED"];
      if (Boolean.TryParse(value, out resultAsBool))
        settings.AllowDebugOutput = resultAsBool;

      value = ConfigurationAppSettings.Get("CONSOLE_LOGGING_ENABLED");
      if (Boolean.TryParse(value, out resultAsBool))
        settings.AllowConsoleOutput = resultAsBool;

      value = root["DEBUG_MONITOR_ENABLED"];
      if (Boolean.TryParse(value, out resultAsBool))
        settings.AllowMonitorOutput = resultAsBool;

      return settings;
    }

    /// <summary>
    /// Each access returns the same shared instance, and the private setters keep callers from
    /// changing it. DebugLoggingOnly leaves console and monitor output false and ConnectionString
    /// null.
    /// </summary>
    public static NorrorelTrackerSettings TrackNothing { get; } = new NorrorelTrackerSettings()
    {
      AllowDebugOutput = false,
      AllowConsoleOutput = false,
      AllowMonitorOutput = false
    };

    public static NorrorelTrackerSettings DebugLoggingOnly { get; } = new NorrorelTrackerSettings()
    {
      AllowDebugOutput = true
    };
  }

}
