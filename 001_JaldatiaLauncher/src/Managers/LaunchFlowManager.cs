using Jaldatia.Launcher.Bum;
using Jaldatia.Launcher.Helpers;
using Jaldatia.Launcher.Launchers;
using Jaldatia.Launcher.Shared.Authentication;
using Jaldatia.Launcher.Tracking;
using Jaldatia.Launcher.Views;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Jaldatia.Launcher.Managers
{
    /// <summary>
    /// Runs sign-in, the EULA check, tenant selection, version install and launch in that order.
    /// Each normal exit ends by shutting down the WPF application.
    /// </summary>
    public class LaunchFlowManager
    {
        private bool _eulaDeclined;

        public async Task StartAuthenticateB2C()
        {
            // Setup
            var b2cConfig = B2CConfiguration.FromConfiguration(ConfigSettings.Configuration);

            // Acquire Token (B2C) - MUST be on main thread because the AcquireThreadToken opens a interactive browser window
            var authService = await B2CAuthenticationService.CreateInteractiveAsync(
                ConfigSettings.Configuration, null, null);

            var token = await authService.GetAuthenticationTokenAsync();

            var email = authService.Username;
            AppTelemetry.SetUser(email);
            AppTelemetry.TrackEvent("UserAuthenticated");

            Logger.Info($"User authenticated: {email}");

            // Lookup Application by ApplicationCode
            var applicationCode = ConfigSettings.Get("Launcher.ApplicationCode");
            var applicationClientId = ConfigSettings.Get($"{applicationCode}.AppClientId");

            // Acquire Tenants from BUM
            using var bumClient = new BumClient(applicationClientId, token.IdToken);

            await CheckEula(bumClient, email);
            // Shutdown inside CheckEula does not stop this method, so this return is what keeps a
            // declined EULA from reaching tenant lookup and launch.
            if (_eulaDeclined)
            {
                return;
            }

            var information = await bumClient.GetUserInformation(email);

            // fill in fixed BuildVersion if empty
            foreach (var tenant in information.Tenants.Where(x => string.IsNullOrWhiteSpace(x.BuildVersion)))
            {
                // This runs before the build version is used, so a tenant without a BuildVersion
                // still yields a non-empty version folder name.
                tenant.BuildVersion = "4.34.520-dev";
                Logger.Info($"Filled in fixed BuildVersion for Tenant that doesn't have a BuildVersion: {tenant.GetPropertiesAsFormattedStringForLogging()} ");
            }

            // Legacy tenants drop out here, so their build versions are also missing from the
            // cleanup keep-list below.
            var filteredTenants = FilterOutLegacyTenants(information.Tenants);

            // Select one Tenant if exact one available, otherwise show a Selection to the user to select a Tenant
            var tenantSelected = filteredTenants.Count == 1 ? filteredTenants[0] : StartTenantSelection(email, information);
            // With zero or several remaining tenants the dialog is shown. A null result means it
            // was closed without a selection.
            if (tenantSelected == null)
            {
                Application.Current.Shutdown();
                return;
            }

            AppTelemetry.SetTenant(tenantSelected.TenantId, tenantSelected.TenantCode);
            AppTelemetry.TrackEvent("TenantSelected", tenantSelected.GetPropertiesAsDictionary());
            Logger.Info($"Tenant selected:\n {tenantSelected.GetPropertiesAsFormattedStringForLogging()}");

            // Gather data for version management
            var applicationName = ConfigSettings.Get($"{applicationCode}.DisplayName");
            var executable = ConfigSettings.Get($"{applicationCode}.Executable");
            var environment = ConfigSettings.Get("Launcher.EnvironmentScope");
            var overrideExecutablePath = ConfigSettings.GetOptional($"{applicationCode}.OverrideExecutablePath");

            Logger.Info($"Application to launch: {applicationName}\n\tApplicationCode: {applicationCode}\n\tExecutable: {executable}\n\tEnvironmentScope: {environment}");

            // Cache token for child processes (satellite apps like AVA can reuse it without separate login)
            var cachedTokenData = authService.GetSerializedTokenCache();
            var accountId = authService.AccountId;

            LaunchArguments? launchArgs;

            // An override path skips download, extraction and version cleanup, and the configured
            // file is launched as is.
            if (!string.IsNullOrEmpty(overrideExecutablePath))
            {
                // OverrideExecutablePath in config file is set, so use a explicit local file, no VersionManager
                var executableWithFullPath = overrideExecutablePath;
                launchArgs = new LaunchArguments(executableWithFullPath, tenantSelected, environment, b2cConfig, cachedTokenData, accountId);
                Logger.Info("Using local executable path: " + executableWithFullPath);
            }
            else
            {
                // No OverrideExecutablePath, so define build, download and extract if new build
                var downloadUrl = ConfigSettings.Get($"{applicationCode}.DownloadUrl");
                // Throws ArgumentException when the build version would resolve to a folder
                // outside the application folder.
                var version = new VersionManager(tenantSelected.BuildVersion, applicationCode, downloadUrl);
                var usedBuildVersions = filteredTenants.Select(x => x.BuildVersion);
                // Cleanup runs before any download and rethrows the first failed delete, which
                // aborts this launch.
                version.CleanupPreviousVersions(usedBuildVersions);
                var executableWithFullPath = Path.Combine(version.VersionPath, executable);
                launchArgs = new LaunchArguments(executableWithFullPath, tenantSelected, environment, b2cConfig, cachedTokenData, accountId);

                // Holding left Shift and left Ctrl copies the environment-variable JSON to the
                // clipboard and requests shutdown.
                if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    System.Windows.Clipboard.SetText(launchArgs.ToEnvironmentVariablesJson());
                    Logger.Info("Args copied to clipboard : " + launchArgs.ToEnvironmentVariablesJson());
                    Application.Current.Shutdown();
                }

                // A version folder that exists but is empty also counts as missing and is
                // downloaded again.
                if (!version.DoesVersionExist())
                {
                    Logger.Info("Download needed, Version/Folder does not exist yet : " + version.VersionPath);
                    var downloadProgressView = new DownloadProgressView(version);
                    downloadProgressView.Show();
                    await downloadProgressView.DownloadAndExtract();
                }
            }

            // Launch Executable with arguments based on DTO
            var launcher = new ApplicationLauncher(launchArgs, applicationName);
            launcher.Launch();

            await Task.Delay(5000); // wait a little bit so the new process has a chance to put itself back on top and has focus

            Logger.Info("Launcher stopped");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Filters out tenants that don't have an EnvironmentCode (legacy tenants).
        /// These tenants represent old/orphaned database tenants and should not be accessible.
        /// </summary>
        private static List<Tenant> FilterOutLegacyTenants(List<Tenant> tenants)
        {
            var legacyTenants = tenants.Where(t => string.IsNullOrEmpty(t.EnvironmentCode)).ToList();

            if (legacyTenants.Count > 0)
            {
                Logger.Info($"Found {legacyTenants.Count} tenants without EnvironmentCode. " +
                           $"These tenants are configured for a legacy environment and will be skipped. " +
                           $"TenantCodes: {string.Join(", ", legacyTenants.Select(t => t.TenantCode))}");
            }

            // Except also collapses duplicate tenants, using Tenant's equality.
            return tenants.Except(legacyTenants).ToList();
        }

        /// <summary>
        /// Presents the Tenant Selection page to the user. This is where the user picks a tenant where they will login at. 
        /// </summary>
        /// <param name="email"></param>
        /// <param name="information"></param>
        private Tenant? StartTenantSelection(string email, UserInformation information)
        {
            // The raw list is filtered again here, so the dialog never lists legacy tenants.
            var tenantSelection = new TenantSelectionView(email, FilterOutLegacyTenants(information.Tenants));
            tenantSelection.ShowDialog();
            return tenantSelection.SelectedTenant;
        }

        private async Task CheckEula(BumClient bumClient, string email)
        {
            var eulaCheck = await bumClient.GetEulaCheck(email);
            if (eulaCheck.TermsOfUseSigned)
            {
                return;
            }

            Logger.Info("Showing Eula");
            var eulaView = new EulaView(eulaCheck.TermsOfUseUrl);
            var result = eulaView.ShowDialog();
            // ShowDialog returns null or false when the window is closed. Continuing needs both a
            // true result and IsConfirmed.
            if (result != true || !eulaView.IsConfirmed)
            {
                Logger.Info("Eula not signed so shutting down launcher");
                _eulaDeclined = true;
                Application.Current.Shutdown();
                return;
            }
            Logger.Info("Eula signed");
        }
    }
}
