/*
 * Checks for, downloads and applies a client update with Velopack while the startup view is shown,
 * logging each step to a bound text. Initialization reports updating through the callback, runs
 * the update, then refreshes the parent view model. An update is attempted only when an update
 * manager exists and the app is installed; holding F9, F5 and F7 together skips it. If updating
 * fails and the client version differs from the backend's, the error is shown and the application
 * shuts down.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using RestSharp;
using Velopack;

namespace Norrorel.Framework.Frontend.ViewModels.Startup;

public class UpdaterViewModel : ViewModelBase
{
    private readonly Action<bool> _isUpdating;
    private readonly UpdateManager _updateManager;
    private double _progress;

    public double Progress
    {
        get => _progress;
        private set
        {
            _progress = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Progress)));
        }
    }

    private string _updateLog;

    public string UpdateLog
    {
        get => _updateLog;
        private set
        {
            _updateLog = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(UpdateLog)));
        }
    }

    public UpdaterViewModel(VelopackConfiguration configuration, Action<bool> isUpdating)
    {
        _isUpdating = isUpdating;
        // The update manager is created only with a non-empty update path, outside UI test mode
        // and in the legacy environment; otherwise it stays null and Update returns at once.
        // Downgrades are allowed, so a lower target version is still applied.
        if (configuration != null && !configuration.UpdatePathOrUrl.IsNullOrEmpty() &&
            !NorrorelApplication.CurrentApplication.IsRunningInUiTestMode &&
            NorrorelApplication.CurrentApplication.IsLegacyEnvironment)
            _updateManager = new UpdateManager(configuration.UpdatePathOrUrl,
                new UpdateOptions { AllowVersionDowngrade = true });
    }

    public override async Task OnInitialized()
    {
        _isUpdating(true);
        // ReSharper disable once MethodSupportsCancellation
        await Update();
        _isUpdating(false);
        ((INorrorelViewModel)Parent).Refresh();
    }

    private async Task Update()
    {
        if (MagicKeyPress())
            return;

        if (_updateManager == null || !_updateManager.IsInstalled)
            return;

        using (WaitCursor.CreateWaitCursor())
        try
        {
            AddUpdateLog("Checking for updates...");
            UpdateInfo updateInfo = await _updateManager.CheckForUpdatesAsync();
            if (updateInfo == null)
            {
                AddUpdateLog("No update(s) available.");
                return;
            }

            if (!updateInfo.DeltasToTarget.Any())
            {
                AddUpdateLog($"Version: {updateInfo.TargetFullRelease.Version}");
                // Integer division turns bytes into kilobytes, e.g. 2,500,000 bytes shows as
                // 2441kb.
                AddUpdateLog("Total size: " + updateInfo.TargetFullRelease.Size / 1024 + "kb");
                AddUpdateLog("Downloading full version...");
            }
            else
            {
                AddUpdateLog($"Version: {updateInfo.TargetFullRelease.Version}");
                AddUpdateLog("Total size: " + updateInfo.DeltasToTarget.Sum(x => x.Size) / 1024 + "kb");
                AddUpdateLog($"Downloading {updateInfo.DeltasToTarget.Length} delta(s)...");
            }

            // Halves the reported download progress, so a callback value of 100 sets Progress to
            // 50.
            await _updateManager.DownloadUpdatesAsync(updateInfo, i => Progress = i / 2);

            AddUpdateLog("Restarting...");
            // Passes the current command-line arguments, minus the executable path, to the
            // restarted process.
            _updateManager.ApplyUpdatesAndRestart(updateInfo, Environment.GetCommandLineArgs().Skip(1).ToArray());
        }
        catch (Exception e)
        {
            NorrorelTracker.TrackException(e);

            // A failed update is tolerated when the installed client matches the backend version.
            // Otherwise the user sees the error, and the application shuts down unless the key
            // combination is still held.
            if (!ClientVersionIsInSyncWithBackend())
            {
                var dialogViewModel = new ExceptionDialogViewModel(e);
                await DialogProvider.ShowDialog(dialogViewModel, this);

                if (!MagicKeyPress())
                    Application.Current.Shutdown();
            }
        }
    }

    private void AddUpdateLog(string s)
    {
        UpdateLog += s + "\n";
    }

    private bool ClientVersionIsInSyncWithBackend()
    {
        string backendUrl = ClientContext.LoginServer.Url;

        var clientVersion = NorrorelApplication.CurrentApplication?.Version;

        // Fetches the backend version from its public version endpoint on a worker thread and
        // blocks until it returns. Backslashes and double quotes are then stripped from both ends
        // of the body before it is compared with the client version.
        Task<string> getBackendVersion = Task.Run(async () =>
        {
            using var client = new RestClient(backendUrl + "/public/version");
            var request = new RestRequest("");
            var response = await client.ExecuteAsync(request);

            return response.Content?.Trim(new[] { '\\', '"' });
        });

        getBackendVersion.Wait();
        string backendVersion = getBackendVersion.Result;

        bool result = clientVersion.Equals(backendVersion);
        if (result)
        {
            NorrorelTracker.TrackTrace(NorrorelTrackCategory.ClientStartup, "Unable to update client with Velopack, but version is compatible. Continue with installed client.");
        }
        
        return result;
    }

    private static bool MagicKeyPress() =>
        Keyboard.IsKeyDown(Key.F9) && Keyboard.IsKeyDown(Key.F5) && Keyboard.IsKeyDown(Key.F7);
}
