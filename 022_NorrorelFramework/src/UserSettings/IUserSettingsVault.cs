/*
 * Stores settings as string key/value pairs. Settings are attached under a key, and values are
 * read or written singly or in bulk, with control notification off by default.
 */
namespace Norrorel.Framework.UserSettings
{
    public interface IUserSettingsVault
    {
        void AddUserSetting(IUserSetting usersetting, string key);
        void RemoveUserSetting(IUserSetting usersetting);
        void RefreshUserSetting(string key);
        void SetAllKeyValues(IDictionary<string, string> allSettings, bool notifyControls = false);
        void ResetAll();
        IDictionary<string, string> GetAllKeyValues();
        string GetValueForKey(string key);
        void SetValueForKey(string key, string value, bool notifyControl = false);
    }
}
