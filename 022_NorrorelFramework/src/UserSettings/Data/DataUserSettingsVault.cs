/*
 * Creates data settings bound to this vault. Each call returns a new DataUserSetting that is not
 * added to the registry, so the vault's notify and refresh loops do not reach it; instances with
 * the same key share one stored value.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.UserSettings.Data {
    public class DataUserSettingsVault : UserSettingsVaultBase, IDataUserSettingsVault {
        public DataUserSetting CreateDataUserSetting(NorrorelUserSettingKey usersettingsKey, NorrorelDataType datatype,
            object initialValue = null) {
            Ensure.NotNull(usersettingsKey, "usersettingsKey != null");
            Ensure.NotNull(datatype, "datatype != null");

            return new DataUserSetting(usersettingsKey, this, datatype, initialValue);
        }
    }
}
