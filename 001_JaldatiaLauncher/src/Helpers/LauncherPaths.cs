/*
 * Resolves the root directory as the parent of the base directory, with no trailing separator, so
 * GetParent goes one level up; the override settings file lives there.
 */
namespace Jaldatia.Launcher.Helpers;

public static class LauncherPaths
{
    public const string AppSettingsFileName = "appsettings.json";
    public const string AppSettingsOverrideFileName = "appsettings.override.json";

    public static string RootDirectory =>
        Directory.GetParent(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))!.FullName;

    public static string AppSettingsOverrideFilePath => Path.Combine(RootDirectory, AppSettingsOverrideFileName);
}
