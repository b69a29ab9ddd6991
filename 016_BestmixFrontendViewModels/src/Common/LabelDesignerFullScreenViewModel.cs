/*
 * Holds the state for a full-screen label designer window: the label being edited, the window
 * setting and designer control settings taken from the user settings service, and a delegate that
 * supplies report data for previews. The constructor fills all four, the settings under two
 * separate keys. Each property setter raises a change notification only when the new value differs
 * from the stored one.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;

public class LabelDesignerFullScreenViewModel : ViewModelBase
{
    private LabelDefinition _Label;
    private WindowUserSetting _WindowUserSetting;
    private IControlUserSetting _UserSettings;
    /// <summary>
    /// Stored rather than invoked, so preview data is fetched asynchronously only when a caller
    /// runs the delegate.
    /// </summary>
    private Func<Task<NorrorelReportDataSource>> _GetDataSourceForPreview;

    public LabelDefinition Label
    {
        get => _Label;
        set
        {
            // Skipping equal values avoids a redundant PropertyChanged event, which bound views
            // would otherwise answer by refreshing.
            if (Equals(_Label, value))
            {
                return;
            }

            _Label = value;
            OnPropertyChanged(nameof(Label));
        }
    }


    public WindowUserSetting WindowUserSetting
    {
        get => _WindowUserSetting;
        set
        {
            if (Equals(_WindowUserSetting, value))
            {
                return;
            }

            _WindowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }

    public override NorrorelImage Image => BestmixImage.ReportDefinition;

    public IControlUserSetting UserSettings
    {
        get => _UserSettings;
        set
        {
            if (Equals(_UserSettings, value))
            {
                return;
            }

            _UserSettings = value;
            OnPropertyChanged(nameof(UserSettings));
        }
    }

    public Func<Task<NorrorelReportDataSource>> GetDataSourceForPreview
    {
        get => _GetDataSourceForPreview;
        set
        {
            if (Equals(_GetDataSourceForPreview, value))
            {
                return;
            }

            _GetDataSourceForPreview = value;
            OnPropertyChanged(nameof(GetDataSourceForPreview));
        }
    }

    public LabelDesignerFullScreenViewModel(LabelDefinition label, Func<Task<NorrorelReportDataSource>> getDataSourceForPreview)
    {
        Label = label;
        // Reuses the saved window setting for this key if one exists; otherwise a new one is
        // created from the defaults 1500 and 1000.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Report_FullScreenWindow, 1500d, 1000d);
        // A separate key from the window setting above, so designer control settings are stored
        // apart from the window's own.
        UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Report_FullScreenReportDesigner);
        GetDataSourceForPreview = getDataSourceForPreview;

    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_EntityFullScreen;

}
