/*
 * Holds one parameter's values for a domain object: a current value, a target, a minimum, a
 * maximum and a reference value. Each is kept twice, as a stored value and a visual value, and
 * each of the ten is backed by its own CachedTypedValue that keeps the typed object and its JSON
 * string in step. Data type, unit, decimals, folder, list values and permissions are read from the
 * ListParameter looked up by ParameterId, so changing ParameterId raises notifications for nearly
 * every property. When that parameter is blocked by security, the visual getters return translated
 * blocked text, their setters throw, and DataType reports Text. The Report* properties build new
 * ParameterValue copies for the same parameter, so each slot can be formatted on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Most members of the implemented interfaces delegate to Parameter. The state held here is the
    /// ten caches, the push-pull fields, Sequence, the row colours, the report decimals flag and
    /// the NotifyChange handler.
    /// </summary>
    public class ParameterValue : BlobValue, IHasParameterValue, ITypedValueWithListValues, ITypedValue, IHasDataType, IHasListValues, IHasUnit, IHasDecimals, IHasSequence, ICloneable, IHasCustomRowColor, IHasAutomationId, ISecurityItem, ICanBeBlockedBySecurity, IHasPushPullFrameworkParameterValue
    {
        /// <summary>
        /// Wires the ten caches. The stored caches (value, reference, target, maximum, minimum)
        /// convert user-entered dates to UTC without a time part, and the visual caches do not.
        /// Only value, target, maximum and minimum forward changes to NotifyChange. Their lambdas
        /// read the property when they run, so a handler assigned after construction is still
        /// called. Every cache deserializes table parameters through
        /// DeserializeTableParameterValue.
        /// </summary>
        public ParameterValue()
        {
            _cachedValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = DeserializeTableParameterValue,
                NotifyChange = () => NotifyChange?.Invoke(),
                ConvertUserEnteredDateToUtcWithoutTime = true
            };

            _cachedVisualValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = DeserializeTableParameterValue
            };

            _cachedReferenceValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = DeserializeTableParameterValue,
                ConvertUserEnteredDateToUtcWithoutTime = true
            };

            _cachedReferenceVisualValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = DeserializeTableParameterValue
            };

            _cachedTargetValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = DeserializeTableParameterValue,
                NotifyChange = () => NotifyChange?.Invoke(),
                ConvertUserEnteredDateToUtcWithoutTime = true
            };

            _cachedTargetVisualValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = DeserializeTableParameterValue
            };

            _cachedMaximumValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = DeserializeTableParameterValue,
                NotifyChange = () => NotifyChange?.Invoke(),
                ConvertUserEnteredDateToUtcWithoutTime = true

            };

            _cachedMaximumVisualValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = DeserializeTableParameterValue
            };

            _cachedMinimumValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = DeserializeTableParameterValue,
                NotifyChange = () => NotifyChange?.Invoke(),
                ConvertUserEnteredDateToUtcWithoutTime = true
            };

            _cachedMinimumVisualValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = DeserializeTableParameterValue
            };
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the caches exist before ParameterId is
        /// set. The Report* properties use this constructor to build copies tied to the same
        /// parameter.
        /// </summary>
        public ParameterValue(int parameterId) : this()
        {
            ParameterId = parameterId;
        }

        /// <summary>
        /// The only identifying field. It is the first domain key field, and it selects the
        /// ListParameter that every derived property reads from.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public int ParameterId
        {
            get => _parameterId;

            set
            {
                _parameterId = value;
                // Every property notified below reads through Parameter, or through a list object
                // found from it, so all of them go stale when the id changes. A new property that
                // depends on the parameter has to be added to this list.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(Parameter));
                this.NotifyOfPropertyChange(nameof(ParameterCode));
                this.NotifyOfPropertyChange(nameof(ParameterDescription));
                this.NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
                this.NotifyOfPropertyChange(nameof(ParameterExtendedDescription));
                this.NotifyOfPropertyChange(nameof(DataType));
                this.NotifyOfPropertyChange(nameof(HasValue));
                this.NotifyOfPropertyChange(nameof(HasReferenceValue));
                this.NotifyOfPropertyChange(nameof(HasContent));
                this.NotifyOfPropertyChange(nameof(DataTypeName));
                this.NotifyOfPropertyChange(nameof(IsNumericOrPriceParameter));
                this.NotifyOfPropertyChange(nameof(IsNotNumericOrPriceParameter));
                this.NotifyOfPropertyChange(nameof(IsTableParameter));
                this.NotifyOfPropertyChange(nameof(DiffVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportReferenceDiffValueFormatted));
                this.NotifyOfPropertyChange(nameof(IsBlocked));
                this.NotifyOfPropertyChange(nameof(UnitType));
                this.NotifyOfPropertyChange(nameof(IsFieldList));
                this.NotifyOfPropertyChange(nameof(ListValues));
                // The explicit IHasListValues.ListValues implementation cannot be named with
                // nameof, so its interface-qualified name is written out as a string.
                this.NotifyOfPropertyChange("Norrorel.Framework.Blobs.IHasListValues.ListValues");
                this.NotifyOfPropertyChange(nameof(VisualValue));
                this.NotifyOfPropertyChange(nameof(ReportValueNumeric));
                this.NotifyOfPropertyChange(nameof(ReportValueUnformatted));
                this.NotifyOfPropertyChange(nameof(TargetVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportTargetValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportTargetValueUnformatted));
                this.NotifyOfPropertyChange(nameof(MaximumVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportMaximumValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportMaximumValueUnformatted));
                this.NotifyOfPropertyChange(nameof(MinimumVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportMinimumValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportMinimumValueUnformatted));
                this.NotifyOfPropertyChange(nameof(ReferenceVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportReferenceValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportReferenceValueUnformatted));
                this.NotifyOfPropertyChange(nameof(UnitId));
                this.NotifyOfPropertyChange(nameof(Unit));
                this.NotifyOfPropertyChange(nameof(UnitDescription));
                this.NotifyOfPropertyChange(nameof(UnitDescriptionOrNoDescription));
                this.NotifyOfPropertyChange(nameof(AnalysisMethodId));
                this.NotifyOfPropertyChange(nameof(AnalysisMethod));
                this.NotifyOfPropertyChange(nameof(AnalysisMethodDescription));
                this.NotifyOfPropertyChange(nameof(NumberOfDecimals));
                this.NotifyOfPropertyChange(nameof(NumberOfDecimalsOnReport));
                this.NotifyOfPropertyChange(nameof(Folder));
                this.NotifyOfPropertyChange(nameof(AutomationId));
                this.NotifyOfPropertyChange(nameof(BlockedBySecurity));
                this.NotifyOfPropertyChange(nameof(Permission));
                this.NotifyOfPropertyChange(nameof(HasReadPermission));
                this.NotifyOfPropertyChange(nameof(HasUpdatePermission));
                this.NotifyOfPropertyChange(nameof(HasDeletePermission));
                this.NotifyOfPropertyChange(nameof(EntityId));
                this.NotifyOfPropertyChange(nameof(ParameterId));
            }
        }

        /// <summary>
        /// Built from ParameterId alone, so two values for the same parameter produce the same key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ParameterId);
        /// <summary>
        /// Looked up again on every access from _parameterId; this instance keeps no reference to
        /// the parameter.
        /// </summary>
        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(_parameterId, true);
        [JsonIgnore]
        [FieldToken("Field_Code")]
        public string ParameterCode => Parameter?.Code;
        [JsonIgnore]
        [FieldToken("Field_Description")]
        public IMultiLanguageTextRead ParameterDescription => Parameter?.Description;
        [JsonIgnore]
        public string DescriptionOrNoDescription => Parameter?.DescriptionOrNoDescription;
        [JsonIgnore]
        [FieldToken("Field_ExtendedDescription")]
        public IMultiLanguageTextRead ParameterExtendedDescription => Parameter?.ExtendedDescription;
        [JsonIgnore]
        [FieldToken("Field_Description")]
        public IMultiLanguageTextRead UnitDescription => Unit?.Description;
        [JsonIgnore]
        public string UnitDescriptionOrNoDescription => Unit?.DescriptionOrNoDescription;

        /// <summary>
        /// A blocked parameter reports Text, which matches the visual getters returning translated
        /// blocked text in place of the real value.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType => Parameter.BlockedBySecurity ? NorrorelDataType.Text : Parameter.DataType;

        [JsonIgnore]
        public string DataTypeName
        {
            // A blocked parameter is always Text. Otherwise Parameter.DataTypeName wins when it is
            // set, and the fallback is None.
            get => Parameter.BlockedBySecurity ? NorrorelDataType.Text.Name : (Parameter.DataTypeName ?? NorrorelDataType.None.Name);
            // The name is always derived from Parameter, so writing it is rejected with a domain
            // exception.
            set => throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set DataTypeName of ParameterValue");
        }

        [JsonIgnore]
        public bool IsBlocked => Parameter.BlockedBySecurity;
        [JsonIgnore]

        [FieldToken("Field_UnitType")]
        public string UnitType => Parameter.UnitType?.DisplayValue;
        [JsonIgnore]
        public bool IsFieldList => Parameter.IsFieldList;

        [JsonIgnore]
        public bool IsNotNumericOrPriceParameter => !IsNumericOrPriceParameter;
        /// <summary>
        /// Compares type names, so a blocked parameter, whose name is Text, counts as neither
        /// numeric nor price.
        /// </summary>
        [JsonIgnore]
        public bool IsNumericOrPriceParameter => DataTypeName == NorrorelDataType.Numeric.Name || DataTypeName == NorrorelDataType.Price.Name;
        [JsonIgnore]
        public bool IsTableParameter => DataTypeName == NorrorelDataType.Table.Name;
        /// <summary>
        /// Builds a new collection on every access from the parameter's list values, sorted by
        /// CodeValueDisplayValue.
        /// </summary>
        [JsonIgnore]
        public ParameterListValueCollection ListValues => new(Parameter.ListValues.OrderBy(x => x.CodeValueDisplayValue));

        /// <summary>
        /// Report consumers reach the list values through this interface member, which first passes
        /// on this instance's report decimals flag.
        /// </summary>
        [JsonIgnore]
        IEnumerable<ITypedListValue> IHasListValues.ListValues => GetReportListValues();

        /// <summary>
        /// Copies ApplyNumberOfDecimalsOnReport onto each list value before returning the sorted
        /// list. List entries then follow the same report formatting as the value that owns them.
        /// </summary>
        private ParameterListValueCollection GetReportListValues()
        {
            ListValues.ForEach(x => x.ApplyNumberOfDecimalsOnReport = ApplyNumberOfDecimalsOnReport);
            return ListValues;
        }

        /// <summary>
        /// Called by the value, target, maximum and minimum caches when their content changes. The
        /// reference cache and the visual caches never call it, and it may be left null.
        /// </summary>
        [JsonIgnore]
        public Action NotifyChange
        {
            get => _notifyChange;
            set
            {
                _notifyChange = value;
                this.NotifyOfPropertyChange(nameof(NotifyChange));
            }
        }

        /// <summary>
        /// Passes the current ParameterId together with the JSON to the helper. Table values are
        /// therefore read against whichever parameter this instance points to when the cache
        /// deserializes.
        /// </summary>
        private object DeserializeTableParameterValue(string json)
        {
            return DeserializeParameterValueHelper.DeserializeTableParameterValue(ParameterId, json);
        }

        /// <summary>
        /// True only when all five stored caches are empty and no push-pull command is attached.
        /// The visual caches are not consulted, so a value holding only visual content still counts
        /// as empty.
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty => _cachedValue.IsEmpty && _cachedTargetValue.IsEmpty && _cachedMinimumValue.IsEmpty && _cachedMaximumValue.IsEmpty && _cachedReferenceValue.IsEmpty && !PushPullCommandId.HasValue;

        [JsonProperty("PPCId")]
        [DatabaseField]
        public int? PushPullCommandId
        {
            get => _pushPullCommandId;
            // Setting or clearing the command id changes IsEmpty, so that property is notified as
            // well.
            set
            {
                _pushPullCommandId = value;
                this.NotifyOfPropertyChange(nameof(IsEmpty));
                this.NotifyOfPropertyChange(nameof(PushPullCommandId));
            }
        }

        [JsonProperty("FVO")]
        [DatabaseField]
        public bool IsFrameworkValueOverwritten
        {
            get => _isFrameworkValueOverwritten;
            set
            {
                _isFrameworkValueOverwritten = value;
                this.NotifyOfPropertyChange(nameof(IsFrameworkValueOverwritten));
            }
        }

        //Value
        [JsonIgnore]
        [FieldToken("Value")]
        public object Value
        {
            get => _cachedValue.GetValue(this);
            set
            {
                // HasReferenceValue is refreshed too, because its field-list test looks up Value
                // in ListValues.
                _cachedValue.SetValue(value, this);
                this.NotifyOfPropertyChange(nameof(HasValue));
                this.NotifyOfPropertyChange(nameof(HasReferenceValue));
                this.NotifyOfPropertyChange(nameof(Value));
            }
        }
        /// <summary>
        /// JSON form of Value, stored in the database. Value and PersistedValue are two views of
        /// the same cache, so setting either one changes the other.
        /// </summary>
        [JsonProperty("V")]
        [DatabaseField]
        public string PersistedValue
        {
            get => _cachedValue.GetJson(this);
            set
            {
                _cachedValue.SetJson(value);
                this.NotifyOfPropertyChange(nameof(Value));
                this.NotifyOfPropertyChange(nameof(HasValue));
                this.NotifyOfPropertyChange(nameof(HasReferenceValue));
                // HasContent reads PersistedValue, so it has to be refreshed with it.
                this.NotifyOfPropertyChange(nameof(HasContent));
                this.NotifyOfPropertyChange(nameof(PersistedValue));
            }
        }

        //VisualValue
        [JsonIgnore]
        public object VisualValue
        {
            // When the parameter is blocked, translated blocked text is returned in place of the
            // cached value. The cache keeps its content.
            get => Parameter.BlockedBySecurity ? NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue : _cachedVisualValue.GetValue(this);
            set
            {
                // Writing a visual value for a blocked parameter throws a security exception. The
                // target, maximum, minimum and reference visual setters carry the same check.
                if (Parameter.BlockedBySecurity) throw new NorrorelException(NorrorelExceptionCode.Security, "No permission to set parameter value!");

                _cachedVisualValue.SetValue(value, this);

                // DiffVisualValue, the report diff and the numeric and unformatted reports all
                // derive from VisualValue, so they are refreshed with it.
                this.NotifyOfPropertyChange(nameof(DiffVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportReferenceDiffValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportValueNumeric));
                this.NotifyOfPropertyChange(nameof(ReportValueUnformatted));
                this.NotifyOfPropertyChange(nameof(VisualValue));
            }
        }
        /// <summary>
        /// JSON form of VisualValue. It is serialized with the blob but, unlike PersistedValue, is
        /// not marked as a database field.
        /// </summary>
        [JsonProperty("SV")]
        public string SerializedVisualValue
        {
            get => _cachedVisualValue.GetJson(this);
            set
            {
                _cachedVisualValue.SetJson(value);
                this.NotifyOfPropertyChange(nameof(VisualValue));
                this.NotifyOfPropertyChange(nameof(DiffVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportReferenceDiffValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportValueNumeric));
                this.NotifyOfPropertyChange(nameof(ReportValueUnformatted));
                this.NotifyOfPropertyChange(nameof(SerializedVisualValue));
            }
        }

        //TargetValue
        [JsonIgnore]
        [FieldToken("Field_Target")]
        public object TargetValue
        {
            get => _cachedTargetValue.GetValue(this);
            set
            {
                // Only the formatted target report reads TargetValue. The unformatted one reads
                // TargetVisualValue and is refreshed by that property's setter.
                _cachedTargetValue.SetValue(value, this);
                this.NotifyOfPropertyChange(nameof(ReportTargetValueFormatted));
                this.NotifyOfPropertyChange(nameof(TargetValue));
            }
        }
        [JsonProperty("TPV")]
        [DatabaseField]
        public string TargetPersistedValue
        {
            // Shares its cache with TargetValue. A non-blank target alone can make HasValue true,
            // so HasValue is notified on every write.
            get => _cachedTargetValue.GetJson(this);
            set
            {
                _cachedTargetValue.SetJson(value);
                this.NotifyOfPropertyChange(nameof(TargetValue));
                this.NotifyOfPropertyChange(nameof(ReportTargetValueFormatted));
                this.NotifyOfPropertyChange(nameof(HasValue));
                this.NotifyOfPropertyChange(nameof(TargetPersistedValue));
            }
        }

        //TargetVisualValue
        [JsonIgnore]
        public object TargetVisualValue
        {
            get => Parameter.BlockedBySecurity ? NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue : _cachedTargetVisualValue.GetValue(this);
            set
            {
                if (Parameter.BlockedBySecurity) throw new NorrorelException(NorrorelExceptionCode.Security, "No permission to set parameter value!");

                _cachedTargetVisualValue.SetValue(value, this);

                // Both target reports read TargetVisualValue, so both are refreshed here.
                this.NotifyOfPropertyChange(nameof(ReportTargetValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportTargetValueUnformatted));
                this.NotifyOfPropertyChange(nameof(TargetVisualValue));
            }
        }
        [JsonProperty("TSVV")]
        public string TargetSerializedVisualValue
        {
            get => _cachedTargetVisualValue.GetJson(this);
            set
            {
                _cachedTargetVisualValue.SetJson(value);
                this.NotifyOfPropertyChange(nameof(TargetVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportTargetValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportTargetValueUnformatted));
                this.NotifyOfPropertyChange(nameof(TargetSerializedVisualValue));
            }
        }

        //MaximumValue
        [JsonIgnore]
        [FieldToken("Field_Max")]
        public object MaximumValue
        {
            get => _cachedMaximumValue.GetValue(this);
            set
            {
                // Same pattern as the target slot: only the formatted maximum report reads the
                // stored value.
                _cachedMaximumValue.SetValue(value, this);
                this.NotifyOfPropertyChange(nameof(ReportMaximumValueFormatted));
                this.NotifyOfPropertyChange(nameof(MaximumValue));
            }
        }
        [JsonProperty("MaxPV")]
        [DatabaseField]
        public string MaximumPersistedValue
        {
            get => _cachedMaximumValue.GetJson(this);
            set
            {
                // A non-blank maximum alone can make HasValue true, so HasValue is notified along
                // with the typed value.
                _cachedMaximumValue.SetJson(value);
                this.NotifyOfPropertyChange(nameof(MaximumValue));
                this.NotifyOfPropertyChange(nameof(ReportMaximumValueFormatted));
                this.NotifyOfPropertyChange(nameof(HasValue));
                this.NotifyOfPropertyChange(nameof(MaximumPersistedValue));
            }
        }

        //MaximumVisualValue
        [JsonIgnore]
        public object MaximumVisualValue
        {
            get => Parameter.BlockedBySecurity ? NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue : _cachedMaximumVisualValue.GetValue(this);
            set
            {
                if (Parameter.BlockedBySecurity) throw new NorrorelException(NorrorelExceptionCode.Security, "No permission to set parameter value!");

                _cachedMaximumVisualValue.SetValue(value, this);

                // Both maximum reports take their visual part from here.
                this.NotifyOfPropertyChange(nameof(ReportMaximumValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportMaximumValueUnformatted));
                this.NotifyOfPropertyChange(nameof(MaximumVisualValue));
            }
        }
        [JsonProperty("MaxSVV")]
        public string MaximumSerializedVisualValue
        {
            get => _cachedMaximumVisualValue.GetJson(this);
            set
            {
                _cachedMaximumVisualValue.SetJson(value);
                this.NotifyOfPropertyChange(nameof(MaximumVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportMaximumValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportMaximumValueUnformatted));
                this.NotifyOfPropertyChange(nameof(MaximumSerializedVisualValue));
            }
        }

        //MinimumValue
        [JsonIgnore]
        [FieldToken("Field_Min")]
        public object MinimumValue
        {
            get => _cachedMinimumValue.GetValue(this);
            set
            {
                // Same pattern as the target slot: only the formatted minimum report reads the
                // stored value.
                _cachedMinimumValue.SetValue(value, this);
                this.NotifyOfPropertyChange(nameof(ReportMinimumValueFormatted));
                this.NotifyOfPropertyChange(nameof(MinimumValue));
            }
        }
        [JsonProperty("MinPV")]
        [DatabaseField]
        public string MinimumPersistedValue
        {
            get => _cachedMinimumValue.GetJson(this);
            set
            {
                // A non-blank minimum alone can make HasValue true, so HasValue is notified along
                // with the typed value.
                _cachedMinimumValue.SetJson(value);
                this.NotifyOfPropertyChange(nameof(MinimumValue));
                this.NotifyOfPropertyChange(nameof(ReportMinimumValueFormatted));
                this.NotifyOfPropertyChange(nameof(HasValue));
                this.NotifyOfPropertyChange(nameof(MinimumPersistedValue));
            }
        }

        //MinimumVisualValue
        [JsonIgnore]
        public object MinimumVisualValue
        {
            get => Parameter.BlockedBySecurity ? NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue : _cachedMinimumVisualValue.GetValue(this);
            set
            {
                if (Parameter.BlockedBySecurity) throw new NorrorelException(NorrorelExceptionCode.Security, "No permission to set parameter value!");

                _cachedMinimumVisualValue.SetValue(value, this);

                // Both minimum reports take their visual part from here.
                this.NotifyOfPropertyChange(nameof(ReportMinimumValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportMinimumValueUnformatted));
                this.NotifyOfPropertyChange(nameof(MinimumVisualValue));
            }
        }
        [JsonProperty("MinSVV")]
        public string MinimumSerializedVisualValue
        {
            get => _cachedMinimumVisualValue.GetJson(this);
            set
            {
                _cachedMinimumVisualValue.SetJson(value);
                this.NotifyOfPropertyChange(nameof(MinimumVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportMinimumValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportMinimumValueUnformatted));
                this.NotifyOfPropertyChange(nameof(MinimumSerializedVisualValue));
            }
        }

        //ReferenceValue
        [JsonIgnore]
        [FieldToken("Value")]
        public object ReferenceValue
        {
            // Carries the same Value field token as Value. Its cache does not forward changes to
            // NotifyChange.
            get => _cachedReferenceValue.GetValue(this);
            set
            {
                _cachedReferenceValue.SetValue(value, this);
                this.NotifyOfPropertyChange(nameof(ReportReferenceValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReferenceValue));
            }
        }
        [JsonProperty("RV")]
        [DatabaseField]
        public string PersistedReferenceValue
        {
            get => _cachedReferenceValue.GetJson(this);
            set
            {
                // HasReferenceValue depends only on this string, so it is refreshed together with
                // the typed reference value.
                _cachedReferenceValue.SetJson(value);
                this.NotifyOfPropertyChange(nameof(ReferenceValue));
                this.NotifyOfPropertyChange(nameof(ReportReferenceValueFormatted));
                this.NotifyOfPropertyChange(nameof(HasReferenceValue));
                this.NotifyOfPropertyChange(nameof(PersistedReferenceValue));
            }
        }

        //ReferenceVisualValue
        [JsonIgnore]
        public object ReferenceVisualValue
        {
            get => Parameter.BlockedBySecurity ? NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue : _cachedReferenceVisualValue.GetValue(this);
            set
            {
                // Same security check as VisualValue: a blocked parameter's reference cannot be
                // written through this setter.
                if (Parameter.BlockedBySecurity) throw new NorrorelException(NorrorelExceptionCode.Security, "No permission to set parameter value!");

                _cachedReferenceVisualValue.SetValue(value, this);

                // A change of the reference moves DiffVisualValue and its report, just as a change
                // of VisualValue does.
                this.NotifyOfPropertyChange(nameof(DiffVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportReferenceDiffValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportReferenceValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportReferenceValueUnformatted));
                this.NotifyOfPropertyChange(nameof(ReferenceVisualValue));
            }
        }
        [JsonProperty("SRV")]
        public string SerializedReferenceVisualValue
        {
            get => _cachedReferenceVisualValue.GetJson(this);
            set
            {
                _cachedReferenceVisualValue.SetJson(value);
                this.NotifyOfPropertyChange(nameof(ReferenceVisualValue));
                this.NotifyOfPropertyChange(nameof(DiffVisualValue));
                this.NotifyOfPropertyChange(nameof(ReportReferenceDiffValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportReferenceValueFormatted));
                this.NotifyOfPropertyChange(nameof(ReportReferenceValueUnformatted));
                this.NotifyOfPropertyChange(nameof(SerializedReferenceVisualValue));
            }
        }

        /// <summary>
        /// Only numeric and price parameters get a difference. Every other type, including a
        /// blocked parameter reported as Text, returns null before any cast. The casts unbox the
        /// stored objects, and lifted subtraction gives null when either side is null. Example:
        /// visual 12.5 and reference 10.0 give 2.5, while visual 12.5 with no reference gives null.
        /// </summary>
        [JsonIgnore]
        public double? DiffVisualValue => DataTypeName != NorrorelDataType.Numeric.Name && DataTypeName != NorrorelDataType.Price.Name ? null : (double?)VisualValue - (double?)ReferenceVisualValue;

        [JsonIgnore]
        public double? ReportValueNumeric => Parameter.IsNumeric ? VisualValue?.ToDouble() : null;

        /// <summary>
        /// The formatted current value is this instance itself, so its formatting follows this
        /// instance's ApplyNumberOfDecimalsOnReport, which defaults to true.
        /// </summary>
        [JsonIgnore]
        public ITypedValue ReportValueFormatted => this;
        /// <summary>
        /// Each report property builds a new ParameterValue for the same parameter. Formatted
        /// variants put the stored slot in Value and the visual slot in VisualValue, with report
        /// decimals on. Unformatted variants put the visual slot in both, with report decimals off.
        /// The copy's VisualValue setter runs the same security check as this instance.
        /// </summary>
        [JsonIgnore]
        public ITypedValue ReportValueUnformatted => new ParameterValue(Parameter.Id) { Value = VisualValue, VisualValue = VisualValue, ApplyNumberOfDecimalsOnReport = false };
        [JsonIgnore]
        public ITypedValue ReportTargetValueFormatted => new ParameterValue(Parameter.Id) { Value = TargetValue, VisualValue = TargetVisualValue, ApplyNumberOfDecimalsOnReport = true };
        [JsonIgnore]
        public ITypedValue ReportTargetValueUnformatted => new ParameterValue(Parameter.Id) { Value = TargetVisualValue, VisualValue = TargetVisualValue, ApplyNumberOfDecimalsOnReport = false };
        [JsonIgnore]
        public ITypedValue ReportMinimumValueFormatted => new ParameterValue(Parameter.Id) { Value = MinimumValue, VisualValue = MinimumVisualValue, ApplyNumberOfDecimalsOnReport = true };
        [JsonIgnore]
        public ITypedValue ReportMinimumValueUnformatted => new ParameterValue(Parameter.Id) { Value = MinimumVisualValue, VisualValue = MinimumVisualValue, ApplyNumberOfDecimalsOnReport = false };
        [JsonIgnore]
        public ITypedValue ReportMaximumValueFormatted => new ParameterValue(Parameter.Id) { Value = MaximumValue, VisualValue = MaximumVisualValue, ApplyNumberOfDecimalsOnReport = true };
        [JsonIgnore]
        public ITypedValue ReportMaximumValueUnformatted => new ParameterValue(Parameter.Id) { Value = MaximumVisualValue, VisualValue = MaximumVisualValue, ApplyNumberOfDecimalsOnReport = false };
        [JsonIgnore]

        public ITypedValue ReportReferenceValueFormatted => new ParameterValue(Parameter.Id) { Value = ReferenceValue, VisualValue = ReferenceVisualValue, ApplyNumberOfDecimalsOnReport = true };

        [JsonIgnore]
        public ITypedValue ReportReferenceValueUnformatted => new ParameterValue(Parameter.Id) { Value = ReferenceVisualValue, VisualValue = ReferenceVisualValue, ApplyNumberOfDecimalsOnReport = false };

        /// <summary>
        /// The difference goes into both slots with report decimals on. A null difference, for
        /// example on a non-numeric parameter, therefore yields a report value with neither slot
        /// set.
        /// </summary>
        [JsonIgnore]
        public ITypedValue ReportReferenceDiffValueFormatted => new ParameterValue(Parameter.Id) { Value = DiffVisualValue, VisualValue = DiffVisualValue, ApplyNumberOfDecimalsOnReport = true };
        [JsonIgnore]
        public bool ApplyNumberOfDecimalsOnReport
        {
            get => _applyNumberOfDecimalsOnReport;
            set
            {
                _applyNumberOfDecimalsOnReport = value;
                // IHasListValues.ListValues and NumberOfDecimalsOnReport both depend on this flag.
                this.NotifyOfPropertyChange("Norrorel.Framework.Blobs.IHasListValues.ListValues");
                this.NotifyOfPropertyChange(nameof(NumberOfDecimalsOnReport));
                this.NotifyOfPropertyChange(nameof(ApplyNumberOfDecimalsOnReport));
            }
        }
        /// <summary>
        /// Returns false when the value, target, minimum and maximum JSON are all blank. Otherwise
        /// any non-Text value type counts. For Text, PersistedValue must be non-empty or, for a
        /// field list, ListValues must contain Value; &amp;&amp; binds tighter than ||. Example: a
        /// Text parameter, not a field list, with only a target stored and an empty PersistedValue
        /// gives false. The same case with a whitespace-only PersistedValue gives true, since the
        /// second test uses IsNullOrEmpty.
        /// </summary>
        [JsonIgnore]
        public bool HasValue =>
            (!string.IsNullOrWhiteSpace(PersistedValue) || !string.IsNullOrWhiteSpace(TargetPersistedValue) || !string.IsNullOrWhiteSpace(MinimumPersistedValue) || !string.IsNullOrWhiteSpace(MaximumPersistedValue)) switch
            {
                false => false,
                _ => DataType.ValueDataType != NorrorelDataType.Text || !string.IsNullOrEmpty(PersistedValue) || IsFieldList && ListValues.Contains(Value)
            };

        /// <summary>
        /// The second branch is reached only when PersistedReferenceValue has non-whitespace text,
        /// and such a string is also non-empty. The result therefore equals whether
        /// PersistedReferenceValue holds non-whitespace text.
        /// </summary>
        [JsonIgnore]
        public bool HasReferenceValue =>
            (!string.IsNullOrWhiteSpace(PersistedReferenceValue)) switch
            {
                false => false,
                _ => DataType.ValueDataType != NorrorelDataType.Text || !string.IsNullOrEmpty(PersistedReferenceValue) || IsFieldList && ListValues.Contains(Value)
            };

        /// <summary>
        /// Read through the parameter's IHasUnit implementation. Unit then looks up the ListUnit by
        /// this id on every access.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Unit")]
        public int UnitId => ((IHasUnit)Parameter).UnitId;
        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

        [JsonIgnore]
        [FieldToken("Field_AnalysisMethod")]
        public int? AnalysisMethodId => Parameter.AnalysisMethodId;
        [JsonIgnore]
        [FieldToken("Field_AnalysisMethod")]
        public ListAnalysisMethod AnalysisMethod => GetListObject<ListAnalysisMethod>(AnalysisMethodId, true);
        [JsonIgnore]
        public string AnalysisMethodDescription => AnalysisMethod?.DescriptionOrNoDescriptionWithoutWhitespaces;
        [JsonIgnore]
        [FieldToken("Field_Decimals")]
        public int NumberOfDecimals => Parameter.NumberOfDecimals;
        /// <summary>
        /// Null whenever report decimals are switched off, which is the case for every
        /// Report*Unformatted copy.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_DecimalsOnReport")]
        public int? NumberOfDecimalsOnReport => !ApplyNumberOfDecimalsOnReport ? null : Parameter.NumberOfDecimalsOnReport;
        /// <summary>
        /// The folder comes from the parameter's FolderId and is looked up on every access.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Folder")]
        public ListFolder Folder => GetListObject<ListFolder>(Parameter?.FolderId, true);
        [JsonProperty("Seq")]
        [DatabaseField]
        public int Sequence
        {
            get => _sequence;
            set
            {
                _sequence = value;
                this.NotifyOfPropertyChange(nameof(Sequence));
            }
        }
        /// <summary>
        /// Same as ParameterId. The permission members below also come from the parameter, not from
        /// this value.
        /// </summary>
        [JsonIgnore]
        public int EntityId => ParameterId;
        [JsonIgnore]
        public bool HasContent
        {
            // Looks only at PersistedValue, not at target, minimum, maximum or reference.
            // Multi-language text, except its field-list variant, has content only when the parsed
            // text is not empty; a null string or a null parse result counts as none through ??
            // true. A table has content when at least one row HasValues. Any other type has
            // content when the JSON string is non-empty.
            get
            {
                if (DataType.ValueDataType.Name == NorrorelDataType.MultiLanguageText.Name && DataType.Name != NorrorelDataType.MultiLanguageTextFieldList.Name)
                {
                    return !(PersistedValue?.FromJson<MultiLanguageText>()?.IsEmpty() ?? true);
                }

                if (DataType.Name == NorrorelDataType.Table.Name && PersistedValue.IsNotNullOrEmpty())
                {
                    var tableParameter = PersistedValue.FromJson<TableParameterValue>();
                    return tableParameter != null && tableParameter.TableParameterRowCollection.Any(r => r.HasValues);
                }

                return PersistedValue.IsNotNullOrEmpty();
            }
        }

        /// <summary>
        /// Shows the parameter's display value, not the stored value.
        /// </summary>
        public override string ToString() => Parameter.DisplayValue;

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                _rowColor = value;
                this.NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;
            set
            {
                _alternateRowColor = value;
                this.NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        /// <summary>
        /// Copies the id, the JSON of all ten slots and Sequence through the public setters, and
        /// the copy gets its own new caches from the constructor. PushPullCommandId,
        /// IsFrameworkValueOverwritten, the row colours, NotifyChange and the report decimals flag
        /// are not copied, so the flag returns to its default of true.
        /// </summary>
        public ParameterValue Clone()
        {
            return new ParameterValue
            {
                ParameterId = ParameterId,
                PersistedValue = PersistedValue,
                SerializedVisualValue = SerializedVisualValue,
                MaximumPersistedValue = MaximumPersistedValue,
                MaximumSerializedVisualValue = MaximumSerializedVisualValue,
                MinimumPersistedValue = MinimumPersistedValue,
                MinimumSerializedVisualValue = MinimumSerializedVisualValue,
                TargetPersistedValue = TargetPersistedValue,
                TargetSerializedVisualValue = TargetSerializedVisualValue,
                PersistedReferenceValue = PersistedReferenceValue,
                SerializedReferenceVisualValue = SerializedReferenceVisualValue,
                Sequence = Sequence
            };
        }

        /// <summary>
        /// The non-generic ICloneable call goes through the typed Clone.
        /// </summary>
        object ICloneable.Clone() => Clone();
        /// <summary>
        /// Built from the parameter domain type's name and the parameter's domain key, so every
        /// value for the same parameter gets the same id.
        /// </summary>
        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(BestmixDomainType.Parameter.Name, Parameter.DomainKey);
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get => Parameter.BlockedBySecurity;
            // Security state belongs to the parameter, so it cannot be set on the value.
            set => throw new NotSupportedException();
        }
        [JsonIgnore]
        public EntityPermission Permission
        {
            get => Parameter.Permission;
            set => throw new NotSupportedException();
        }
        [JsonIgnore]
        public bool HasReadPermission => Parameter.HasReadPermission;
        [JsonIgnore]
        public bool HasUpdatePermission => Parameter.HasUpdatePermission;
        [JsonIgnore]
        public bool HasDeletePermission => Parameter.HasDeletePermission;

        /// <summary>
        /// One cache per slot: five stored values and their five visual values. Each property pair,
        /// such as Value and PersistedValue, reads and writes the same cache.
        /// </summary>
        private readonly CachedTypedValue _cachedValue;
        private readonly CachedTypedValue _cachedVisualValue;
        private readonly CachedTypedValue _cachedTargetValue;
        private readonly CachedTypedValue _cachedTargetVisualValue;
        private readonly CachedTypedValue _cachedMaximumValue;
        private readonly CachedTypedValue _cachedMaximumVisualValue;
        private readonly CachedTypedValue _cachedMinimumValue;
        private readonly CachedTypedValue _cachedMinimumVisualValue;
        private readonly CachedTypedValue _cachedReferenceValue;
        private readonly CachedTypedValue _cachedReferenceVisualValue;
        private int _parameterId;
        private Action _notifyChange;
        private int? _pushPullCommandId;
        private bool _isFrameworkValueOverwritten = false;
        /// <summary>
        /// Report decimals are on by default, so a plain ParameterValue and every Report*Formatted
        /// copy use the parameter's report decimals.
        /// </summary>
        private bool _applyNumberOfDecimalsOnReport = true;
        private int _sequence;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;
    }
}
