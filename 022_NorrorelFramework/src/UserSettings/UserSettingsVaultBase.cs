/*
 * Holds every value of one vault in a flat string dictionary, with each default stored under its
 * key plus "_Default", and keeps a registry mapping setting objects to their keys. SetAllKeyValues
 * and ResetAll push values out to settings through OnUserSettingChanged, while GetAllKeyValues
 * first pulls the current control state back in through RefreshUserSetting and then returns a
 * copy.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.UserSettings {
    public abstract class UserSettingsVaultBase : IUserSettingsVault {
        private readonly Dictionary<string, string> _keyToSettingValueMapping = new Dictionary<string, string>();
        protected readonly Dictionary<IUserSetting, string> UserSettingsToKeyMapping = new Dictionary<IUserSetting, string>();

        public void AddUserSetting(IUserSetting usersetting, string key) {
            // TryAdd keeps the first key if the same setting object is added again.
            UserSettingsToKeyMapping.TryAdd(usersetting, key);
        }

        public void RemoveUserSetting(IUserSetting usersetting) {
            UserSettingsToKeyMapping.Remove(usersetting);
        }

        /// <summary>
        /// Replaces all values rather than merging; a null dictionary leaves the vault empty.
        /// Registered settings are notified only when asked.
        /// </summary>
        public void SetAllKeyValues(IDictionary<string, string> allSettings, bool notifyControls = false) {
            _keyToSettingValueMapping.Clear();

            if (allSettings != null) {
                _keyToSettingValueMapping.AddRange(allSettings);
            }

            if (notifyControls) {
                foreach (var userSetting in UserSettingsToKeyMapping.Keys) {
                    userSetting.OnUserSettingChanged();
                }
            }
        }

        /// <summary>
        /// For example "Grid"="a" with "Grid_Default"="b" becomes "Grid"="b"; keys without a
        /// default keep their value. The loop runs over a snapshot of the keys because it writes to
        /// the same dictionary.
        /// </summary>
        public void ResetAll() {
            foreach (var key in _keyToSettingValueMapping.Keys.ToList()) {
                var keyWithSuffix = key + UserSettingBase.DefaultSuffix;
                if (_keyToSettingValueMapping.ContainsKey(keyWithSuffix)) {
                    _keyToSettingValueMapping[key] = _keyToSettingValueMapping[keyWithSuffix];
                }
            }

            foreach (var userSetting in UserSettingsToKeyMapping.Keys) {
                userSetting.OnUserSettingChanged();
            }
        }


        public void RefreshUserSetting(string key) {
            // SingleOrDefault throws InvalidOperationException if more than one registered setting
            // has this key; with none, nothing happens.
            var usersetting = UserSettingsToKeyMapping.Keys.SingleOrDefault(x => x.UserSettingsKey == key);
            usersetting?.RefreshUserSetting();
        }

        public IDictionary<string, string> GetAllKeyValues() {
            foreach (var userSetting in UserSettingsToKeyMapping.Keys) {
                userSetting.RefreshUserSetting();
            }

            // A copy is returned, so callers cannot change the vault's store through it.
            return new Dictionary<string, string>(_keyToSettingValueMapping);
        }

        public string GetValueForKey(string key) {
            // An absent key gives null, which ContainsUserSetting relies on to mean "not stored".
            return _keyToSettingValueMapping.GetValueOrDefault(key);
        }

        public void SetValueForKey(string key, string value, bool notifyControl = false) {
            // A null key is ignored without error; null values are stored. As in
            // RefreshUserSetting, a key shared by more than one registered setting throws when
            // notifying.
            if (key == null) {
                return;
            }

            _keyToSettingValueMapping[key] = value;
            if (notifyControl) {
                var usersetting = UserSettingsToKeyMapping.Keys.SingleOrDefault(x => x.UserSettingsKey == key);
                usersetting?.OnUserSettingChanged();
            }
        }
    }
}
