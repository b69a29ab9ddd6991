/*
 * Holds setting key names and reads their values through a static delegate. Initialize must set
 * that delegate before Get or GetOrThrowExceptionIfNotFound is called; until then both throw
 * InvalidOperationException. Because the delegate is static, one Initialize call serves the whole
 * process, and a later call replaces it.
 */
using System;

namespace Norrorel.Framework.Core;

public static class ConfigurationAppSettings
{
    public const string BestmixApiUrlKey = "bestmixapiurl";

    public const string FreshdeskApiKey = "freshdeskapikey";

    public const string ApplicationInsightsConnectionString = "APPLICATIONINSIGHTS_CONNECTION_STRING";

    public const string DebugMonitorEnabled = "DEBUG_MONITOR_ENABLED";

    public const string ConsoleLoggingEnabled = "CONSOLE_LOGGING_ENABLED";

    public const string DebugLoggingEnabled = "DEBUG_LOGGING_ENABLED";

    // Delegate for retrieving app settings by key
    private static Func<string, string> _getAppSettingDeletegate;

    public static void Initialize(Func<string, string> getAppSettingDeletegate)
    {
        // A null delegate is refused here, so the null checks in Get only catch a missing
        // Initialize call.
        _getAppSettingDeletegate = getAppSettingDeletegate ?? throw new ArgumentNullException(nameof(getAppSettingDeletegate));
    }

    public static string Get(string key)
    {
        if (_getAppSettingDeletegate == null)
        {
            throw new InvalidOperationException("Initialize ConfigurationAppSettings first");
        }

        return _getAppSettingDeletegate(key);
    }

    /// <summary>
    /// Blank values count as missing: a value of "  " throws ApplicationException here, while Get
    /// would return it.
    /// </summary>
    public static string GetOrThrowExceptionIfNotFound(string key)
    {
        if (_getAppSettingDeletegate == null)
        {
            throw new InvalidOperationException("Initialize ConfigurationAppSettings first");
        }

        var val = _getAppSettingDeletegate(key);

        if (string.IsNullOrWhiteSpace(val))
        {
            throw new ApplicationException($"No value found for AppSetting with key '{key}'");
        }

        return val;
    }
}
