/*
 * Detects whether a desktop runtime of the required major version is present by running "dotnet
 * --list-runtimes" and matching its output, then reports the outcome as a telemetry event. If the
 * process cannot be started, the runtime counts as not installed, and the exception is tracked
 * rather than thrown, so callers never see an error. The public entry point only records the
 * result and installs nothing.
 */
using Norrorel.Framework.Tracking;
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Bestmix.Frontend.ViewModels.Startup;

public class DotNetRuntimeCheck
{
    private const int RequiredDotNetMajorVersion = 10;

    public static void EnsureDotNetWindowsRuntimeIsInstalled()
    {
        bool isDotNetWindowsRuntimeInstalled = IsWindowsDesktopRuntimeInstalled();
        Microsoft.ApplicationInsights.DataContracts.EventTelemetry telemetry = new Microsoft.ApplicationInsights.DataContracts.EventTelemetry("DotNetRuntimeCheck")
        {
            Timestamp = DateTimeOffset.UtcNow,
            Properties = { { $"IsWindowsDesktop{RequiredDotNetMajorVersion}Installed", isDotNetWindowsRuntimeInstalled.ToString() } },
        };

        NorrorelTracker.TelemetryClient.TrackEvent(telemetry);
    }

    public static bool IsWindowsDesktopRuntimeInstalled()
    {
        string? runtimes = ListRuntimes();

        if (runtimes == null)
        {
            return false;
        }

        // Example: the line "Microsoft.WindowsDesktop.App 10.0.1 [...]" matches, while
        // "Microsoft.WindowsDesktop.App 8.0.5" and "Microsoft.NETCore.App 10.0.1" do not.
        string searchString = $@"Microsoft\.WindowsDesktop\.App\s?{RequiredDotNetMajorVersion}\.";

        return Regex.IsMatch(runtimes, searchString);
    }

    private static string? ListRuntimes()
    {
        ProcessStartInfo startInfo = new()
        {
            CreateNoWindow = true,
            UseShellExecute = false,
            FileName = "dotnet",
            Arguments = " --list-runtimes",
            WindowStyle = ProcessWindowStyle.Hidden,
            RedirectStandardOutput = true,
        };

        try
        {
            using Process? process = Process.Start(startInfo);

            if (process != null)
            {
                // Output is read to the end before waiting, because waiting first can block once
                // the child fills the redirected output buffer.
                string result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return result;
            }
        }
        catch (Exception ex)
        {
            NorrorelTracker.TrackException(ex);
        }

        // Reached when the process could not be started or Process.Start returned null.
        return null;
    }
}
