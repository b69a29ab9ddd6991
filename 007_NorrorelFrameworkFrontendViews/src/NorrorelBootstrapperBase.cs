/*
 * Abstract Caliburn.Micro bootstrapper for a WPF frontend that connects an Autofac container to
 * Caliburn's service location and runs the framework's startup sequence. The constructor hooks the
 * application's startup, unhandled-exception and exit events and routes configuration lookups to
 * ConfigurationAppSettings. A derived class supplies the assemblies, image settings, header form
 * builder and API client factory, then calls RunFrameworkStartup. That method builds the
 * container, sets up tracking and the enum, meta-model and shared-function infrastructure, and
 * assigns static hooks used by view models, wizards and controls. GetInstance, GetAllInstances and
 * BuildUp all read Container, so they only work after RunFrameworkStartup has assigned it.
 */
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Frontend.ViewModels.Wrappers;
using Norrorel.Framework.Frontend.Views;
using Norrorel.Framework.Frontend.Views.Wrappers;
using Norrorel.Framework.Frontend.WpfControls.Behaviors;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls.Charting;
using Norrorel.Framework.Frontend.WpfControls.Controls.Navigation;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Session;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Tracking.Initializers;
using Norrorel.Framework.Translations;
using Norrorel.Framework.UserSettings;
using BestmixEnvironmentConfiguration = Jaldatia.Shared.Environment.JaldatiaEnvironmentConfiguration;
using BestmixTelemetryInitializer = Jaldatia.Shared.Environment.JaldatiaTelemetryInitializer;
using Caliburn.Micro;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using System.Windows.Media;
using Autofac;
using System.Windows.Controls;
using DxConventions = Norrorel.Framework.Frontend.WpfControls.Helpers.DxConventions;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using NorrorelViewLocatorConfigurator = Norrorel.Framework.Frontend.Views.NorrorelViewLocatorConfigurator;

namespace Norrorel.Framework.Frontend.Views
{
    /// <summary>
    /// Derived classes provide the assemblies and factories below; the base class only consumes
    /// them during container building and RunFrameworkStartup.
    /// </summary>
    public abstract class NorrorelBootstrapperBase : BootstrapperBase
    {
        /// <summary>
        /// Kept after construction so RunFrameworkStartup can hand it to
        /// UserSessionTelemetryInitializer.
        /// </summary>
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Passed to ViewModelFactory.RegisterForAssemblies while the container is built.
        /// </summary>
        protected abstract Type CommonOverviewModelType { get; }

	    /// <summary>
        /// Override this member to return the assembly containing the view models.
        /// </summary>
        /// <returns>An assembly</returns>
        protected abstract Assembly AssemblyContainingViewModels { get; }

        /// <summary>
        /// Scanned for concrete registrations of types whose names end in "View", and returned from
        /// SelectAssemblies so Caliburn can locate views there.
        /// </summary>
        protected abstract Assembly AssemblyContainingViews { get; }
        protected abstract Assembly AssemblyContainingResources { get; }

	    /// <summary>
	    /// Read twice during startup: once for domain enums and once for the meta model.
	    /// </summary>
	    protected abstract Assembly AssemblyContainingDomain { get; }

        /// <summary>
        /// Registered with SharedFunctionExecutorFactory before the import/export assembly below.
        /// </summary>
        protected abstract Assembly AssemblyContainingSharedFunctionExecutors { get; }

	    protected abstract Assembly AssemblyContainingSharedFunctionExecutorsForImportExport { get; }

        /// <summary>
        /// Copied to the static NorrorelImage settings during startup.
        /// </summary>
        protected abstract string ImageResourcePack { get; }
        /// <summary>
        /// Also passed to NorrorelResourceValidator together with the resources assembly argument.
        /// </summary>
        protected abstract string ImagePath { get; }
        /// <summary>
        /// Called once in RunFrameworkStartup; the result is shared by every view model through
        /// ViewModelBase.Builders.
        /// </summary>
        protected abstract IHeaderFormContextBuilder CreateHeaderFormContextBuilder();

        /// <summary>
        /// Invoked by Autofac on the first resolution of INorrorelApiClient; the registration is a
        /// singleton, so this runs at most once per container.
        /// </summary>
        protected abstract INorrorelApiClient CreateApiClient(
            INorrorelClientContext clientContext,
            IUiThreadInvoker uiThreadInvoker,
            INorrorelEventAggregator eventAggregator);

