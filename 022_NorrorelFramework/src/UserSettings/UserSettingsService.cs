/*
 * Exposes three vaults, one for controls and two for data, plus load, save and delete delegates.
 * Every field is static, so all instances share the same vaults, and a delegate set through one
 * instance is returned by all others; none of the delegates is invoked here, and each stays null
 * until assigned.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.UserSettings.Data;

namespace Norrorel.Framework.UserSettings {
    public class UserSettingsService : IUserSettingsService {
        private static readonly IControlUserSettingsVault ControlsVault = new ControlUserSettingsVault();
        private static readonly IDataUserSettingsVault DataVault = new DataUserSettingsVault();
        /// <summary>
        /// Data and LocalApplication are separate vault objects, so the same key holds independent
        /// values in each.
        /// </summary>
        private static readonly IDataUserSettingsVault LocalAppVault = new DataUserSettingsVault();

        private static Func<Task> _loadUserSettings;
        private static Func<Task> _saveUserSettings;
        private static Func<Task> _deleteUserSettings;

        public IControlUserSettingsVault Controls => ControlsVault;

        public IDataUserSettingsVault Data => DataVault;

        public IDataUserSettingsVault LocalApplication => LocalAppVault;

        public Func<Task> LoadUserSettings {
            get => _loadUserSettings;
            set => _loadUserSettings = value;
        }

        public Func<Task> SaveUserSettings {
            get => _saveUserSettings;
            set => _saveUserSettings = value;
        }

        public Func<Task> DeleteUserSettings {
            get => _deleteUserSettings;
            set => _deleteUserSettings = value;
        }
    }
}
