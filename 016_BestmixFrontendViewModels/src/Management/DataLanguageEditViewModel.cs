/*
 * Edit screen for a data language. After base initialization it loads or creates the header group
 * box user setting and exposes it through a notifying property so the bound view picks it up.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Management;

public class DataLanguageEditViewModel : EditViewModelBase<DataLanguage>
{
    private IControlUserSetting headerGroupBoxUserSettings;

    public IControlUserSetting HeaderGroupBoxUserSettings
    {
        get => headerGroupBoxUserSettings;
        set
        {
            // Assigning an equal value returns early, so no redundant change notification reaches
            // the UI.
            if (Equals(headerGroupBoxUserSettings, value))
            {
                return;
            }

            headerGroupBoxUserSettings = value;
            OnPropertyChanged(nameof(HeaderGroupBoxUserSettings));
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // This runs only after the base initialization has completed. Assigning through the
        // property raises the change notification.
        HeaderGroupBoxUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.DataLanguage_Edit_HeaderGroupBox);
    }

}