	    /// <summary>
	    /// Passing false keeps Caliburn from attaching to the application itself, which is why the
	    /// events are wired here by hand; System.Windows.Application.Current must already exist
	    /// when this constructor runs.
	    /// </summary>
	    protected NorrorelBootstrapperBase(IConfiguration configuration):base(false)
        {
	        _configuration = configuration;
            Application = System.Windows.Application.Current;
            Application.Startup += OnStartup;
            Application.DispatcherUnhandledException += OnUnhandledException;
            Application.Exit += OnExit;

            // The lambda reads the configuration indexer on each lookup, so values are resolved
            // when requested rather than copied here.
            ConfigurationAppSettings.Initialize(key => configuration[key]);
        }

        /// <summary>
        /// Stays null until RunFrameworkStartup builds it; the private setter limits assignment to
        /// this class.
        /// </summary>
        protected IContainer Container { get; private set; }

        protected void SetApplicationFont(string fontFamilyName)
        {
            // The trailing separator makes the Uri a directory base, so the font family name is
            // resolved relative to the executable's folder.
            var executionDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
            var fontFamily = new FontFamily(new Uri(executionDirectory), fontFamilyName);

            // The class handler fires on every Control's Loaded event for the rest of the process;
            // calling this method twice registers a second handler.
            EventManager.RegisterClassHandler(typeof(Control), FrameworkElement.LoadedEvent, new RoutedEventHandler((d, _) =>
            {
                // Band diagram items keep their own font; every other loaded control gets the
                // application font.
                if (d is not BandDiagramItemBase)
                {
                    ((Control)d).FontFamily = fontFamily;
                }
            }));

            // Navigation bar groups take the font from a static property instead of the Loaded
            // handler.
            NorrorelNavBarGroup.FontFamily = fontFamily;
        }

        /// <summary>
        /// Resolves a service from the Autofac container.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="key">Key - optional.</param>
        /// <returns>The located service.</returns>
        protected sealed override object GetInstance(Type serviceType, string key)
        {
	        // Resolution is by type alone; the key only appears in the exception message, and the
	        // IsRegistered check turns an unknown type into that message instead of an Autofac
	        // error.
	        if (Container.IsRegistered(serviceType))
				return Container.Resolve(serviceType);

	        throw new Exception($"Could not locate any instances of contract {key ?? serviceType.Name}.");
        }

        /// <summary>
        /// Resolves all registered services of a type from the Autofac container.
        /// </summary>
        /// <param name="serviceType">The service to locate.</param>
        /// <returns>The located services.</returns>
        protected sealed override IEnumerable<object> GetAllInstances(Type serviceType)
                {
	        // Resolving IEnumerable<T> makes Autofac return every registration of the service, or
	        // an empty sequence when there is none.
	        return Container.Resolve(
		        typeof(IEnumerable<>).MakeGenericType(serviceType)) as IEnumerable<object>;
        }

        /// <summary>
        /// Injects properties of an instance from the Autofac container.
        /// </summary>
        /// <param name="instance">The instance to perform injection on.</param>
        protected sealed override void BuildUp(object instance)
                {
	        // Only properties are injected; constructor dependencies of the instance are not
	        // touched.
	        Container.InjectProperties(instance);
        }

        protected sealed override IEnumerable<Assembly> SelectAssemblies()
        {
	        return new List<Assembly> { AssemblyContainingViews, typeof(ClassicDialogWrapperView).Assembly }.Distinct();
        }

