/*
 * Runs the launcher's startup sequence: Velopack hooks, telemetry and logging, global exception
 * handlers, a self-update, then the B2C authentication flow.
 */
using System.Windows;
using System.Windows.Threading;
using Jaldatia.Launcher.Dtos;
using Jaldatia.Launcher.Helpers;
using Jaldatia.Launcher.Managers;
using Jaldatia.Launcher.Tracking;
using Velopack;

namespace Jaldatia.Launcher.Views;

public partial class App : Application
{
	protected override async void OnStartup(StartupEventArgs e)
	{
		// Velopack's install and update hooks are handled first, before the application sets
		// anything else up.
		VelopackApp.Build().Run();
		base.OnStartup(e);

		// Closing windows no longer ends the process; only an explicit Shutdown, as in LogAndExit,
		// does, so dialogs can come and go between steps.
		Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
		AppTelemetry.Initialize();
		AppTelemetry.TrackEvent("\n\nLauncherStarted", new Dictionary<string, string>
		{
			{ "AppVersion", typeof(App).Assembly.GetName().Version?.ToString() ?? "unknown" }
		});
		Logger.Info("Launcher started");

		SetExceptionHandlers();

		var updateManager = new VelopackUpdater(VelopackConfiguration.ReadFromConfig());
		await updateManager.RunUpdateAsync();

		var launchFlowManager = new LaunchFlowManager();
		await launchFlowManager.StartAuthenticateB2C();
	}

	private void SetExceptionHandlers()
	{
		//*For Application thread
		DispatcherUnhandledException +=
			(_, args) => LogAndExit(args.Exception);
		//*For Non-UI Thread or Task
		TaskScheduler.UnobservedTaskException +=
			(_, args) => LogAndExit(args.Exception);
		//*For remaining Non-UI ( Backgroud ) threads 
		AppDomain.CurrentDomain.UnhandledException +=
			(_, args) => LogAndExit((Exception)args.ExceptionObject);
	}

	/// <summary>
	/// Telemetry is tracked and flushed before the modal dialog blocks, so the report is sent even
	/// if the user never dismisses the dialog.
	/// </summary>
	private static void LogAndExit(Exception ex)
	{
		AppTelemetry.TrackException(ex);
		Logger.Error("Exception occured", ex);
		AppTelemetry.Flush();
		var errorView = new ErrorView("Exception occurred", ex.Message);
		errorView.ShowDialog();
		Current.Shutdown();
	}
}
