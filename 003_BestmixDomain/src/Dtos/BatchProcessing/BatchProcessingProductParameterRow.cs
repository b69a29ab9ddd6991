/*
 * Holds one product and parameter pair of a batch processing grid as a row that raises change
 * notifications. The two ids form the row's Id, and the parameter looked up from its id supplies
 * the data type and list values. Actual, target, minimum and maximum each have a stored value and
 * a visual value, and each of those eight lives in its own CachedTypedValue. Each cache is exposed
 * twice: as an object property marked JsonIgnore and as a JSON string property that Json.NET
 * serializes. Typed views such as NumericVisualValue cast the visual objects and write back
 * through them.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingProductParameterRow : BatchProcessingRowBase, ITypedValueWithListValues, ITypedValue, IHasDataType, Norrorel.Framework.Blobs.IHasListValues, IHasCustomRowColor, IHasPushPullFrameworkParameterValue
    {
        #region Fields
        /// <summary>
        /// Each cache backs two properties, an object form and a JSON string form, so writing
        /// either form changes what the other returns; the eight caches are actual, target, minimum
        /// and maximum, each as a stored value and as a visual value.
        /// </summary>
        private readonly CachedTypedValue _cachedValue = new CachedTypedValue();
        private readonly CachedTypedValue _cachedVisualValue = new CachedTypedValue();
        private readonly CachedTypedValue _cachedTargetValue = new CachedTypedValue();
        private readonly CachedTypedValue _cachedTargetVisualValue = new CachedTypedValue();
        private readonly CachedTypedValue _cachedMinimumValue = new CachedTypedValue();
        private readonly CachedTypedValue _cachedMinimumVisualValue = new CachedTypedValue();
        private readonly CachedTypedValue _cachedMaximumValue = new CachedTypedValue();
        private readonly CachedTypedValue _cachedMaximumVisualValue = new CachedTypedValue();

        /// <summary>
        /// Together with _parameterId this makes up the composite Id, which is why both id setters
        /// also raise Id.
        /// </summary>
        private int _productId;
        private int _parameterId;
        private int? _unitId;
        private int _numberOfDecimals;
        /// <summary>
        /// Row colors are plain stored values, left out of JSON by the JsonIgnore on their
        /// properties.
        /// </summary>
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;
        private int? _pushPullCommandId;
        private bool _isFrameworkValueOverwritten;
        #endregion

        #region Properties

        public int ProductId
        {
            get { return _productId; }
            set
            {
                // Returning early on an equal id keeps Id, Product and ProductId from raising
                // notifications when nothing changed.
                if (_productId == value)
                    return;
                _productId = value;
                // Id and Product are computed from ProductId on every read, so listeners must be
                // told that they changed as well.
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Product));
                NotifyOfPropertyChange(nameof(ProductId));
            }
        }

        public int ParameterId
        {
            get { return _parameterId; }
            set
            {
                if (_parameterId == value)
                    return;
                // Everything read through Parameter is recomputed on access: list values, data
                // type, both data type names and IsNotNumericAndNotPriceParameter. Each of them is
                // raised here.
                _parameterId = value;
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Parameter));
                NotifyOfPropertyChange(nameof(ListValues));
                // The explicitly implemented interface property is known by its fully qualified
                // name, so bindings on it refresh only when that full name is raised.
                NotifyOfPropertyChange("Norrorel.Framework.Blobs.IHasListValues.ListValues");
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(DataTypeName));
                NotifyOfPropertyChange(nameof(IsNotNumericAndNotPriceParameter));
                NotifyOfPropertyChange(nameof(VisualDataTypeName));
                NotifyOfPropertyChange(nameof(ParameterId));
            }
        }

        [JsonIgnore]
        public override string Id => $"{ProductId}|{ParameterId}";

        [JsonIgnore]
        public ListProduct Product => GetListObject<ListProduct>(ProductId, true);

        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId, true);

        /// <summary>
        /// Reads through Parameter without a null check, so the lookup for ParameterId has to
        /// return an object before this is read.
        /// </summary>
        [JsonIgnore]
        public ParameterListValueCollection ListValues => Parameter.ListValues;
        [JsonIgnore]
        IEnumerable<ITypedListValue> Norrorel.Framework.Blobs.IHasListValues.ListValues => ListValues;

        [FieldToken("Field_Unit")]
        public int? UnitId
        {
            get { return _unitId; }
            set
            {
                // Static Equals treats two nulls as equal and compares boxed ints by value, so
                // setting 5 over 5, or null over null, is a no-op.
                if (Equals(_unitId, value))
                    return;
                _unitId = value;
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(UnitId));
            }
        }

        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

        [JsonIgnore]
        [FieldToken("Value")]
        public object Value
        {
            get { return _cachedValue.GetValue(this); }
            set
            {
                // The comparison uses object.Equals on boxed values: a boxed 2.5 replacing a boxed
                // 2.5 raises nothing, while a boxed int 2 replacing a boxed double 2.0 counts as a
                // change.
                if (Equals(Value, value))
                    return;
                _cachedValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        /// <summary>
        /// JSON form of the cache behind Value; Value is JsonIgnore, so this string is what
        /// Json.NET reads and writes for the actual value.
        /// </summary>
        public string PersistedValue
        {
            get { return _cachedValue.GetJson(this); }
            set
            {
                // The check ignores case, so JSON text that differs only in letter case, e.g. true
                // versus TRUE, is treated as unchanged and is not written.
                if (string.Equals(PersistedValue, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _cachedValue.SetJson(value);
                // Value reads the cache that was just rewritten, so it is raised together with
                // PersistedValue.
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(PersistedValue));
            }
        }

        [JsonIgnore]
        [FieldToken("Value")]
        public object VisualValue
        {
            get { return _cachedVisualValue.GetValue(this); }
            set
            {
                // A new visual object can change which typed view returns non-null, so all five
                // typed views are raised along with VisualValue.
                if (Equals(VisualValue, value))
                    return;
                _cachedVisualValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(NumericVisualValue));
                NotifyOfPropertyChange(nameof(DateVisualValue));
                NotifyOfPropertyChange(nameof(BoolVisualValue));
                NotifyOfPropertyChange(nameof(TextVisualValue));
                NotifyOfPropertyChange(nameof(MultiLanguageTextVisualValue));
                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        public string SerializedVisualValue
        {
            // JSON form of the visual value; it shares _cachedVisualValue with VisualValue and
            // with every typed view built on it.
            get { return _cachedVisualValue.GetJson(this); }
            set
            {
                if (string.Equals(SerializedVisualValue, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _cachedVisualValue.SetJson(value);
                // New JSON can change both the visual object and its runtime type, so VisualValue
                // and every typed view are raised.
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(NumericVisualValue));
                NotifyOfPropertyChange(nameof(DateVisualValue));
                NotifyOfPropertyChange(nameof(BoolVisualValue));
                NotifyOfPropertyChange(nameof(TextVisualValue));
                NotifyOfPropertyChange(nameof(MultiLanguageTextVisualValue));
                NotifyOfPropertyChange(nameof(SerializedVisualValue));
            }
        }

        [JsonIgnore]
        public object TargetValue
        {
            // Follows the same pattern as Value for the target quantity; TargetPersistedValue is
            // its serialized JSON form.
            get { return _cachedTargetValue.GetValue(this); }
            set
            {
                if (Equals(TargetValue, value))
                    return;
                _cachedTargetValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(TargetValue));
            }
        }

        public string TargetPersistedValue
        {
            get { return _cachedTargetValue.GetJson(this); }
            set
            {
                if (string.Equals(TargetPersistedValue, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _cachedTargetValue.SetJson(value);
                NotifyOfPropertyChange(nameof(TargetValue));
                NotifyOfPropertyChange(nameof(TargetPersistedValue));
            }
        }

        [JsonIgnore]
        public object TargetVisualValue
        {
            get { return _cachedTargetVisualValue.GetValue(this); }
            set
            {
                // The target visual value has its own five typed views, parallel to VisualValue's,
                // and all of them are raised on change.
                if (Equals(TargetVisualValue, value))
                    return;
                _cachedTargetVisualValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(TargetNumericVisualValue));
                NotifyOfPropertyChange(nameof(TargetDateVisualValue));
                NotifyOfPropertyChange(nameof(TargetBoolVisualValue));
                NotifyOfPropertyChange(nameof(TargetTextVisualValue));
                NotifyOfPropertyChange(nameof(TargetMultiLanguageTextVisualValue));
                NotifyOfPropertyChange(nameof(TargetVisualValue));
            }
        }

        public string TargetSerializedVisualValue
        {
            get { return _cachedTargetVisualValue.GetJson(this); }
            set
            {
                if (string.Equals(TargetSerializedVisualValue, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _cachedTargetVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(TargetVisualValue));
                NotifyOfPropertyChange(nameof(TargetNumericVisualValue));
                NotifyOfPropertyChange(nameof(TargetDateVisualValue));
                NotifyOfPropertyChange(nameof(TargetBoolVisualValue));
                NotifyOfPropertyChange(nameof(TargetTextVisualValue));
                NotifyOfPropertyChange(nameof(TargetMultiLanguageTextVisualValue));
                NotifyOfPropertyChange(nameof(TargetSerializedVisualValue));
            }
        }

        [JsonIgnore]
        public object MinimumValue
        {
            get { return _cachedMinimumValue.GetValue(this); }
            set
            {
                if (Equals(MinimumValue, value))
                    return;
                _cachedMinimumValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(MinimumValue));
            }
        }

        public string MinimumPersistedValue
        {
            get { return _cachedMinimumValue.GetJson(this); }
            set
            {
                if (string.Equals(MinimumPersistedValue, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _cachedMinimumValue.SetJson(value);
                NotifyOfPropertyChange(nameof(MinimumValue));
                NotifyOfPropertyChange(nameof(MinimumPersistedValue));
            }
        }

        [JsonIgnore]
        public object MinimumVisualValue
        {
            // Minimum and maximum visual values have only a numeric typed view, so their setters
            // raise just that view besides the value itself.
            get { return _cachedMinimumVisualValue.GetValue(this); }
            set
            {
                if (Equals(MinimumVisualValue, value))
                    return;
                _cachedMinimumVisualValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(MinimumNumericVisualValue));
                NotifyOfPropertyChange(nameof(MinimumVisualValue));
            }
        }

        public string MinimumSerializedVisualValue
        {
            get { return _cachedMinimumVisualValue.GetJson(this); }
            set
            {
                if (string.Equals(MinimumSerializedVisualValue, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _cachedMinimumVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(MinimumVisualValue));
                NotifyOfPropertyChange(nameof(MinimumNumericVisualValue));
                NotifyOfPropertyChange(nameof(MinimumSerializedVisualValue));
            }
        }

        [JsonIgnore]
        public object MaximumValue
        {
            get { return _cachedMaximumValue.GetValue(this); }
            set
            {
                if (Equals(MaximumValue, value))
                    return;
                _cachedMaximumValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(MaximumValue));
            }
        }

        public string MaximumPersistedValue
        {
            get { return _cachedMaximumValue.GetJson(this); }
            set
            {
                if (string.Equals(MaximumPersistedValue, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _cachedMaximumValue.SetJson(value);
                NotifyOfPropertyChange(nameof(MaximumValue));
                NotifyOfPropertyChange(nameof(MaximumPersistedValue));
            }
        }

        [JsonIgnore]
        public object MaximumVisualValue
        {
            get { return _cachedMaximumVisualValue.GetValue(this); }
            set
            {
                if (Equals(MaximumVisualValue, value))
                    return;
                _cachedMaximumVisualValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(MaximumNumericVisualValue));
                NotifyOfPropertyChange(nameof(MaximumVisualValue));
            }
        }

        public string MaximumSerializedVisualValue
        {
            get { return _cachedMaximumVisualValue.GetJson(this); }
            set
            {
                if (string.Equals(MaximumSerializedVisualValue, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _cachedMaximumVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(MaximumVisualValue));
                NotifyOfPropertyChange(nameof(MaximumNumericVisualValue));
                NotifyOfPropertyChange(nameof(MaximumSerializedVisualValue));
            }
        }

        [JsonIgnore]
        public double? NumericVisualValue
        {
            // The as cast to double? yields null for anything but a boxed double, e.g. a boxed int
            // 5 or the string "5" both read as null here.
            get { return VisualValue as double?; }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the doubles, so
                // assigning the current number is a no-op.
                if (Nullable.Equals(NumericVisualValue, value))
                    return;
                // Writing through VisualValue raises every typed view. Setting 3.0, for example,
                // stores a boxed double, after which TextVisualValue and DateVisualValue read
                // null.
                VisualValue = value;
                NotifyOfPropertyChange(nameof(NumericVisualValue));
            }
        }

        [JsonIgnore]
        public double? TargetNumericVisualValue
        {
            // Target counterpart of NumericVisualValue; it reads null unless the target visual
            // value is a boxed double.
            get { return TargetVisualValue as double?; }
            set
            {
                if (Nullable.Equals(TargetNumericVisualValue, value))
                    return;
                TargetVisualValue = value;
                NotifyOfPropertyChange(nameof(TargetNumericVisualValue));
            }
        }

        [JsonIgnore]
        public double? MinimumNumericVisualValue
        {
            // This is the minimum's only typed view, and it reads null unless the minimum visual
            // value is a boxed double.
            get { return MinimumVisualValue as double?; }
            set
            {
                if (Nullable.Equals(MinimumNumericVisualValue, value))
                    return;
                MinimumVisualValue = value;
                NotifyOfPropertyChange(nameof(MinimumNumericVisualValue));
            }
        }

        [JsonIgnore]
        public double? MaximumNumericVisualValue
        {
            // This is the maximum's only typed view, and it writes through MaximumVisualValue,
            // which raises it again.
            get { return MaximumVisualValue as double?; }
            set
            {
                if (Nullable.Equals(MaximumNumericVisualValue, value))
                    return;
                MaximumVisualValue = value;
                NotifyOfPropertyChange(nameof(MaximumNumericVisualValue));
            }
        }

        [JsonIgnore]
        public DateTime? DateVisualValue
        {
            get { return VisualValue as DateTime?; }
            set
            {
                // Lifted == on DateTime? is true both for two nulls and for equal dates, so
                // neither case writes anything.
                if (DateVisualValue == value)
                    return;
                VisualValue = value;
                NotifyOfPropertyChange(nameof(DateVisualValue));
            }
        }

        [JsonIgnore]
        public DateTime? TargetDateVisualValue
        {
            get { return TargetVisualValue as DateTime?; }
            set
            {
                if (TargetDateVisualValue == value)
                    return;
                TargetVisualValue = value;
                NotifyOfPropertyChange(nameof(TargetDateVisualValue));
            }
        }

        [JsonIgnore]
        public bool? BoolVisualValue
        {
            get { return VisualValue as bool?; }
            set
            {
                // Lifted == on bool? treats null and null as equal, so only a real change among
                // true, false and null is written.
                if (BoolVisualValue == value)
                    return;
                VisualValue = value;
                NotifyOfPropertyChange(nameof(BoolVisualValue));
            }
        }

        [JsonIgnore]
        public bool? TargetBoolVisualValue
        {
            get { return TargetVisualValue as bool?; }
            set
            {
                if (TargetBoolVisualValue == value)
                    return;
                TargetVisualValue = value;
                NotifyOfPropertyChange(nameof(TargetBoolVisualValue));
            }
        }

        [JsonIgnore]
        public string TextVisualValue
        {
            get { return VisualValue as string; }
            set
            {
                // The check ignores case, so changing only the casing of the text, e.g. "abc" to
                // "ABC", leaves the stored visual value untouched.
                if (string.Equals(TextVisualValue, value, StringComparison.OrdinalIgnoreCase))
                    return;
                VisualValue = value;
                NotifyOfPropertyChange(nameof(TextVisualValue));
            }
        }

        [JsonIgnore]
        public string TargetTextVisualValue
        {
            get { return TargetVisualValue as string; }
            set
            {
                if (string.Equals(TargetTextVisualValue, value, StringComparison.OrdinalIgnoreCase))
                    return;
                TargetVisualValue = value;
                NotifyOfPropertyChange(nameof(TargetTextVisualValue));
            }
        }

        [JsonIgnore]
        public MultiLanguageText MultiLanguageTextVisualValue
        {
            // Reads null whenever the visual value holds any other type, including plain strings.
            get { return VisualValue as MultiLanguageText; }
            set
            {
                if (MultiLanguageTextVisualValue == value)
                    return;
                VisualValue = value;
                NotifyOfPropertyChange(nameof(MultiLanguageTextVisualValue));
            }
        }

        [JsonIgnore]
        public MultiLanguageText TargetMultiLanguageTextVisualValue
        {
            get { return TargetVisualValue as MultiLanguageText; }
            set
            {
                if (TargetMultiLanguageTextVisualValue == value)
                    return;
                TargetVisualValue = value;
                NotifyOfPropertyChange(nameof(TargetMultiLanguageTextVisualValue));
            }
        }

        [JsonIgnore]
        public bool IsNotNumericAndNotPriceParameter => DataTypeName != NorrorelDataType.Numeric.Name && DataTypeName != NorrorelDataType.Price.Name;

        /// <summary>
        /// Taken from the resolved Parameter, so it changes only when ParameterId does.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType => Parameter.DataType;

        [JsonIgnore]
        public string DataTypeName
        {
            get { return Parameter.DataTypeName; }
            set
            {
                // The data type belongs to the parameter. Writing back the current name, ignoring
                // case, is a no-op; any other name throws a NorrorelException with the
                // DomainException code.
                if (string.Equals(DataTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set DataTypeName of BatchProcessingProductParameterRow");
            }
        }

        [JsonIgnore]
        public string VisualDataTypeName => (string)Parameter.DataType.DisplayToken;

        [FieldToken("Field_Decimals")]
        public int NumberOfDecimals
        {
            // Stored per row rather than derived from Parameter, so changing ParameterId does not
            // raise it.
            get { return _numberOfDecimals; }
            set
            {
                if (_numberOfDecimals == value)
                    return;
                _numberOfDecimals = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
            }
        }

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return _rowColor; }
            set
            {
                if (Equals(_rowColor, value))
                    return;
                _rowColor = value;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return _alternateRowColor; }
            set
            {
                if (Equals(_alternateRowColor, value))
                    return;
                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        public int? PushPullCommandId
        {
            get { return _pushPullCommandId; }
            set
            {
                // Lifted == on int? makes null over null, or an equal id, a no-op.
                if (_pushPullCommandId == value)
                    return;
                _pushPullCommandId = value;
                NotifyOfPropertyChange(nameof(PushPullCommandId));
            }
        }

        public bool IsFrameworkValueOverwritten
        {
            // A plain flag that this class only stores and announces; no member shown here reads
            // it.
            get { return _isFrameworkValueOverwritten; }
            set
            {
                if (_isFrameworkValueOverwritten == value)
                    return;
                _isFrameworkValueOverwritten = value;
                NotifyOfPropertyChange(nameof(IsFrameworkValueOverwritten));
            }
        }
        #endregion
    }
}