	    /// <summary>
	    /// Singleton services are created eagerly here and registered as instances, so
	    /// DialogProvider, TaskManager and the factory share exactly the same objects that the
	    /// container hands out. The factory receives the container only after Build, because it is
	    /// created before the container exists.
	    /// </summary>
	    private IContainer BuildAutofacContainer()
	    {
			var builder = new ContainerBuilder();

		    // Both the application assembly and the framework's dialog wrapper assembly are
		    // scanned; abstract view models are excluded and each resolution creates a new
		    // instance.
		    builder.RegisterAssemblyTypes(AssemblyContainingViewModels, typeof(ClassicDialogWrapperViewModel).Assembly)
			    .Where(type => type.Name.EndsWith("ViewModel") && !type.IsAbstract)
				.AsSelf()
				.InstancePerDependency();

		    builder.RegisterAssemblyTypes(AssemblyContainingViews, typeof(ClassicDialogWrapperView).Assembly)
			    .Where(type => type.Name.EndsWith("View"))
				.AsSelf()
				.InstancePerDependency();

			builder.Register(c => new WindowManager()).As<IWindowManager>().SingleInstance();

	        var eventAggregator = new NorrorelEventAggregator();

			// One aggregator instance serves both the Caliburn and the Norrorel interface, so
			// messages published through either reach the same subscribers.
			builder.Register(c => eventAggregator).As<IEventAggregator>().SingleInstance();
			builder.Register(c => eventAggregator).As<INorrorelEventAggregator>().SingleInstance();
		    
			var waitCursor = new WaitCursor();

			builder.Register(c => waitCursor).As<IWaitCursor>().SingleInstance();

			var viewmodelFactory = new ViewModelFactory();

		    viewmodelFactory.RegisterForAssemblies(builder, CommonOverviewModelType, AssemblyContainingViewModels, typeof(ClassicDialogWrapperViewModel).Assembly);

			builder.Register(c => viewmodelFactory).As<IViewModelFactory>().SingleInstance();

			// The dialog provider reuses the wait cursor and view model factory created above
			// rather than resolving new ones.
			var dialogProvider = new DialogProvider(waitCursor, viewmodelFactory);

			builder.Register(c => dialogProvider).As<IDialogProvider>().SingleInstance();
			builder.Register(c => dialogProvider).As<INotificationProvider>().SingleInstance();
			builder.RegisterType<NotificationApiClient>().As<INotificationApiClient>().SingleInstance();

			// The same context instance is handed to the static NorrorelContext and registered
			// under both interfaces, so static and injected callers share one state.
			var context = new NorrorelClientContext();
	        // Assigning the static context before registration lets code without container access
	        // see the same state that injected callers get.
	        NorrorelContext.InitializeForFrontend(context);

		    builder.Register(c => context).As<INorrorelClientContext>().SingleInstance();
		    builder.Register(c => context).As<INorrorelContext>().SingleInstance();

		    var taskManager = new TaskManager(dialogProvider);
		    // The task manager is started during container building, before Build is called.
		    taskManager.Run();

			builder.Register(t => taskManager).As<ITaskManager>().SingleInstance();
		    
			builder.RegisterType<ClipboardProvider>().As<IClipboardProvider>().SingleInstance();
			builder.RegisterType<ScreenshotProvider>().As<IScreenshotProvider>().SingleInstance();
			builder.RegisterType<UiThreadInvoker>().As<IUiThreadInvoker>().SingleInstance();
			builder.RegisterType<UserSettingsService>().As<IUserSettingsService>().SingleInstance();
			
			builder.RegisterType<SharedFunctionExecutorFactory>().As<ISharedFunctionExecutorFactory>().SingleInstance();

	        // Dependencies come from the container, so a derived class overriding one of these
	        // services in ExtendContainerBuilder also affects the API client.
	        builder.Register(c => CreateApiClient(
				c.Resolve<INorrorelClientContext>(),
				c.Resolve<IUiThreadInvoker>(),
				c.Resolve<INorrorelEventAggregator>())).As<INorrorelApiClient>().SingleInstance();

			builder.RegisterType<ApplicationServices>().As<IApplicationServices>().SingleInstance();
			// No lifetime is given, so each resolution reads SharedBusinessServices again from the
			// singleton application services.
			builder.Register(c => c.Resolve<IApplicationServices>().SharedBusinessServices).As<ISharedBusinessServices>();

			// Runs after all framework registrations; with Autofac's default ordering, a later
			// registration for the same service wins, letting derived classes replace framework
			// services.
			ExtendContainerBuilder(builder);

			var container = builder.Build();

			viewmodelFactory.Container = container;
			return container;
		}

	    protected virtual void ExtendContainerBuilder(ContainerBuilder builder)
	    {
	    }

