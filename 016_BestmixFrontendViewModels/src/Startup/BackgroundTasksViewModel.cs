/*
 * Dialog view model that shows the background tasks held by the task manager passed to its
 * constructor. The title, the task collection and the window settings are set once at
 * construction. The collection property raises a change notification only when a different
 * instance is assigned.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Startup
{
    public class BackgroundTasksViewModel : DialogViewModelBase
    {
        #region Constructor
        public BackgroundTasksViewModel(ITaskManager taskManager)
        {
            DialogTitle = BestmixToken.UiLabel_BackgroundTasksInProgress;
            BackgroundTasks = taskManager.AllBackgroundTasks;
            // The window setting is read under the background tasks dialog key; 800 and 450 are
            // passed along for use when that setting has to be created.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.BackgroundTasks_Dialog, 800, 450);
        }
        #endregion

        #region Properties
        public override NorrorelImage Image => NorrorelImage.BestmixLogo;

        private NorrorelObservableCollection<BackgroundTask> _backgroundTasks;
        public NorrorelObservableCollection<BackgroundTask> BackgroundTasks
        {
            get => _backgroundTasks;
            private set
            {
                // Assigning the same collection again returns here, so bindings see no change
                // notification.
                if (Equals(_backgroundTasks, value))
                {
                    return;
                }

                _backgroundTasks = value;
                OnPropertyChanged(nameof(BackgroundTasks));
            }
        }
        #endregion
    }
}
