using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.ApiClient.Proxies;

/// <summary>
/// Thin value type holding the API URL and environment code for a request.
/// </summary>
public sealed class EnvironmentTarget
{
    public string ApiUrl { get; }
    public string EnvironmentCode { get; }
    public bool IsLegacy { get; }

    public EnvironmentTarget(string apiUrl, string environmentCode, bool isLegacy)
    {
        ApiUrl = apiUrl;
        EnvironmentCode = environmentCode;
        IsLegacy = isLegacy;
    }
}

/// <summary>
/// Factory methods that create an <see cref="EnvironmentTarget"/> for the current application.
/// </summary>
public static class EnvironmentTargets
{
    /// <summary>
    /// Target used for login requests. Always points at the login server URL.
    /// </summary>
    public static EnvironmentTarget ForLogin(INorrorelClientContext clientContext)
    {
        // Legacy apps send the configured legacy environment name, others the environment code;
        // the matching configuration must be non-null.
        var app = NorrorelApplication.CurrentApplication;
        var apiUrl = clientContext.LoginServerUrl;

        return app.IsLegacyEnvironment
            ? new EnvironmentTarget(apiUrl, app.BestmixEnvironmentConfiguration!.LegacyEnvironmentName, isLegacy: true)
            : new EnvironmentTarget(apiUrl, app.BestmixEnvironment!.Code, isLegacy: false);
    }

    /// <summary>
    /// Target used for normal post-login requests, resolved from the session's ApiUrls table.
    /// </summary>
    public static EnvironmentTarget ForCurrentApplication(NorrorelDomain domain, INorrorelClientContext clientContext)
    {
        var app = NorrorelApplication.CurrentApplication;
        // Null when there is no session, no ApiUrls table or no entry for the domain, and is
        // passed on unchecked.
        var apiUrl = clientContext.Session?.ApiUrls?.GetValueForKey(domain.Name);

        return app.IsLegacyEnvironment
            ? new EnvironmentTarget(apiUrl, app.BestmixEnvironmentConfiguration!.LegacyEnvironmentName, isLegacy: true)
            : new EnvironmentTarget(apiUrl, app.BestmixEnvironment!.Code, isLegacy: false);
    }
}
