/*
 * Looks settings up by NorrorelUserSettingKey; the window variant falls back to a default size of
 * 800 by 600.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.UserSettings.Controls;

public interface IControlUserSettingsVault : IUserSettingsVault
{
    bool ContainsUserSetting(NorrorelUserSettingKey userSettingKey);
    ControlUserSetting GetOrCreateUserSetting(NorrorelUserSettingKey userSettingKey);
    WindowUserSetting GetOrCreateUserSettingForWindow(NorrorelUserSettingKey userSettingKey, double defaultwidth = 800, double defaultheight = 600);
}
