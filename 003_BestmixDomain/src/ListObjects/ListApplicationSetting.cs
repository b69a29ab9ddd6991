/*
 * Stores an application setting as text: a key, a data type name, and two JSON strings, one for
 * the value and one for a visual value. Value and VisualValue deserialize their string on each
 * read, using the type named by DataTypeName, and serialize on each write. For the blob-object
 * data type they also use the blob data type of the setting key, and they write with settings that
 * keep only database fields and filter empty blob values. Each setter notifies the derived
 * properties that depend on it, and the domain key comes from Key.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Serialization;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListApplicationSetting : ListObject<Bestmix.Domain.DomainObjects.ApplicationSetting>, IApplicationSetting
    {
        #region Fields

        private string? _key;
        private string? _serializedValue;
        private string? _dataTypeName;
        private string? _serializedVisualValue;

        #endregion

        #region Properties

        public string? Key
        {
            get => _key;
            set
            {
                if (string.Equals(_key, value, System.StringComparison.Ordinal)) return;

                _key = value;
                // Key feeds VisualValue, Value, DisplayValue, DomainKey and the explicit interface
                // key, so each one is notified; the interface property is raised under its full
                // explicit-implementation name.
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjects.Common.IApplicationSetting.ApplicationSettingKey");
                NotifyOfPropertyChange(nameof(Key));
            }
        }

        public string? SerializedValue
        {
            get => _serializedValue;
            set
            {
                if(string.Equals(_serializedValue, value, System.StringComparison.Ordinal)) return;

                _serializedValue = value;
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(SerializedValue));
            }
        }

        public string? DataTypeName
        {
            get => _dataTypeName;
            set
            {
                if (string.Equals(_dataTypeName, value, System.StringComparison.Ordinal)) return;

                _dataTypeName = value;
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(DataTypeName));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public object? VisualValue
        {
            // The blob branch looks up the setting key by Key to get the blob data type, so a blob
            // setting needs a Key that resolves; other types deserialize with DataType alone. A
            // null SerializedVisualValue gives null.
            get => DataTypeName == NorrorelDataType.BlobObject.Name ? SerializedVisualValue?.FromJson(DataType, NorrorelApplicationSettingKey.GetByName(Key).BlobDataType) : SerializedVisualValue?.FromJson(DataType);
            set
            {
                if (Equals(VisualValue, value)) return;

                SerializedVisualValue = DataTypeName == NorrorelDataType.BlobObject.Name ? value?.ToJson(NorrorelJsonSettings.OnlyDatabaseFieldsAndFilterEmptyBlobValues) : value?.ToJson();
                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        public string? SerializedVisualValue
        {
            get => _serializedVisualValue;
            set
            {
                if(string.Equals(_serializedVisualValue, value, System.StringComparison.Ordinal)) return;

                _serializedVisualValue = value;
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(SerializedVisualValue));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public object? Value
        {
            get => DataTypeName == NorrorelDataType.BlobObject.Name ? SerializedValue?.FromJson(DataType, NorrorelApplicationSettingKey.GetByName(Key).BlobDataType) : SerializedValue?.FromJson(DataType);
            set
            {
                // Compares against a freshly deserialized value, then writes through
                // SerializedValue so the text remains the only stored form; a null value clears
                // it.
                if(Equals(Value, value)) return;

                SerializedValue = DataTypeName == NorrorelDataType.BlobObject.Name ? value?.ToJson(NorrorelJsonSettings.OnlyDatabaseFieldsAndFilterEmptyBlobValues) : value?.ToJson();
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);

        #endregion
        
        #region Overrides

        [Newtonsoft.Json.JsonIgnore]
        public override string DisplayValue => (string)NorrorelApplicationSettingKey.GetByName(Key).TranslateToken;

        [Newtonsoft.Json.JsonIgnore]
        public override string DomainKey => CreateDomainKey(Key);

        /// <summary>
        /// Uses the framework's no-security constant instead of a folder-based key.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public override string SecurityKey => Norrorel.Framework.Constants.SECURITYKEYNONE;

        #endregion

        #region Implementation of IApplicationSetting

        NorrorelApplicationSettingKey IApplicationSetting.ApplicationSettingKey => NorrorelApplicationSettingKey.GetByName(Key);

        #endregion

        [Newtonsoft.Json.JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        [Newtonsoft.Json.JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
