/*
 * Gathers the frontend's shared services into one IApplicationServices object, so code holding it
 * reaches dialogs, view-model and overview factories, UI-thread invocation, clipboard,
 * screenshots, events, user settings, API clients and task handling through a single reference.
 * The constructor takes fourteen services and stores each in its property; nothing else runs, and
 * no argument is checked for null.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.UserSettings;

using Caliburn.Micro;

using Autofac;

namespace Norrorel.Framework.Frontend.Classes;

/// <summary>
/// DebuggerStepThrough makes the debugger step over this class's constructor and property accessors
/// instead of into them.
/// </summary>
[System.Diagnostics.DebuggerStepThrough]
public class ApplicationServices : IApplicationServices
{
    public Norrorel.Framework.Frontend.Interfaces.Other.ITaskManager TaskManager { get; set; }

    public IQueuedBackendClient QueuedBackendClient { get; set; }

    public INotificationApiClient NotificationApiClient { get; set; }

    /// <summary>
    /// LoginApiClient, TranslationapiClient, SharedBusinessServices and Container have no
    /// constructor parameter, so each stays null until a caller assigns it through its setter.
    /// </summary>
    public ILoginApiClient LoginApiClient { get; set; }

    public ITranslationApiClient TranslationapiClient { get; set; }

    public ISharedBusinessServices SharedBusinessServices { get; set; }

    /// <summary>
    /// Get-only properties like this one are set only in the constructor and cannot be replaced
    /// later; the properties with setters can be swapped by any holder of the object at any time.
    /// </summary>
    public IWaitCursor WaitCursor { get; }

    public Autofac.IContainer Container { get; set; }

    public IDialogProvider DialogProvider { get; }

    public IViewModelFactory ViewModelFactory { get; }

    public IOverviewFactory OverviewFactory { get; }

    public INorrorelClientContext ClientContext { get; }

    public IUiThreadInvoker UiThreadInvoker { get; set; }

    public IClipboardProvider ClipboardProvider { get; set; }

    public IScreenshotProvider ScreenshotProvider { get; set; }

    public IEventAggregator EventAggregator { get; set; }

    public IUserSettingsService UserSettingsService { get; set; }

    public ISharedFunctionExecutorFactory SharedFunctionExecutorFactory { get; set; }

    /// <summary>
    /// Each argument is stored exactly as given, so a null argument shows up only when its property
    /// is first used.
    /// </summary>
    public ApplicationServices(

        INorrorelClientContext clientContext,

        IWaitCursor waitCursor,

        IDialogProvider dialogProvider,
        IViewModelFactory viewModelFactory,
        IUiThreadInvoker uiThreadInvoker,

        IClipboardProvider clipboardProvider,

        IScreenshotProvider screenshotProvider,

        IEventAggregator eventAggregator,

        IUserSettingsService userSettingsservice,

        INotificationApiClient notificationApiClient,

        ISharedFunctionExecutorFactory sharedFunctionExecutorFactory, ITaskManager taskManager, IQueuedBackendClient queuedBackendClient

        ,IOverviewFactory overviewFactory
        )
    {
        WaitCursor = waitCursor;

        DialogProvider = dialogProvider;

        ViewModelFactory = viewModelFactory;

        UiThreadInvoker = uiThreadInvoker;

        ClipboardProvider = clipboardProvider;

        ScreenshotProvider = screenshotProvider;

        ClientContext = clientContext;

        EventAggregator = eventAggregator;

        UserSettingsService = userSettingsservice;

        NotificationApiClient = notificationApiClient;

        SharedFunctionExecutorFactory = sharedFunctionExecutorFactory;

        TaskManager = taskManager;

        QueuedBackendClient = queuedBackendClient;

        OverviewFactory= overviewFactory;
    }
}
