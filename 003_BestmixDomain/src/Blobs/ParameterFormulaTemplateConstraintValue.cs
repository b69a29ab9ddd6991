/*
 * Holds one constraint of a formula template, identified by a code, a domain type name and an
 * optional formula id that together form its domain key. The value shown for the constraint lives
 * in a cached typed value. That value can be read and written as an object through VisualValue or
 * as a JSON string through SerializedVisualValue, and Value is a read-only view of the same thing.
 * The data type and domain type are stored as names and resolved again on each read. Each setter
 * except Value's returns early when the value is unchanged, then raises notifications for itself
 * and for the derived properties that read it.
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
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class ParameterFormulaTemplateConstraintValue : BlobValue, ITypedValue, IHasDataType
    {
        /// <summary>
        /// Backs both VisualValue and SerializedVisualValue, so setting one changes what the other
        /// returns; the getters pass this object to the cache.
        /// </summary>
        private readonly CachedTypedValue _cachedVisualValue = new CachedTypedValue();
        private string code;
        private int? formulaId;
        private string formulaTypeName;
        private string valueDataTypeName;

        private int numberOfDecimals;

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(Code, DomainTypeName, FormulaId);

        [DomainKeyField(1)]
        [JsonProperty("C")]
        [DatabaseField]
        [FieldToken("Field_Code")]
        public string Code
        {
            get => code;
            set
            {
                // Ordinal comparison, so changing "abc" to "ABC" counts as a change and raises
                // notifications.
                if (string.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }

                code = value;
                // DomainKey is built from Code, so listeners on the key must hear about every code
                // change.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        [ProtectedField]
        [DomainKeyField(3)]
        [JsonProperty("R")]
        [DatabaseField]
        [FieldToken("Field_Recipe")]
        public int? FormulaId
        {
            get => formulaId;
            set
            {
                // Lifted int? equality treats null == null as equal, so assigning null twice is a
                // no-op, while null to 5 is a change.
                if (formulaId == value)
                {
                    return;
                }

                formulaId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Formula));
                NotifyOfPropertyChange(nameof(FormulaId));
            }
        }

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_FormulaType")]
        [JsonProperty("Type")]
        [EnumNameField("DomainType")]
        public string DomainTypeName
        {
            // The backing field is named formulaTypeName even though the property is
            // DomainTypeName.
            get => formulaTypeName;
            set
            {
                if (string.Equals(formulaTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                formulaTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DomainType));
                // Formula is looked up from DomainType and FormulaId, so changing either the type
                // name or the id notifies it.
                NotifyOfPropertyChange(nameof(Formula));
                NotifyOfPropertyChange(nameof(DomainTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

        [JsonIgnore]
        public IListFormula Formula => GetListObject(DomainType, FormulaId) as IListFormula;

        [JsonIgnore]
        public object Value
        {
            get => VisualValue;
            set
            {
                // Assigning the current value is a no-op, and any other value throws; the value
                // can only change through VisualValue or SerializedVisualValue.
                if (Equals(Value, value))
                {
                    return;
                }

                throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set Value directly for ParameterFormulaTemplateConstraintValue");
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
                // Value reads VisualValue, so both names are notified.
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        public string SerializedVisualValue
        {
            get => _cachedVisualValue.GetJson(this);
            set
            {
                if (string.Equals(SerializedVisualValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Replacing the JSON changes what VisualValue and Value return, because all three
                // read the same cache.
                _cachedVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(SerializedVisualValue));
            }
        }

        [JsonIgnore]
        public IEnumerable<ITypedListValue> ListValues => null;

        [EnumNameField("DataType")]
        public string ValueDataTypeName
        {
            get => valueDataTypeName;
            set
            {
                if (string.Equals(valueDataTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                valueDataTypeName = value;
                // DataTypeName and DataType both derive from this stored name, so they are
                // notified alongside it.
                NotifyOfPropertyChange(nameof(DataTypeName));
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(ValueDataTypeName));
            }
        }

        [JsonIgnore]
        public string DataTypeName
        {
            // Alias of ValueDataTypeName; the setter writes through it, so the notifications above
            // also fire.
            get => ValueDataTypeName;
            set
            {
                if (string.Equals(DataTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                ValueDataTypeName = value;
                NotifyOfPropertyChange(nameof(DataTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDataType DataType => NorrorelDataType.GetByName(ValueDataTypeName)?.ValueDataType;

        public int NumberOfDecimals
        {
            get => numberOfDecimals;
            set
            {
                if (numberOfDecimals == value)
                {
                    return;
                }

                numberOfDecimals = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
            }
        }
    }
}
