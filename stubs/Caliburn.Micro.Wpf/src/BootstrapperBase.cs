// Stand-in for Caliburn.Micro's WPF BootstrapperBase (Caliburn.Micro.Platform, not served): wires IoC to the
// container hooks, fills AssemblySource and hooks the application's events.
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        /// <summary>The application the bootstrapper serves.</summary>
        protected Application Application { get; set; }

        /// <summary>Runs once: platform provider, assemblies, Configure, then the IoC hooks.</summary>
        public void Initialize()
        {
            if (_isInitialized)
                return;
            _isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();

            if (_useApplication)
            {
                Application = Application.Current;
                Application.Startup += OnStartup;
                Application.DispatcherUnhandledException += OnUnhandledException;
                Application.Exit += OnExit;
            }

            // Caliburn.Micro checks for design mode here and then runs StartDesignTime; this stub
            // always runs StartRuntime.
            StartRuntime();
        }

        protected virtual void StartRuntime()
        {
            AssemblySource.Instance.Clear();
            foreach (var assembly in SelectAssemblies())
            {
                if (!AssemblySource.Instance.Contains(assembly))
                    AssemblySource.Instance.Add(assembly);
            }

            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        protected virtual void Configure()
        {
        }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected virtual object GetInstance(Type service, string key)
        {
            // Here every service type goes straight to Activator.CreateInstance, unlike
            // Caliburn.Micro's default, which first swaps IWindowManager for WindowManager; an
            // IWindowManager request that is not overridden throws here.
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }

        /// <summary>Shows the view model resolved for <paramref name="viewModelType"/> as the root window.</summary>
        protected Task DisplayRootViewForAsync(Type viewModelType, IDictionary<string, object> settings = null)
        {
            var windowManager = IoC.Get<IWindowManager>();
            return windowManager.ShowWindowAsync(IoC.GetInstance(viewModelType, null), null, settings);
        }

        protected Task DisplayRootViewForAsync<TViewModel>(IDictionary<string, object> settings = null)
        {
            return DisplayRootViewForAsync(typeof(TViewModel), settings);
        }
    }
}
