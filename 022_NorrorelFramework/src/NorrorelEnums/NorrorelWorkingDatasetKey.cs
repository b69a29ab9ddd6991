/*
 * Keys for working-dataset values, each naming its data type and the user setting that stores it.
 * Both are kept as name strings and resolved again on every read of DataType or UserSettingKey.
 * UserSettingKey is null when no key has the stored name.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelWorkingDatasetKey : NorrorelEnum, IHasDataType, IHasUserSettingKey
{
    [DataType(nameof(NorrorelDataType.NumericInt))]
    [UserSettingKey(nameof(NorrorelUserSettingKey.WorkingDataset_CurrentDataLanguageId))]
    public static NorrorelWorkingDatasetKey CurrentDataLanguageId;

    public string DataTypeName { get; set; }
    public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);

    public string UserSettingKeyName { get; set; }
    public NorrorelUserSettingKey UserSettingKey => NorrorelUserSettingKey.GetByName(UserSettingKeyName);

    public static NorrorelWorkingDatasetKey? GetByName(string name) => GetByName<NorrorelWorkingDatasetKey>(name);

    public static List<NorrorelWorkingDatasetKey> GetAll() => GetAll<NorrorelWorkingDatasetKey>();
}
