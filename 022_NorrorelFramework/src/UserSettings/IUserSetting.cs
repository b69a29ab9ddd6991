/*
 * A single setting identified by a string key, holding a serialized string value.
 */
namespace Norrorel.Framework.UserSettings;

public interface IUserSetting
{
    string UserSettingsKey { get; }
    string SerializedValue { get; }

    void OnUserSettingChanged();

    void RefreshUserSetting();
}
