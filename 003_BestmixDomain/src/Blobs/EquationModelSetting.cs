using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Enums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// A setting by key, a blob value and its norrorel data type are represented by this class. Additional the raw data attribute
    /// can store the raw serialized value.
    /// see: EquationModelSettingCollection
    /// </summary>
    public class EquationModelSetting : BlobValue
    {
        /// <summary>
        /// Serialized value
        /// </summary>
        private string _serializedValue;

        #region Fields

        /// <summary>
        /// Maps the CLR types that may be stored as blob objects to their enum value and back; only
        /// types listed here can be assigned as a BlobObject value.
        /// </summary>
        private static readonly BidirectionalDictionary<Type, EquationModelSettingValueType> _blobTypeMapper =
            new BidirectionalDictionary<Type, EquationModelSettingValueType>
            {
                {
                    typeof(EquationModelBlobValueReference), EquationModelSettingValueType.EquationModelBlobValueReference
                },
            };

        private string _key;
        private string _dataType;
        private EquationModelSettingValueType _blobType;

        #endregion

        #region Ctor

        public EquationModelSetting()
        {
        }

        /// <summary>
        /// Initializes a new EquationModelSetting assigning the key and data type.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dataType"></param>
        public EquationModelSetting(string key, NorrorelDataType dataType)
        {
            Key = key;
            DataTypeName = dataType.Name;
        }

        /// <summary>
        /// Initializes a new EquationModelSetting assigning the key, data type and value.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dataType"></param>
        /// <param name="value"></param>
        public EquationModelSetting(string key, NorrorelDataType dataType, object value) : this(key, dataType)
        {
            // Key is already set by the chained constructor; DataTypeName has to be set before
            // Value so the blob type check sees the right data type.
            Key = key;
            Value = value;
        }

        #endregion Ctor

        /// <summary>
        /// Gets the unique DomainKey.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Key);

        #region Properties

        /// <summary>
        /// Gets or sets the key of the setting.
        /// </summary>
        [DatabaseField, JsonProperty("K"), DomainKeyField(1)]
        public string Key
        {
            get => _key;
            set
            {
                if (String.Equals(_key, value))
                {
                    return;
                }

                _key = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Key));
            }
        }

        [DatabaseField, JsonProperty("V")]
        public string SerializedValue
        {
            get => _serializedValue;
            set
            {
                if (String.Equals(_serializedValue, value))
                {
                    return;
                }

                _serializedValue = value;
                // Value is decoded from this string on every read, so listeners to Value are told
                // it changed.
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(SerializedValue));
            }
        }

        /// <summary>
        /// Gets or sets the name of the data type.
        /// </summary>
        [DatabaseField, JsonProperty("DTN")]
        public string DataTypeName
        {
            get => _dataType;
            set
            {
                if (String.Equals(_dataType, value))
                {
                    return;
                }

                _dataType = value;
                NotifyOfPropertyChange(nameof(DataType));
                // Decoding depends on the data type, so a new name changes what Value returns.
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(DataTypeName));
            }
        }

        /// <summary>
        /// Gets or sets the BlobType as an EquationModelSettingValueType.
        /// </summary>
        [DatabaseField, JsonProperty("BDT")]
        public EquationModelSettingValueType BlobDataType
        {
            get => _blobType;
            set
            {
                if (_blobType == value)
                {
                    return;
                }

                _blobType = value;
                NotifyOfPropertyChange(nameof(BlobType));
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(BlobDataType));
            }
        }

        [JsonIgnore]
        public object Value
        {
            get
            {
                var serializedValue = SerializedValue;
                // A null serialized value always reads as null, without consulting the data type.
                return serializedValue == null ? null : serializedValue.FromJson(DataType, BlobType);
            }
            set
            {
                // Compares against the decoded current value, so each set deserializes once.
                if (Equals(Value, value))
                {
                    return;
                }
                SerializedValue = value != null ? value.ToJson() : null;
                // Blob objects need their concrete type recorded so they can be decoded later; the
                // serialized value is already written before an unsupported type throws.
                if (value != null && DataTypeName == NorrorelDataType.BlobObject.Name)
                {
                    Type blobType = value.GetType();
                    if (!_blobTypeMapper.TryGetValue(blobType, out var blobValueType))
                    {
                        throw new InvalidOperationException($"{blobType} is not supported");
                    }
                    BlobDataType = blobValueType;
                }
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        [JsonIgnore] public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);

        /// <summary>
        /// Falls back to the default when BlobDataType is not in the map.
        /// </summary>
        [JsonIgnore] public Type BlobType => _blobTypeMapper.GetValueOrDefault(BlobDataType);
        #endregion Properties
    }
}
