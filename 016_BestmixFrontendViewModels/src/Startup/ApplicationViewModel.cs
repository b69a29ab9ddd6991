/*
 * Acts as the root window view model of a WPF desktop client built on Caliburn.Micro. It runs
 * login, builds the Home, Main, Management and Procision areas from the signed-in user's
 * permissions, and decides whether the window may close. After the login dialog succeeds,
 * OnAfterLogin applies the stored zoom, rebuilds the areas and reads application settings;
 * login-as and permission refreshes run that rebuild again. The constructor hands its load, save
 * and delete methods to the user settings service, so the service calls back here to reach the
 * server. It also reloads application settings on entity notifications, shuts down on maintenance
 * notices, and locks context lookups while detail screens are open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.Authentication;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.ViewModelFunctions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Wrappers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Startup.Authentication;
using Jaldatia.Launcher.Shared;
using DevExpress.Mvvm.UI;

namespace Bestmix.Frontend.ViewModels.Startup
{
    /// <summary>
    /// Handles EntityNotification and MaintenanceModeNotification through the two HandleAsync
    /// methods. Items holds Home plus each permitted area, and TabManagers lists the tab managers
    /// of those areas, so closing, context settings and detail-screen tracking can reach all of
    /// them.
    /// </summary>
    public class ApplicationViewModel : ViewModelBase,
                                        Caliburn.Micro.IHandle<EntityNotification>,
                                        Caliburn.Micro.IHandle<MaintenanceModeNotification>,
                                        IHasAutomationId,
                                        Norrorel.Framework.Frontend.Interfaces.Other.IHasTabManagers
    {
        /// <summary>
        /// Static, so every instance shares it; while true, OnViewLoaded may show the desktop
        /// runtime compliance dialog.
        /// </summary>
        private static bool _doComplianceCheck = true;
        
        private readonly AuthenticationRefreshTimer _authenticationRefreshTimer;
        private readonly FrontendExceptionHandler _frontendExceptionHandler;
        private ApplicationSettings            _appSettings;
        private HomeViewModel       _home;
        private EntityManagementViewModel _main;
        private EntityManagementViewModel _management;
        private EntityManagementViewModel _procision;
        private StatusBarViewModel          _statusBar;
        private ContextSettingsViewModel    _contextSettings;
        /// <summary>
        /// Starts as a no-op, so Login and OnCleanup can await Exit even before a caller assigns a
        /// real exit action.
        /// </summary>
        private Func<Task>                  _exit      = () => Task.CompletedTask;
        private WindowUserSetting           _windowUserSetting;
        /// <summary>
        /// Set when the user cancels the required user settings dialog; CanClose then returns true
        /// at once, skipping both the running-task check and the quit confirmation.
        /// </summary>
        private bool                        _ignoreExitMessage;
        /// <summary>
        /// Holds the wrapped login dialog created in Login, so OnViewLoaded can close it once the
        /// main view has loaded.
        /// </summary>
        private IDialog?                     _loginViewModel;
        private bool                        _isEnabled = true;
        private readonly StartupDump _startupDump;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Null until SetAppSettings runs after login; OnViewLoaded reads it, so login must
        /// complete first.
        /// </summary>
        public ApplicationSettings AppSettings
        {
            get => _appSettings;
            private set
            {
                if (Equals(_appSettings, value)) return;
                _appSettings = value;
                OnPropertyChanged(nameof(AppSettings));
            }
        }

        public bool ConnectedPrdTst => NorrorelApplication.CurrentApplication.IsPrdTstEnvironment;

        /// <summary>
        /// Replaced by a new instance on every InitViewModels run and activated before any other
        /// area.
        /// </summary>
        public HomeViewModel Home
        {
            get => _home;
            set
            {
                if (Equals(_home, value)) return;
                _home = value;
                OnPropertyChanged(nameof(Home));
            }
        }

        /// <summary>
        /// Null when the user has no access to the Main category; InitViewModels sets it, and
        /// callers such as OnDetailScreensStateChanged null-check it.
        /// </summary>
        public EntityManagementViewModel Main
        {
            get => _main;
            set
            {
                if (Equals(_main, value)) return;
                _main = value;
                OnPropertyChanged(nameof(Main));
            }
        }
        public EntityManagementViewModel Management
        {
            get => _management;
            set
            {
                if (Equals(_management, value)) return;
                _management = value;
                OnPropertyChanged(nameof(Management));
            }
        }
        public EntityManagementViewModel Procision
        {
            get => _procision;
            set
            {
                if (Equals(_procision, value)) return;
                _procision = value;
                OnPropertyChanged(nameof(Procision));
            }
        }

        /// <summary>
        /// Created by InitViewModels, so it stays null until the first login has finished.
        /// </summary>
        public StatusBarViewModel StatusBar
        {
            get => _statusBar;
            set
            {
                if (Equals(_statusBar, value)) return;
                _statusBar = value;
                OnPropertyChanged(nameof(StatusBar));
            }
        }

        /// <summary>
        /// Created at the end of InitViewModels, after every permitted area has registered its tab
        /// manager.
        /// </summary>
        public ContextSettingsViewModel ContextSettings
        {
            get => _contextSettings;
            set
            {
                if (Equals(_contextSettings, value)) return;
                _contextSettings = value;
                OnPropertyChanged(nameof(ContextSettings));
            }
        }

        /// <summary>
        /// Shows the version followed by the environment code in parentheses.
        /// </summary>
        public string ApplicationVersion => $"{NorrorelApplication.CurrentApplication.Version} ({NorrorelApplication.CurrentApplication.EnvironmentCode})";

        public override NorrorelImage Image => NorrorelImage.BestmixLogo;

        public WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            set
            {
                if (Equals(_windowUserSetting, value)) return;
                _windowUserSetting = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Bestmix;
        /// <summary>
        /// Derived from the display token, so changing DisplayToken also changes the window's
        /// automation id.
        /// </summary>
        public override string AutomationId => AutomationIdHelper.GetAutomationIdForWindow(DisplayToken);

        public Func<Task> Exit
        {
            get => _exit;
            set
            {
                if (Equals(_exit, value)) return;
                _exit = value;
                OnPropertyChanged(nameof(Exit));
            }
        }

        /// <summary>
        /// Raised synchronously by OnWindowClosing, before the window has finished closing.
        /// </summary>
        public event Action? BeforeExit;
        
        private List<Norrorel.Framework.Frontend.Interfaces.Other.ITabManager> _tabManagers;

        /// <summary>
        /// InitViewModels fills it with one entry per area the user may open. CanClose, the
        /// required settings dialog, context settings and detail-screen tracking all iterate it.
        /// </summary>
        public List<Norrorel.Framework.Frontend.Interfaces.Other.ITabManager> TabManagers
        {
            get => _tabManagers;
            set
            {
                if (Equals(_tabManagers, value)) return;
                _tabManagers = value;
                OnPropertyChanged(nameof(TabManagers));
            }
        }

        private bool _isWdsCustomerLookUpUnlocked;

        /// <summary>
        /// Set by OnDetailScreensStateChanged; false while Main or Procision has any detail screen
        /// open.
        /// </summary>
        public bool IsWdsCustomerLookUpUnlocked
        {
            get => _isWdsCustomerLookUpUnlocked;
            set
            {
                if (_isWdsCustomerLookUpUnlocked == value)
                {
                    return;
                }

                _isWdsCustomerLookUpUnlocked = value;
                OnPropertyChanged(nameof(IsWdsCustomerLookUpUnlocked));
            }
        }

        private bool _isWdsSiteLookUpUnlocked;

        /// <summary>
        /// False only when Main or Procision has a detail screen open and the site context
        /// overrides either the currency or the price weight unit.
        /// </summary>
        public bool IsWdsSiteLookUpUnlocked
        {
            get => _isWdsSiteLookUpUnlocked;
            set
            {
                if (_isWdsSiteLookUpUnlocked == value)
                {
                    return;
                }

                _isWdsSiteLookUpUnlocked = value;
                OnPropertyChanged(nameof(IsWdsSiteLookUpUnlocked));
            }
        }

        private bool _isWdsDimensionLookUpUnlocked;

        /// <summary>
        /// Depends on Main alone: false while Main has a detail screen, whatever Procision shows.
        /// </summary>
        public bool IsWdsDimensionLookUpUnlocked
        {
            get => _isWdsDimensionLookUpUnlocked;
            set
            {
                if (_isWdsDimensionLookUpUnlocked == value)
                {
                    return;
                }

                _isWdsDimensionLookUpUnlocked = value;
                OnPropertyChanged(nameof(IsWdsDimensionLookUpUnlocked));
            }
        }

        private bool _isAnyDetailsScreenFromMainTabOpened;

        /// <summary>
        /// Mirrors Main's TabManager.AreDetailScreensOpen, or false when the user has no Main area.
        /// </summary>
        public bool IsAnyDetailsScreenFromMainTabOpened
        {
            get => _isAnyDetailsScreenFromMainTabOpened;
            set
            {
                if (_isAnyDetailsScreenFromMainTabOpened == value)
                {
                    return;
                }

                _isAnyDetailsScreenFromMainTabOpened = value;
                OnPropertyChanged(nameof(IsAnyDetailsScreenFromMainTabOpened));
            }
        }

        /// <summary>
        /// Changed only through Disable and IsEnabledRestorer, so callers disable the window for
        /// the length of a using block.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            private set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// The frontend exception handler wraps the REST client's entity service proxy, so
        /// ApiClient must be a NorrorelRestApiClient or the cast throws. The handler is then
        /// installed as the global exception handler. All context lookups start unlocked because no
        /// detail screen is open yet.
        /// </summary>
        public ApplicationViewModel(AuthenticationRefreshTimer authenticationRefreshTimer, StartupDump startupDump, IConfiguration configuration)
        {
            _authenticationRefreshTimer = authenticationRefreshTimer;
            _startupDump = startupDump;
            _configuration = configuration;
            _frontendExceptionHandler = new FrontendExceptionHandler(((NorrorelRestApiClient) ApiClient).EntityServiceProxy, DialogProvider, this, ClientContext);
            ExceptionHandler.SetExceptionHandler(_frontendExceptionHandler.HandleException);

            // The user settings service calls back into these methods, so persistence uses this
            // view model's session, busy indicator and API client.
            UserSettingsService.LoadUserSettings = LoadUserSettings;
            UserSettingsService.SaveUserSettings = SaveUserSettings;
            UserSettingsService.DeleteUserSettings = DeleteUserSettings;
            
            // Creates a 1000 by 800 window setting when none is stored yet.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Main_Window, 1000, 800);
            
            LoadLocalApplicationSettings();

            // Closing children is delegated to the tab managers gathered in TabManagers.
            CloseStrategy = Norrorel.Framework.Frontend.ViewModels.Base.Strategies.CloseChildrenStrategy.TabManager;

            TabManagers = new List<Norrorel.Framework.Frontend.Interfaces.Other.ITabManager>();
            
            IsWdsCustomerLookUpUnlocked = true;
            IsWdsSiteLookUpUnlocked = true;
            IsWdsDimensionLookUpUnlocked = true;
            IsAnyDetailsScreenFromMainTabOpened = false;
        }

        /// <summary>
        /// Runs after the main view appears. It closes the login dialog, makes the user complete
        /// any missing required settings, ensures the desktop runtime, warns about subscription
        /// options, and may then show the compliance dialog. That dialog opens only when the static
        /// flag is on, the skip setting is off and the Windows desktop runtime is not detected.
        /// </summary>
        public override async Task OnViewLoaded()
        {
            await _loginViewModel.TryCloseAsync();

            await CheckMissingRequiredUserSettings();

            DotNetRuntimeCheck.EnsureDotNetWindowsRuntimeIsInstalled();
            CheckOptions();
            
            if (_doComplianceCheck)
            {
                var complianceViewModel = new DotNetCompliancyViewModel();
                if (!AppSettings.SkipDotNetFrameworkCompliance && !DotNetRuntimeCheck.IsWindowsDesktopRuntimeInstalled())
                {
                    await DialogProvider.ShowDialog(complianceViewModel, this);
                }
            }
        }

        /// <summary>
        /// Shows an information box when the permissions report invalid options. Read-only
        /// subscription plans and development environments are exempt. Under impersonation, the
        /// read-only flag comes from the impersonated license, and the message names the
        /// logged-in-as user instead of the real one.
        /// </summary>
        private void CheckOptions()
        {
            var runningInImpersonation = ClientContext.Session.IsRunningInImpersonationMode;
            var isReadOnly = runningInImpersonation
                                 ? ClientContext.Session.ImpersonatedPermissionInfo.LicenseInfo.SubscriptionPlanReadonly
                                 : ClientContext.Session.PermissionInfo.LicenseInfo.SubscriptionPlanReadonly;
            
            if (Permissions.InvalidOptions.Any() && !isReadOnly && 
                !NorrorelApplication.CurrentApplication.IsDevEnvironment)
            {
                if (ClientContext.Session.IsRunningInImpersonationMode)
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NotCompatibleSubscriptionsLoginAs.WithParams(ClientContext.Session.LoggedInAsUsername),
                                                  BestmixToken.MsgBox_NotCompatibleSubscriptionsTitle, MsgBoxButton.Ok, MsgBoxImage.Information);
                }
                else
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NotCompatibleSubscriptionsLogin.WithParams(ClientContext.Session.Username),
                                                  BestmixToken.MsgBox_NotCompatibleSubscriptionsTitle, MsgBoxButton.Ok, MsgBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Rebuilds every area from scratch each time it runs. Existing items and tabs are closed
        /// and the area properties are set to null before new instances are created. An area the
        /// user no longer has permission for therefore stays null.
        /// </summary>
        private async Task InitViewModels()
        {
            Items.Clear();
            TabManagers.ForEach(x => x.CloseAll());
            TabManagers.Clear();
            
            Home = null;
            Main = null;
            Management = null;
            Procision = null;

            Home = new HomeViewModel(this);
            StatusBar = new StatusBarViewModel();
            
            // So subscription has happened too.
            await ActivateItemAsync(Home, CancellationToken.None);
            
            // Main gets its own view model factory, while Management and Procision use the
            // default. Each permitted area is added to Items, subscribed to detail-screen tracking
            // and registered in TabManagers.
            if (Permissions.HasDomainCategoryAccess(BestmixDomainCategory.Main.Name))
            {
                var factory = new MainViewModelFactory(ViewModelFactory);
                
                Main = new EntityManagementViewModel(this, BestmixDomainCategory.Main, factory);
                Items.Add(Main);
                Main.TabManager.DetailScreensStateChanged += OnDetailScreensStateChanged;
                
                TabManagers.Add(Main.TabManager);
            }

            // Management needs both the application management function permission and access to
            // its domain category.
            if (Permissions.FunctionPermissions.Contains(NorrorelFunctionPermission.ApplicationManagement.Name) &&
                Permissions.HasDomainCategoryAccess(BestmixDomainCategory.Management.Name))
            {
                Management = new EntityManagementViewModel(this, BestmixDomainCategory.Management);
                Items.Add(Management);
                Management.TabManager.DetailScreensStateChanged += OnDetailScreensStateChanged;
                
                TabManagers.Add(Management.TabManager);
            }

            // Procision needs the Procision feature as well as access to its category.
            if (Permissions.HasFeature(BestmixFeature.Procision) && Permissions.HasDomainCategoryAccess(BestmixDomainCategory.Procision.Name))
            {
                Procision = new EntityManagementViewModel(this, BestmixDomainCategory.Procision);
                Items.Add(Procision);
                Procision.TabManager.DetailScreensStateChanged += OnDetailScreensStateChanged;


                TabManagers.Add(Procision.TabManager);
            }

            // Context settings come last because InitFormContexts receives the finished
            // TabManagers list.
            ContextSettings = new ContextSettingsViewModel(this);
            await ContextSettings.InitFormContexts(TabManagers);
        }

        /// <summary>
        /// Recomputes the lock flags whenever an area's detail screens change. Example: Main has a
        /// detail screen, Procision has none, and the site has no currency or price weight unit
        /// override. The customer lookup is then locked, the site lookup stays unlocked because
        /// nothing is overridden, the dimension lookup is locked, and AreDetailsScreenOpen becomes
        /// true. Management tabs do not affect the three lookups but do count toward
        /// AreDetailsScreenOpen.
        /// </summary>
        private void OnDetailScreensStateChanged()
        {
            var mainHasDetailScreens = Main?.TabManager.Tabs.Any(x => x is INorrorelViewModel { IsDetailScreen: true }) ?? false;
            var procisionHasDetailScreens = Procision?.TabManager.Tabs.Any(x => x is INorrorelViewModel { IsDetailScreen: true }) ?? false;

            IsWdsCustomerLookUpUnlocked = !(mainHasDetailScreens || procisionHasDetailScreens);
            var isUnitSystemOverriden = ContextSettings.Wds.Site.CurrencyId != null || ContextSettings.Wds.Site.PriceWeightUnitId != null;
            IsWdsSiteLookUpUnlocked = !(mainHasDetailScreens || procisionHasDetailScreens) || !isUnitSystemOverriden;
            IsWdsDimensionLookUpUnlocked = !mainHasDetailScreens;
            ContextSettings.AreDetailsScreenOpen = !IsWdsCustomerLookUpUnlocked || TabManagers.SelectMany(x => x.Tabs)
                                                                                             .Any(x => x is INorrorelViewModel { IsDetailScreen: true });
            IsAnyDetailsScreenFromMainTabOpened = Main?.TabManager.AreDetailScreensOpen ?? false;
        }
        
        /// <summary>
        /// Applies the stored zoom before building the areas, then reads application settings. A
        /// missing zoom key leaves the current zoom as it is. The value is stored as JSON, so a
        /// stored 1.25 is parsed to the double 1.25.
        /// </summary>
        public async Task OnAfterLogin()
        {
            var jsonZoomFactor = UserSettingsService.Data.GetValueForKey(NorrorelUserSettingKey.ApplicationZoom.Name);
            var zoomFactor = jsonZoomFactor == null ? (double?)null : jsonZoomFactor.FromJson<double>();
            if (zoomFactor != null)
            {
                Zoomer.GetInstance(UserSettingsService).ZoomFactor = zoomFactor.Value;
            }

            await InitViewModels();
            SetAppSettings();
        }

        /// <summary>
        /// Copies the recipe version switch onto Formula after each login, so formula code follows
        /// the newly read application settings.
        /// </summary>
        private void SetAppSettings()
        {
            AppSettings = new ApplicationSettings(ClientContext);
            Formula.UseRecipeVersions = AppSettings.UseRecipeVersions;
        }

        /// <summary>
        /// Home and the window setting are refreshed for the new user first. Then open overviews
        /// re-read their control settings and listeners receive UserSessionChangedEvent. Only after
        /// that does OnAfterLogin rebuild the areas. The required settings and subscription checks
        /// run last so they see the new user's data.
        /// </summary>
        public async Task OnAfterLoginAs()
        {
            Home.OnAfterLoginAs();
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Main_Window, 1000, 800);
            WindowUserSetting.OnUserSettingChanged();

            (Main?.CurrentOverview as IOverviewViewModel)?.RefreshControlUserSettings();
            (Management?.CurrentOverview as IOverviewViewModel)?.RefreshControlUserSettings();
            (Procision?.CurrentOverview as IOverviewViewModel)?.RefreshControlUserSettings();

            await EventAggregator.PublishOnUIThreadAsync(new UserSessionChangedEvent());

            await OnAfterLogin();
            await CheckMissingRequiredUserSettings();
            CheckOptions();
        }

        /// <summary>
        /// A permission change can add or remove areas, so the whole area set is rebuilt.
        /// </summary>
        public Task OnAfterRefreshPermissions()
        {
            return InitViewModels();
        }

        /// <summary>
        /// Activates the area whose category name matches. Without a domain type, it opens the
        /// user's most recent entity type for that area, defaulting to Folder, DataLanguage or Lot,
        /// and returns null. With a domain type, it returns that overview. An unknown category
        /// throws before anything is activated. The wait cursor does not lock the application.
        /// </summary>
        public async Task<IOverviewViewModel> ShowApplication(NorrorelDomainCategory category, NorrorelDomainType domainType = null)
        {
            IOverviewViewModel overviewVm = null;
            using (WaitCursor.CreateWaitCursor(lockApplication: false))
            {
                switch (category.Name)
                {
                    case var categoryName when categoryName ==  BestmixDomainCategory.Main.Name:
                        if (domainType == null)
                        {
                            await OpenMostRecent(Main, UserSettingKey.MostRecentEntityTypeMainApplication, BestmixDomainType.Folder);
                        }
                        else
                        {
                            overviewVm = await Main.OpenEntityOverview(domainType);
                        }
                        await ActivateItemAsync(Main);
                        break;
                    
                    case var categoryName when categoryName ==  BestmixDomainCategory.Management.Name:
                        if (domainType == null)
                        {
                            await OpenMostRecent(Management, UserSettingKey.MostRecentEntityTypeManagementApplication, BestmixDomainType.DataLanguage);
                        }
                        else
                        {
                            overviewVm = await Management.OpenEntityOverview(domainType);
                        }
                        await ActivateItemAsync(Management);
                        break;
                    
                    case var categoryName when categoryName ==  BestmixDomainCategory.Procision.Name:
                        if (domainType == null)
                        {
                            await OpenMostRecent(Procision, UserSettingKey.MostRecentEntityTypeDratavikApplication, BestmixDomainType.Lot);
                        }
                        else
                        {
                            overviewVm = await Procision.OpenEntityOverview(domainType);
                        }
                        await ActivateItemAsync(Procision);
                        break;

                    default:
                        throw new NorrorelException(NorrorelExceptionCode.WpfFramework, $"Unknown category : '{category}'");
                }
            }

            return overviewVm;

            // Reads the stored entity type name, creating a text setting with a null default if
            // none exists. A name that matches no domain type, including null, falls back to the
            // given default type.
            async Task OpenMostRecent(EntityManagementViewModel vm, NorrorelUserSettingKey type, NorrorelDomainType defaultDomainType)
            {
                var mostRecentType = UserSettingsService.Data.CreateDataUserSetting(type, datatype: NorrorelDataType.Text, defaultValue: null).Data as string;
                var domainType = NorrorelDomainType.GetAll().SingleOrDefault(x =>  x.Name == mostRecentType) ?? defaultDomainType;
                await vm.OpenEntityOverview(domainType);
            }
        }

        /// <summary>
        /// Checks run in order. A cancelled settings dialog skips everything, running background
        /// tasks block closing, and otherwise the user must confirm. The tab managers' closing work
        /// is awaited after the question, whatever the answer, before the result is returned.
        /// </summary>
        public override async Task<bool> CanClose()
        {
            if (_ignoreExitMessage)
            {
                return true;
            }
            
            if (Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase.ApplicationServices.TaskManager.AllBackgroundTasks.Count > 0)
            {
                DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_CannotQuitIfTasksRunning, NorrorelTranslateToken.MsgBox_CannotQuitTitle, MsgBoxButton.Ok, MsgBoxImage.Stop);
                return false;
            }

            var canClose = DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_QuitConfirmation, NorrorelTranslateToken.MsgBox_QuitConfirmationTitle,
                                                         MsgBoxButton.OkCancel, MsgBoxImage.Question) == true;
            await Task.WhenAll(TabManagers.Select(x => x.WaitForClosingTabs()));
            
            return canClose;
        }

        /// <summary>
        /// Returns false whenever startup should stop: no login server chosen, no authentication
        /// client, the login dialog cancelled, or no read rights on required application settings.
        /// The first two cases also run Exit. Previous login settings are read from local
        /// application settings as JSON and seed the user name for server selection and the dialog
        /// defaults.
        /// </summary>
        public async Task<bool> Login()
        {
            var previousLoginSettings = UserSettingsService.LocalApplication.GetValueForKey(NorrorelUserSettingKey.ApplicationSettings_LoginSettings.Name)?.FromJson<LoginSettings>();

            var loginServerSelector = new LoginServerSelector(Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase.ApplicationServices.LoginApiClient, DialogProvider, ClientContext);
            ClientContext.LoginServer = await loginServerSelector.SelectLoginServer(_configuration, previousLoginSettings?.UserName);

            if (ClientContext.LoginServer is null)
            {
                await Exit();
                return false;
            }
                    
            ClientContext.LoginServerUrl = ClientContext.LoginServer.Url;

            IAuthenticationClient authenticationClient;

            try
            {
                // A failure here is tracked, written to the startup dump and reported as an
                // invalid shortcut before Exit runs.
                authenticationClient = await ClientContext.LoginServer.CreateAuthenticationClient();
                ClientContext.AuthenticationClient = authenticationClient;
            }
            catch (Exception ex)
            {
                NorrorelTracker.TrackException(ex);
                _startupDump.LogException(ex, $"{nameof(ApplicationViewModel)}.{nameof(Login)}");

                DialogProvider.ShowMessageBox(null, BestmixToken.ErrMsg_InvalidShortcut);

                await Exit();
                return false;
            }
            
            // UseModernStyle is off and the wrapper turns zoom off, so the classic login window
            // ignores the application zoom factor.
            var loginViewModel = new LoginDialogViewModel(DefaultLoginSettings(previousLoginSettings), TabManager, Exit, _authenticationRefreshTimer, _startupDump)
                                     { UseModernStyle = false };
            
            _loginViewModel = new ClassicDialogWrapperViewModel(loginViewModel)
                                  { IsResizable = loginViewModel.IsResizable,
                                    BackingImage = loginViewModel.Image,
                                    ApplyZoom = false };
            
            // Turns the dialog's close callback into an awaitable result. The inner view model and
            // the wrapper share one CloseDialog delegate, which stores the result on the wrapper
            // and completes loginCompleted. Awaiting loginCompleted.Task ties the rest of the
            // login to that callback.
            var loginCompleted = new TaskCompletionSource<bool>();

            loginViewModel.CloseDialog = _loginViewModel.CloseDialog = b =>
            {
                _loginViewModel.DialogResult = b;
                loginCompleted.SetResult(b);
                return Task.FromResult(b);
            };
            
           
            await DialogProvider.ShowWindow(_loginViewModel);
            
            
            if (!await loginCompleted.Task)
            {
                return false;
            }
            
            // The user must be able to read every list object named by the checked application
            // settings. Otherwise a warning is shown with a normal cursor and login returns false.
            if (!HasRightsOnApplicationSettings())
            {
                WaitCursor.ResetToNormalCursor();
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RequiredApplicationSettingsPermissions, BestmixToken.MsgBox_MissingRequiredSettingsTitle, MsgBoxButton.Ok, MsgBoxImage.Warning);
                return false;
            }

            await OnAfterLogin();

            // The startup mode only labels the tracking trace. Legacy environments report
            // Launcher-Legacy or Direct-Legacy depending on whether a tenant code is configured. A
            // non-legacy environment without a tenant code throws InvalidOperationException, after
            // OnAfterLogin has already run.
            var hasSlug = !string.IsNullOrEmpty(ConfigurationAppSettings.Get("JaldatiaTenantCode"));
            var localStartUpMode = NorrorelApplication.CurrentApplication.IsLegacyEnvironment
                                       ? hasSlug
                                             ? "Launcher-Legacy"
                                             : "Direct-Legacy"
                                       : hasSlug
                                           ? "Launcher"
                                           : throw new InvalidOperationException("New frontend should get tenant from launcher.");
            NorrorelTracker.TrackTrace(NorrorelTrackCategory.ApplicationStart, "Login successful.", NorrorelTrackSeverity.Information,
                                    new NorrorelTrackProperties { { "StartupMode", localStartUpMode } });

            return true;
        }

        /// <summary>
        /// Carries over the previous user name and tenant description. Development builds fall back
        /// to a fixed tenant description and take the login server URL that Login stored in
        /// ClientContext just before. Internal-scope builds default the subscription plan to the
        /// previous one, or else to FormulationPremium.
        /// </summary>
        private LoginSettings DefaultLoginSettings(LoginSettings previousLoginSettings)
        {
            var loginSettings = new LoginSettings
                                    {
                                        UserName = previousLoginSettings?.UserName,
                                        TenantDescription = previousLoginSettings?.TenantDescription
                                    };

            if (NorrorelApplication.CurrentApplication.IsDevEnvironment)
            {
                // Dev machines don't have a unique shortcut, we could not save this data like the previous frontend
                loginSettings.TenantDescription ??= "RM_DEVTST_EU_TestData"; // CodeGenTestData
                
                loginSettings.ServerUrl = ClientContext.LoginServerUrl;
            }

            if (NorrorelApplication.CurrentApplication.IsInternalScope && string.IsNullOrEmpty(loginSettings.SubscriptionPlanName))
            {
                loginSettings.SubscriptionPlanName = previousLoginSettings?.SubscriptionPlanName ??
                                                         BestmixSubscriptionPlan.FormulationPremium.Name;
            }

            return loginSettings;
        }

        /// <summary>
        /// Checks three optional application settings in turn: the dry matter nutrient, the
        /// moisture nutrient and the reference external constraint. A setting without a value
        /// passes. If the user cannot read the list object a setting refers to, the whole check
        /// fails at once. Each value is unboxed with (int?), so it must be a boxed int or null.
        /// </summary>
        private bool HasRightsOnApplicationSettings()
        {
            var systemNutrientDryMatterId = (int?)ClientContext.ApplicationSettings.GetValueForKey(BestmixApplicationSettingKey.SystemNutrientDryMatter.Name)?.Value;
            if ( systemNutrientDryMatterId != null && !Permissions.HasDataPermission(ApiClient.ListObjectCache.Get<ListNutrient>(systemNutrientDryMatterId.Value), Norrorel.Framework.Enums.EntityPermission.Read))
            {
                return false;
            }

            var systemNutrientMoistureId = (int?)ClientContext.ApplicationSettings.GetValueForKey(BestmixApplicationSettingKey.SystemNutrientMoisture.Name)?.Value;
            if ( systemNutrientMoistureId != null && !Permissions.HasDataPermission(ApiClient.ListObjectCache.Get<ListNutrient>(systemNutrientMoistureId.Value), Norrorel.Framework.Enums.EntityPermission.Read))
            {
                return false;
            }

            var referenceExternalConstraintId = (int?)ClientContext.ApplicationSettings.GetValueForKey(BestmixApplicationSettingKey.ReferenceExternalConstraint.Name)?.Value;
            if (referenceExternalConstraintId != null && !Permissions.HasDataPermission(ApiClient.ListObjectCache.Get<ListExternalConstraint>(referenceExternalConstraintId.Value), Norrorel.Framework.Enums.EntityPermission.Read))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Settings are saved only for the real user, not during impersonation. Exit sits in
        /// finally, so it runs even when the exception handler, saving or base cleanup throws.
        /// </summary>
        protected override async Task OnCleanup()
        {
            try
            {
                _frontendExceptionHandler.OnApplicationClosing();

                if (!ClientContext.Session.IsRunningInImpersonationMode)
                {
                    await UserSettingsService.SaveUserSettings();
                }

                await base.OnCleanup();
            }
            finally
            {
                await Exit();
            }
        }

        /// <summary>
        /// Lets subscribers react before the window closes; no other work happens here.
        /// </summary>
        public void OnWindowClosing()
        {
            BeforeExit?.Invoke();
        }

        /// <summary>
        /// Fetches settings from the server for the logged-in-as name when impersonating, otherwise
        /// for the signed-in name; without a session nothing remote happens. Control settings
        /// notify bound controls, data settings do not. The working dataset is then normalised, and
        /// local application settings are reloaded at the end in every case.
        /// </summary>
        public async Task LoadUserSettings()
        {
            if (ClientContext.Session != null)
            {
                using (new BusyIndicator(this))
                {
                    var function = NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(ApiFunction.LoadUserSettings, new User(),
                                                                                                 new FunctionArgument().WithString(
                                                                                                     ClientContext.Session
                                                                                                                  .IsRunningInImpersonationMode
                                                                                                         ? ClientContext.Session
                                                                                                                        .LoggedInAsUsername
                                                                                                         : ClientContext.Session.Username));
                    var functionResult = await function;

                    var userSetting = functionResult.Result.Json.FromJson<UserSetting>();
                    // A null deserialised result leaves every existing setting untouched.
                    if (userSetting != null)
                    {
                        UserSettingsService.Controls.SetAllKeyValues(
                            userSetting.ControlUserSettings.ToDictionary(x => x.Key, x => x.Value), notifyControls: true);
                        UserSettingsService.Data.SetAllKeyValues(
                            userSetting.DataUserSettings.ToDictionary(x => x.Key, x => x.Value), notifyControls: false);

                        var dataSet = new WorkingDataSet(ClientContext);
                        dataSet.CopyUserSettingsToWorkingDataset(UserSettingsService.Data);

                        if (!dataSet.DataLanguageId.HasValue)
                        {
                            // default to first language if it's not set.
                            dataSet.DataLanguageId = -1;
                            // A missing data language or unit system becomes the entry with the
                            // lowest id in the fetched list.
                            dataSet.DataLanguageId =
                                (await ApiClient.GetListObjects<ListDataLanguage>()).OrderBy(x => x.Id).First().Id;
                        }

                        dataSet.UnitSystemId ??= (await ApiClient.GetListObjects<ListUnitSystem>()).OrderBy(x => x.Id)
                                                                                                                         .First().Id;

                        // A dimension the user can no longer read is cleared to null.
                        if (dataSet.DimensionId is not null)
                        {
                            if (!Permissions.HasDataPermission(ApiClient.ListObjectCache.Get<ListDimension>(dataSet.DimensionId.Value), Norrorel.Framework.Enums.EntityPermission.Read))
                            {
                                dataSet.DimensionId = null;
                            }
                        }

                        // Site and customer use -2 differently from dimension: -2 itself is never
                        // looked up, and any other id the user cannot read is replaced by -2.
                        if (dataSet.SiteId != -2)
                        {
                            if (!Permissions.HasDataPermission(ApiClient.ListObjectCache.Get<ListSite>(dataSet.SiteId), Norrorel.Framework.Enums.EntityPermission.Read))
                            {
                                dataSet.SiteId = -2;
                            }
                        }

                        if (dataSet.CustomerId != -2)
                        {
                            if (!Permissions.HasDataPermission(ApiClient.ListObjectCache.Get<ListCustomer>(dataSet.CustomerId), Norrorel.Framework.Enums.EntityPermission.Read))
                            {
                                dataSet.CustomerId = -2;
                            }
                        }

                        // Overrides and the refetching flag are reset, so freshly loaded settings
                        // start without them.
                        dataSet.IngredientPricelistIdOverride = null;
                        dataSet.ConcentrateIngredientPricelistIdOverride = null;
                        dataSet.BatchWeightOverride = null;
                        dataSet.CompositionDisplayTypeNameOverride = null;
                        dataSet.BusyRefetchingCache = null;
                    }
                }
            }

            LoadLocalApplicationSettings();
        }

        /// <summary>
        /// Copies the live working dataset and local settings into the settings services first, so
        /// the snapshot taken next includes them. Control and data key values are then sent as one
        /// UserSetting JSON object, with the user name in the argument's string. Local application
        /// settings are flushed to disk even without a session.
        /// </summary>
        private async Task SaveUserSettings()
        {
            if (ClientContext.Session != null)
            {
                using (new BusyIndicator(this))
                {
                    var userSetting = new UserSetting();
                    new WorkingDataSet(ClientContext).CopyWorkingDatasetToUserSettings(UserSettingsService.Data);
                    new LocalSettings(ClientContext).CopyLocalSettingsToUserSettings(UserSettingsService.LocalApplication);
                    userSetting.ControlUserSettings = new UserSettingValueCollectionControls(UserSettingsService.Controls.GetAllKeyValues()
                                                                                                               .Select(x => new UserSettingValue(x.Key, x.Value)));
                    userSetting.DataUserSettings = new UserSettingValueCollectionData(UserSettingsService.Data.GetAllKeyValues()
                                                                                                         .Select(x =>
                                                                                                                     new UserSettingValue(x.Key, x.Value)));

                    var parameters = new FunctionArgument().WithJsonObject(userSetting);
                    parameters.String = ClientContext.Session.IsRunningInImpersonationMode
                                            ? ClientContext.Session.LoggedInAsUsername
                                            : ClientContext.Session.Username;
                    
                    await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(ApiFunction.SaveUserSettings,
                                                                                        new User(),
                                                                                        parameters);
                }
            }
            
            LocalAppDataHelper.FlushLocalApplicationSettings(UserSettingsService);
        }

        /// <summary>
        /// Deletes the server copy for the signed-in or logged-in-as user. Locally, only the
        /// control settings are reset, by passing a null set of values with no control
        /// notification. Data and local application settings keep their values.
        /// </summary>
        public async Task DeleteUserSettings()
        {
            if (ClientContext.Session != null)
            {
                using (new BusyIndicator(this))
                {
                    var functionArg = new FunctionArgument
                                          {
                                              String = ClientContext.Session.IsRunningInImpersonationMode
                                                           ? ClientContext.Session.LoggedInAsUsername
                                                           : ClientContext.Session.Username
                                          };

                    await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(ApiFunction.DeleteUserSettings,
                                                                                        new User(), functionArg);

                    UserSettingsService.Controls.SetAllKeyValues(null, false);
                }
            }
        }


        /// <summary>
        /// When a required value is missing, it switches on automatic equation for ration projects,
        /// shows a warning, and opens the user settings dialog with no owner. Cancelling that
        /// dialog sets _ignoreExitMessage, so the next close is not asked to confirm.
        /// </summary>
        private async Task CheckMissingRequiredUserSettings()
        {
            if (await HasMissingRequiredUserSettings())
            {
                WaitCursor.ResetToNormalCursor();

                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRationProject_AutomaticEquation.Name, "true");

                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MissingRequiredSettings, BestmixToken.MsgBox_MissingRequiredSettingsTitle, MsgBoxButton.Ok,
                                              MsgBoxImage.Warning);

                if (!await DialogProvider.ShowDialog(new EditUserSettingsDialogViewModel(TabManagers), null))
                {
                    _ignoreExitMessage = true;
                }
            }
        }

        /// <summary>
        /// Five working dataset values are required: interface language code, data language id,
        /// unit system id, currency id and price weight unit id. A unit system the user cannot read
        /// is cleared and counts as missing. An unreadable nutrient selection table is cleared but
        /// does not count. Only null counts as missing, while the permission checks skip both null
        /// and empty values.
        /// </summary>
        private async Task<bool> HasMissingRequiredUserSettings()
        {
            // simulate async
            await Task.CompletedTask;

            var unitSystemIdAsInt   = UserSettingsService.Data.GetValueForKey(WorkingDataSet.CreateUserSettingKey(BestmixWorkingDatasetKey.UnitSystemId));
            
            if (unitSystemIdAsInt.IsNotNullOrEmpty() && !Permissions.HasDataPermission(ApiClient.ListObjectCache.Get<ListUnitSystem>(Convert.ToInt32(unitSystemIdAsInt)), Norrorel.Framework.Enums.EntityPermission.Read))
            {
                unitSystemIdAsInt = null;
                new WorkingDataSet(ClientContext).UnitSystemId = null;
            }
            
            var viewNutritionTableIdAsInt   = UserSettingsService.Data.GetValueForKey(WorkingDataSet.CreateUserSettingKey(BestmixWorkingDatasetKey.NutrientSelectionTableId));
            
            if (viewNutritionTableIdAsInt.IsNotNullOrEmpty() && !Permissions.HasDataPermission(ApiClient.ListObjectCache.Get<ListNutrientSelectionTable>(Convert.ToInt32(viewNutritionTableIdAsInt)), Norrorel.Framework.Enums.EntityPermission.Read))
            {
                new WorkingDataSet(ClientContext).NutrientSelectionTableId = null;
            }
            
            
            var workingDatasetUserSettings = new List<string>
                                                 {
                                                     UserSettingsService.Data.GetValueForKey(
                                                         WorkingDataSet.CreateUserSettingKey(BestmixWorkingDatasetKey.CurrentInterfaceLanguageCode)),
                                                     UserSettingsService.Data.GetValueForKey(
                                                         WorkingDataSet.CreateUserSettingKey(
                                                             NorrorelWorkingDatasetKey.CurrentDataLanguageId)),
                                                     unitSystemIdAsInt,
                                                     UserSettingsService.Data.GetValueForKey(
                                                         WorkingDataSet.CreateUserSettingKey(BestmixWorkingDatasetKey
                                                                                                 .CurrencyId)),
                                                     UserSettingsService.Data.GetValueForKey(
                                                         WorkingDataSet.CreateUserSettingKey(BestmixWorkingDatasetKey
                                                                                                 .PriceWeightUnitId))
                                                 };
            
            return workingDatasetUserSettings.Any(x => x == null);
        }

        /// <summary>
        /// Loads from disk only when the local store is empty, so the calls from the constructor
        /// and after LoadUserSettings keep values already in memory. The values are then pushed
        /// into LocalSettings.
        /// </summary>
        private void LoadLocalApplicationSettings()
        {
            if (UserSettingsService.LocalApplication?.GetAllKeyValues() != null &&
                UserSettingsService.LocalApplication.GetAllKeyValues().Any())
            {
                return;
            }

            var settings = GetLocalApplicationSettings();

            UserSettingsService.LocalApplication?.SetAllKeyValues(settings, false);

            new LocalSettings(ClientContext).CopyUserSettingsToLocalSettings(UserSettingsService.LocalApplication);
        }

        /// <summary>
        /// A missing settings file yields an empty dictionary; an existing file must hold a JSON
        /// object of string pairs.
        /// </summary>
        private Dictionary<string, string> GetLocalApplicationSettings()
        {
            if (File.Exists(ApplicationPaths.UserSettingsFilePath))
            {
                return File.ReadAllText(ApplicationPaths.UserSettingsFilePath).FromJson<Dictionary<string, string>>();
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Reloads application settings when an application setting changes, or when a changed
        /// entity appears inside a blob-typed setting. The second test is a text match. For entity
        /// 42 of a type named X, any blob setting whose serialized text contains both "42" and "X"
        /// triggers a reload.
        /// </summary>
        public async Task HandleAsync(EntityNotification message, CancellationToken cancellationToken)
        {
            if (message.DomainObjectType == BestmixDomainType.ApplicationSetting.Name)
            {
                await Execute();
            }
            else if (ApplicationSetting.PossibleDomainTypesReferencedByBlobSettings.Contains(message.DomainObjectType))
            {
                var systemSetting = ClientContext.ApplicationSettings
                                                 .Values
                                                 .OfType<ListApplicationSetting>()
                                                 .ToList()
                                                 .Where(v => (v.SerializedValue?.Contains(message.EntityId.ToString()) ?? false)
                                                                && v.SerializedValue.Contains(message.DomainObjectType))
                                                 .ToList()
                                                 .Where(v => NorrorelApplicationSettingKey.GetByName(v.Key)?.DataTypeName ==
                                                                 NorrorelDataType.BlobObject.Name);

                if (systemSetting.Any())
                {
                    await Execute();
                }
            }

            // Replaces the client context's whole application settings dictionary, dropping
            // entries without a key. It then publishes the ApplicationSetting domain type, with
            // handlers invoked on the UI thread.
            async Task Execute()
            {
                var clientContext = ClientContext;
                var applicationSettings = await ApiClient.GetListObjects<ListApplicationSetting>();
                clientContext.ApplicationSettings = applicationSettings
                                                    .Where(x => x.Key != null)
                                                    .ToDictionary(x => x.Key, x => x as IApplicationSetting);

                await EventAggregator.PublishAsync(BestmixDomainType.ApplicationSetting, action => UiThreadInvoker.Invoke(action));
            }
        }

        /// <summary>
        /// A notification that turns maintenance mode off is ignored; turning it on leads to a
        /// forced exit.
        /// </summary>
        public async Task HandleAsync(MaintenanceModeNotification notification, CancellationToken cancellationToken)
        {
            if (!notification.MaintenanceModeEnabled)
            {
                return;
            }

            NorrorelTracker.TrackTrace(NorrorelTrackCategory.Maintenance, "Maintenance mode notification received - forcing application exit");
            
            await ForceMaintenanceModeExit();
        }

        /// <summary>
        /// Starts a ten-second background timer, then shows the message box. The timer's shutdown
        /// sits in finally, so it is requested on the UI thread whether the delay completes or is
        /// cancelled when the user dismisses the box. After cancelling, the method also shuts down
        /// directly, with exit code 0 in both paths.
        /// </summary>
        public async Task ForceMaintenanceModeExit()
        {
            using var cts = new CancellationTokenSource();

            _ = Task.Run(async () =>
                         {
                             try
                             {
                                 await Task.Delay(TimeSpan.FromSeconds(10), cts.Token);
                             }
                             finally
                             {
                                 NorrorelTracker.TrackTrace(NorrorelTrackCategory.Maintenance, "Maintenance mode - 10 seconds elapsed, forcing shutdown");

                                 UiThreadInvoker.Invoke(static () =>
                                                        {
                                                            Application.Current.Shutdown(0);
                                                        });
                             }
                         }, cts.Token);

            // Notify user via dialog
            DialogProvider.ShowMessageBox(this,
                                          BestmixToken.MsgBox_MaintenanceModeActivated,
                                          BestmixToken.MsgBox_MaintenanceTitle,
                                          MsgBoxButton.Ok,
                                          MsgBoxImage.Information);

            await cts.CancelAsync();

            System.Windows.Application.Current?.Shutdown(0);
        }

        /// <summary>
        /// StatusBar and ContextSettings are created by InitViewModels, so this expects login to
        /// have completed. Areas the user lacks are skipped by the null checks.
        /// </summary>
        public override void OnUiLanguageChanged()
        {
            StatusBar.OnUiLanguageChanged();
            ContextSettings.OnUiLanguageChanged();
            Main?.OnUiLanguageChanged();
            Management?.OnUiLanguageChanged();
            Procision?.OnUiLanguageChanged();
        }

        /// <summary>
        /// Use as using (vm.Disable()) { ... }: the window stays disabled until the restorer is
        /// disposed. IsEnabled is a plain flag, so with nested calls the first restorer disposed
        /// re-enables the window.
        /// </summary>
        public IsEnabledRestorer Disable()
        {
            IsEnabled = false;
            
            return new IsEnabledRestorer(this);
        }

        /// <summary>
        /// Returned by Disable; disposing it sets IsEnabled back to true without checking the value
        /// it had before.
        /// </summary>
        public class IsEnabledRestorer : IDisposable
        {
            private readonly ApplicationViewModel _applicationViewModel;

            public IsEnabledRestorer(ApplicationViewModel applicationViewModel)
            {
                _applicationViewModel = applicationViewModel;
            }

            public void Dispose()
            {
                _applicationViewModel.IsEnabled = true;
            }
        }
    }
}
