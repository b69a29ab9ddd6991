/*
 * A control whose settings round-trip through a string: read them out, then apply them back.
 */
namespace Norrorel.Framework.UserSettings.Controls;

public interface ISupportsUserSettings
{
    string ReadUserSettingsFromControl();
    void ApplyUserSettingsToControl(string settings);
    IControlUserSetting UserSettings { get; }
}