		/// <summary>
		/// Order matters here: conventions and view location are set before the container is built,
		/// and the container must exist before anything below resolves services or the static view
		/// model hooks are assigned.
		/// </summary>
		protected void RunFrameworkStartup(Assembly assemblyContainingResources, BestmixEnvironmentConfiguration environmentConfiguration)
        {
	        DxConventions.Install();

			// Turns layout rounding off on every ThemedWindow as it loads.
			EventManager.RegisterClassHandler(typeof(ThemedWindow),
				FrameworkElement.LoadedEvent,
		        new RoutedEventHandler((sender, _) => ((sender as ThemedWindow)!).UseLayoutRounding = false));

			NorrorelViewLocatorConfigurator.Configure();

	        Container = BuildAutofacContainer();
			
	        NorrorelSession.RunningServerSide = false;
	        
	        NorrorelTrackerSettings? trackerSettings;
	        // If the tracker settings cannot be read, the user sees a configuration error dialog
	        // and Shutdown is requested; trackerSettings is left null for the tracker
	        // initialization below.
	        try
	        {
		        trackerSettings = NorrorelTrackerSettings.FromConfiguration();
	        }
	        catch (Exception ex)
	        {
		        trackerSettings = null;

		        var window = new NorrorelWindow { Width = 500, Height = 250, Padding = new Thickness(10), WindowStartupLocation = WindowStartupLocation.CenterScreen,
			        TranslateToken = "Configuration Error".AsToken(),
			        Content =
				        $"The application environment configuration is invalid or incomplete.\n\n{ex.Message}\n\nPlease contact your application administrator."
		        };
		        window.ShowDialog();

		        Application.Shutdown();
	        }

	        // Returns the same context instance that was passed to
	        // NorrorelContext.InitializeForFrontend.
	        var norrorelContext = Container.Resolve<INorrorelContext>();

	        var telemetryInitializers = new List<ITelemetryInitializer>
	        {
		        new BestmixTelemetryInitializer("Frontend", environmentConfiguration),
		        new UserSessionTelemetryInitializer(new FrontendUserSessionProvider(norrorelContext), _configuration)
	        };

	        NorrorelTracker.Initialize(trackerSettings, telemetryInitializers, "Frontend");
	        // The monitor is assigned only when the registered client is the concrete
	        // NotificationApiClient; a replacement registered in ExtendContainerBuilder is left
	        // alone.
	        if (Container.Resolve<INotificationApiClient>() is NotificationApiClient apiNotificationClient)
	        {
		        apiNotificationClient.Monitor = NorrorelTracker.Monitor;
	        }

			ApplicationThemeHelper.ApplicationThemeName = "Office2016White";

	        NorrorelImage.ImageResourcePack = ImageResourcePack;
			NorrorelImage.ImagePath = ImagePath;

			// Switches off DevExpress's detection of cross-thread access for grid and tree list
			// data controllers.
			DXGridDataController.DisableThreadingProblemsDetection = true;
			TreeListDataController.DisableThreadingProblemsDetection = true;

	        // The StopWatchTimer spans the whole block, so the timing covers enum, meta-model,
	        // shared function and resource initialization together.
	        using(new StopWatchTimer("Initializing NorrorelEnum infrastructure"))
	        {
		        NorrorelEnumInitializer.InitDomainEnumsForAssembly(AssemblyContainingDomain);
		        NorrorelMetaModelInitializer.InitMetaModelFromAssembly(AssemblyContainingDomain);
		        SharedFunctionExecutorFactory.InitializeForAssembly(AssemblyContainingSharedFunctionExecutors);
		        SharedFunctionExecutorFactory.InitializeForAssembly(AssemblyContainingSharedFunctionExecutorsForImportExport);

		        NorrorelTranslateToken.InitializeForTranslationProvider(null, null);
				NorrorelResourceValidator.Validate(assemblyContainingResources, ImagePath);
	        }

	        var commandBuilder = new CommandBuilder();
            var dynamicQueryBuilder = new DynamicQueryBuilder(new DxCriteriaConverter());
	        var headerFormContextBuilder = CreateHeaderFormContextBuilder();
            var gridContextBuilder = new GridContextBuilder(new UserSettingsService());
	        var buttonsBuilder = new ButtonBuilder(commandBuilder);
			// Stored statically, so all view models share one set of builders for the
			// application's lifetime.
			ViewModelBase.Builders = new BuilderServices(gridContextBuilder, headerFormContextBuilder, buttonsBuilder, dynamicQueryBuilder, commandBuilder);

	        RelayCommand.UiThreadInvoker = Container.Resolve<IUiThreadInvoker>();

            var applicationServices = Container.Resolve<IApplicationServices>();
	        // The application services receive the container only after being resolved from it,
	        // then are shared statically with view models and both wizard contexts.
	        applicationServices.Container = Container;
	        ViewModelBase.ApplicationServices = applicationServices;

	        WizardExContext.ApplicationServices = applicationServices;
	        WizardContext.ApplicationServices = applicationServices;

	        InitializePredefinedColorPalettes();

			ApplyWpfClientOverrides();

	        KeyBindingHelper.RegisterForAllFrameworkElements();

			// For a popped-out tab, the window hosting the view is brought to the front, and if
			// its DataContext is a conductor the tab's view model is activated in it; views that
			// are not dependency objects or have no window are ignored.
			TabManager.ActivatePoppedOutTabWindow = async (NorrorelViewModel) =>
			{
				if (NorrorelViewModel.View is DependencyObject dependencyObject)
				{
					var window = Window.GetWindow(dependencyObject);
					if (window != null)
					{
						window.Activate();

						if (window.DataContext is ConductorBaseWithActiveItem<IScreen> conductor)
						{
							await conductor.ActivateItemAsync((IScreen)NorrorelViewModel);
						}
					}
				}
			};

	        // The chained assignment gives the label and the text box the same delegate, which
	        // returns the dialog's Result after it closes.
	        NorrorelMultiLanguageLabel.ShowEditLocaleDialog =
				NorrorelMultiLanguageTextBox.ShowEditLocaleDialog =
					async (
						NorrorelTranslateToken token,
						MultiLanguageText multiText,
						int? maxlength,
						string footerText,
				        bool allowRichTextFormat,
				        bool isEditable) =>
					{
						var dialog = new LocaleEditDialogViewModel(token, multiText, maxlength, footerText, allowRichTextFormat, isEditable);
						await ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog);
						return dialog.Result;
					};

