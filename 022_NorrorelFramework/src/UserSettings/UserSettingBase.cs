/*
 * Base for a setting that stores nothing itself: its value and its default are read from and
 * written to the vault under UserSettingsKey and UserSettingsKey plus "_Default", for example
 * "MainGrid" and "MainGrid_Default". Under the NoSetting key every read gives null and every write
 * does nothing, so such a setting never touches the vault.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.UserSettings {
    public abstract class UserSettingBase : IUserSetting {
        public static readonly string DefaultSuffix = "_Default";

        protected readonly IUserSettingsVault UserSettingsVault;

        protected UserSettingBase(NorrorelUserSettingKey userSettingKey, IUserSettingsVault vault) {
            // Only the key's Name is kept; a null key throws NullReferenceException here.
            UserSettingsKey = userSettingKey.Name;
            UserSettingsVault = vault;
        }

        public string UserSettingsKey { get; }
        private string UserSettingsKeyDefault => UserSettingsKey + DefaultSuffix;

        public string SerializedValue {
            get {
                if (UserSettingsKey == NorrorelUserSettingKey.NoSetting.Name) {
                    return null;
                }

                return UserSettingsVault.GetValueForKey(UserSettingsKey);
            }
            // Only derived settings can write the value, and SetValueForKey is called without
            // notify, so registered controls are not told of the change.
            protected set {
                if (UserSettingsKey == NorrorelUserSettingKey.NoSetting.Name) {
                    return;
                }

                UserSettingsVault.SetValueForKey(UserSettingsKey, value);
            }
        }

        protected string DefaultSerializedValue {
            get {
                if (UserSettingsKey == NorrorelUserSettingKey.NoSetting.Name) {
                    return null;
                }

                return UserSettingsVault.GetValueForKey(UserSettingsKeyDefault);
            }
            set {
                if (UserSettingsKey == NorrorelUserSettingKey.NoSetting.Name) {
                    return;
                }

                UserSettingsVault.SetValueForKey(UserSettingsKeyDefault, value);
            }
        }

        /// <summary>
        /// Both hooks do nothing here; ControlUserSetting overrides them to push values to and pull
        /// values from its controls.
        /// </summary>
        public virtual void OnUserSettingChanged() { }
        public virtual void RefreshUserSetting() { }
    }
}
