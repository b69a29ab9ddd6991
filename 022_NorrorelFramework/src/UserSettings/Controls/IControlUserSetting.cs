/*
 * Extends IUserSetting with per-control operations; Unregister refreshes the setting by default,
 * and RefreshUserSetting's control parameter defaults to null.
 */
using Norrorel.Framework.UserSettings;

namespace Norrorel.Framework.UserSettings.Controls;

public interface IControlUserSetting : IUserSetting
{
    void Register(ISupportsUserSettings control);
    void Unregister(ISupportsUserSettings control, bool refreshUserSetting = true);
    void ResetInitialSettingsToControl(ISupportsUserSettings control);
    void RefreshUserSetting(ISupportsUserSettings control = null);
    void ReapplyUserSetting(ISupportsUserSettings control);
}
