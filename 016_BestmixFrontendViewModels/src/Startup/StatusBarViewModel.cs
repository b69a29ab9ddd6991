/*
 * Backs the application status bar with text for the connected tenant and user, the version,
 * process memory and running background tasks. The memory figure is kept only when the application
 * runs in internal scope: a 5-second timer then re-reads the process's private memory into
 * MemoryUsed. The constructor subscribes to the task manager's background task collection, so each
 * change refreshes BackgroundTasksLabel and each addition highlights it for two seconds. Commands
 * open the background task and notification windows, force a memory cleanup, or queue 5-second
 * test tasks whose behaviour depends on the modifier keys held down.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Session;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Startup.Tools;
using Timer = System.Timers.Timer;

namespace Bestmix.Frontend.ViewModels.Startup
{
    public class StatusBarViewModel : ViewModelBase
    {
        private readonly Process _currentBestmixProcess;
        private double memoryUsed;
        private NotificationManagerViewModel notificationManager = new NotificationManagerViewModel();
        private bool highlightBackgroundTasks = false;
        private int _taskCount;

        public double MemoryUsed
        {
            get { return this.memoryUsed; }
            // Raises MemoryUsage as well, because that translated text is built from this value.
            set
            {
                if (this.memoryUsed == value) return;
                this.memoryUsed = value;
                this.OnPropertyChanged(nameof(MemoryUsage));
                this.OnPropertyChanged(nameof(MemoryUsed));
            }
        }

        public bool ShowDebugInfo => NorrorelApplication.CurrentApplication.IsInternalScope;

        public NotificationManagerViewModel NotificationManager
        {
            get { return this.notificationManager; }
            set
            {
                if (Equals(this.notificationManager, value)) return;
                this.notificationManager = value;
                this.OnPropertyChanged(nameof(ShowNotificationManagerCommand));
                this.OnPropertyChanged(nameof(NotificationManager));
            }
        }

        /// <summary>
        /// With no username the second operand is null, so the label is the tenant text followed by
        /// a trailing space.
        /// </summary>
        public string StatusBarLabel =>
            (string)BestmixToken.UiLabel_ConnectedToTenant.WithParams(ClientContext.Session.Tenant) + " " + (string)(!string.IsNullOrEmpty(ClientContext.Session.Username) ? BestmixToken.UiLabel_LoggedInAs.WithParams(GetUserName(ClientContext.Session.Username)) : null);
        public string MemoryUsage => (string)BestmixToken.UiLabel_MemoryUsage.WithParams(this.MemoryUsed);

        public string BackgroundTasksLabel
        {
            // With no tasks (or no task manager) the label is null, one task shows its own
            // description, and two or more show a translated count, e.g. 3 gives the in-progress
            // text for 3.
            get
            {
                var count = ApplicationServices?.TaskManager?.AllBackgroundTasks?.Count ?? 0;
                switch (count)
                {
                    case 0:
                        return null;
                    case 1:
                        return ApplicationServices.TaskManager.AllBackgroundTasks[0].Description;
                    default:
                        return BestmixToken.UiLabel_BackgroundTasksInProgressCount.WithParams(count).TokenTranslatedValue;
                }
            }
        }

        public ICommand MemoryCleanupCommand => CommandBuilder.Create(o => MemoryClean());

        public ICommand AddTaskCommand => CommandBuilder.Create(o => AddTask());

        public ICommand ShowNotificationManagerCommand => CommandBuilder.Create(o => ShowNotificationManager());

        public ICommand ShowBackgroundTasksCommand => CommandBuilder.Create(o => ShowBackgroundTasks());

        private void ShowBackgroundTasks()
        {
            var backgroundTasksViewModel = new BackgroundTasksViewModel(ApplicationServices.TaskManager);
            DialogProvider.ShowWindow(backgroundTasksViewModel, false, this);
        }

        private void ShowNotificationManager()
        {
            // Only opens in internal scope.
            if (!ShowDebugInfo)
                return;
            DialogProvider.ShowWindow(NotificationManager, false);
        }

        public string Version => (string)BestmixToken.UiLabel_ApplicationVersion.WithParams(ApplicationVersion);
        public string ApplicationVersion => NorrorelApplication.CurrentApplication.Version + " (" + NorrorelApplication.CurrentApplication.EnvironmentCode + ")";

        /// <summary>
        /// _currentBestmixProcess is assigned only when ShowDebugInfo is true; GetMemoryUsage
        /// depends on it, so the timer is started and the first reading taken only in that branch.
        /// </summary>
        public StatusBarViewModel()
        {
            if (ShowDebugInfo)
            {
                this._currentBestmixProcess = Process.GetCurrentProcess();
                var timer = new Timer(5000);
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so MemoryUsed is set
                // off the UI thread every 5000 ms.
                timer.Elapsed += (sender, args) => GetMemoryUsage();
                timer.Start();
                GetMemoryUsage();
            }

            ApplicationServices.TaskManager.AllBackgroundTasks.CollectionChanged += (sender, args) =>
            {
                NotifyOfPropertyChange(() => BackgroundTasksLabel);
                HighlightBackgroundTasksOnNewTasks(args);
            };
        }

        /// <summary>
        /// Being async void, any exception would escape to the caller's context, so all failures go
        /// to ExceptionHandler instead. Removals and resets carry no new items and are ignored.
        /// Each addition starts its own 2-second delay, and the first delay to finish turns the
        /// highlight off.
        /// </summary>
        private async void HighlightBackgroundTasksOnNewTasks(NotifyCollectionChangedEventArgs args)
        {
            try
            {
                var newItems = args.NewItems;
                if (newItems == null || newItems.Count <= 0)
                    return;
                HighlightBackgroundTasks = true;
                await Task.Delay(TimeSpan.FromSeconds(2));
                HighlightBackgroundTasks = false;
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
            }
        }

        public bool HighlightBackgroundTasks
        {
            get { return this.highlightBackgroundTasks; }
            set
            {
                if (this.highlightBackgroundTasks == value)
                    return;
                this.highlightBackgroundTasks = value;
                this.OnPropertyChanged(nameof(HighlightBackgroundTasks));
            }
        }

        /// <summary>
        /// Matches the user code case-insensitively against the cached user list and falls back to
        /// the code itself when no user matches.
        /// </summary>
        public string GetUserName(string userCode)
        {
            var user = ApiClient.ListObjectCache.Get<ListUser>().FirstOrDefault(x => x.Code.Equals(userCode, StringComparison.OrdinalIgnoreCase));
            return user?.Name ?? userCode;
        }

        /// <summary>
        /// Re-raises every property whose text comes from a translation token so bindings pick up
        /// the new language.
        /// </summary>
        public override void OnUiLanguageChanged()
        {
            NotifyOfPropertyChange(() => StatusBarLabel);
            NotifyOfPropertyChange(() => MemoryUsage);
            NotifyOfPropertyChange(() => BackgroundTasksLabel);
            NotifyOfPropertyChange(() => Version);
        }

        [DebuggerStepThrough]
        public void GetMemoryUsage()
        {
            this._currentBestmixProcess.Refresh();
            MemoryUsed = (this._currentBestmixProcess.PrivateMemorySize64.ToDouble() / 1048576).Round(2, MidpointRounding.AwayFromZero);
        }

        public void AddTask()
        {
            // Post-increment, so the first task is numbered 0.
            var taskNum = _taskCount++;
            var dummyIt = Keyboard.IsKeyDown(Key.LeftCtrl);
            bool throwException = Keyboard.IsKeyDown(Key.LeftShift);

            // With Left Ctrl held, the task starts at once and is registered as already running.
            // Otherwise a factory is enqueued so the manager runs such tasks one at a time. With
            // Left Shift held, the task throws after its delay.
            if (dummyIt)
            {
                var dummyTask = Dummy(taskNum, throwException);
                ApplicationServices.TaskManager.RegisterRunningTask($"Dummying {taskNum}".AsToken(), dummyTask);
                return;
            }

            ApplicationServices.TaskManager.EnqueueTask($"Dummying {taskNum} (one at a time)".AsToken(), () => Dummy(taskNum, throwException));
        }

        private static async Task Dummy(int taskNum, bool throwException)
        {
            await Task.Delay(5000);
            if (throwException)
            {
                throw new Exception("Dumb dummy cannot finish his job.");
            }
        }

        /// <summary>
        /// Takes a reading before and after each phase so the effect is visible. Each phase
        /// collects, waits for finalizers, then collects again, so that objects released by
        /// finalizers are reclaimed too. The second phase follows invalidation of the API client
        /// cache, so memory held by that cache can be freed.
        /// </summary>
        public void MemoryClean()
        {
            GetMemoryUsage();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GetMemoryUsage();
            NorrorelApplication.CurrentApplication.ApiClient.InvalidateAllCache();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GetMemoryUsage();
        }
    }
}
