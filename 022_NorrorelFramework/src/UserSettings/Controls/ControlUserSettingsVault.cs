/*
 * Hands out control settings for this vault, reusing the registered instance for a key name or
 * creating and registering a new one; the window variant also carries a default size.
 * ContainsUserSetting checks the stored values, not the registry of setting objects.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.UserSettings.Controls {
    public class ControlUserSettingsVault : UserSettingsVaultBase, IControlUserSettingsVault {
        /// <summary>
        /// True only if a non-null value is stored under the key name, whether or not a setting
        /// object is registered for it.
        /// </summary>
        public bool ContainsUserSetting(NorrorelUserSettingKey userSettingKey) {
            Ensure.NotNull(userSettingKey, "usersettingKey != null");
            var serializedValue = GetValueForKey(userSettingKey.Name);
            return serializedValue != null;
        }

        public ControlUserSetting GetOrCreateUserSetting(NorrorelUserSettingKey userSettingKey) {
            Ensure.NotNull(userSettingKey, "usersettingKey != null");
            ControlUserSetting controlUserSetting = null;

            // SingleOrDefault throws if more than one registered setting maps to this name; a
            // registered setting of another type becomes null after the cast, and a new one is
            // created.
            if (UserSettingsToKeyMapping.ContainsValue(userSettingKey.Name)) {
                controlUserSetting = UserSettingsToKeyMapping
                    .SingleOrDefault(x => x.Value == userSettingKey.Name).Key as ControlUserSetting;
            }

            if (controlUserSetting == null) {
                controlUserSetting = new ControlUserSetting(userSettingKey, this);
            }

            // AddUserSetting uses TryAdd, so re-adding an existing instance changes nothing; the
            // NoSetting key is registered here too, unlike in the window path.
            AddUserSetting(controlUserSetting, userSettingKey.Name);

            return controlUserSetting;
        }

        public WindowUserSetting GetOrCreateUserSettingForWindow(NorrorelUserSettingKey userSettingKey,
            double defaultwidth = 500, double defaultheight = 300) {
            Ensure.NotNull(userSettingKey, "usersettingKey != null");
            WindowUserSetting controlUserSetting = null;

            if (UserSettingsToKeyMapping.ContainsValue(userSettingKey.Name)) {
                controlUserSetting = UserSettingsToKeyMapping
                    .SingleOrDefault(x => x.Value == userSettingKey.Name).Key as WindowUserSetting;
            }

            if (controlUserSetting == null) {
                // The default width and height only take effect when a new instance is created; a
                // reused setting keeps its own.
                controlUserSetting = new WindowUserSetting(userSettingKey, defaultwidth, defaultheight, this);
            }

            // Only names not yet present are registered, so a WindowUserSetting created because
            // the name belongs to a setting of another type is returned without being registered.
            if (userSettingKey.Name != NorrorelUserSettingKey.NoSetting.Name
                && !UserSettingsToKeyMapping.ContainsValue(userSettingKey.Name)) {
                AddUserSetting(controlUserSetting, userSettingKey.Name);
            }

            return controlUserSetting;
        }
    }
}
