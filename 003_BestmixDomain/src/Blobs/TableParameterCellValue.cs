/*
 * Represents one cell of a table parameter row as a parameter id plus a value. Almost every other
 * property is read from the parameter that GetListObject resolves from ParameterId, so setting
 * ParameterId raises notifications for all of them. The value lives in a CachedTypedValue that
 * converts between the typed Value and the string PersistedValue. Only PersistedValue is written
 * to JSON and the database. Parameters blocked by security are presented as text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class TableParameterCellValue : BlobValue, IHasParameterValue, IHasUnit, IHasDecimals, ICloneable, IHasDataType, IHasListValues
    {
        /// <summary>
        /// Shared by Value and PersistedValue; both read and write through it, so they are two
        /// views of one stored content.
        /// </summary>
        private readonly Helpers.CachedTypedValue _cachedValue;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ParameterId);
        private int _parameterId;
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public int ParameterId
        {
            get => _parameterId;
            // No equality check: every assignment, even of the same id, re-raises all the
            // notifications below, because each of those properties derives from the parameter.
            set
            {
                _parameterId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Parameter);
                NotifyOfPropertyChange(() => ParameterCode);
                NotifyOfPropertyChange(() => ParameterDescription);
                NotifyOfPropertyChange(() => DescriptionOrNoDescription);
                NotifyOfPropertyChange(() => ParameterExtendedDescription);
                NotifyOfPropertyChange(() => DataType);
                NotifyOfPropertyChange(() => HasValue);
                NotifyOfPropertyChange(() => DataTypeName);
                NotifyOfPropertyChange(() => IsBlocked);
                NotifyOfPropertyChange(() => UnitType);
                NotifyOfPropertyChange(() => IsFieldList);
                NotifyOfPropertyChange(() => ListValues);
                // The explicitly implemented IHasListValues.ListValues cannot be named by a lambda
                // here, so its interface-qualified name is passed as a string.
                NotifyOfPropertyChange("Norrorel.Framework.Blobs.IHasListValues.ListValues");
                NotifyOfPropertyChange(() => UnitId);
                NotifyOfPropertyChange(() => Unit);
                NotifyOfPropertyChange(() => UnitDescription);
                NotifyOfPropertyChange(() => UnitDescriptionOrNoDescription);
                NotifyOfPropertyChange(() => NumberOfDecimals);
                NotifyOfPropertyChange(() => NumberOfDecimalsOnReport);
                NotifyOfPropertyChange(() => Folder);
                NotifyOfPropertyChange(() => ParameterId);
            }
        }

        /// <summary>
        /// Resolved again on each read. ParameterCode, the descriptions and Folder use ?. and
        /// become null when the id does not resolve. DataType, DataTypeName, IsBlocked, UnitType,
        /// IsFieldList, ListValues, UnitId, NumberOfDecimals and ToString read it without a check,
        /// so the id must resolve before they are used.
        /// </summary>
        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);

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
        /// A parameter blocked by security is treated as Text, so the cell does not expose its real
        /// data type.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType => Parameter.BlockedBySecurity
            ? NorrorelDataType.Text
            : Parameter.DataType;

        [JsonIgnore]
        public string DataTypeName
        {
            // Uses the parameter's own type name when it has one; otherwise the Text name for a
            // blocked parameter and the None name for any other.
            get => Parameter.DataTypeName ?? (Parameter.BlockedBySecurity
                   ? NorrorelDataType.Text.Name
                   : NorrorelDataType.None.Name);
            // Read-only in practice: any assignment throws a domain exception.
            set => throw new NorrorelException(NorrorelExceptionCode.DomainException,
                   "Cannot set DataTypeName of ParameterValue");
        }
        [JsonIgnore]
        public bool IsBlocked => Parameter.BlockedBySecurity;

        [JsonIgnore]
        [FieldToken("Field_UnitType")]
        public string UnitType => Parameter.UnitType?.DisplayValue;

        [JsonIgnore]
        public bool IsFieldList => Parameter.IsFieldList;

        [JsonIgnore]
        public ParameterListValueCollection ListValues => Parameter.ListValues;

        /// <summary>
        /// Explicit interface member that hands out the same parameter list values as
        /// ITypedListValue items.
        /// </summary>
        [JsonIgnore]
        System.Collections.Generic.IEnumerable<ITypedListValue> IHasListValues.ListValues => ListValues;

        private Action _notifyChange;
        [JsonIgnore]
        public Action NotifyChange
        {
            get => _notifyChange;
            set
            {
                _notifyChange = value;
                NotifyOfPropertyChange(() => NotifyChange);
            }
        }

        [JsonIgnore]
        [FieldToken("Value")]
        public object Value
        {
            get => _cachedValue.GetValue(this);
            set
            {
                // HasValue is raised after the cache stores the value, because HasValue is
                // computed from the stored string.
                _cachedValue.SetValue(value, this);
                NotifyOfPropertyChange(() => HasValue);
                NotifyOfPropertyChange(() => Value);
            }
        }

        /// <summary>
        /// The JSON key "V" and the database field hold this string, not Value. Setting it rebuilds
        /// Value through the cache, so Value and HasValue listeners are told too.
        /// </summary>
        [JsonProperty("V")]
        [DatabaseField]
        public string PersistedValue
        {
            get => _cachedValue.GetJson(this);
            set
            {
                _cachedValue.SetJson(value);
                NotifyOfPropertyChange(() => Value);
                NotifyOfPropertyChange(() => HasValue);
                NotifyOfPropertyChange(() => PersistedValue);
            }
        }

        /// <summary>
        /// Defaults to true, so NumberOfDecimalsOnReport passes the parameter's setting through
        /// unless a caller turns this off.
        /// </summary>
        private bool _applyNumberOfDecimalsOnReport = true;
        [JsonIgnore]
        public bool ApplyNumberOfDecimalsOnReport
        {
            get => _applyNumberOfDecimalsOnReport;
            set
            {
                _applyNumberOfDecimalsOnReport = value;
                NotifyOfPropertyChange(() => NumberOfDecimalsOnReport);
                NotifyOfPropertyChange(() => ApplyNumberOfDecimalsOnReport);
            }
        }

        /// <summary>
        /// Requires a non-blank stored string: for example, null or " " gives false whatever the
        /// data type.
        /// </summary>
        [JsonIgnore]
        public bool HasValue => !string.IsNullOrWhiteSpace(PersistedValue) && (
                                    DataType.ValueDataType != NorrorelDataType.Text ||
                                    !string.IsNullOrEmpty(PersistedValue) ||
                                    Parameter.IsFieldList && Parameter.ListValues.Contains(Value));

        public TableParameterCellValue()
        {
            _cachedValue = new Helpers.CachedTypedValue
            {
                NotifyChange = () =>
                {
                    // Reads the property at call time, so a callback assigned after construction
                    // is still used, and a null one is skipped.
                    NotifyChange?.Invoke();
                },
                ConvertUserEnteredDateToUtcWithoutTime = true
            };
        }

        /// <summary>
        /// Chains to the parameterless constructor so the cache exists before ParameterId raises
        /// notifications that read HasValue.
        /// </summary>
        public TableParameterCellValue(int parameterId) : this()
        {
            ParameterId = parameterId;
        }

        [FieldToken("Field_Unit")]
        [JsonIgnore]
        public int UnitId => ((IHasUnit)Parameter).UnitId;

        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId);

        /// <summary>
        /// Number of decimals from parameter
        /// </summary>
        [FieldToken("Field_Decimals")]
        [JsonIgnore]
        public int NumberOfDecimals => Parameter.NumberOfDecimals;

        /// <summary>
        /// Number of decimals on report from parameter, or null when not applied
        /// </summary>
        [FieldToken("Field_DecimalsOnReport")]
        [JsonIgnore]
        public int? NumberOfDecimalsOnReport =>
            ApplyNumberOfDecimalsOnReport ? Parameter.NumberOfDecimalsOnReport : null;

        [FieldToken("Field_Folder")]
        [JsonIgnore]
        public ListFolder Folder => GetListObject<ListFolder>(Parameter?.FolderId);

        public override string ToString() => Parameter.DisplayValue;

        #region ICloneable

        /// <summary>
        /// Copies only ParameterId and the stored string; Value is rebuilt through the new cache.
        /// NotifyChange is left unset, and ApplyNumberOfDecimalsOnReport returns to its default of
        /// true.
        /// </summary>
        public TableParameterCellValue Clone()
        {
            return new TableParameterCellValue { ParameterId = ParameterId, PersistedValue = PersistedValue };
        }

        object ICloneable.Clone() => Clone();

        #endregion

    }
}
