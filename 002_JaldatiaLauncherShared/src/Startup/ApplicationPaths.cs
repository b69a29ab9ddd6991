using System;
using System.IO;

namespace Jaldatia.Launcher.Shared;

/// <summary>
/// Where the client keeps its own files: one folder under the user's local application data.
/// </summary>
public static class ApplicationPaths
{
    public static string ApplicationDirectory { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BESTMIX");

    public static string StartupDumpFilePath => Path.Combine(ApplicationDirectory, "startup-dump.log");

    public static string AppSettingsOverrideFilePath => Path.Combine(ApplicationDirectory, "appsettings.override.json");

    public static string UserSettingsFilePath => Path.Combine(ApplicationDirectory, "usersettings.json");
}
