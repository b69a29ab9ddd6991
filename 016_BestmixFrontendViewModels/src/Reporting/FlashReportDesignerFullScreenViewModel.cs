/*
 * View model for a full-screen report designer. It holds the report, a label for the report's type
 * and two stored per-user settings, one for the window and one for the designer control. The
 * constructor sets Report and ReportTypeLabel from its arguments, then gets or creates both
 * settings. All four properties are therefore set once construction ends. Each setter raises
 * PropertyChanged only when the value actually changes, so assigning an equal value does not
 * refresh bindings.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting.Common;
using System.ComponentModel;

namespace Bestmix.Frontend.ViewModels.Reporting;

public class FlashReportDesignerFullScreenViewModel : ViewModelBase
{
    private INorrorelReport report;
    private WindowUserSetting windowUserSetting;
    private ReportTypeLabel reportTypeLabel;
    private IControlUserSetting userSettings;
    public INorrorelReport Report { get => report; set { if (object.Equals(report, value)) return; report = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Report))); } }
    public WindowUserSetting WindowUserSetting { get => windowUserSetting; set { if (object.Equals(windowUserSetting, value)) return; windowUserSetting = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(WindowUserSetting))); } }
    /// <summary>
    /// Compared with ==, not object.Equals, and the setter is private, so only this class can
    /// change the label.
    /// </summary>
    public ReportTypeLabel ReportTypeLabel { get => reportTypeLabel; private set { if (reportTypeLabel == value) return; reportTypeLabel = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReportTypeLabel))); } }

    public override NorrorelImage Image => BestmixImage.ReportDefinition;
    public IControlUserSetting UserSettings { get => userSettings; set { if (object.Equals(userSettings, value)) return; userSettings = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(UserSettings))); } }

    public FlashReportDesignerFullScreenViewModel(INorrorelReport report, ReportTypeLabel reportTypeLabel)
    {
        Report = report;
        ReportTypeLabel = reportTypeLabel;

        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Report_FullScreenWindow, 1500, 1000);

        // Uses its own key, separate from the window setting, so the designer control's settings
        // are stored apart from the window size.
        UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Report_FullScreenReportDesigner);
    }

    /// <summary>
    /// Every instance returns the same token, whatever the values of Report or ReportTypeLabel.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_EntityFullScreen;


}
