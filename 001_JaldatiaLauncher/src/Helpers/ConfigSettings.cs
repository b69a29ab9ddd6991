using System.IO;
using Microsoft.Extensions.Configuration;

namespace Jaldatia.Launcher.Helpers;

/// <summary>
/// The launcher's settings: appsettings.json beside the executable, then the optional override file in the root folder.
/// </summary>
public static class ConfigSettings
{
    private static readonly Lazy<IConfiguration> LazyConfiguration = new(() => new ConfigurationBuilder()
        .AddJsonFile(Path.Combine(AppContext.BaseDirectory, LauncherPaths.AppSettingsFileName), optional: false)
        .AddJsonFile(LauncherPaths.AppSettingsOverrideFilePath, optional: true)
        .Build());

    public static IConfiguration Configuration => LazyConfiguration.Value;

    public static string Get(string key)
    {
        var value = Configuration[key];
        return string.IsNullOrEmpty(value) ? throw new InvalidOperationException($"Missing setting {key}") : value;
    }

    public static string? GetOptional(string key) => Configuration[key];
}
