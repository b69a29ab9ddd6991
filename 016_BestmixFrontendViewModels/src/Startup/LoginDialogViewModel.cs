/*
 * Runs the startup login dialog. After construction, OnInitialized takes one of two paths. The
 * legacy path waits for the updater, authenticates, loads tenants, checks the EULA, and then
 * either logs on automatically or builds a tenant form. The launcher path authenticates and logs
 * on at once with the tenant read from configuration. Both paths end in Confirm, which closes
 * tabs, logs off any prior session, logs on, connects notifications and initializes the user
 * context. LoginSettings is shared and mutated by the form, tenant selection and Confirm; failures
 * go through HandleLoginException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Authentication;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Startup;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using AutoMapper.Execution;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Startup.Authentication;
using Jaldatia.Launcher.Shared;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Startup;

/// <summary>
/// Dialog whose confirm and cancel availability is recomputed from IsUpdating, busy state, form
/// validity and the tenant list.
/// </summary>
public class LoginDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Scheduled for a refresh 29 minutes after a successful authenticate in the legacy path, and
    /// after the launcher path's logon attempt.
    /// </summary>
    private readonly AuthenticationRefreshTimer _authenticationRefreshTimer;
    private readonly StartupDump _startupDump;
    /// <summary>
    /// Busy indicator from the latest Confirm. It outlives a successful logon and is disposed in
    /// TryCloseAsync or on a failure path.
    /// </summary>
    private BusyIndicator? _indicator;
    private bool _isUpdating;
    /// <summary>
    /// Set by Confirm; when it is false, Cleanup invokes the Exit callback.
    /// </summary>
    private bool _loginSucceeded;
    /// <summary>
    /// Set when LegacyAuthenticate fails, so CreateLoginFormContext does not overwrite the error
    /// footer with the no-tenant message.
    /// </summary>
    private bool _hasAuthenticationException;
    private GetTenantsResult? _tenantsResult;
    private bool _isAuthenticated;
    private LoginSettings? _loginSettings;
    private NorrorelFormContext<LoginSettings>? _loginFormContext;
    private List<LoginSettings>? _tenants;
    private Func<Task> _exit;
    private UpdaterViewModel _updater;

    /// <summary>
    /// Written by LegacyAuthenticate and read by CheckEula. It stays null if GetTenants threw a
    /// swallowed error, and CheckEula then returns true.
    /// </summary>
    private GetTenantsResult? _getTenantsResult
    {
        get => _tenantsResult;
        set
        {
            if (Equals(_tenantsResult, value)) return;
            _tenantsResult = value;
            OnPropertyChanged(() => _getTenantsResult);
        }
    }

    public bool IsAuthenticated
    {
        get => _isAuthenticated;
        set
        {
            if (_isAuthenticated == value) return;
            _isAuthenticated = value;
            OnPropertyChanged(() => IsAuthenticated);
        }
    }

    public LoginSettings? LoginSettings
    {
        get => _loginSettings;
        set
        {
            if (Equals(_loginSettings, value)) return;
            _loginSettings = value;
            OnPropertyChanged(() => LoginSettings);
        }
    }

    public NorrorelFormContext<LoginSettings>? LoginFormContext
    {
        get => _loginFormContext;
        private set
        {
            // HasValidationErrors, CanConfirm and ValidationErrors all derive from the form, so
            // all three are re-raised when it is replaced.
            if (Equals(_loginFormContext, value)) return;
            _loginFormContext = value;
            OnPropertyChanged(() => HasValidationErrors);
            OnPropertyChanged(() => CanConfirm);
            OnPropertyChanged(() => ValidationErrors);
            OnPropertyChanged(() => LoginFormContext);
        }
    }

    public List<LoginSettings>? Tenants
    {
        get => _tenants;
        set
        {
            // A null or empty list disables confirm outside internal scope, hence the CanConfirm
            // notification.
            if (Equals(_tenants, value)) return;
            _tenants = value;
            OnPropertyChanged(() => CanConfirm);
            OnPropertyChanged(() => Tenants);
        }
    }

    public bool IsUpdating
    {
        get => _isUpdating;
        set
        {
            // Starts true from the constructor. It is cleared by the updater callback, after a
            // failed automatic logon, or after launcher errors.
            if (_isUpdating == value)
                return;
            _isUpdating = value;

            OnPropertyChanged(() => IsNotUpdating);
            OnPropertyChanged(() => CanConfirm);
            OnPropertyChanged(() => CanCancel);

            OnPropertyChanged(() => IsUpdating);

            // Does nothing while no form has been built yet.
            LoginFormContext?.SetFocus(x => x!.TenantDescription);
        }
    }

    public bool IsNotUpdating => !IsUpdating;

    /// <summary>
    /// Example: with a valid form, a fresh token and no busy or updating state but an empty Tenants
    /// list, confirm is enabled only in internal scope.
    /// </summary>
    public override bool CanConfirm => !IsUpdating && !BusyStatus.IsBusy && !HasValidationErrors &&
                                       (!Tenants.IsNullOrEmpty() ||
                                        NorrorelApplication.CurrentApplication.IsInternalScope);

    public override bool CanCancel => !IsUpdating && !BusyStatus.IsBusy;

    public override NorrorelImage Image => NorrorelImage.BestmixLogo;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_LauncherWelcome;

    public Func<Task> Exit
    {
        get { return _exit; }
        set
        {
            if (Equals(_exit, value)) return;
            _exit = value;
            OnPropertyChanged(() => Exit);
        }
    }

    public override void NotifyValidation()
    {
        NotifyOfPropertyChange(() => CanConfirm);
    }

    /// <summary>
    /// True while no form exists (null != true), when there is no authentication client, or when
    /// its token has expired.
    /// </summary>
    public override bool HasValidationErrors =>
        LoginFormContext?.IsValid != true || ClientContext.AuthenticationClient == null || ClientContext.AuthenticationClient.IsTokenExpired();

    public override NorrorelFieldErrors? ValidationErrors =>
        LoginFormContext?.FieldErrors;


    /// <summary>
    /// Outside production, version V in environment E gives "V (E)"; in production it is just V.
    /// </summary>
    public string _footerTextVersion { get; }

    public UpdaterViewModel Updater
    {
        get => _updater;
        set
        {
            if (Equals(_updater, value)) return;
            _updater = value;
            OnPropertyChanged(() => Updater);
        }
    }

    public LoginDialogViewModel(LoginSettings? loginSettings, ITabManager? tabManager, Func<Task> exitAction,
        AuthenticationRefreshTimer authenticationRefreshTimer, StartupDump startupDump)
    {
        TabManager = tabManager;

        // Set before anything else so confirm and cancel stay disabled until initialization
        // finishes.
        IsUpdating = true;
        LoginSettings = loginSettings;

        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.NoSetting, 950, 450);
        ConfirmOverrideToken = AutomationIdHelper.StartApplicationTokenName.AsToken();
        CancelOverrideToken = AutomationIdHelper.CancelTokenName.AsToken();

        Height = 400;
        Width = 800;
        IsResizable = true;

        Exit = exitAction;

        _authenticationRefreshTimer = authenticationRefreshTimer;
        _startupDump = startupDump;
        _footerTextVersion = NorrorelApplication.CurrentApplication.Version +
                            (NorrorelApplication.CurrentApplication.IsPrdEnvironment ? string.Empty : " (" + NorrorelApplication.CurrentApplication.EnvironmentCode + ")");
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        FooterText = _footerTextVersion;
        // Legacy mode waits for the updater and retrieves tenants itself; otherwise the tenant
        // comes from the launcher's settings.
        if (NorrorelApplication.CurrentApplication.IsLegacyEnvironment)
        {
            LegacyInitialize();
        }
        else
        {
            // is running from bestmix launcher
            string? tenantGuid = ConfigurationAppSettings.Get("JaldatiaTenantGuid");
            string? tenant = ConfigurationAppSettings.Get("JaldatiaTenantCode");
            LauncherInitialize(tenantGuid, tenant);
        }
    }

    private void LegacyInitialize()
    {
        // Signalled once LegacyAuthenticate has run. Its continuation then performs the EULA check
        // and tenant selection.
        TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();

        ILoginServerLegacy loginServer = (ILoginServerLegacy)ClientContext.LoginServer;

        Updater = new UpdaterViewModel(loginServer.VelopackConfiguration, b =>
        {
            // The updater reports its state through this callback; authentication starts only when
            // updating is finished.
            IsUpdating = b;
            if (IsNotUpdating)
            {
                // LegacyAuthenticate catches its own exceptions, so the continuation still runs
                // after a failed authentication.
                UiThreadInvoker.Invoke(LegacyAuthenticate).ContinueWith(t => { tcs.SetResult(true); });
            }
        });

        FooterText = _footerTextVersion;

        // LoginAs is cleared before any logon; Confirm reads it for the failed-logon footer.
        LoginSettings!.LoginAs = null;
        // This continuation does not run on the UI thread, so form and IsUpdating changes below go
        // through UiThreadInvoker.
        tcs.Task.ContinueWith(async t =>
        {
            // Declining the EULA closes the dialog with a false result and skips tenant selection.
            if (!await CheckEula(_getTenantsResult!))
            {
                await CloseDialog.Invoke(false);
                return;
            }

            LoginSettings? selectedTenant = null;
            string? tenantGuidPassedByLauncher = ConfigurationAppSettings.Get("JaldatiaTenantGuid");
            if (!string.IsNullOrEmpty(tenantGuidPassedByLauncher))
            {
                // A tenant GUID passed by the launcher selects a tenant only when it matches
                // exactly one entry in Tenants. If Tenants is null, no tenant is selected.
                List<LoginSettings>? matches = Tenants?.Where(x => x.TenantGuid == tenantGuidPassedByLauncher).ToList();
                selectedTenant = matches?.Count == 1 ? matches[0] : null;
            }
            else if (Tenants?.Count == 1)
            {
                selectedTenant = Tenants[0];
            }

            if (selectedTenant != null)
            {
                LoginSettings!.TenantDescription = selectedTenant.TenantDescription;
                LoginSettings.TenantGuid = selectedTenant.TenantGuid;
                LoginSettings.ServerUrl = selectedTenant.ServerUrl;
                // The dialog closes only when the logon succeeds. On failure it stays open, and
                // the form is built so the user can retry.
                if (await Confirm())
                {
                    await CloseDialog.Invoke(true);
                }
                else
                {
                    UiThreadInvoker.Invoke(() =>
                    {
                        IsUpdating = false;
                        LoginFormContext = CreateLoginFormContext();
                        LoginFormContext.SetFocus(x => x!.TenantDescription);
                    });
                }
            }
            else
            {
                UiThreadInvoker.Invoke(() =>
                {
                    IsUpdating = false;
                    LoginFormContext = CreateLoginFormContext();
                    LoginFormContext.SetFocus(x => x!.TenantDescription);
                });
            }
        });
    }

    /// <summary>
    /// Being async void, it must catch everything itself. Any failure in authenticate or Confirm is
    /// logged, and updating is cleared so the dialog becomes usable.
    /// </summary>
    private async void LauncherInitialize(string? tenantGuid, string? tenant)
    {
        try
        {
            await ClientContext.AuthenticationClient.Authenticate(LoginSettings.UserName);
            // Both values come from the JaldatiaTenantGuid and JaldatiaTenantCode settings and may
            // be null.
            LoginSettings.TenantGuid = tenantGuid;
            LoginSettings.TenantDescription = tenant;
            if (await Confirm())
            {
                await CloseDialog.Invoke(true);
            }
            else
            {
                IsUpdating = false;
            }

            // Reached whether Confirm succeeded or not.
            _authenticationRefreshTimer.ScheduleAutomatedRefresh(TimeSpan.FromMinutes(29));
        }
        catch (Exception exc)
        {
            _startupDump.LogException(exc, "LoginDialogViewModel.LoginFromLauncher");
            IsUpdating = false;
        }
    }

    /// <summary>
    /// Builds the form for one of three cases: a tenant lookup when tenants exist, free entry of
    /// tenant, plan and server in internal scope, or only a footer message.
    /// </summary>
    private NorrorelFormContext<LoginSettings> CreateLoginFormContext()
    {
        NorrorelFormContext<LoginSettings> norrorelFormContext = new NorrorelFormContext<LoginSettings>(this)
        {
            Entity = LoginSettings!,
            LabelWidth = 150
        };

        if (!Tenants.IsNullOrEmpty())
        {
            NorrorelTranslateToken loginAs = NorrorelTranslateToken.GetOrCreateToken(AutomationIdHelper.TenantTokenName,
                defaultTranslation: new DefaultTranslationAttribute(defaultValue: "Tenant"));

            // Syncs GUID, server URL and plan from the tenant matching the current description
            // before binding; an empty description clears them.
            OnFieldUserEdited(LoginSettings!.TenantDescription);

            NorrorelGridContext<string> items = GridContextBuilder.CreateComboBoxContext(
                Tenants!.Select(x => x.TenantDescription),
                selectedItemChanged: null, displaymember: x => x);

            // Every user edit of the tenant field runs OnFieldUserEdited to copy that tenant's
            // settings into LoginSettings.
            norrorelFormContext.AddFieldLookupedit(loginAs, x => x.TenantDescription, items, DisplayWidth._300, OnFieldUserEdited)
                .WithIsOneWayBinding(false)
                .WithHideClear(true)
                .WithIsRequired(true)
                .WithShowFailureIndicator(false);
        }
        else if (NorrorelApplication.CurrentApplication.IsInternalScope)
        {
            NorrorelTranslateToken tenant = NorrorelTranslateToken.GetOrCreateToken(AutomationIdHelper.TenantTokenName, defaultTranslation: new DefaultTranslationAttribute(defaultValue: "Tenant"));
            NorrorelTranslateToken subscriptionPlan = NorrorelTranslateToken.GetOrCreateToken(AutomationIdHelper.SubscriptionPlanTokenName, defaultTranslation: new DefaultTranslationAttribute(defaultValue: "Subscription plan"));
            NorrorelTranslateToken servers = NorrorelTranslateToken.GetOrCreateToken(AutomationIdHelper.ServerTokenName, defaultTranslation: new DefaultTranslationAttribute(defaultValue: "Server"));

            // Clears any GUID set earlier; in this mode the tenant is typed as free text.
            LoginSettings.TenantGuid = null;


            norrorelFormContext.AddFieldText(
                tenant,
                x => x.TenantDescription,
                DisplayWidth._300)
                .WithShowFailureIndicator(false)
                .WithIsOneWayBinding(false);

            norrorelFormContext
                .AddFieldEnumLookup(
                    subscriptionPlan,
                    x => x.SubscriptionPlanName,
                    BestmixSubscriptionPlan.GetAll(),
                    null,
                    DisplayWidth._300)
                .WithIsOneWayBinding(false)
                .WithHideClear(true);

            // Splits the semicolon-separated Servers setting and trims each entry, so "a; b" gives
            // ["a","b"]. A missing setting yields null.
            List<string>? serverUrls = ConfigurationAppSettings.Get("Servers")?.Split(';').Select(sValue => sValue.Trim()).ToList();
            NorrorelGridContext<string> servers2 = GridContextBuilder.CreateComboBoxContext(serverUrls, selectedItemChanged: null, displaymember: x => x);
            norrorelFormContext.AddFieldLookupedit(servers, x => x.ServerUrl, servers2, DisplayWidth._300).WithIsOneWayBinding(false).WithHideClear(true);
        }
        else if (!_hasAuthenticationException) // Login failed. Exception handling was done elsewhere.
        {
            // Only reached when there are no tenants, the scope is not internal, and
            // authentication did not fail.
            FooterText = "User does not have a tenant assigned.";
        }

        return norrorelFormContext;
    }

    /// <summary>
    /// Copies the description, GUID, server URL and plan of the chosen tenant. An unknown
    /// description falls back to the first tenant, so Tenants must be non-empty; that holds in the
    /// form branch that uses it.
    /// </summary>
    private Task OnFieldUserEdited(string? tenant)
    {
        // Clearing the field resets all four tenant-related settings together.
        if (string.IsNullOrEmpty(tenant))
        {
            LoginSettings!.TenantDescription = null;
            LoginSettings.TenantGuid = null;
            LoginSettings.ServerUrl = null;
            LoginSettings.SubscriptionPlanName = null;

            return Task.CompletedTask;
        }

        LoginSettings? selectedTenant = Tenants!.FirstOrDefault(x => x.TenantDescription == tenant) ?? Tenants!.First();
        LoginSettings!.TenantDescription = selectedTenant.TenantDescription;
        LoginSettings.TenantGuid = selectedTenant.TenantGuid;
        LoginSettings.ServerUrl = selectedTenant.ServerUrl;
        LoginSettings.SubscriptionPlanName = selectedTenant.SubscriptionPlanName;

        return Task.CompletedTask;
    }

    public override Task Cleanup()
    {
        // Releases the updater. Exit is invoked without being awaited, and the returned task is
        // already complete.
        Updater = null!;
        if (!_loginSucceeded)
        {
            Exit();
        }

        return Task.CompletedTask;
    }

    public override Task TryCloseAsync(bool? dialogResult = null)
    {
        // Disposes the indicator a successful Confirm left running.
        _indicator?.Dispose();
        return base.TryCloseAsync(dialogResult);
    }

    /// <summary>
    /// Without a tab manager there is nothing to close. Otherwise a tab or popped-out tab that
    /// stays open makes this false, and Confirm aborts.
    /// </summary>
    private async Task<bool> TryCloseAllTabsAndWindows()
    {
        if (TabManager == null) return true;

        await TabManager.CloseAll();
        return !TabManager.Tabs.Any() && !TabManager.PoppedOutTabs.Any();
    }

    private async Task LegacyAuthenticate()
    {
        try
        {
            // The indicator covers only authenticate and tenant retrieval; it is disposed before
            // the footer is reset.
            using (new BusyIndicator(this))
            {
                FooterText = "Authenticating...";

                await ClientContext.AuthenticationClient.Authenticate(LoginSettings!.UserName);

                FooterText = "Authentication successful. Retrieving license information...";
                try
                {
                    _getTenantsResult = await ((ILoginServerLegacy)ClientContext.LoginServer).GetTenants();

                    // Assigned only after GetTenants returns, so if GetTenants throws, Tenants
                    // keeps its earlier value, which is null initially.
                    Tenants = new List<LoginSettings>();
                    _getTenantsResult.TenantServerSettingsList?.ForEach(x => { Tenants.Add(new LoginSettings(x)); });
                }
                catch (Exception exc)
                {
                    _startupDump.LogException(exc, "LoginDialogViewModel.Authenticate");
                    // Rethrown unless the message contains "wrong environment" in any case. A null
                    // message is not rethrown either, because null == false is false. A swallowed
                    // error continues to the success footer and IsAuthenticated.
                    if (exc.Message?.ToLower().Contains("wrong environment") == false)
                    {
                        throw;
                    }
                }
            }

            FooterText = _footerTextVersion;
            FooterImage = NorrorelImage.None;
            FooterColor = NorrorelColor.NormalText;
            IsAuthenticated = true;
            // Skipped on either failure path below.
            _authenticationRefreshTimer.ScheduleAutomatedRefresh(TimeSpan.FromMinutes(29));
        }
        catch (UnauthorizedException exc)
        {
            // Shows the unauthorized message directly instead of using the generic handler.
            FooterText = "Error: " + exc.Message;
            FooterImage = NorrorelImage.Cancel;
            FooterColor = NorrorelColor.Error;
            _hasAuthenticationException = true;
        }
        catch (Exception exc)
        {
            HandleLoginException("Login failed during authenticate.", exc);
            _hasAuthenticationException = true;
        }
    }

    private async Task<bool> CheckEula(GetTenantsResult userEntitlements)
    {
        // UI test mode skips the EULA window entirely.
        if (NorrorelApplication.CurrentApplication.IsRunningInUiTestMode)
        {
            return true;
        }

        // A null result, for example after a swallowed GetTenants error, counts as signed.
        if (userEntitlements == null) return true;
        bool eulaSigned = userEntitlements.EulaSigned;
        string? eulaUrl = userEntitlements.EulaUrl;
        if (!eulaSigned)
        {
            EULAViewModel eulaViewModel = new EULAViewModel(eulaUrl);


            await DialogProvider.ShowWindow(eulaViewModel, true, this);
            // The result is read from the view model after the awaited window; anything other than
            // confirmed counts as not signed.
            eulaSigned = eulaViewModel.IsConfirmed;
        }

        return eulaSigned;
    }

    public override async Task<bool> Confirm()
    {
        // The busy indicator created here is not disposed on success. It stays until the dialog
        // closes, where TryCloseAsync disposes it. It is disposed earlier when the logon fails.
        using var token = NorrorelTracker.StartRequest(this.GetType().Name + ".Confirm");
        _indicator = new BusyIndicator(this);
        // Raises change notifications for all properties so CanConfirm and CanCancel reflect the
        // new busy state.
        Refresh();

        if (!await TryCloseAllTabsAndWindows())
        {
            _indicator?.Dispose();
            return false;
        }

        // Ends an existing session first. Errors are reported but the logon continues, and the
        // finally block clears session-derived context either way.
        if (ClientContext.SessionToken != null)
        {
            try
            {
                FooterText = "Saving usersettings...";
                await UserSettingsService.SaveUserSettings.Invoke();
                FooterText = "Logging out (Subscription Manager)...";
                await ClientContext.LoginServer.Logoff();
            }
            catch (Exception exc)
            {
                HandleLoginException("Login failed during log off of current session.", exc);
            }
            finally
            {
                ClientContext.Session = null;
                ClientContext.AvailableDataLanguages = null;
                ClientContext.ApplicationSettings = null;
            }
        }

        FooterImage = NorrorelImage.None;
        FooterColor = NorrorelColor.NormalText;

        try
        {
            if (NotificationApiClient.IsConnected)
            {
                FooterText = "Disconnecting notification client...";
                await Task.Delay(100); // Avoid disconnecting while connecting.
                NotificationApiClient.Disconnect();
            }

            FooterText = "Logging in (Subscription Manager) ...";
            // The subscription plan is passed as is and is not set on the launcher path.
            var session = await ClientContext.LoginServer.Logon(LoginSettings!, LoginSettings.SubscriptionPlanName!);
            // A missing or blank session token counts as a failed logon without throwing. The busy
            // indicator is disposed on this path too.
            if (string.IsNullOrWhiteSpace(session?.SessionToken))
            {
                _indicator?.Dispose();
                FooterText = "Login failed. Login as: " + LoginSettings.LoginAs;
                return false;
            }

            // The session is stored before notifications connect and the user context initializes,
            // since the calls after it read the session.
            ClientContext.Session = session;

            FooterText = "Connecting to notification server...";
            // The notification endpoint is looked up by the Notification domain's name among the
            // session's API URLs.
            var notificationApiServerUrl = session.ApiUrls[NorrorelDomain.Notification.Name];
            await NotificationApiClient.Connect(notificationApiServerUrl!, ClientContext);

            FooterText = "Initializing application ...";
            LoginViewModelHelper loginViewModelHelper = new LoginViewModelHelper(this);
            await loginViewModelHelper.InitializeUserContextAfterLogin(true);

            // The stored user name is replaced by the session's before the settings are saved as
            // JSON under the login-settings key.
            LoginSettings.UserName = session.Username;
            UserSettingsService.LocalApplication.SetValueForKey(NorrorelUserSettingKey.ApplicationSettings_LoginSettings.Name, this.LoginSettings.ToJson());

            _loginSucceeded = true;
            return true;
        }
        catch (Exception exc)
        {
            // Clears the session so a partly initialized logon does not leave one behind.
            ClientContext.Session = null;
            _indicator?.Dispose();
            LoginFormContext?.SetFocus(x => x.TenantDescription);

            HandleLoginException("Login failed during confirm.", exc);
        }

        // Reached only from the catch block above.
        _loginSucceeded = false;
        return false;
    }


    /// <summary>
    /// Logs the error, handles the maintenance case, writes the footer and tracks the exception
    /// with the login settings attached.
    /// </summary>
    private void HandleLoginException(string message, Exception ex)
    {
        {
            _startupDump.LogException(ex, message);
            switch (ex)
            {
                // On a DatabaseReadOnly code, shows the maintenance message and invokes Exit
                // without awaiting it. There is no return, so footer and tracking still run.
                case NorrorelException norrorelException when norrorelException.Code?.Name == nameof(NorrorelExceptionCode.DatabaseReadOnly):
                    DialogProvider.ShowMessageBox(
                        this,
                        BestmixToken.MsgBox_MaintenanceModeLoginBlocked,
                        BestmixToken.MsgBox_MaintenanceTitle,
                        MsgBoxButton.Button_OK,
                        MsgBoxImage.Information,
                        false,
                        false,
                        MsgBoxResult.RESULT_OK);

                    NorrorelTracker.TrackTrace(NorrorelTrackCategory.Application, "Maintenance mode active during login");
                    Exit();

                    break;
            }

            // Example: message M with a NoConnection code gives "M No connection available. ..."
            // followed by a newline and the operation id. Other errors give "M Operation id: "
            // plus the root id, which is empty when there is no current Activity.
            string footerText = (ex is NorrorelException exception && exception.Code?.Name == nameof(NorrorelExceptionCode.NoConnection))
                ? message + " No connection available. Please check your internet connection." + "\nOperation id: " + System.Diagnostics.Activity.Current?.RootId
                : message + " Operation id: " + System.Diagnostics.Activity.Current?.RootId;

            FooterText = footerText;

            var trackProperties = new NorrorelTrackProperties();
            trackProperties.Add("LoginSettings", this.LoginSettings?.ToJson());

            // Wraps the original in a new exception carrying the message, so it is tracked as the
            // inner exception.
            NorrorelTracker.TrackException(new Exception(message, ex), trackProperties);
        }
    }
}
