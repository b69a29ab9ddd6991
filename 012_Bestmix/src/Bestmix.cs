using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiClient.Cache;
using Norrorel.Framework.ApiClient.Proxies;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Jaldatia.Launcher.Shared;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.Factories;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Frontend.Views;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.FendaLin;
using Autofac;
using Bestmix.ApiClient;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.Recipes;
using Bestmix.Frontend.Reporting;
using Bestmix.Frontend.ViewModels;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Overview;
using Bestmix.Frontend.ViewModels.Startup;
using Bestmix.Frontend.ViewModels.Startup.Authentication;
using Bestmix.Frontend.Views;
using Bestmix.Frontend.Views.Common.ExcelHelper;
using Bestmix.Frontend.Views.Reporting;
using Bestmix.Reporting;
using BestmixEnvironmentConfiguration = Jaldatia.Shared.Environment.JaldatiaEnvironmentConfiguration;
using BestmixEnvironmentConfigurationFactory = Jaldatia.Shared.Environment.JaldatiaEnvironmentConfigurationFactory;
using Caliburn.Micro;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using System.Windows.Interop;
using DevExpress.XtraReports.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.VisualBasic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Net;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace Bestmix
{
    /// <summary>
    /// Determines the path of the external launcher executable known to the application.
    /// </summary>
    public class LauncherPaths
    {
        /// <summary>
        /// Full path to the external launcher executable inside the local application data folder.
        /// </summary>
        public static string ExternalLauncherExe => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BESTMIX_Launcher", "current", "Bestmix.Launcher.exe");
    }

    /// <summary>
    /// Application entry point. Bootstraps configuration and launches the WPF application.
    /// </summary>
    public class Program
    {
        // [Notice] Main method is wrapped within a try/catch block to ensure all startup exceptions are captured and persisted within our startup dump file.
        
        [STAThread]
        public static void Main(string[] args)
        {
            StartupDump startupDump = new StartupDump(ApplicationPaths.StartupDumpFilePath);
            startupDump.Initialize();
            try
            {
                // Bestmix environments receive a tenant/environment code injected via environment variables.
                // External legacy builds still rely on the local appsettings files directly.
                var configurationBuilder = new ConfigurationBuilder()
                    .SetBasePath(AppContext.BaseDirectory)
                    .AddJsonFile("appsettings.json", optional: true)
                    .AddEnvironmentVariables("JaldatiaLauncher_")
                    .AddJsonFile(ApplicationPaths.AppSettingsOverrideFilePath, optional: true);

                var configuration = configurationBuilder.Build();
                startupDump.LogConfiguration(configuration);

                // Detect legacy external installation (no tenant code in appsettings)
                if (string.IsNullOrEmpty(configuration["JaldatiaTenantCode"]) && IsExternalLegacyInstallation())
                {
                    // Inform user about deprecated launch method
                    var launchExe = LauncherPaths.ExternalLauncherExe;
                    if (File.Exists(launchExe))
                    {
                        MessageBox.Show(
                            "This application should be started using the BESTMIX Launcher. " +
                            "This way of starting BESTMIX will be removed in a future version.",
                            "BESTMIX",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                }

                // Bestmix Environment or External legacy.
                if (string.IsNullOrEmpty(configuration["JaldatiaEnvironmentCode"]))
                {
                    // An empty or missing environment code selects the legacy path, which builds
                    // its own configuration from scratch; the configuration built above is only
                    // used for the dump log and the tenant check.
                    RunLegacyEnvironment(startupDump);
                }
                else
                { // read config from external EXE Environment variable (JaldatiaEnvironmentCode).
                    var app = new App(configuration, startupDump);
                    app.InitializeComponent();
                    app.Run();
                }
            }
            catch (Exception exception)
            {
                // Every startup failure ends here: the exception is written to the startup dump
                // and Main returns, so the process exits without a message to the user.
                startupDump.LogException(exception, "Program.Main");
            }
        }

        /// <summary>
        /// Detects whether the application is running from an external legacy installation folder.
        /// </summary>
        private static bool IsExternalLegacyInstallation()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var baseDir = AppContext.BaseDirectory;

            // Check if integration executable is under known external paths
            foreach (var folderName in new[] { "BESTMIX_UAT", "BESTMIX_PRDTST", "BESTMIX_PRD" })
            {
                var externalPath = Path.Combine(appData, folderName);
                // A prefix match, so any subfolder below these app data folders also counts as a
                // legacy install. The comparison ignores case because Windows paths are
                // case-insensitive.
                if (baseDir.StartsWith(externalPath, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the WPF legacy application when started without the external launcher.
        /// </summary>
        private static void RunLegacyEnvironment(StartupDump startupDump)
        {
            // Velopack's hook runs first so that install, update and uninstall invocations are
            // handled before any configuration or UI work starts.
            Velopack.VelopackApp.Build().Run();

            var builder = new ConfigurationBuilder();
            builder.AddJsonFile("appsettings.json");
            builder.AddJsonFile("appsettings.local.json", optional: true);
            builder.AddJsonFile("appsettings.development.json", optional: true);
            builder.AddEnvironmentVariables("JaldatiaLauncher_");

            // Looks one folder above the executable's folder, so an appsettings.local.json beside
            // a versioned app folder overrides the ones next to the executable. Registered last,
            // it wins over all earlier sources, including the environment variables.
            var path = Path.Combine(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!)!.FullName, "appsettings.local.json");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                builder.AddJsonFile(path, optional: true, reloadOnChange: true);
            }

            var configuration = builder.Build();
            startupDump.LogConfiguration(configuration);

            var app = new App(configuration, startupDump);
            app.InitializeComponent();
            app.Run();
        }
    }

    /// <summary>
    /// WPF application shell that wires up the splash screen, taskbar integration,
    /// and delegates the remainder of startup to <see cref="AppBootstrapper"/>.
    /// </summary>
    public partial class App : Application
    {
        private readonly IConfiguration _configuration;
        private readonly StartupDump _startupDump;
        public App(IConfiguration configuration, StartupDump startupDump)
        {
            _configuration = configuration;
            _startupDump = startupDump;
            // These handlers are attached in the constructor so that failures during OnStartup and
            // bootstrapping are also caught. They only log and do not set Handled, so default
            // crash behaviour still applies.
            this.DispatcherUnhandledException += (_, e) => SafeLog("DispatcherUnhandledException", e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (_, e) => SafeLog("AppDomain", e.ExceptionObject as Exception);
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) => SafeLog("UnobservedTask", e.Exception);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            var taskbar = new TaskbarIntegration(new StartupDumpLogger<TaskbarIntegration>(_startupDump));
            // The AppUserModelID must be set before any window is created; otherwise the taskbar
            // groups windows under the default identity.
            taskbar.SetProcessAppUserModelId();

            base.OnStartup(e);

            // [Notice] Create and show splash screen
            new SplashScreen("splash.jpg").Show(true);
            // The splash screen is shown with autoClose true, so it closes as soon as the
            // dispatcher becomes idle after startup.
            AppBootstrapper appBootstrapper = new AppBootstrapper(_configuration, _startupDump, taskbar);   // do not use constructor DI injection here because we have no access to the startup override method
            appBootstrapper.Run(e.Args);
        }

        /// <summary>
        /// Safe logging that never fails - used for unhandled exceptions
        /// who might be thrown in catastrophic situations.
        /// </summary>
        private void SafeLog(string source, Exception? ex)
        {
            try
            {
                // Appends straight to the dump file path instead of going through the StartupDump
                // instance. This way it still writes when that object is in a broken state.
                File.AppendAllText(ApplicationPaths.StartupDumpFilePath, $"[{DateTime.Now:O}] {source}\n{ex}\n\n");
            }
            catch
            {
                // Silent fail - logging should never fail
            }
        }
    }

    /// <summary>
    /// Main bootstrapper class that configures the Norrorel framework, dependency injection,
    /// ViewModels and WPF controls. Extends the NorrorelBootstrapperBase from the framework.
    /// </summary>
    public class AppBootstrapper : NorrorelBootstrapperBase
    {
        private readonly IConfiguration _configuration;
        private readonly StartupDump _startupDump;
        private readonly TaskbarIntegration _taskbarIntegration;

        public AppBootstrapper(IConfiguration configuration, StartupDump startupDump, TaskbarIntegration taskbarIntegration) : base(configuration)
        {
            _configuration = configuration;
            _startupDump = startupDump;
            _taskbarIntegration = taskbarIntegration;
        }

        /// <summary>
        /// Defines the type of the common overview ViewModel to be used in the application.
        /// Overviews allow users to find, filter and select the desired entity from a database.
        /// </summary>
        protected override Type CommonOverviewModelType => typeof(BestmixOverviewViewModel<>);

        /// <summary>
        /// Specifies the location of the ViewModel assembly.
        /// </summary>
        protected override Assembly AssemblyContainingViewModels => Assembly.Load("Bestmix.Frontend.ViewModels");

        /// <summary>
        /// Specifies the location of the Views assembly.
        /// </summary>
        protected override Assembly AssemblyContainingViews => Assembly.Load("Bestmix.Frontend.Views");

        /// <summary>
        /// Specifies the location of the resources assembly.
        /// </summary>
        protected override Assembly AssemblyContainingResources => Assembly.Load("Bestmix");

        /// <summary>
        /// Specifies the location of the application domain models (e.g., those in Bestmix.Domain).
        /// This allows the AttributeManager service to list attributes specific to the application domain.
        /// </summary>
        protected override Assembly AssemblyContainingDomain => Assembly.Load("Bestmix.Domain");

        /// <summary>
        /// Provides the assembly containing all shared function executors used by the application.
        /// </summary>
        protected override Assembly AssemblyContainingSharedFunctionExecutors => Assembly.Load("Bestmix.Business");

        /// <summary>
        /// Provides the assembly containing all shared function executors for import export used by the application.
        /// </summary>
        protected override Assembly AssemblyContainingSharedFunctionExecutorsForImportExport => Assembly.Load("Bestmix.ImportExport.Business");

        /// <summary>
        /// Defines resource for images e.g. used for icons.
        /// </summary>
        protected override string ImageResourcePack { get; } = "pack://application:,,,/Bestmix;component/";

        /// <summary>
        /// Defines the path for the resource for images e.g. used for icons.
        /// </summary>
        protected override string ImagePath { get; } = @"Resources/Icons/";


        /// <summary>
        /// Creates a new instance of the HeaderFormContextBuilder for defining header form contexts.
        /// </summary>
        /// <returns>A new instance of IHeaderFormEventsBuilder.</returns>
        protected override IHeaderFormContextBuilder CreateHeaderFormContextBuilder() => new HeaderFormContextBuilder();

        private IEnumerable<IListObject> ApplyEntityFilter(Type domainType, IEnumerable<IListObject> entities, IApiFilter? filter)
        {
            // A null filter passes the sequence through unchanged, with no copy and no cast.
            if (filter == null) return entities;
            var queryable = entities.AsQueryable();
            // Queryable.Cast<T> is invoked through reflection because domainType is only known at
            // runtime. The dynamic LINQ filter string needs the typed element properties.
            var castedQueryable = typeof(Queryable).GetMethod("Cast")!.MakeGenericMethod(domainType).Invoke(null, new object?[] { queryable });
            var filtered = ((IEnumerable<object>)castedQueryable!).AsQueryable().Where(filter.ToDynamicLinqString(domainType));
            // The result is rebuilt as a NorrorelObservableCollection of the domain type, so
            // callers get the same collection kind that the cache produces.
            var result = Activator.CreateInstance(typeof(NorrorelObservableCollection<>).MakeGenericType(domainType)) as INorrorelObservableCollection;
            result!.AddRange(filtered);
            return (IEnumerable<IListObject>)result;
        }

        protected override void ApplyWpfClientOverrides()
        {
            base.ApplyWpfClientOverrides();
            BestmixWpfHelper.ApplyOverrides();
        }

        protected override void ExtendContainerBuilder(ContainerBuilder builder)
        {
            base.ExtendContainerBuilder(builder);

            builder.RegisterType<ExcelHelper>().As<IExcelHelper>().SingleInstance();
            builder.RegisterInstance(_startupDump).As<StartupDump>().SingleInstance();
            builder.RegisterInstance(_configuration).As<IConfiguration>().SingleInstance();
            RegisterAuthenticationClient(builder);
        }

        private void RegisterAuthenticationClient(ContainerBuilder builder)
        {
            builder.RegisterType<AuthenticationRefreshTimer>().SingleInstance();
        }

        /// <summary>
        /// Runs the application by performing necessary initialization and startup tasks.
        /// </summary>
        public void Run(string[] args)
        {
            // [Notice] Add all resource dictionaries to the application resources
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Bestmix;component/Resources/AppResources.xaml")
            });

            // Clearing MainWindow keeps the splash or login window from becoming the main window.
            // The real one is assigned after login.
            System.Windows.Application.Current.MainWindow = null;

            // Initialize must run after the resource dictionary is merged and before startup,
            // because the framework startup below depends on the container built here.
            base.Initialize();

            // [Notice] Run Startup and Login

            var environmentConfiguration = BestmixEnvironmentConfigurationFactory.CreateFromConfiguration(_configuration);

            RunFrameworkStartup(AssemblyContainingResources, environmentConfiguration);

            RunApplicationStartup(environmentConfiguration);
        }

        /// <summary>
        /// Provides an initialization point when running the application.
        /// </summary>
        private void RunApplicationStartup(BestmixEnvironmentConfiguration environmentConfiguration)
        {
            // ---------------------------------------------------
            // [Notice] Global configuration for:
            // - IPv6 usage (configured globally),
            // - Caliburn Micro (ensuring consistent view resolution),
            // - DevExpress WPF (applying a consistent theme across all views).
            // ---------------------------------------------------

            if (Convert.ToBoolean(ConfigurationAppSettings.Get("DOTNET_SYSTEM_NET_DISABLEIPV6")))
            {
                // Only the current process is affected, and only code that reads the variable
                // after this point. Connections created earlier keep their IPv6 behaviour.
                Environment.SetEnvironmentVariable(
                    "DOTNET_SYSTEM_NET_DISABLEIPV6",
                    "true",
                    EnvironmentVariableTarget.Process);
            }

            // Caliburn resolves views by mapping the ViewModels namespace onto the Views namespace
            // with the suffix "View". For example, Bestmix.Frontend.ViewModels.Overview.XViewModel
            // maps to Bestmix.Frontend.Views.Overview.XView.
            ViewLocator.AddSubNamespaceMapping("Bestmix.Frontend.ViewModels", "Bestmix.Frontend.Views", "View");
            ApplicationThemeHelper.ApplicationThemeName = "Office2016WhiteSE";

            // Ensure TLS 1.2 is enabled for outbound connections
            System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            ListObjectClientCache.CustomUpdateForNotification = BestmixClientListCacheHelper.CustomUpdateForNotification;

            var apiClient = Container.Resolve<INorrorelApiClient>();
            // The processor needs the client it wraps, so it can only be attached after the client
            // is resolved from the container.
            apiClient.ApiClientProcessor = new BestmixApiClientProcessor(apiClient);

            var uiTestModeValue = Environment.GetEnvironmentVariable(AutomationIdHelper.UiTestMode);
            // Test mode is on only when the variable parses as true. Values that are empty,
            // unparsable or "false" all leave it off.
            bool isUiTestMode = !string.IsNullOrEmpty(uiTestModeValue) && bool.TryParse(uiTestModeValue, out var uiTestModeEnabled) && uiTestModeEnabled;

            try
            {
                // The application context must be set before ApplicationServices is used below.
                // Any InvalidOperationException from it is treated as a broken environment
                // configuration.
                NorrorelApplication.SetCurrentApplication(NorrorelApplication.Bestmix, NorrorelDomain.Bestmix, environmentConfiguration, apiClient, () => apiClient.ListObjectCache, isUiTestMode);
            }
            catch (InvalidOperationException exception)
            {
                NorrorelTracker.TrackException(exception);
                _startupDump.LogException(exception, "AppBootstrapper.RunApplicationStartup");

                // [Notice] Inform the user about the invalid environment configuration and exit
                var errorWindow = new NorrorelWindow { Width = 500, Height = 250 };
                errorWindow.Padding = new Thickness(10);
                errorWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                errorWindow.TranslateToken = "Configuration Error".AsToken();
                errorWindow.Content = "The application environment configuration is invalid or incomplete.\n\n" + exception.Message + "\n\nPlease contact your application administrator.";
                errorWindow.ShowDialog();
                // Shutdown is only requested here, so the return is needed to stop the rest of the
                // wiring from running on a context that failed.
                Application.Shutdown();
                return;
            }

            var appServices = ViewModelBase.ApplicationServices;

            appServices.NotificationApiClient.SetNotificationHandler(apiClient.NotificationHandler);
            appServices.LoginApiClient = (ILoginApiClient)apiClient;
            appServices.TranslationapiClient = TranslationApiClientFactory.Create(Container.Resolve<INorrorelClientContext>());
            appServices.DialogProvider.UseModernStyle = true;

            // Every working dataset key starts out with a null value, so lookups find the key
            // instead of failing on a missing one.
            appServices.ClientContext.WorkingDataset = NorrorelWorkingDatasetKey.GetAll().ToDictionary(x => x, x => (object)null!);
            // The data language id is fixed at 1 for the session start.
            appServices.ClientContext.CurrentDataLanguageId = 1;
            appServices.ClientContext.CurrentTimeZoneId = TimeZoneInfo.Local.Id;

            // [Notice] Create the shared function executor to enable calling of server-side functions.
            appServices.SharedBusinessServices = new SharedBusinessServices(
                appServices.SharedFunctionExecutorFactory,
                apiClient,
                apiClient.ListObjectCache,
                appServices.ClientContext,
                new SharedDomainObjectCacheClient(apiClient, apiClient.ListObjectCache),
                new ClientSecurityManager(appServices.ClientContext, apiClient.ListObjectCache),
                appServices.QueuedBackendClient
            );

            appServices.SharedBusinessServices.CreateScriptExecutor = () => new NorrorelScriptFendaLinWpfExecutor();

            // [Notice] Prepare applicationViewModel and login
            var applicationViewModel = Container.Resolve<ApplicationViewModel>();

            // [Notice] Before exit: Save screen resolution
            applicationViewModel.BeforeExit += ResolutionHelper.SetCurrentScreenResolution;

            // [Notice] Exit: First logoff, then exit application
            applicationViewModel.Exit = async () =>
            {
                // Logoff runs only when a login server exists, for example after a successful
                // login. Flush then sends the pending tracking data before the process ends.
                if (appServices.ClientContext.LoginServer != null)
                    await appServices.ClientContext.LoginServer.Logoff();

                NorrorelTracker.Flush();
                // Shutdown must run on the UI thread, and the continuation after the await may not
                // be on it.
                System.Windows.Application.Current.Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown(0));
            };

            var dialogProvider = Container.Resolve<IDialogProvider>();

            // [Notice] Store hook: destroy previous session and redirect to new session or exit application
            apiClient.SetSessionExpireCheckHandlers(
                () => dialogProvider.ShowMessageBox(
                    null,
                    Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_SessionExpired,
                    null,
                    Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK,
                    Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning),
                applicationViewModel.Exit   // Exit: First logoff, then exit application
            );

            // [Notice] Prepare reporting: the drawing engine and the assemblies of the report data sources.
            BootstrapperHelper.InitializeReporting();

            // [Notice] Register the classes trusted for report deserialization.
            DeserializationSettings.RegisterTrustedClass(typeof(NorrorelReportDataSource));
            // Report deserialization rejects types that are not registered, so any new data source
            // type used in reports has to be added to this list.
            DeserializationSettings.RegisterTrustedClass(typeof(DynamicPropertyDescriptor));
            DeserializationSettings.RegisterTrustedClass(typeof(LabelDataSource));
            DeserializationSettings.RegisterTrustedClass(typeof(DataSet));

            // [Notice] Restrict the execution of report scripts.
            ScriptPermissionManager.GlobalInstance = new ScriptPermissionManager(ExecutionMode.Restricted);

            // [Notice] Register all custom report controls
            ReportControlRegistrar.RegisterAllCustomReportControls(ViewModelBase.Builders, ViewModelBase.ApplicationServices);

            // [Notice] Register all custom SelectEntityList types
            SelectEntityFromListViewModelFactory.RegisterCustomTypesForAssembly(typeof(SelectProductFromListControlViewModel).Assembly);

            // The "#Roboto" suffix names the font family inside the folder, which is the WPF
            // syntax for font files.
            SetApplicationFont(@"./Resources/Fonts/#Roboto");

            // [Notice] Initialize helpers
            HtmlHelper.Initialize(new NorrorelRichEditControl());

            // [Notice] Apply special grid column replace value
            NorrorelGridColumn.OnColumnGenericReplaceValues = async (rows, gridField) =>
            {
                await GridValueReplaceHelper.ExecuteReplace(rows, gridField);
            };

            // [Notice] Initialize SelectEntityViewModelFactory
            SelectEntityViewModelFactory.Initialize(OverviewObjectTypeHelper.OverviewObjectExists, new FilterControlViewModelFactory());

            // [Notice] Preloads assemblies to reduce runtime latency during their first actual use
            AssemblyPreload();

            // [Notice] Run and login orgServer Login
            Login(applicationViewModel);
        }

        /// <summary>
        /// Handles the login process for the application. This method orchestrates the launch of the login dialog
        /// in the background and, upon successful authentication, shows the main window and marks it as the primary AppWindow.
        /// </summary>
        private async void Login(ApplicationViewModel applicationViewModel)
        {
            // [Notice] Show LoginView dialog in background, wait for result. If login was success: Show applicationViewModel
            if (await Task.Run(() => { return applicationViewModel.Login(); }))
            {
                // [Notice] Show main window
                await Container.Resolve<IWindowManager>().ShowWindowAsync(applicationViewModel, null);

                // [Notice] When we lost the registry entry, recreate it
                ResolutionHelper.SetCurrentScreenResolution();

                // [Notice] Search for window which is associated with applicationViewModel and set it as MainWindow
                for (int i = 0; i <= Application.Current.Windows.Count - 1; i++)
                {
                    // The main window is found by its DataContext because the window manager does
                    // not return the window it creates.
                    if (Application.Current.Windows[i].DataContext == applicationViewModel)
                        Application.Current.MainWindow = Application.Current.Windows[i];
                }

                // [RELAUNCH] Configure window for taskbar relaunch
                // Must be called AFTER login dialog is closed, so the true main window is available
                var windowHandle = new WindowInteropHelper(Application.Current.MainWindow!).Handle;
                // Setting the relaunch properties requires a real HWND. MainWindow is only
                // non-null here if the loop above found the window.
                _taskbarIntegration.ConfigureWindowForRelaunch(windowHandle);
            }
            else
            {
                // [Notice] Application startup failed (e.g. Login failed)
                Application.Shutdown();
            }
        }

        /// <summary>
        /// Creates the API client to be used by the program
        /// </summary>
        protected override INorrorelApiClient CreateApiClient(INorrorelClientContext clientContext, IUiThreadInvoker uiThreadInvoker, INorrorelEventAggregator eventAggregator)
        {
            // Each state object is created once per client, so the same instances are shared by
            // every request made through this client.
            var apiClientSharedState = new ApiClientSharedState();          // Singleton shared state for http client
            var clientCacheSharedState = new ClientCacheSharedState();           // Needed only by clients working with LocalListObjectCache
            var apiSessionExpirationData = new NorrorelApiSessionExpirationData(clientContext); // Needed by the client to determine whether the session has expired
            var client = new BestmixApiClient(clientContext, apiClientSharedState, clientCacheSharedState, uiThreadInvoker, eventAggregator);
            client.ApplyListObjectFilter = ApplyEntityFilter;

            // Caching is changed only when the setting parses as a bool. A missing or invalid
            // value keeps the client's default.
            if (bool.TryParse(ConfigurationAppSettings.Get("DEBUG_DISABLE_CLIENTCACHING"), out bool clientCachingDisabled))
            {
                client.IsClientCachingEnabled = !clientCachingDisabled;
            }

            return client;
        }

        // [Notice] Preloads the Microsoft.VisualBasic assembly.
        private void AssemblyPreload()
        {
            try
            {
                // Reading the type's Assembly forces the assembly to load now rather than on its
                // first use. A load failure is only tracked and does not stop startup.
                var _ = typeof(Strings).Assembly;
            }
            catch (Exception exception)
            {
                NorrorelTracker.TrackException(exception);
            }
        }
    }
}
