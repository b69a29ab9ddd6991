/*
 * Represents one allowed value of a list parameter, keyed by its Code and tied to a parameter
 * through ParameterId. Data type, unit and decimal settings come from OverrideParameter when it is
 * set, and otherwise from the ListParameter looked up by ParameterId. For that reason, changing
 * either ParameterId or OverrideParameter notifies every derived property. The value is kept in
 * two independent caches: the stored Value, persisted as JSON through PersistedValue, and a
 * VisualValue, serialized through SerializedVisualValue, which feeds the display strings. Equality
 * and hashing use only ParameterId and Code, with case ignored.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ParameterListValue : BlobValue, ITypedListValue, IHasCode, IHasDecimals
    {
        /// <summary>
        /// Backs Value and PersistedValue; _cachedVisualValue below backs VisualValue and
        /// SerializedVisualValue, and the two caches are never synchronized here.
        /// </summary>
        private readonly CachedTypedValue _cachedValue = new CachedTypedValue();
        private readonly CachedTypedValue _cachedVisualValue = new CachedTypedValue();
        /// <summary>
        /// Starts true, so NumberOfDecimalsOnReport yields a number until this is switched off.
        /// </summary>
        private bool applyNumberOfDecimalsOnReport = true;

        private string code;
        private bool isDefault;
        private bool isNew;
        private int parameterId;
        private Parameter overrideParameter;

        public ParameterListValue()
        {
        }

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(Code);

        [DomainKeyField(1)]
        [JsonProperty("C")]
        [DatabaseField]
        [FieldToken("Field_Code")]
        public string Code
        {
            get => code;
            set
            {
                // Ordinal comparison here, but == ignores case, so "ab" to "AB" raises
                // notifications although the instance still compares equal to its old self.
                if (string.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }

                code = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(CodeValueDisplayValue));
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public int ParameterId
        {
            get => parameterId;
            set
            {
                if (parameterId == value)
                {
                    return;
                }

                parameterId = value;
                // Every property notified here reads Parameter, directly or through
                // ActualDataType, DataType or the decimal fallbacks.
                NotifyOfPropertyChange(nameof(Parameter));
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(ActualDataType));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(CodeValueDisplayValue));
                NotifyOfPropertyChange(nameof(DataTypeName));
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(UnitId));
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(NumberOfDecimalsOnReport));
                NotifyOfPropertyChange(nameof(ParameterId));
            }
        }
        
        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId, true);

        [JsonIgnore]
        public override string DisplayValue => $"{(ActualDataType == NorrorelDataType.NumericFieldList || ActualDataType == NorrorelDataType.PriceFieldList ? (VisualValue as double?)?.FormatWithNumberOfDecimals(NumberOfDecimals) : VisualValue)}";

        public bool IsDefault
        {
            get => isDefault;
            set
            {
                if (isDefault == value)
                {
                    return;
                }

                isDefault = value;
                NotifyOfPropertyChange(nameof(IsDefault));
            }
        }

        [JsonIgnore]
        public string CodeValueDisplayValue => $"{Code} - {(ActualDataType == NorrorelDataType.NumericFieldList || ActualDataType == NorrorelDataType.PriceFieldList ? (VisualValue as double?)?.FormatWithNumberOfDecimals(NumberOfDecimals) : VisualValue)}";

        [JsonIgnore]
        public NorrorelDataType DataType => (OverrideParameter?.DataType ?? Parameter?.DataType)?.ValueDataType;

        [JsonIgnore]
        public string DataTypeName
        {
            get => DataType.Name;
            set
            {
                if (string.Equals(DataTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The data type always comes from the parameter, so only reassigning the current
                // name is allowed.
                throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set DataTypeName of ParameterListValue");
            }
        }

        [JsonIgnore]
        public NorrorelDataType ActualDataType => OverrideParameter?.DataType ?? Parameter?.DataType;

        [JsonIgnore]
        [FieldToken("Value")]
        public object Value
        {
            get => _cachedValue.GetValue(this);
            set
            {
                if (Equals(Value, value))
                {
                    return;
                }

                _cachedValue.SetValue(value, this);
                // HasValue depends on the stored value, so it is refreshed on every change.
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        [JsonProperty("V")]
        [DatabaseField]
        public string PersistedValue
        {
            // Stored under JSON key "V" and as the database field; HasValue tests this string
            // before deserializing anything.
            get => _cachedValue.GetJson(this);
            set
            {
                if (string.Equals(PersistedValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cachedValue.SetJson(value);
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(PersistedValue));
            }
        }

        [JsonIgnore]
        public object VisualValue
        {
            get => _cachedVisualValue.GetValue(this);
            set
            {
                if (Equals(VisualValue, value))
                {
                    return;
                }

                _cachedVisualValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(CodeValueDisplayValue));
                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        [JsonProperty("SVV")]
        [ParticipatesInHasChanges]
        public string SerializedVisualValue
        {
            get => _cachedVisualValue.GetJson(this);
            set
            {
                if (string.Equals(SerializedVisualValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cachedVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(CodeValueDisplayValue));
                NotifyOfPropertyChange(nameof(SerializedVisualValue));
            }
        }

        [JsonIgnore]
        public IEnumerable<ITypedListValue> ListValues => null;

        [JsonIgnore]
        public bool HasValue
        {
            get
            {
                // An empty persisted string is treated as no value before Value is read at all.
                if (string.IsNullOrEmpty(PersistedValue))
                {
                    return false;
                }

                if (DataTypeName == NorrorelDataType.MultiLanguageText.Name)
                {
                    // When Value is not a MultiLanguageText, the cast gives null, "?? false" skips
                    // this branch, and the later checks decide.
                    if ((Value as MultiLanguageText)?.IsEmpty() ?? false)
                    {
                        // MultiLanguageText where all languages return an empty string => false
                        return false;
                    }
                }

                if (DataTypeName == NorrorelDataType.Text.Name)
                {
                    // Under the Text type, a Value that is not a string also casts to null and
                    // counts as empty.
                    if (string.IsNullOrEmpty(Value as string))
                    {
                        // Empty string => false
                        return false;
                    }
                }

                if (Value == null)
                {
                    // Null => false
                    return false;
                }

                return true;
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Unit")]
        public int UnitId => OverrideParameter?.UnitId ?? Parameter?.UnitId ?? default;

        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

        [JsonIgnore]
        [FieldToken("Field_Decimals")]
        public int NumberOfDecimals => OverrideParameter?.NumberOfDecimals ?? Parameter?.NumberOfDecimals ?? 2;

        [JsonIgnore]
        [FieldToken("Field_DecimalsOnReport")]
        public int? NumberOfDecimalsOnReport =>
            ApplyNumberOfDecimalsOnReport
                ? OverrideParameter?.NumberOfDecimalsOnReport ?? Parameter?.NumberOfDecimalsOnReport ?? 2
                : (int?)null;

        [JsonIgnore]
        public bool ApplyNumberOfDecimalsOnReport
        {
            get => applyNumberOfDecimalsOnReport;
            set
            {
                if (applyNumberOfDecimalsOnReport == value)
                {
                    return;
                }

                applyNumberOfDecimalsOnReport = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimalsOnReport));
                NotifyOfPropertyChange(nameof(ApplyNumberOfDecimalsOnReport));
            }
        }

        [JsonIgnore]
        public Parameter OverrideParameter
        {
            get => overrideParameter;
            set
            {
                if (Equals(overrideParameter, value))
                {
                    return;
                }

                overrideParameter = value;
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(ActualDataType));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(CodeValueDisplayValue));
                NotifyOfPropertyChange(nameof(DataTypeName));
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(UnitId));
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(NumberOfDecimalsOnReport));
                // Unlike ParameterId, this also affects IsCodeReadOnly, which reads
                // OverrideParameter.
                NotifyOfPropertyChange(nameof(IsCodeReadOnly));
                NotifyOfPropertyChange(nameof(OverrideParameter));
            }
        }

        [JsonIgnore]
        public bool IsNew
        {
            get => isNew;
            set
            {
                if (isNew == value)
                {
                    return;
                }

                isNew = value;
                NotifyOfPropertyChange(nameof(IsCodeReadOnly));
                NotifyOfPropertyChange(nameof(IsNew));
            }
        }

        [JsonIgnore]
        public bool IsCodeReadOnly =>
            (OverrideParameter?.IsNotNew ?? true) &&
            !IsNew;

        public static bool operator ==(ParameterListValue a, ParameterListValue b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || (object)b == null)
            {
                return false;
            }

            return a.ParameterId == b.ParameterId && string.Equals(a.Code, b.Code, StringComparison.OrdinalIgnoreCase);
        }

        public static bool operator !=(ParameterListValue a, ParameterListValue b)
        {
            return !(a == b);
        }

        protected bool Equals(ParameterListValue other)
        {
            // Delegates to the operator, so it follows the same ParameterId and case-insensitive
            // Code rule.
            return this == other;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, which the == operator does not check.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ParameterListValue) obj);
        }

        public override int GetHashCode()
        {
            // Hashing Code with OrdinalIgnoreCase keeps it consistent with ==; a null Code
            // contributes 0, so the hash is just ParameterId.
            return ((Code != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Code) : 0) * 397) ^ ParameterId;
        }

        public override string ToString()
        {
            // Shows the stored Value rather than the VisualValue, and the text "null" when it is
            // unset.
            return Value?.ToString() ?? "null";
        }
    }
}
