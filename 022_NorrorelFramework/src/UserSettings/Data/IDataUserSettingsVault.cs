/*
 * Adds creation of typed data settings, taking a NorrorelDataType and an optional default value
 * that defaults to null.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.UserSettings.Data
{
    public interface IDataUserSettingsVault : IUserSettingsVault
    {
        DataUserSetting CreateDataUserSetting(NorrorelUserSettingKey usersettingsKey, NorrorelDataType datatype, object defaultValue = null);
    }
}
