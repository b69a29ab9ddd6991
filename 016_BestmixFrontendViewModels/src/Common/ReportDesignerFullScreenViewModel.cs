/*
 * Holds the state a full-screen report designer view binds to: the report being edited, its report
 * type label, and two persisted user settings, one for the window and one for the designer
 * control. The constructor fills every property, taking both settings from the user settings
 * service's get-or-create calls under fixed keys, so the view finds them ready right after
 * construction. Each property raises a change notification only when the assigned value differs
 * from the stored one. The image and display token are fixed and do not depend on the report.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Reporting.Common;

namespace Bestmix.Frontend.ViewModels.Common
{
    public class ReportDesignerFullScreenViewModel : ViewModelBase
    {
        private INorrorelReport _report;
        private WindowUserSetting _userSettingControl;
        private ReportTypeLabel _reportTypeLabel;
        private IControlUserSetting _reportDesignerUserSettings;

        public INorrorelReport Report
        {
            get { return _report; }
            set
            {
                // The static object.Equals is used, so assigning null when the field is already
                // null returns early without raising a notification.
                if (Equals(_report, value))
                {
                    return;
                }
                _report = value;
                OnPropertyChanged(nameof(Report));
            }
        }

        public WindowUserSetting WindowUserSetting
        {
            get { return _userSettingControl; }
            set
            {
                if (Equals(_userSettingControl, value))
                {
                    return;
                }
                _userSettingControl = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }

        public ReportTypeLabel ReportTypeLabel
        {
            get { return _reportTypeLabel; }
            // The setter is private, so only the constructor assigns this label.
            private set
            {
                // This compares with == rather than Equals, unlike the other setters in this
                // class.
                if (_reportTypeLabel == value)
                {
                    return;
                }
                _reportTypeLabel = value;
                OnPropertyChanged(nameof(ReportTypeLabel));
            }
        }

        public override NorrorelImage Image => BestmixImage.ReportDefinition;

        public IControlUserSetting UserSettings
        {
            get { return _reportDesignerUserSettings; }
            set
            {
                if (Equals(_reportDesignerUserSettings, value))
                {
                    return;
                }
                _reportDesignerUserSettings = value;
                OnPropertyChanged(nameof(UserSettings));
            }
        }

        public ReportDesignerFullScreenViewModel(INorrorelReport report, ReportTypeLabel reportTypeLabel)
        {
            Report = report;
            ReportTypeLabel = reportTypeLabel;
            // The window setting is requested under its own key with the two fixed values passed
            // to the get-or-create call, separately from the designer control setting below.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Report_FullScreenWindow, 1500, 1000);
            // Stored under a different key from the window setting, so the window and the designer
            // control keep their persisted settings apart.
            UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Report_FullScreenReportDesigner);
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_EntityFullScreen;
    }
}
