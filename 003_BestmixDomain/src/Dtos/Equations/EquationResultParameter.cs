/*
 * Blob value recording one parameter's equation result: a current value, the previous value,
 * target, minimum and maximum, plus a difference flag and absolute and percentage differences.
 * Each of the five typed values lives in its own CachedTypedValue and is exposed twice, as an
 * object and as a JSON string stored under a short property name, both reading and writing the
 * same cache. The parameter list object looked up by ParameterId supplies the data type, type name
 * and list values, so these follow ParameterId and are not serialized.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Equations
{
    public class EquationResultParameter : BlobValue, ITypedValueWithListValues
    {
        /// <summary>
        /// All five caches are created with the same setting; the typed accessors pass this
        /// instance into GetValue, SetValue and GetJson, while SetJson receives only the string.
        /// </summary>
        private readonly CachedTypedValue _cachedValue = new CachedTypedValue {ConvertBoolToFalseIfNull = true};

        private readonly CachedTypedValue _cachedPreviousValue = new CachedTypedValue
            {ConvertBoolToFalseIfNull = true};

        private readonly CachedTypedValue _cachedTargetValue = new CachedTypedValue {ConvertBoolToFalseIfNull = true};
        private readonly CachedTypedValue _cachedMinimumValue = new CachedTypedValue {ConvertBoolToFalseIfNull = true};
        private readonly CachedTypedValue _cachedMaximumValue = new CachedTypedValue {ConvertBoolToFalseIfNull = true};
        private int _parameterId;
        private bool _isDifferent;
        private double? _differenceAbsolute;
        private double? _differencePercent;

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("ParId")]
        [RequiredField]
        public int ParameterId
        {
            get { return _parameterId; }
            set
            {
                if (_parameterId == value) return;

                // A new parameter id changes the domain key, the looked-up parameter and
                // everything read from it: data type, type name and list values.
                _parameterId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange(() => Parameter);
                NotifyOfPropertyChange(() => DataType);
                NotifyOfPropertyChange(() => DataTypeName);
                NotifyOfPropertyChange(() => ListValues);
                NotifyOfPropertyChange("ParameterId");
            }
        }

        /// <summary>
        /// Keyed by ParameterId alone, matching the single DomainKeyField.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ParameterId);

        /// <summary>
        /// Stored under the JSON name ID and set independently of the difference values; nothing
        /// here derives it from them.
        /// </summary>
        [JsonProperty("ID")]
        public bool IsDifferent
        {
            get { return _isDifferent; }
            set
            {
                if (_isDifferent == value) return;
                _isDifferent = value;
                NotifyOfPropertyChange(() => IsDifferent);
            }
        }

        [JsonProperty("DA")]
        public double? DifferenceAbsolute
        {
            get { return _differenceAbsolute; }
            set
            {
                if (Nullable.Equals(_differenceAbsolute, value)) return;
                _differenceAbsolute = value;
                NotifyOfPropertyChange(() => DifferenceAbsolute);
            }
        }

        [JsonProperty("DP")]
        public double? DifferencePercent
        {
            get { return _differencePercent; }
            set
            {
                if (Nullable.Equals(_differencePercent, value)) return;
                _differencePercent = value;
                NotifyOfPropertyChange("DifferencePercent");
            }
        }

        /// <summary>
        /// Value and SerializedValue are two views of one cache, so setting either side changes
        /// what the other returns. Setting Value also notifies VisualValue, which mirrors it.
        /// </summary>
        [JsonIgnore]
        public object Value
        {
            get => _cachedValue.GetValue(this);
            set
            {
                // Compares the decoded current value with object.Equals on boxed values, so two
                // nulls count as equal while an int 1 and a double 1.0 count as different and
                // trigger a write.
                if (Equals(Value, value)) return;
                _cachedValue.SetValue(value, this);
                NotifyOfPropertyChange(() => VisualValue);
                NotifyOfPropertyChange("Value");
            }
        }

        [JsonProperty("SV")]
        public string SerializedValue
        {
            get => _cachedValue.GetJson(this);
            set
            {
                // Setting the JSON form notifies Value and VisualValue as well, since both are
                // decoded from the same cache.
                if (string.Equals(SerializedValue, value)) return;
                _cachedValue.SetJson(value);
                NotifyOfPropertyChange(() => Value);
                NotifyOfPropertyChange(() => VisualValue);
                NotifyOfPropertyChange("SerializedValue");
            }
        }

        [JsonIgnore]
        public object PreviousValue
        {
            get => _cachedPreviousValue.GetValue(this);
            set
            {
                if (Equals(PreviousValue, value)) return;
                _cachedPreviousValue.SetValue(value, this);
                NotifyOfPropertyChange("PreviousValue");
            }
        }

        [JsonProperty("SPV")]
        public string SerializedPreviousValue
        {
            get => _cachedPreviousValue.GetJson(this);
            set
            {
                if (string.Equals(SerializedPreviousValue, value)) return;
                _cachedPreviousValue.SetJson(value);
                NotifyOfPropertyChange(() => PreviousValue);
                NotifyOfPropertyChange("SerializedPreviousValue");
            }
        }

        [JsonIgnore]
        public object TargetValue
        {
            get => _cachedTargetValue.GetValue(this);
            set
            {
                if (Equals(TargetValue, value)) return;
                _cachedTargetValue.SetValue(value, this);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Stored under TSVV, while the previous, minimum and maximum JSON forms use SPV, MinPV and
        /// MaxPV; stored blobs are matched by these names, so renaming one stops existing data from
        /// reading back into it.
        /// </summary>
        [JsonProperty("TSVV")]
        public string SerializedTargetValue
        {
            get => _cachedTargetValue.GetJson(this);
            set
            {
                if (string.Equals(SerializedTargetValue, value)) return;
                _cachedTargetValue.SetJson(value);
                NotifyOfPropertyChange(() => TargetValue);
                NotifyOfPropertyChange("SerializedTargetValue");
            }
        }

        [JsonIgnore]
        public object MinimumValue
        {
            get => _cachedMinimumValue.GetValue(this);
            set
            {
                if (Equals(MinimumValue, value)) return;
                _cachedMinimumValue.SetValue(value, this);
                // The minimum and maximum typed setters notify only the typed property, while
                // their JSON setters notify both the typed and the JSON name.
                NotifyOfPropertyChange(() => MinimumValue);
            }
        }

        [JsonProperty("MinPV")]
        public string SerializedMinimumValue
        {
            get => _cachedMinimumValue.GetJson(this);
            set
            {
                if (string.Equals(SerializedMinimumValue, value)) return;
                _cachedMinimumValue.SetJson(value);
                NotifyOfPropertyChange(() => MinimumValue);
                NotifyOfPropertyChange("SerializedMinimumValue");
            }
        }

        [JsonIgnore]
        public object MaximumValue
        {
            get => _cachedMaximumValue.GetValue(this);
            set
            {
                if (Equals(MaximumValue, value)) return;
                _cachedMaximumValue.SetValue(value, this);
                NotifyOfPropertyChange(() => MaximumValue);
            }
        }

        [JsonProperty("MaxPV")]
        public string SerializedMaximumValue
        {
            get => _cachedMaximumValue.GetJson(this);
            set
            {
                if (string.Equals(SerializedMaximumValue, value)) return;
                _cachedMaximumValue.SetJson(value);
                NotifyOfPropertyChange(() => MaximumValue);
                NotifyOfPropertyChange("SerializedMaximumValue");
            }
        }

        /// <summary>
        /// Looked up on each read from ParameterId; DataType, DataTypeName and ListValues all go
        /// through it, so they need a matching parameter list object.
        /// </summary>
        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);

        [JsonIgnore]
        public NorrorelDataType DataType => Parameter.DataType;

        [JsonIgnore]
        public string DataTypeName
        {
            get => Parameter.DataTypeName;
            set
            {
                // DataTypeName comes from the parameter and cannot be assigned: setting the
                // current name does nothing, and any other name throws a domain NorrorelException.
                if (string.Equals(DataTypeName, value)) return;
                throw new NorrorelException(NorrorelExceptionCode.DomainException,
                    @"Cannot set DataTypeName of EquationResultParameter");
            }
        }

        [JsonIgnore]
        public IEnumerable<ITypedListValue> ListValues => Parameter.ListValues;

        /// <summary>
        /// Returns Value unchanged; assigning an equal value is ignored and any other value throws,
        /// so code that changes the value must write through Value.
        /// </summary>
        [JsonIgnore]
        public object VisualValue
        {
            get => Value;
            set
            {
                if (Equals(VisualValue, value)) return;
                throw new NorrorelException(NorrorelExceptionCode.DomainException,
                    "Cannot set VisualValue directly for EquationResultParameter");
            }
        }
    }
}
