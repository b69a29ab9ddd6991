/*
 * Enum-like local settings keys that store their data type and user setting key as names. DataType
 * and UserSettingKey resolve those names through the other enums' GetByName on each read, so
 * nothing is cached and each read reflects what those lookups return at that time.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelLocalSettingsKey(
    ) : NorrorelEnum, IHasDataType, IHasCustomBlobDataType, IHasUserSettingKey
{
    public string DataTypeName { get; set; }

    // Virtual Property
    public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);

    public Type BlobDataType { get; set; }

    public string UserSettingKeyName { get; set; }

    // Virtual Property
    public NorrorelUserSettingKey UserSettingKey => NorrorelUserSettingKey.GetByName(UserSettingKeyName);

    #region getters

    public static NorrorelLocalSettingsKey GetByName(string name)
    {
        return GetByName<NorrorelLocalSettingsKey>(name);
    }

    public static List<NorrorelLocalSettingsKey> GetAll()
    {
        return GetAll<NorrorelLocalSettingsKey>();
    }
    #endregion
}
