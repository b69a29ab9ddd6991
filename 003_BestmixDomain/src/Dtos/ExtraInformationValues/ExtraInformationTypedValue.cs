/*
 * Holds one typed extra-information entry: a data type chosen by name, six value slots (value,
 * visual, target, maximum, minimum, reference), decimals, a display sequence, descriptions and a
 * unit. Each slot keeps one CachedTypedValue that an object property and a string property both
 * read and write. The object views are JsonIgnore, and the string views carry the stored text.
 * DataType, Unit, InformationOnTopProperty, ValueDescription and AutomationId are recomputed on
 * each read from stored names or ids. Each setter also announces the derived properties that
 * depend on it. Every change notification on this object passes through a lazily created
 * NotificationHelper, which BeginUpdate and EndUpdate drive.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.ExtraInformationValues
{
    public class ExtraInformationTypedValue : OverwritableObjectWithListObjects, ITypedValue, IHasDataType, IHasDecimals, IHasDisplaySequence,
        IMetaModelObject, IHasAutomationId
    {
        /// <summary>
        /// This is resolved from DataTypeName on every read, so it is only as good as the stored
        /// name, and JSON carries the name rather than this object.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);

        private string _datatypeName;
        [EnumNameField("DataType")]
        public string DataTypeName
        {
            get => _datatypeName;
            set
            {
                // The comparison ignores letter case, so going from "Text" to "TEXT" keeps the old
                // name and raises nothing. Every string setter in this class follows the same
                // rule.
                if (string.Equals(_datatypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _datatypeName = value;
                
                // DataType has no setter of its own, so it is announced here together with the
                // name it is derived from.
                NotifyOfPropertyChange(nameof (DataType));
                NotifyOfPropertyChange(nameof(DataTypeName));
            }
        }

        private bool _displayasbold;
        [JsonIgnore]
        public bool DisplayAsBold
        {
            get => _displayasbold;
            set
            {
                if (_displayasbold == value)
                {
                    return;
                }

                _displayasbold = value;
                NotifyOfPropertyChange(nameof(DisplayAsBold));
            }
        }

        /// <summary>
        /// Value and PersistedValue share this single cache: the object view goes through GetValue
        /// and SetValue, and the JSON view through GetJson and SetJson, so a write through either
        /// is seen by both. Every CachedTypedValue field below is paired the same way.
        /// </summary>
        private readonly CachedTypedValue _cachedValue = new CachedTypedValue { ConvertUserEnteredDateToUtcWithoutTime = true };
        [JsonIgnore]
        public object Value
        {
            // The owner is passed on every read and write instead of being stored in the cache,
            // which is created in a field initializer where this object cannot be referenced.
            get => _cachedValue.GetValue(this);
            set
            {
                // The guard compares through the getter with object.Equals, so boxed values of
                // different types never match. Setting 1 (int) while the cache returns 1.0
                // (double) still calls SetValue and notifies.
                if (Equals(Value, value))
                {
                    return;
                }

                _cachedValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(Value));
            }
        }
        
        /// <summary>
        /// This is written under the short JSON key "V". On deserialization the setter fills the
        /// shared cache, and Value then reads from that cache.
        /// </summary>
        [JsonProperty("V")]
        public string PersistedValue
        {
            get => _cachedValue.GetJson(this);
            set
            {
                // The current JSON is fetched through GetJson and compared without case, so
                // incoming text that differs only in letter case never reaches SetJson.
                if (string.Equals(PersistedValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedValue.SetJson(value);

                // Value is announced as well because it reads the same cache that SetJson just
                // changed.
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(PersistedValue));
            }
        }

        private readonly CachedTypedValue _cachedVisualValue = new CachedTypedValue { ConvertUserEnteredDateToUtcWithoutTime = true };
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
                // HasValue is computed from VisualValue, so it must be re-announced whenever the
                // visual value changes.
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        /// <summary>
        /// Unlike most string views here, this one has no JsonProperty attribute, so Json.NET's
        /// defaults decide how it is written.
        /// </summary>
        public string SerializedVisualValue
        {
            get => _cachedVisualValue.GetJson(this);
            set
            {
                if (string.Equals(SerializedVisualValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(SerializedVisualValue));
            }
        }

        [JsonIgnore]
        public bool HasValue
        {
            get
            {
                // Null is the only case that counts as no value; an empty string or a zero still
                // counts as having one.
                return VisualValue != null;
            }
        }

        /// <summary>
        /// Target, maximum and minimum follow the same pattern. Each has a JsonIgnore object view
        /// plus a string view with its own short JSON key (TPV, MaxPV, MinPV) and a DatabaseField
        /// attribute.
        /// </summary>
        private readonly CachedTypedValue _cachedTargetValue = new CachedTypedValue { ConvertUserEnteredDateToUtcWithoutTime = true };
        [JsonIgnore]
        public object TargetValue
        {
            get => _cachedTargetValue.GetValue(this);
            set
            {
                if (Equals(TargetValue, value))
                {
                    return;
                }

                _cachedTargetValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(TargetValue));
            }
        }

        [JsonProperty("TPV")]
        [DatabaseField]
        public string TargetPersistedValue
        {
            get => _cachedTargetValue.GetJson(this);
            set
            {
                if (string.Equals(TargetPersistedValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedTargetValue.SetJson(value);

                NotifyOfPropertyChange(nameof(TargetValue));
                NotifyOfPropertyChange(nameof(TargetPersistedValue));
            }
        }

        /// <summary>
        /// The visual counterparts of target, maximum and minimum are written under TSVV, MaxSVV
        /// and MinSVV and carry no DatabaseField attribute.
        /// </summary>
        private readonly CachedTypedValue _cachedTargetVisualValue = new CachedTypedValue { ConvertUserEnteredDateToUtcWithoutTime = true };
        [JsonIgnore]
        public object TargetVisualValue
        {
            get => _cachedTargetVisualValue.GetValue(this);
            set
            {
                if (Equals(TargetVisualValue, value))
                {
                    return;
                }

                _cachedTargetVisualValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(TargetVisualValue));
            }
        }

        [JsonProperty("TSVV")]
        public string TargetSerializedVisualValue
        {
            get => _cachedTargetVisualValue.GetJson(this);
            set
            {
                if (string.Equals(TargetSerializedVisualValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedTargetVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(TargetVisualValue));
                NotifyOfPropertyChange(nameof(TargetSerializedVisualValue));
            }
        }

        private readonly CachedTypedValue _cachedMaximumValue = new CachedTypedValue { ConvertUserEnteredDateToUtcWithoutTime = true };
        [JsonIgnore]
        public object MaximumValue
        {
            get => _cachedMaximumValue.GetValue(this);
            set
            {
                if (Equals(MaximumValue, value))
                {
                    return;
                }

                _cachedMaximumValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(MaximumValue));
            }
        }

        [JsonProperty("MaxPV")]
        [DatabaseField]
        public string MaximumPersistedValue
        {
            get => _cachedMaximumValue.GetJson(this);
            set
            {
                if (string.Equals(MaximumPersistedValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedMaximumValue.SetJson(value);

                NotifyOfPropertyChange(nameof(MaximumValue));
                NotifyOfPropertyChange(nameof(MaximumPersistedValue));
            }
        }
        private readonly CachedTypedValue _cachedMaximumVisualValue = new CachedTypedValue { ConvertUserEnteredDateToUtcWithoutTime = true };
        [JsonIgnore]
        public object MaximumVisualValue
        {
            get => _cachedMaximumVisualValue.GetValue(this);
            set
            {
                if (Equals(MaximumVisualValue, value))
                {
                    return;
                }

                _cachedMaximumVisualValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(MaximumVisualValue));
            }
        }

        [JsonProperty("MaxSVV")]
        public string MaximumSerializedVisualValue
        {
            get => _cachedMaximumVisualValue.GetJson(this);
            set
            {
                if (string.Equals(MaximumSerializedVisualValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedMaximumVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(MaximumVisualValue));
                NotifyOfPropertyChange(nameof(MaximumSerializedVisualValue));
            }
        }

        private readonly CachedTypedValue _cachedMinimumValue = new CachedTypedValue { ConvertUserEnteredDateToUtcWithoutTime = true };
        [JsonIgnore]
        public object MinimumValue
        {
            get => _cachedMinimumValue.GetValue(this);
            set
            {
                if (Equals(MinimumValue, value))
                {
                    return;
                }

                _cachedMinimumValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(MinimumValue));
            }
        }

        [JsonProperty("MinPV")]
        [DatabaseField]
        public string MinimumPersistedValue
        {
            get => _cachedMinimumValue.GetJson(this);
            set
            {
                if (string.Equals(MinimumPersistedValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedMinimumValue.SetJson(value);

                NotifyOfPropertyChange(nameof(MinimumValue));
                NotifyOfPropertyChange(nameof(MinimumPersistedValue));
            }
        }

        private readonly CachedTypedValue _cachedMinimumVisualValue = new CachedTypedValue { ConvertUserEnteredDateToUtcWithoutTime = true };
        [JsonIgnore]
        public object MinimumVisualValue
        {
            get => _cachedMinimumVisualValue.GetValue(this);
            set
            {
                if (Equals(MinimumVisualValue, value))
                {
                    return;
                }

                _cachedMinimumVisualValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(MinimumVisualValue));
            }
        }

        [JsonProperty("MinSVV")]
        public string MinimumSerializedVisualValue
        {
            get => _cachedMinimumVisualValue.GetJson(this);
            set
            {
                if (string.Equals(MinimumSerializedVisualValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedMinimumVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(MinimumVisualValue));
                NotifyOfPropertyChange(nameof(MinimumSerializedVisualValue));
            }
        }

        private readonly CachedTypedValue _cachedReferenceValue = new CachedTypedValue { ConvertUserEnteredDateToUtcWithoutTime = true };
        [JsonIgnore]
        [FieldToken(nameof (Value))]
        public object ReferenceValue
        {
            get => _cachedReferenceValue.GetValue(this);
            set
            {
                if (Equals(ReferenceValue, value))
                {
                    return;
                }

                _cachedReferenceValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(ReferenceValue));
            }
        }

        /// <summary>
        /// The reference value travels in JSON under "RV", sharing its cache with ReferenceValue
        /// above.
        /// </summary>
        [JsonProperty("RV")]
        public string PersistedReferenceValue
        {
            get => _cachedReferenceValue.GetJson(this);
            set
            {
                if (string.Equals(PersistedReferenceValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedReferenceValue.SetJson(value);

                NotifyOfPropertyChange(nameof(ReferenceValue));
                NotifyOfPropertyChange(nameof(PersistedReferenceValue));
            }
        }

        /// <summary>
        /// Unlike every other cache in this class, this one is created without
        /// ConvertUserEnteredDateToUtcWithoutTime being set.
        /// </summary>
        private readonly CachedTypedValue _cachedReferenceVisualValue = new CachedTypedValue();
        [JsonIgnore]
        public object ReferenceVisualValue
        {
            get => _cachedReferenceVisualValue.GetValue(this);
            set
            {
                if (Equals(ReferenceVisualValue, value))
                {
                    return;
                }

                _cachedReferenceVisualValue.SetValue(value, this);
                // HasReferenceValue reads this cache through its JSON form, so it is announced
                // with each change.
                NotifyOfPropertyChange(nameof(HasReferenceValue));
                NotifyOfPropertyChange(nameof(ReferenceVisualValue));
            }
        }

        /// <summary>
        /// Like SerializedVisualValue, this string view has no JsonProperty attribute.
        /// </summary>
        public string SerializedReferenceVisualValue
        {
            get => _cachedReferenceVisualValue.GetJson(this);
            set
            {
                if (string.Equals(SerializedReferenceVisualValue, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _cachedReferenceVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(ReferenceVisualValue));
                NotifyOfPropertyChange(nameof(HasReferenceValue));
                NotifyOfPropertyChange(nameof(SerializedReferenceVisualValue));
            }
        }

        [JsonIgnore]
        public bool HasReferenceValue
        {
            get
            {
                // This tests the serialized text rather than the object, so a cache whose JSON is
                // null, empty or whitespace reports no reference value.
                if (string.IsNullOrWhiteSpace(SerializedReferenceVisualValue))
                {
                    return false;
                }
                return true;
            }
        }

        private string _valueDifference;
        /// <summary>
        /// ValueDifference and ValueDifferenceNumeric are stored independently; setting one neither
        /// changes nor announces the other.
        /// </summary>
        public string ValueDifference
        {
            get => _valueDifference;
            set
            {
                if (string.Equals(_valueDifference, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _valueDifference = value;
                NotifyOfPropertyChange(nameof(ValueDifference));
            }
        }

        private double? _valueDifferenceNumeric;
        public double? ValueDifferenceNumeric
        {
            get => _valueDifferenceNumeric;
            set
            {
                // Nullable.Equals uses double.Equals, which treats NaN as equal to NaN. Assigning
                // NaN twice therefore notifies only once, and two nulls also count as equal.
                if (Nullable.Equals(_valueDifferenceNumeric, value))
                {
                    return;
                }

                _valueDifferenceNumeric = value;
                NotifyOfPropertyChange(nameof(ValueDifferenceNumeric));
            }
        }


        private int _numberOfDecimals;
        public int NumberOfDecimals
        {
            get => _numberOfDecimals;
            set
            {
                if (_numberOfDecimals == value)
                {
                    return;
                }

                _numberOfDecimals = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
            }
        }

        /// <summary>
        /// This is nullable, unlike NumberOfDecimals, so null is a state distinct from zero.
        /// </summary>
        private int? _numberOfDecimalsOnReport;
        public int? NumberOfDecimalsOnReport
        {
            get => _numberOfDecimalsOnReport;
            set
            {
                if (Nullable.Equals(_numberOfDecimalsOnReport, value))
                {
                    return;
                }

                _numberOfDecimalsOnReport = value;
                NotifyOfPropertyChange(nameof(NumberOfDecimalsOnReport));
            }
        }
        
        /// <summary>
        /// Because the sequence is a nullable double, null is distinct from 0, and fractional
        /// positions such as 1.5 can be stored.
        /// </summary>
        private double? _displaySequence;
        public double? DisplaySequence
        {
            get => _displaySequence;
            set
            {
                if (Nullable.Equals(_displaySequence, value))
                {
                    return;
                }

                _displaySequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }
        
        /// <summary>
        /// Both constructors of this subclass set IsSeparator. The parameterless one gives data
        /// type None. The token one stores the token's name and gives data type Text, so with no
        /// fixed description or override, the displayed description is that token's translated
        /// value.
        /// </summary>
        public class Separator : ExtraInformationTypedValue
        {
            public Separator()
            {
                IsSeparator = true;
                DataTypeName = NorrorelDataType.None.Name;
            }

            public Separator(NorrorelTranslateToken token)
            {
                IsSeparator = true;
                ValueDescriptionTokenName = token.Name;
                DataTypeName = NorrorelDataType.Text.Name;
            }
        }

        private string _valueDescriptionTokenName;
        public string ValueDescriptionTokenName
        {
            get => _valueDescriptionTokenName;
            set
            {
                if (string.Equals(_valueDescriptionTokenName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _valueDescriptionTokenName = value;
                
                // All three of these are derived from the token name, so each is announced
                // alongside it.
                NotifyOfPropertyChange(nameof(ValueDescription));
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(ValueDescriptionTokenName));
            }
        }

        private string _valueFixedDescription;
        public string ValueFixedDescription
        {
            get => _valueFixedDescription;
            set
            {
                if (string.Equals(_valueFixedDescription, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _valueFixedDescription = value;

                NotifyOfPropertyChange(nameof(ValueDescription));
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(ValueFixedDescription));
            }
        }

        /// <summary>
        /// When this override is not null, it replaces the translated text in
        /// DescriptionOrNoDescription and, through that, AutomationId. ValueDescription is left
        /// untouched, which is why it is not announced.
        /// </summary>
        private string _descriptionOvl;
        [JsonIgnore]
        public string DescriptionOvl
        {
            get => _descriptionOvl;
            set
            {
                if (string.Equals(_descriptionOvl, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _descriptionOvl = value;

                NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(DescriptionOvl));
            }
        }

        //helper properties
        [JsonIgnore]
        public NorrorelTranslateToken ValueDescription =>
            ValueFixedDescription == null ? NorrorelTranslateToken.GetByName(ValueDescriptionTokenName) : ValueFixedDescription.AsToken();


        /// <summary>
        /// The text is chosen in this order: DescriptionOvl if it is not null, otherwise the
        /// translation of ValueDescription. ValueDescription uses ValueFixedDescription as a token
        /// when it is set, and otherwise looks up ValueDescriptionTokenName. If no token results,
        /// null goes into the DescriptionOrNoDescription extension.
        /// </summary>
        [JsonIgnore]
        public string DescriptionOrNoDescription => DescriptionOvl ?? (ValueDescription?.TokenTranslatedValue).DescriptionOrNoDescription();

        private string _unitDescriptionOvl;
        public string UnitDescriptionOvl
        {
            get => _unitDescriptionOvl;
            set
            {
                if (string.Equals(_unitDescriptionOvl, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _unitDescriptionOvl = value;

                NotifyOfPropertyChange(nameof(UnitDescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(UnitDescriptionOvl));
            }
        }

        private int? _unitId;
        public int? UnitId
        {
            get => _unitId;
            set
            {
                if (Nullable.Equals(_unitId, value))
                {
                    return;
                }

                _unitId = value;

                // Unit is resolved from this id, so Unit and the unit description are both
                // announced whenever the id changes.
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(UnitDescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(UnitId));
            }
        }

        /// <summary>
        /// This is fetched through the base class's GetListObject on every read; no ListUnit is
        /// kept on this object.
        /// </summary>
        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

        /// <summary>
        /// UnitDescriptionOvl wins when it is not null. Otherwise the unit's own description is
        /// used, and the result is null when there is no Unit.
        /// </summary>
        [JsonIgnore]
        public string UnitDescriptionOrNoDescription => UnitDescriptionOvl ?? Unit?.DescriptionOrNoDescription;

        /// <summary>
        /// This flag is JsonIgnore, so it is not carried in JSON; in the shown code only the
        /// Separator constructors set it.
        /// </summary>
        private bool _isSeparator;
        [JsonIgnore]
        public bool IsSeparator
        {
            get => _isSeparator;
            set
            {
                if (_isSeparator == value)
                {
                    return;
                }

                _isSeparator = value;
                NotifyOfPropertyChange(nameof(IsSeparator));
            }
        }

        private bool _isEditable;
        [JsonIgnore]
        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (_isEditable == value)
                {
                    return;
                }

                _isEditable = value;
                NotifyOfPropertyChange(nameof(IsEditable));
            }
        }

        private IEditableExtraInformation _editableExtraInformation;
        [JsonIgnore]
        public IEditableExtraInformation EditableExtraInformation
        {
            get => _editableExtraInformation;
            set
            {
                if (Equals(_editableExtraInformation, value))
                {
                    return;
                }

                _editableExtraInformation = value;
                NotifyOfPropertyChange(nameof(EditableExtraInformation));
            }
        }

        private string _informationOnTopPropertyName;
        /// <summary>
        /// Only the name is stored, and InformationOnTopProperty is looked up from it on each read.
        /// </summary>
        public string InformationOnTopPropertyName
        {
            get => _informationOnTopPropertyName;
            set
            {
                if (string.Equals(_informationOnTopPropertyName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _informationOnTopPropertyName = value;
                NotifyOfPropertyChange(nameof(InformationOnTopProperty));
                NotifyOfPropertyChange(nameof(InformationOnTopPropertyName));
            }
        }

        [JsonIgnore]
        public BestmixInformationOnTopProperty InformationOnTopProperty
        {
            get => BestmixInformationOnTopProperty.GetByName(InformationOnTopPropertyName);
            set
            {
                if (Equals(InformationOnTopProperty, value))
                {
                    return;
                }

                // Assigning null stores a null name. The name setter compares without case and
                // raises the notifications for both properties.
                InformationOnTopPropertyName = value?.Name;
                NotifyOfPropertyChange(nameof(InformationOnTopProperty));
            }
        }

        /// <summary>
        /// The helper is created on first use because an instance field initializer cannot
        /// reference base.NotifyOfPropertyChange. Creating it on demand also covers setters that
        /// run inside constructors.
        /// </summary>
        private NotificationHelper _notificationHelperInstance;
        private NotificationHelper _notificationHelper
        {
            get
            {
                if (_notificationHelperInstance == null)
                {
                    // The helper is handed the base method rather than this class's override.
                    // Handing it the override would route every forwarded notification back into
                    // the helper.
                    _notificationHelperInstance = new NotificationHelper(base.NotifyOfPropertyChange);
                }
                return _notificationHelperInstance;
            }
        }

        /// <summary>
        /// BeginUpdate and EndUpdate only forward to the shared helper; how notifications behave
        /// between them is decided inside NotificationHelper.
        /// </summary>
        public void BeginUpdate()
        {
            _notificationHelper.BeginUpdate();
        }

        public void EndUpdate()
        {
            _notificationHelper.EndUpdate();
        }

        /// <summary>
        /// Through virtual dispatch, any NotifyOfPropertyChange call on this object, including ones
        /// made from base-class code, lands here and goes through the helper.
        /// </summary>
        public override void NotifyOfPropertyChange(string propertyName = null)
        {
            _notificationHelper.NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// This is derived from DescriptionOrNoDescription, which is why every description setter
        /// announces it too; subclasses may override it.
        /// </summary>
        [JsonIgnore]
        public virtual string AutomationId => 
            AutomationIdHelper.GetAutomationIdForInformationOnTopValue(DescriptionOrNoDescription);

        private Action<object, object> _valueChanged;
        [JsonIgnore]
        public Action<object, object> ValueChanged
        {
            get => _valueChanged;
            set
            {
                // Delegate equality compares the target and method list, so assigning an equal
                // delegate raises nothing, even when it is a new instance.
                if (Equals(_valueChanged, value))
                {
                    return;
                }

                _valueChanged = value;
                NotifyOfPropertyChange(nameof(ValueChanged));
            }
        }
    }
}
