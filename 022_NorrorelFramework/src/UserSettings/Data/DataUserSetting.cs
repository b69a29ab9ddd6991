/*
 * Setting that keeps an object of a given data type as JSON in its vault: Data deserializes the
 * stored string on every read and serializes the value on every write.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.UserSettings.Data {
    public class DataUserSetting : UserSettingBase, IDataUserSetting {
        /// <summary>
        /// initialData is written only when nothing but whitespace is stored, so a value already in
        /// the vault wins over it.
        /// </summary>
        public DataUserSetting(NorrorelUserSettingKey usersettingsKey, IDataUserSettingsVault vault, NorrorelDataType type, object initialData = null) : base(usersettingsKey, vault) {
            DataType = type;
            if (string.IsNullOrWhiteSpace(SerializedValue)) {
                Data = initialData;
            }
        }

        public NorrorelDataType DataType { get; }

        public object Data {
            get => SerializedValue.FromJson(DataType);
            set => SerializedValue = value.ToJson();
        }
    }
}