			// Filter editing uses the classic dialog style and returns the dialog provider's task
			// without awaiting it.
			NorrorelFilterEditTextBox.ShowFilterEditDialog = (token, filter, fields, setValue) =>
			{
				var dialogProvider = Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase.ApplicationServices.DialogProvider;

				var dialog = new FilterEditorDialogViewModel(token, filter, fields, setValue)
				{
					UseModernStyle = false
				};
				return dialogProvider.ShowDialog(dialog);
			};
			
			// Both lambdas read the client context on every call, so changing the current or
			// available data languages takes effect without reassigning them.
			MultiLanguageTextExtensions.GetCurrentDataLanguageId = () => ViewModelBase.ApplicationServices.ClientContext.CurrentDataLanguageId;

			MultiLanguageText.SetAvailableDataLanguagesFunc(() => ViewModelBase.ApplicationServices.ClientContext.AvailableDataLanguages);

			// With explicit shutdown, closing windows never ends the application; only a call to
			// Application.Shutdown does.
			Application.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

		/// <summary>
		/// Fills each predefined chart palette's color names in place from the palette helper,
		/// looked up by palette name.
		/// </summary>
		private void InitializePredefinedColorPalettes()
		{
			var palettes = NorrorelColorPalette.GetPredefinedChartColorPalettes();
			var helper = new NorrorelChartPaletteHelper();

			palettes.ForEach((p) =>
			{
				var colors = helper.GetColorNamesForChartPalette(p.Name);
				p.ColorNames = colors;
			});
		}


		/// <summary>
		/// Override this to set application specific wpf values
		/// </summary>
		protected virtual void ApplyWpfClientOverrides()
	    {
	    }

	    /// <summary>
	    /// Handles exceptions that were not handled on the dispatcher.
	    /// </summary>
	    /// <param name="sender">The sender.</param>
	    /// <param name="e">The args.</param>
	    protected sealed override void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The base handler runs first; the exception is then handled here and marked as
            // handled regardless of the outcome.
            base.OnUnhandledException(sender, e);

            var unhandledException = e.Exception;

            try
            {
				// If ExceptionHandler itself throws, the catch block falls back to a plain message
				// box with the exception's type and message.
				ExceptionHandler.Handle(unhandledException);
            }
            catch
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => MessageBox.Show($"An unhandled exception occurred: {unhandledException.Message}",
                    $"Exception: {unhandledException.GetType().Name}"));

                // With a debugger attached execution breaks here; otherwise Debugger.Launch asks
                // whether one should be attached.
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                else
                {
                    Debugger.Launch();
                }
            }

            // Marking the exception handled stops WPF from terminating the application because of
            // it.
            e.Handled = true;
        }
	}
}
