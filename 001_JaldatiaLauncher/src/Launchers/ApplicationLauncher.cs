/*
 * Starts the configured executable as a separate process after recording a telemetry event and a
 * log entry. Each launch configuration entry is handed to the child as an environment variable
 * prefixed with JaldatiaLauncher_.
 */
using System.Diagnostics;
using System.IO;
using Jaldatia.Launcher.Helpers;

namespace Jaldatia.Launcher.Launchers
{
    public class ApplicationLauncher : ILauncher
    {
        private readonly ILaunchArguments _launchArgs;
        private readonly string _applicationName;

        public ApplicationLauncher(ILaunchArguments launchArgs, string applicationName)
        {

            if (launchArgs == null)
            {
                throw new ArgumentNullException(nameof(launchArgs));
            }
            _launchArgs = launchArgs;
            _applicationName = applicationName ?? throw new ArgumentNullException(nameof(applicationName));
        }

        /// <summary>
        /// Launches the Executable with the launch arguments specified
        /// </summary>
        public void Launch()
        {
            Tracking.AppTelemetry.TrackEvent(_applicationName + " launched from within the Launcher", _launchArgs.GetPropertiesAsDictionary());
            Helpers.Logger.Info(_applicationName + " started:\n " + _launchArgs.GetPropertiesAsFormattedStringForLogging());

            var fullPath = _launchArgs.JaldatiaExecutableWithFullPath;

            // UseShellExecute must be false for the EnvironmentVariables below to reach the child
            // process; the working directory is the executable's own folder.
            var startInfo = new ProcessStartInfo
            {
                FileName = fullPath,
                WorkingDirectory = Path.GetDirectoryName(fullPath),
                UseShellExecute = false
            };

            foreach (var keyVal in _launchArgs.GetLaunchConfiguration())
            {
                // Add throws if the prefixed name already exists, for example when the launcher's
                // own environment already defines it.
                startInfo.EnvironmentVariables.Add($"JaldatiaLauncher_{keyVal.Key}", keyVal.Value);
            }

            // The returned process is not awaited, so Launch returns right after starting it.
            Process.Start(startInfo);
        }
    }
}
