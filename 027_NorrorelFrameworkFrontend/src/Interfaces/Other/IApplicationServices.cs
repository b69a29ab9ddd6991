/*
 * Bundles the application-wide services a view model needs behind one interface: API clients,
 * dialogs, factories, UI thread access, clipboard, screenshots, user settings, event aggregation,
 * background tasks and the Autofac container. Most members are get-only. The three API clients,
 * the task manager, the shared business services and the container have setters, so they can be
 * assigned after the implementing object exists.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.UserSettings;
using System.Diagnostics;

namespace Norrorel.Framework.Frontend.Interfaces.Other;

/// <summary>
/// The application services become available everywhere but are injected trough autofac anyway
/// </summary>
public interface IApplicationServices
{
    INotificationApiClient NotificationApiClient { [DebuggerStepThrough] get; set; }
    ILoginApiClient LoginApiClient { [DebuggerStepThrough] get; set; }
    ITranslationApiClient TranslationapiClient { [DebuggerStepThrough] get; set; }
    IWaitCursor WaitCursor { [DebuggerStepThrough] get; }
    IDialogProvider DialogProvider { [DebuggerStepThrough] get; }
    IViewModelFactory ViewModelFactory { [DebuggerStepThrough] get; }
    IOverviewFactory OverviewFactory { [DebuggerStepThrough] get; }
    INorrorelClientContext ClientContext { [DebuggerStepThrough] get; }
    IUiThreadInvoker UiThreadInvoker { [DebuggerStepThrough] get; }
    IClipboardProvider ClipboardProvider { [DebuggerStepThrough] get; }
    IScreenshotProvider ScreenshotProvider { [DebuggerStepThrough] get; }
    /// <summary>
    /// Caliburn.Micro's event aggregator, used for publish and subscribe messaging between
    /// components.
    /// </summary>
    Caliburn.Micro.IEventAggregator EventAggregator { [DebuggerStepThrough] get; }
    IUserSettingsService UserSettingsService { [DebuggerStepThrough] get; }
    ISharedFunctionExecutorFactory SharedFunctionExecutorFactory { [DebuggerStepThrough] get; }
    ITaskManager TaskManager { [DebuggerStepThrough] get; set; }
    ISharedBusinessServices SharedBusinessServices { [DebuggerStepThrough] get; set; }
    IQueuedBackendClient QueuedBackendClient { [DebuggerStepThrough] get; }
    /// <summary>
    /// The only member whose accessors carry no DebuggerStepThrough attribute.
    /// </summary>
    Autofac.IContainer Container { get; set; }
}
