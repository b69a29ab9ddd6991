/*
 * Holds one typed value in two forms, an object and its JSON string, and converts between them
 * only when asked. The flags _needSerializing and _needDeserializing mark which form is stale:
 * SetValue makes the object the source and SetJson makes the JSON the source. GetValue and GetJson
 * then rebuild the stale form on demand and count each conversion. Both getters take an
 * IHasDataType, because its DataType decides how the value is parsed, coerced and written.
 * NotifyChange is raised from the setters when the stored form changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using System;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Bestmix.Domain.Helpers
{
    public class CachedTypedValue
    {
        private object _value;
        private string _json;
        private bool _needSerializing;
        private bool _needDeserializing;

        public int SerializationCounter { get; private set; }
        public int DeserializationCounter { get; private set; }

        public bool ConvertBoolToFalseIfNull { get; set; }

        public bool ConvertUserEnteredDateToUtcWithoutTime { get; set; }

        public Func<string, object> DeserializeHandlerForTableParameters { get; set; }

        public Action NotifyChange { get; set; }

        [JsonIgnore]
        public bool IsEmpty => _needDeserializing && _json == null || !_needDeserializing && _value == null;

        public object GetValue(IHasDataType d)
        {
            if (_needDeserializing)
            {
                DeserializationCounter++;
                _value = DeserializeParameterValueHelper.DeserializeValue(_json, d, DeserializeHandlerForTableParameters);
                _needDeserializing = false;

                // A reference-type result keeps _needSerializing set, so every later GetJson
                // serializes it again and picks up changes made in place to that object.
                if (_value != null && !_value.GetType().IsValueType)
                {
                    _needSerializing = true;
                }
            }

            // A null Bool is reported as the type's default but is not stored, so _value stays
            // null.
            if (d.DataType == NorrorelDataType.Bool && _value == null)
            {
                return NorrorelDataType.Bool.Default();
            }

            return _value;
        }

        public void SetValue(object value, IHasDataType d)
        {
            // This compares references, so an equal but separate object still counts as a change.
            var notifyChange = NotifyChange != null && !ReferenceEquals(_value, value);

            if (value != null)
            {
                var valueToSet = value;

                var blobType = d.DataType;
                // Coerces numeric input to the exact CLR type the data type expects, so a double
                // passed for NumericInt is stored as an int.
                if (blobType == NorrorelDataType.NumericInt)
                {
                    if (!(value is int))
                    {
                        valueToSet = value.GetInt();
                    }
                }
                else if (blobType == NorrorelDataType.Numeric || blobType == NorrorelDataType.Price)
                {
                    if (!(value is double))
                    {
                        valueToSet = value.ToDouble();
                    }
                }
                else if (blobType == NorrorelDataType.MultiLanguageText)
                {
                    // Only a plain string is wrapped; any other value is stored unchanged.
                    if (value is string sval)
                        valueToSet = new MultiLanguageText(sval);
                }

                _value = valueToSet;
                _needSerializing = true;
                _needDeserializing = false;
            }
            else
            {
                // Null clears the value by making a null JSON the source, so the next GetValue
                // deserializes from it.
                SetJson(null);
            }

            if (notifyChange)
                NotifyChange();
        }

        public string GetJson(IHasDataType d)
        {
            if (_needSerializing)
            {
                var blobType = d.DataType;
                _json = Serialize(_value, blobType);
                _needSerializing = false;

                // Same rule as in GetValue: a reference-type value stays marked for serializing
                // after each call.
                if (_value != null && !_value.GetType().IsValueType)
                {
                    _needSerializing = true;
                }
            }

            return _json;
        }

        public void SetJson(string json)
        {
            // String comparison here is by content, unlike the reference check in SetValue.
            var notifyChange = NotifyChange != null && _json != json;

            _json = json;
            _needDeserializing = true;
            _needSerializing = false;

            if (notifyChange)
                NotifyChange();
        }

        /// <summary>
        /// Special cases are checked in order and the first match wins; anything left falls through
        /// to generic JSON.
        /// </summary>
        private string Serialize(object value, NorrorelDataType datatype)
        {
            SerializationCounter++;

            // Field lists persist only the item Code, and a value that is not an ITypedListValue
            // becomes null.
            if (datatype.IsFieldList)
            {
                if (!(value is ITypedListValue tlv))
                {
                    return null;
                }

                return JsonConvert.SerializeObject(tlv.Code);
            }

            // SpecifyKind relabels the kind without shifting the clock, and .Date drops the time,
            // so a value with a time of day is stored as midnight UTC of the same day.
            if (datatype == NorrorelDataType.Date && ConvertUserEnteredDateToUtcWithoutTime)
            {
                var dateValue = value != null
                    ? (DateTime?)DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc).Date
                    : null;

                return dateValue.ToJson();
            }

            // Only a raw string or null is wrapped here; a MultiLanguageText object goes to the
            // generic path.
            if (datatype == NorrorelDataType.MultiLanguageText && (value is string || value == null))
            {
                return new MultiLanguageText(value as string).ToDbJson();
            }

            // Icons persist only the image Name.
            if (datatype == NorrorelDataType.Icon)
            {
                if (!(value is NorrorelImage ai))
                {
                    return null;
                }

                return JsonConvert.SerializeObject(ai.Name);
            }

            // A null value is written as the data type's default, and the result is null only if
            // that default is null too.
            var v = value ?? datatype.Default();
            return v?.ToJson();
        }
    }
}
