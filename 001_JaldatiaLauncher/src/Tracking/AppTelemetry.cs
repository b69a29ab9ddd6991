/*
 * Keeps one static TelemetryClient that Initialize builds. Until Initialize runs, every other
 * method does nothing because each checks for null. Without a connection string the client is
 * still built but telemetry is disabled, so calls run and nothing is sent. SetUser and SetTenant
 * put the user and the tenant on the client's context, so telemetry tracked after them carries
 * those values.
 */
using Jaldatia.Launcher.Helpers;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;

namespace Jaldatia.Launcher.Tracking;

/// <summary>
/// The launcher's Application Insights telemetry; without the setting "ApplicationInsights.ConnectionString" nothing is sent.
/// </summary>
public static class AppTelemetry
{
    /// <summary>
    /// Null until Initialize.
    /// </summary>
    private static TelemetryClient? _client;

    public static void Initialize()
    {
        var configuration = TelemetryConfiguration.CreateDefault();
        var connectionString = ConfigSettings.GetOptional("ApplicationInsights.ConnectionString");
        if (string.IsNullOrWhiteSpace(connectionString))
            configuration.DisableTelemetry = true;
        else
            configuration.ConnectionString = connectionString;
        _client = new TelemetryClient(configuration);
        // Tags every item from this client with the role "Launcher".
        _client.Context.Cloud.RoleName = "Launcher";
    }

    public static void SetUser(string email)
    {
        if (_client != null) _client.Context.User.AuthenticatedUserId = email;
    }

    public static void SetTenant(Guid tenantId, string tenantCode)
    {
        if (_client == null) return;
        // Global properties go on every later item from this client; setting a new tenant
        // overwrites the previous one by key.
        _client.Context.GlobalProperties["TenantId"] = tenantId.ToString();
        _client.Context.GlobalProperties["TenantCode"] = tenantCode;
    }

    public static void TrackEvent(string eventName, IDictionary<string, string>? properties = null) => _client?.TrackEvent(eventName, properties);

    public static void TrackException(Exception exception) => _client?.TrackException(exception);

    public static void Flush() => _client?.Flush();
}
