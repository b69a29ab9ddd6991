using System.Linq;
using System.Windows.Input;
using Jaldatia.Launcher.Helpers;
using Jaldatia.Launcher.Views;
using Velopack;

namespace Jaldatia.Launcher.Managers
{
    public class VelopackUpdater
    {
        private readonly UpdateManager? _updateManager;

        public VelopackUpdater(VelopackConfiguration? configuration)
        {
            // Without a configuration, or with a blank update source, the manager stays null and
            // RunUpdateAsync does nothing.
            if (configuration != null && !string.IsNullOrWhiteSpace(configuration.UpdatePathOrUrl))
            {
                // Downgrades are allowed, so a feed that offers an older release is still applied.
                _updateManager = new UpdateManager(
                    configuration.UpdatePathOrUrl,
                    new UpdateOptions
                    {
                        AllowVersionDowngrade = true
                    });
            }
        }

        public async Task RunUpdateAsync()
        {
            // Skip update check when Ctrl + Shift + Alt keys are pressed
            if (MagicKeyPress())
            {
                return;
            }

            // Only check for updates when running from an installed version
            if (_updateManager == null || !_updateManager.IsInstalled)
            {
                return;
            }

            var updateInfo = await _updateManager.CheckForUpdatesAsync();
            // Null means there is no update to apply.
            if (updateInfo == null)
            {
                return;
            }

            // Create a progress window for the update download
            DownloadProgressView? progressWindow = null;
            try
            {
                progressWindow = new DownloadProgressView();
                progressWindow.Progress.DisplayText = "Updating launcher...";
                progressWindow.Progress.ProgressPercentage = 0;
                progressWindow.Show();

                // Download the update with progress updates
                await _updateManager.DownloadUpdatesAsync(
                    updateInfo,
                    (percent) =>
                    {
                        // Dispatcher.Invoke moves each progress report onto the window's UI thread
                        // before its properties are set.
                        progressWindow.Dispatcher.Invoke(() =>
                        {
                            progressWindow.Progress.ProgressPercentage = percent;
                            progressWindow.Progress.DisplayText = $"Updating launcher... {percent}%";
                        });
                    });
            }
            finally
            {
                // The window closes even if the download throws. The exception still propagates,
                // so the update is not applied.
                progressWindow?.Close();
            }

            // Apply the update and restart - this will run the new Setup.exe which shows its own UI
            // Pass through command line arguments to the new process
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            // Skip(1) drops the executable path, which is the first entry of GetCommandLineArgs,
            // so only the user arguments are forwarded.
            _updateManager.ApplyUpdatesAndRestart(updateInfo, args);
        }

        private static bool MagicKeyPress()
        {
            // Only the left-hand Alt, Shift and Ctrl keys count.
            const Key magicKey = Key.LeftAlt;
            const Key modifier1 = Key.LeftShift;  // Shift
            const Key modifier2 = Key.LeftCtrl;   // Ctrl

            var result = Keyboard.IsKeyDown(magicKey) && Keyboard.IsKeyDown(modifier1) && Keyboard.IsKeyDown(modifier2);
            return result;
        }
    }
}
