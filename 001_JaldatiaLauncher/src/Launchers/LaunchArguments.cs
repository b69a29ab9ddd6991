using System.Text.Json;
using Jaldatia.Launcher.Bum;
using Jaldatia.Launcher.Shared;
using Jaldatia.Launcher.Shared.Authentication;

namespace Jaldatia.Launcher.Launchers;

/// <summary>
/// What the started client is given: the selected tenant and its environment, the B2C settings and the token cache of
/// the launcher's sign-in, as the keys of LauncherConstants.
/// </summary>
public class LaunchArguments : ILaunchArguments
{
    private readonly Tenant _tenant;
    private readonly string _environmentScope;
    private readonly B2CConfiguration _b2cConfiguration;
    private readonly byte[] _cachedTokenData;
    private readonly string _accountId;

    public LaunchArguments(string executableWithFullPath, Tenant tenant, string environmentScope, B2CConfiguration b2cConfiguration, byte[] cachedTokenData, string accountId)
    {
        JaldatiaExecutableWithFullPath = executableWithFullPath;
        _tenant = tenant;
        _environmentScope = environmentScope;
        _b2cConfiguration = b2cConfiguration;
        _cachedTokenData = cachedTokenData;
        _accountId = accountId;
    }

    public string JaldatiaExecutableWithFullPath { get; }

    /// <summary>
    /// Everything but the token cache, for telemetry and the log.
    /// </summary>
    public Dictionary<string, string> GetPropertiesAsDictionary()
    {
        var result = new Dictionary<string, string>
        {
            [nameof(JaldatiaExecutableWithFullPath)] = JaldatiaExecutableWithFullPath,
            [LauncherConstants.JaldatiaTenantCode] = _tenant.TenantCode,
            [LauncherConstants.JaldatiaTenantGuid] = _tenant.TenantId.ToString(),
            [LauncherConstants.JaldatiaBuildVersion] = _tenant.BuildVersion,
            [LauncherConstants.JaldatiaEnvironmentUrl] = _tenant.EnvironmentUrl,
            [LauncherConstants.JaldatiaEnvironmentCode] = _tenant.EnvironmentCode,
            [LauncherConstants.JaldatiaEnvironmentLocation] = _tenant.EnvironmentLocation,
            [LauncherConstants.JaldatiaEnvironmentPurpose] = _tenant.TenantPurpose,
            [LauncherConstants.JaldatiaEnvironmentScope] = _environmentScope,
            [LauncherConstants.JaldatiaEnvironmentVariant] = _tenant.EnvironmentVariant,
        };
        foreach (var setting in _b2cConfiguration.ToLaunchConfiguration())
            result[setting.Key] = setting.Value;
        return result;
    }

    public string GetPropertiesAsFormattedStringForLogging() =>
        string.Join("\n ", GetPropertiesAsDictionary().Select(x => $"{x.Key}: {x.Value}"));

    public Dictionary<string, string> GetLaunchConfiguration()
    {
        var result = GetPropertiesAsDictionary();
        result.Remove(nameof(JaldatiaExecutableWithFullPath));
        result[LauncherConstants.TokenCache] = Convert.ToBase64String(_cachedTokenData);
        result[LauncherConstants.AccountId] = _accountId;
        return result;
    }

    /// <summary>
    /// The environment variables the client is started with, to start it by hand from a debugger.
    /// </summary>
    public string ToEnvironmentVariablesJson() => JsonSerializer.Serialize(
        GetLaunchConfiguration().ToDictionary(x => LauncherConstants.EnvironmentVariablePrefix + x.Key, x => x.Value),
        new JsonSerializerOptions { WriteIndented = true });
}
