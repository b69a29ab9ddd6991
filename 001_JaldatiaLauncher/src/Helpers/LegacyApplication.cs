/*
 * Locates, installs and version-checks the older stand-alone application, for application code RM
 * only. The install folder and the setup download URL both come from one environment name mapped
 * from the tenant purpose, so they stay consistent with each other. DownloadAndRunSetupAsync
 * fetches the setup into the temp folder while reporting progress, then starts it with the launch
 * configuration in its environment and does not wait for it. Any other application code makes the
 * path and URL helpers throw NotSupportedException.
 */
using System.Diagnostics;
using Jaldatia.Launcher.Dtos;
using Jaldatia.Launcher.Launchers;

namespace Jaldatia.Launcher.Helpers;

public static class LegacyApplication
{
    private const string CurrentSubfolder = "current";

    /// <summary>
    /// Example: RM with tenant purpose ReleaseTesting gives JALDATIA_UAT\current\Jaldatia.exe under
    /// the local application data folder; the folder name is the upper-cased environment.
    /// </summary>
    public static string GetExecutablePath(string applicationCode, string tenantPurpose)
    {
        var folderName = GetFolderName(applicationCode, tenantPurpose);
        var executableName = GetExecutableName(applicationCode);
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), folderName, CurrentSubfolder, executableName);
    }

    public static bool ExecutableExists(string applicationCode, string tenantPurpose)
    {
        return File.Exists(GetExecutablePath(applicationCode, tenantPurpose));
    }

    public static string GetSetupDownloadUrl(string applicationCode, string tenantPurpose)
    {
        var environment = GetLegacyEnvironment(applicationCode, tenantPurpose);
        return "https://files.vendor.example/software/recipe-management/" + environment + "/setup.latest.exe";
    }

    /// <summary>
    /// Throws InvalidOperationException when the download reports failure. The temp file name is
    /// fixed and shared by all environments.
    /// </summary>
    public static async Task DownloadAndRunSetupAsync(string applicationCode, string tenantPurpose, ILaunchArguments launchArgs, ProgressDto progress)
    {
        var setupUrl = GetSetupDownloadUrl(applicationCode, tenantPurpose);
        var setupPath = Path.Combine(Path.GetTempPath(), "setup.latest.exe");

        Logger.Info("Downloading " + setupUrl + " to " + setupPath);

        var tracker = new ProgressTracker(progress.SetProgress);
        // This is the only step and it carries all the weight, so the overall progress equals the
        // download's own percentage.
        var downloadStep = tracker.Add(UiLabels.DownloadingInstaller, weight: 100);

        var httpClient = new HttpClientWithProgress(setupUrl, setupPath, downloadStep);
        var downloaded = await httpClient.StartDownload();
        if (!downloaded)
        {
            throw new InvalidOperationException("Installer not found at " + setupUrl + ".");
        }

        // UseShellExecute must be false for the EnvironmentVariables below to reach the started
        // process.
        var processStartInfo = new ProcessStartInfo
        {
            FileName = setupPath,
            UseShellExecute = false
        };

        // The launch configuration is passed to the setup as environment variables.
        foreach (var configurationItem in launchArgs.GetLaunchConfiguration())
        {
            // Each key gets the JaldatiaLauncher_ prefix. Add throws if the resulting name already
            // exists, including a variable inherited from the launcher's own environment.
            processStartInfo.EnvironmentVariables.Add("JaldatiaLauncher_" + configurationItem.Key, configurationItem.Value);
        }

        Logger.Info("Starting installer: " + setupPath);
        // The returned process is neither awaited nor kept, so the method completes as soon as the
        // setup has started.
        Process.Start(processStartInfo);
    }

    /// <summary>
    /// True only for RM builds older than 4.36: 3.x gives true, 4.35 gives true, and 4.36 or 5.0
    /// give false. Other application codes give false without reading the file.
    /// </summary>
    public static bool RequiresTenantCodeOnly(string applicationCode, string executablePath)
    {
        if (!string.Equals(applicationCode, "RM", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        try
        {
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(executablePath);
            if (fileVersionInfo.FileMajorPart > 4)
            {
                return false;
            }

            if (fileVersionInfo.FileMajorPart < 4)
            {
                return true;
            }

            return fileVersionInfo.FileMinorPart < 36;
        }
        catch (Exception exception)
        {
            Logger.Error($"Failed to read legacy application version from {executablePath}: {exception.Message}. Falling back to tenant code only.", null);
            // Any failure to read version info, such as a missing file, is treated as an old
            // build.
            return true;
        }
    }

    private static string GetFolderName(string applicationCode, string tenantPurpose)
    {
        return $"JALDATIA_{GetLegacyEnvironment(applicationCode, tenantPurpose).ToUpperInvariant()}";
    }

    private static string GetLegacyEnvironment(string applicationCode, string tenantPurpose)
    {
        if (applicationCode.ToUpperInvariant() == "RM")
        {
            // Unknown tenant purposes fall back to prd. The purpose match is case-sensitive, while
            // the application code comparison is not.
            return tenantPurpose switch
            {
                "Development" => "dev",
                "DevelopmentTesting" => "devtst",
                "ReleaseTesting" => "uat",
                "ProductionTesting" => "prdtst",
                "Production" => "prd",
                _ => "prd"
            };
        }

        throw new NotSupportedException($"Legacy path resolution is not supported for application '{applicationCode}'.");
    }

    private static string GetExecutableName(string applicationCode)
    {
        if (applicationCode.ToUpperInvariant() == "RM")
        {
            return "Jaldatia.exe";
        }

        throw new NotSupportedException($"Legacy executable resolution is not supported for application '{applicationCode}'.");
    }
}
