using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.DomainConstants;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class Parameter : DomainObjectWithCodeDescFolder, IParameter
    {
        #region Fields

        /// <summary>
        /// Each typed value is paired with a visual twin; the plain one is persisted through its
        /// Persisted* property, while the visual one is only exposed as serialized JSON and is
        /// never marked as a database field.
        /// </summary>
        private readonly CachedTypedValue _cachedValue;
        private readonly CachedTypedValue _cachedVisualValue;
        private readonly CachedTypedValue _cachedTargetValue;
        private readonly CachedTypedValue _cachedVisualTargetValue;
        private readonly CachedTypedValue _cachedMinimumValue;
        private readonly CachedTypedValue _cachedVisualMinimumValue;
        private readonly CachedTypedValue _cachedMaximumValue;
        private readonly CachedTypedValue _cachedVisualMaximumValue;
        #endregion

        #region Constructors

        public Parameter()
        {
            ListValues = new ParameterListValueCollection();
            UserExpressionStored = new ParameterExpression();
            ReportDefinitionTypes = new ReportDefinitionTypeValueCollection();
            TableData = new ParameterTableData();
            OverviewFilterSelection = new List<string>();
            // Every cache gets the same table deserializer, so a table-typed parameter can turn
            // its stored JSON into a TableParameterRowCollection for the value, target, minimum,
            // maximum and their visual forms alike.
            _cachedValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = HandleTableParameter
            };
            _cachedVisualValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = HandleTableParameter
            };
            _cachedTargetValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = HandleTableParameter
            };
            _cachedVisualTargetValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = HandleTableParameter
            };
            _cachedMinimumValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = HandleTableParameter
            };
            _cachedVisualMinimumValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = HandleTableParameter
            };
            _cachedMaximumValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = HandleTableParameter
            };
            _cachedVisualMaximumValue = new CachedTypedValue()
            {
                DeserializeHandlerForTableParameters = HandleTableParameter
            };
        }

        #endregion

        #region Properties


        /// <summary>
        /// DomainKey is Code
        /// </summary>        
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The domain key is built from Code alone, so two parameters with the same code
                // map to the same key.
                return CreateDomainKey(Code);
            }
        }

        /// <summary>
        /// Security key string is FolderId.ToString()
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // The security key follows FolderId, which is why the FolderId setter raises a
                // change for SecurityKey.
                return CreateSecurityKey(FolderId);
            }
        }

        /// <summary>
        /// For Security    
        /// </summary>
        [Browsable(false)]
        [ProtectedField]
        [ReadOnlyForExistingEntity]        
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Folder")]
        public override Int32 FolderId
        {
            get { return base.FolderId; }
            set
            {
                // Set the base value before notifying, so listeners that read SecurityKey see the
                // new folder.
                base.FolderId = value;
                NotifyOfPropertyChange("SecurityKey");
            }
        }

        /// <summary>
        /// Backing field for the UnitTypeName property  
        /// </summary>
        private string _unitTypeName;

        /// <summary>
        /// The parameter data type: Boolean, Numeric, Text, Detail, etc. 
        /// </summary>
        [FieldToken("Field_Type")]
        [EnumNameField("DataType")] // Make it the same as the underlying NorrorelEnum
        [NonDatabaseField]
        [JsonIgnore]
        public string DataTypeName
        {
            // The data type is derived from DomainSubTypeName; with an unknown or null sub type
            // this yields null instead of throwing.
            get { return BestmixParameterType.GetNorrorelDataType(DomainSubTypeName)?.Name; }
            // Setting always throws, because the type must only change through DomainSubTypeName,
            // which also raises every dependent notification.
            set { throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set DataTypeName of Parameter directly, use DomainSubTypeName", null); }
        }

        /// <summary>
        /// For non-table parameters, this represents the "value" data type (ignoring ListOfValues)
        /// </summary>
        [JsonIgnore]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [EnumNameField("DataType")] // Make it the same as the underlying NorrorelEnum
        public string ValueDataTypeName => DataType?.ValueDataType?.Name;

        /// <summary>
        /// The NorrorelDataType of the parameter.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Type")]
        public NorrorelDataType DataType => (NorrorelDataType)BestmixParameterType.GetByName(DomainSubTypeName);

        /// <summary>
        /// The parameter context unit dimension: No Unit, Temperature, Dough Mass, etc. 
        /// </summary>
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_UnitType")]
        [EnumNameField("UnitType")] // Make it the same as the underlying NorrorelEnum
        public string UnitTypeName
        {
            get { return _unitTypeName; }
            set
            {
                // UnitType is looked up from the name on every read, so it needs its own change
                // notice here.
                _unitTypeName = value;

                NotifyOfPropertyChange(nameof(UnitType));
                NotifyOfPropertyChange(nameof(UnitTypeName));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_UnitType")]
        [OverviewField(12)]
        public BestmixUnitType UnitType => BestmixUnitType.GetByName(UnitTypeName);                

        /// <summary>
        /// Indicates whether a parameter is a fixed list or not. 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_FieldList")]
        [OverviewField(11)]
        public bool IsFieldList => DataType?.IsFieldList ?? false;
        
        /// <summary>
        /// Backing field for the ListValues property  
        /// </summary>
        private ParameterListValueCollection _listValues;

        /// <summary>
        /// Field:Values - Values in the fixed list.
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapId(RefMappingIdentifier.ParameterValues)]
        public ParameterListValueCollection ListValues
        {
            
            get { return _listValues; }
            set
            {
                // The collection is replaced as a whole; changes made inside the existing
                // collection do not pass through this setter.
                _listValues = value;
                // NOTE: this is a workaround to channel notifications of the collection to VIEWS that can only open for
                // ITypedValueWithListValues (and no specific to ParameterListValueCollection). 
                NotifyOfPropertyChange("Norrorel.Framework.Blobs.IHasListValues.ListValues");

                NotifyOfPropertyChange(nameof(ListValues));
            }
        }

        /// <summary>
        /// Explicit implementation that exposes the same collection as its read-only interface.
        /// </summary>
        [JsonIgnore]
        IEnumerable<ITypedListValue> IHasListValues.ListValues => ListValues;



        #region Fields related to Parameters as FIELDS

        /// <summary>
        /// Deserializer for table parameters: null JSON gives an empty row collection rather than
        /// null, so callers of the table value can always enumerate.
        /// </summary>
        private object HandleTableParameter(string json)
        {
            if (json != null)
                return JsonConvert.DeserializeObject<TableParameterRowCollection>(json);

            return new TableParameterRowCollection();
        }

        /// <summary>
        /// Field:Current_Value - the actual numeric/text/detail. 
        /// In case of list of detail, this will be a list of numeric/text values and 
        /// a list of detail values will be reflected in the Items/FieldItems collection. 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Value")]
        public object Value
        {
            // The value is kept in a cache that converts to and from its JSON form on demand.
            get => _cachedValue.GetValue(this);
            set
            {
                // Store first, then notify, so dependents recompute from the new value.
                _cachedValue.SetValue(value, this);
                
                // We need to notify so that the editor is updated and can be refreshed
                NotifyOfPropertyChange(nameof(HasDefaultValue));
                // TableValues and HasDefaultValue are both derived from Value, so they must be
                // refreshed whenever it changes.
                NotifyOfPropertyChange(nameof(TableValues));
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        #endregion

        /// <summary>
        /// Field:Value_Json - persisted value of target 
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public string PersistedValue
        {
            // This JSON is what gets persisted; it reads the same cache as Value.
            get => _cachedValue.GetJson(this);
            set
            {
                // Setting the JSON changes Value as well, so every property derived from Value is
                // notified along with it.
                _cachedValue.SetJson(value);
                
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(HasDefaultValue));
                NotifyOfPropertyChange(nameof(TableValues));
                NotifyOfPropertyChange(nameof(PersistedValue));
            }
        }


        #region Field_Visual_Value

        /// <summary>
        /// Field:Current_Value - the actual numeric/text/detail. 
        /// In case of list of detail, this will be a list of numeric/text values and 
        /// a list of detail values will be reflected in the Items/FieldItems collection. 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Value")]
        public object VisualValue
        {
            // Display counterpart of Value, held in its own cache so it can differ from the stored
            // value.
            get => _cachedVisualValue.GetValue(this);
            set
            {                
                _cachedVisualValue.SetValue(value, this);

                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        /// <summary>
        /// Not sent to database, serialized on server 
        /// </summary>
        public string SerializedVisualValue
        {
            // The JSON form of the visual value; it carries no database attribute.
            get => _cachedVisualValue.GetJson(this);
            set
            {
                // Replacing the JSON also changes VisualValue, so both are notified.
                _cachedVisualValue.SetJson(value);

                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(SerializedVisualValue));
            }
        }

        #endregion 
         
        #region Field_Target_Value        

        /// <summary>
        /// Field:TargetValue - 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Target")]
        public object TargetValue
        {
            // Target value, kept in its own cache, separate from Value.
            get => _cachedTargetValue.GetValue(this);
            set
            {
                _cachedTargetValue.SetValue(value, this);
                
                NotifyOfPropertyChange(nameof(TargetValue));
            }
        }

        /// <summary>
        /// Field:Target_Json - persisted value of target 
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public string PersistedTargetValue
        {
            get => _cachedTargetValue.GetJson(this);
            set
            {
                // Persisted JSON and TargetValue share one cache, so a write here changes both.
                _cachedTargetValue.SetJson(value);
                                
                NotifyOfPropertyChange(nameof(TargetValue));
                NotifyOfPropertyChange(nameof(PersistedTargetValue));
            }
        }


        #endregion 

        #region Field_Visual_Target

        /// <summary>
        /// Field:TargetValue - 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Target")]
        public object TargetVisualValue
        {
            // Display form of the target value.
            get => _cachedVisualTargetValue.GetValue(this);
            set
            {
                _cachedVisualTargetValue.SetValue(value, this);

                NotifyOfPropertyChange(nameof(TargetVisualValue));
            }
        }

        /// <summary>
        /// Not sent to database, serialized on server 
        /// </summary>
        public string SerializedVisualTargetValue
        {
            get => _cachedVisualTargetValue.GetJson(this);
            set
            {
                // Updating the JSON updates TargetVisualValue, so both names are raised.
                _cachedVisualTargetValue.SetJson(value);
                
                NotifyOfPropertyChange(nameof(TargetVisualValue));
                NotifyOfPropertyChange(nameof(SerializedVisualTargetValue));
            }
        }


        #endregion 

        #region Field_Minimum_Value and Visual

        /// <summary>
        /// Field:MinimumValue - 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Minimum")]
        public object MinimumValue
        {
            // Minimum value, kept in its own cache.
            get => _cachedMinimumValue.GetValue(this);
            set
            {
                _cachedMinimumValue.SetValue(value, this);
                
                NotifyOfPropertyChange(nameof(MinimumValue));
            }
        }

        /// <summary>
        /// Field:Minimum_Json - persisted value of target 
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public string PersistedMinimumValue
        {
            get => _cachedMinimumValue.GetJson(this);
            set
            {
                // Persisted JSON and MinimumValue share one cache, so both are notified.
                _cachedMinimumValue.SetJson(value);
                
                NotifyOfPropertyChange(nameof(MinimumValue));
                NotifyOfPropertyChange(nameof(PersistedMinimumValue));
            }
        }
        
        /// <summary>
        /// Field:MinimumValue - 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Minimum")]
        public object MinimumVisualValue
        {
            // Display form of the minimum value.
            get => _cachedVisualMinimumValue.GetValue(this);
            set
            {
                _cachedVisualMinimumValue.SetValue(value, this);

                NotifyOfPropertyChange(nameof(MinimumVisualValue));
            }
        }

        /// <summary>
        /// Not sent to database, serialized on server 
        /// </summary>
        public string SerializedVisualMinimumValue
        {
            get => _cachedVisualMinimumValue.GetJson(this);
            set
            {
                // Updating the JSON updates MinimumVisualValue, so both names are raised.
                _cachedVisualMinimumValue.SetJson(value);

                NotifyOfPropertyChange(nameof(MinimumVisualValue));
                NotifyOfPropertyChange(nameof(SerializedVisualMinimumValue));

            }
        }

        #endregion

        #region Field_Maximum_Value and Visual

        /// <summary>
        /// Field:MaximumValue - 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Maximum")]
        public object MaximumValue
        {
            // Maximum value, kept in its own cache.
            get => _cachedMaximumValue.GetValue(this);
            set
            {
                _cachedMaximumValue.SetValue(value, this);
                 
                NotifyOfPropertyChange(nameof(MaximumValue));
            }
        }

        /// <summary>
        /// Field:Maximum_Json - persisted value of target 
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public string PersistedMaximumValue
        {
            get => _cachedMaximumValue.GetJson(this);
            set
            {
                // Persisted JSON and MaximumValue share one cache, so both are notified.
                _cachedMaximumValue.SetJson(value);
                
                NotifyOfPropertyChange(nameof(MaximumValue));
                NotifyOfPropertyChange(nameof(PersistedMaximumValue));
            }
        }

        
        /// <summary>
        /// Field:MaximumValue - 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Maximum")]
        public object MaximumVisualValue
        {
            // Display form of the maximum value.
            get => _cachedVisualMaximumValue.GetValue(this);
            set
            {
                _cachedVisualMaximumValue.SetValue(value, this);

                NotifyOfPropertyChange(nameof(MaximumVisualValue));
            }
        }

        /// <summary>
        /// Not sent to database, serialized on server 
        /// </summary>
        public string SerializedVisualMaximumValue
        {
            get => _cachedVisualMaximumValue.GetJson(this);
            set
            {
                // Updating the JSON updates MaximumVisualValue, so both names are raised.
                _cachedVisualMaximumValue.SetJson(value);

                NotifyOfPropertyChange(nameof(MaximumVisualValue));
                NotifyOfPropertyChange(nameof(SerializedVisualMaximumValue));
            }
        }

        #endregion

        /// <summary>
        /// A default exists only when the persisted JSON is non-empty and the decoded value is not
        /// empty for its type.
        /// </summary>
        [JsonIgnore]
        public bool HasDefaultValue
        {
            get
            {
                // This is checked first, so an unset value never reaches DataType below, which
                // could be null.
                if (string.IsNullOrEmpty(PersistedValue))
                {
                    return false;
                }

                // Multi-language text counts as missing when it holds no text in any language; if
                // the value is not a MultiLanguageText, this check does not apply.
                if (DataType.ValueDataType == NorrorelDataType.MultiLanguageText &&
                    ((Value as MultiLanguageText)?.IsEmpty() ?? false))
                {
                    return false;

                }

                // A text value that is null or an empty string counts as no default.
                if (DataType.ValueDataType == NorrorelDataType.Text && string.IsNullOrEmpty(Value as string))
                {
                    return false;
                }

                // For all other types, any non-null decoded value is a default.
                return (Value != null);
            }
        }

        /// <summary>
        /// When is CurrentUnitSystemId INPUT 
        /// </summary>
        public int CurrentUnitSystemId
        {
            get => _currentUnitSystemId;
            set // any changes to these fields should notify CurrentUnitSystem, note that CurrentUnitSystem is [JsonIgnore]            
            {
                // Decimals and the unit system are both read through this id, so all of them are
                // notified.
                _currentUnitSystemId = value;
                NotifyOfPropertyChange(nameof(CurrentUnitSystem));
                NotifyOfPropertyChange(nameof(NumberOfDecimals));
                NotifyOfPropertyChange(nameof(NumberOfDecimalsOnReport));
                NotifyOfPropertyChange(nameof(CurrentUnitSystemId));
            }
        }
        private int _currentUnitSystemId;

        /// <summary>
        /// Getting the current unit system.
        /// </summary>        
        [JsonIgnore]
        public IUnitSystem CurrentUnitSystem => GetListObject<ListUnitSystem>(CurrentUnitSystemId, true);

        /// <summary>
        /// The number of decimals to display - uses the CurrentUnitSystem. 
        /// </summary>
        [JsonIgnore]
        public int NumberOfDecimals => CurrentUnitSystem?.ParameterDecimalsValues.GetByDomainKey($"{Id}")?.NumberOfDecimals ?? 2;

        /// <summary>
        /// The number of decimals to display on reports - uses the CurrentUnitSystem. 
        /// </summary>
        [JsonIgnore]
        public int? NumberOfDecimalsOnReport => CurrentUnitSystem?.ParameterDecimalsValues.GetByDomainKey($"{Id}")?.NumberOfDecimalsOnReport ?? 2;

        /// <summary>
        /// Field:UnitId - IMPLEMENTATION OF IHasUnitOfMeasure.UnitId
        /// </summary>              
        public int? UnitId
        {
            get => _unitId;
            set            
            {
                _unitId = value;
                // The interface-qualified name is raised for views bound through IHasUnit.
                NotifyOfPropertyChange("Bestmix.Domain.DomainObjectInterfaces.IHasUnit.UnitId");
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(UnitDescription));
                NotifyOfPropertyChange(nameof(UnitId));
            }
        }
        private int? _unitId;

        /// <summary>
        /// Field:UnitId - IMPLEMENTATION OF IHasUnitOfMeasure.UnitId for callee that cannot display null-references 
        /// </summary>
        [JsonIgnore]
        int IHasUnit.UnitId => UnitId.GetValueOrDefault();

        /// <summary>
        /// Field:UnitId - Unit object (LUPF) 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Unit")]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

        /// <summary>
        /// Field:UnitId - Unit.DescriptionMultiLanguageText.AsPlainTextForDisplayPurposes() 
        /// </summary>
        [JsonIgnore]
        public string UnitDescription => Unit?.DescriptionText;

        /// <summary>
        /// Field:CurrencyId - Display the Currency based on this field 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Currency")]
        public ListUnit Currency => GetListObject<ListUnit>(CurrencyId, true);

        /// <summary>
        /// Field:CurrencyId - The currency associated with parameter.
        /// </summary>        
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Currency")]
        public int? CurrencyId
        {
            get => _currencyId;
            set
            {
                // Currency is derived from this id, so it is notified too.
                _currencyId = value;

                NotifyOfPropertyChange(nameof(Currency));
                NotifyOfPropertyChange(nameof(CurrencyId));
            }
        }
        private int? _currencyId;
        
        /// <summary>
        /// PropertyName:ParameterCode - Always available 
        /// </summary>
        [JsonIgnore]
        [AlwaysAvailableField]
        public string ParameterCode => Code;

        /// <summary>
        /// Field:EquationCode - Backing field for Field 
        /// </summary>
        private string _equationCode;

        /// <summary>
        /// Field:EquationCode - The Name of the parameter.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_EquationDisplayName")]
        [RequiredField]
        [MaxLength(255)]
        [AlwaysAvailableField]
        public string EquationCode
        {
            get => _equationCode;
            set
            {
                // Required and limited to 255 characters by its attributes; the setter itself does
                // not check either.
                _equationCode = value;
                NotifyOfPropertyChange(nameof(EquationCode));
            }
        }

        /// <summary>
        /// PropertyName:ParameterDescription - Always available 
        /// </summary>
        [JsonIgnore]
        [AlwaysAvailableField]
        public MultiLanguageText ParameterDescription => Description;

        /// <summary>
        /// Field:ExtendedDescription - Always available 
        /// </summary>
        [JsonIgnore]
        [AlwaysAvailableField]
        public MultiLanguageText ParameterExtendedDescription => ExtendedDescription;
        
        /// <summary>
        /// Backing field for the UserExpressionStored
        /// </summary>
        private ParameterExpression _userExpressionStored;

        /// <summary>
        /// Field:UserExpression 
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Expressions")]
        [OverviewField(13, new[] { "HasExpression" })]
        [RefMapId(RefMappingIdentifier.Expressions)]
        public ParameterExpression UserExpressionStored
        {
            get => _userExpressionStored;
            set
            {
                // UserExpressionInDb reads through this object, so it is notified when the object
                // is replaced.
                _userExpressionStored = value;

                NotifyOfPropertyChange(nameof(UserExpressionInDb));
                NotifyOfPropertyChange(nameof(UserExpressionStored));
            }
        }

        /// <summary>
        /// Backing field for the UserExpression
        /// </summary>
        private string _userExpression;

        /// <summary>
        /// Field:UserExpression
        /// </summary>
        [ParticipatesInHasChanges]
        public string UserExpression
        {
            get => _userExpression;
            set
            {
                // This is the editable text, separate from the stored expression object, and it
                // takes part in change tracking.
                _userExpression = value;
                NotifyOfPropertyChange(nameof(UserExpression));
            }
        }

        
        /// <summary>
        /// Backing field for the UsedEntities property  
        /// </summary>
        private NorrorelObservableCollection<UsedEntity> _usedEntities;
        /// <summary>
        /// Field:UsedEntities 
        /// </summary>        
        public NorrorelObservableCollection<UsedEntity> UsedEntities
        {
            // Null until it is assigned; the constructor does not create it.
            get => _usedEntities;
            set
            {
                _usedEntities = value;
                NotifyOfPropertyChange(nameof(UsedEntities));
            }
        }

        /// <summary>
        /// Check the NonPersistant field
        /// </summary>
        [JsonIgnore]
        public string UserExpressionInDb => UserExpressionStored.Expression;

        /// <summary>
        /// Backing field for the IsReportParameter
        /// </summary>
        private bool _isReportParameter;
        /// <summary>
        /// Field:Is_Report_Parameter - Used in reports. 
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_ReportParameter")]
        public bool IsReportParameter
        {
            get => _isReportParameter;
            set
            {
                _isReportParameter = value;
                NotifyOfPropertyChange(nameof(IsReportParameter));
            }
        }

        /// <summary>
        /// Field:ReportDefinitionTypes - Does the parameter participate in report definitions - also defines WHICH report definitions. 
        /// Collection of RECIPE, PRODUCT,  etc.. 
        /// </summary> 
        [DatabaseField]
        [RefMapId(RefMappingIdentifier.ReportDefinitionTypeValues)]
        public ReportDefinitionTypeValueCollection ReportDefinitionTypes
        {
            get => _reportDefinitionTypes;
            set
            {
                // The collection is replaced as a whole.
                _reportDefinitionTypes = value;
                NotifyOfPropertyChange(nameof(ReportDefinitionTypes));
            }
        }
        private ReportDefinitionTypeValueCollection _reportDefinitionTypes;

        /// <summary>
        /// Backing field for the HasFixedNumberOfRows
        /// </summary>
        private bool _hasFixedNumberOfRows;
        /// <summary>
        /// Field:Field_Has_Fixed_Number_Of_Rows - whether the number of rows in the table is fixed 
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        [JsonProperty("Fix")]
        [FieldToken("Field_FixedNumberRows")]
        public bool HasFixedNumberOfRows
        {
            get => _hasFixedNumberOfRows;
            set
            {
                _hasFixedNumberOfRows = value;
                NotifyOfPropertyChange(nameof(HasFixedNumberOfRows));
            }
        }

        /// <summary>
        /// Backing field for the TableData property
        /// </summary>
        private ParameterTableData _tableData;

        /// <summary>
        /// Field:TableData - container for additional info needed to render table dialogs 
        /// </summary>
        [DatabaseField]
        [JsonProperty("TD")]
        [AlwaysAvailableField]
        [RefMapId(RefMappingIdentifier.ParameterTableData)]
        public ParameterTableData TableData
        {
            get => _tableData;
            set
            {
                _tableData = value;
                NotifyOfPropertyChange(nameof(TableData));
            }
        }

        /// <summary>
        /// PropertyName:TableValues - for browsing over in db. 
        /// </summary>
        [AlwaysAvailableField]
        [JsonIgnore]
        public TableParameterRowCollection TableValues => DataType == NorrorelDataType.Table ? (TableParameterRowCollection) Value : null; 

        /// <summary>
        /// Backing field for the DomainSubTypeName
        /// </summary>
        private string _domainSubTypeName;
        /// <summary>
        /// The parameter data sub type: Boolean, Numeric, Text, Detail, etc. 
        /// </summary>
        [ProtectedField]
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Type")]
        [EnumNameField("DomainSubType")] // Make it the same as the underlying NorrorelEnum
        public string DomainSubTypeName
        {
            get => _domainSubTypeName;
            set
            {
                // Every type-derived property depends on this name, so all of them are notified.
                _domainSubTypeName = value;
                NotifyOfPropertyChange(nameof(DataTypeName));
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(ValueDataTypeName));
                NotifyOfPropertyChange(nameof(IsFieldList));
                NotifyOfPropertyChange(nameof(HasDefaultValue));
                NotifyOfPropertyChange(nameof(TableValues));
                NotifyOfPropertyChange(nameof(DomainSubType));
                NotifyOfPropertyChange(nameof(IsNumeric));
                NotifyOfPropertyChange(nameof(IsTable));
                NotifyOfPropertyChange("DomainSubTypeName");
            }
        }

        /// <summary>
        /// The NorrorelDataType of the parameter. 
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Type")]
        [OverviewField(10)]
        [LookupEditField(10)]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// Whether the parameter is of a numeric type (ExpressionAccumulated, Constant, etc)
        /// </summary>
        [JsonIgnore]
        public bool IsNumeric => BestmixParameterType.IsNumeric(DomainSubTypeName);

        /// <summary>
        /// Whether the parameter is of a table type
        /// </summary>
        [JsonIgnore]
        public bool IsTable => BestmixParameterType.IsTable(DomainSubTypeName);

        /// <summary>
        /// Backing field for the AnalysisMethodId property        
        /// </summary>
        private Int32? _analysisMethodId;

        /// <summary>
        /// Field:AnalysisMethodId - FK to LUPF_ANALYSIS_METHOD
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_AnalysisMethod")]
        public int? AnalysisMethodId
        {
            get => _analysisMethodId;
            set
            {
                _analysisMethodId = value;
                NotifyOfPropertyChange(nameof(AnalysisMethod));
                NotifyOfPropertyChange(nameof(HasAnalysisMethod));
                NotifyOfPropertyChange(nameof(AnalysisMethodId));
            }
        }

        /// <summary>
        /// Field:AnalysisMethod - ListAnalysisMethod object
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_AnalysisMethod")]
        public ListAnalysisMethod AnalysisMethod => GetListObject<ListAnalysisMethod>(AnalysisMethodId, true);

        /// <summary>
        /// PropertyName:HasAnalysisMethod
        /// </summary>
        [JsonIgnore]
        public bool HasAnalysisMethod => AnalysisMethodId.GetValueOrDefault() != 0;



        /// <summary>
        /// The recipe overview filter - used when filtering the list hen pressing the LARGER-Than button 
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public bool IsRecipeOverviewFilter
        {
            get => _isRecipeOverviewFilter;
            set
            {
                _isRecipeOverviewFilter = value;
                NotifyOfPropertyChange(nameof(IsRecipeOverviewFilter));
            }
        }
        private bool _isRecipeOverviewFilter;

        /// <summary>
        /// The product overview filter - used when filtering the list hen pressing the LARGER-Than button 
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public bool IsProductOverviewFilter
        {
            get => _isProductOverviewFilter;
            set
            {
                _isProductOverviewFilter = value;
                NotifyOfPropertyChange(nameof(IsProductOverviewFilter));
            }
        }
        private bool _isProductOverviewFilter;

        /// <summary>
        /// The ingredient overview filter - used when filtering the list hen pressing the LARGER-Than button 
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        public bool IsIngredientOverviewFilter
        {
            get => _isIngredientOverviewFilter;
            set
            {
                _isIngredientOverviewFilter = value;
                NotifyOfPropertyChange(nameof(IsIngredientOverviewFilter));
            }
        }
        private bool _isIngredientOverviewFilter;

        [JsonIgnore]
        public List<ParameterOverviewFilterSelection> OverviewFilterSelectionEnums
        {
            // Each stored name is mapped to its enum on every read, so the returned list is a new
            // copy; adding to it does not change the stored selection.
            get => OverviewFilterSelection.Select(NorrorelEnum.GetByName<ParameterOverviewFilterSelection>).ToList();
            set
            {
                // The enums are stored back by name; this throws on a null list. The property
                // setter it calls already raises both notifications.
                OverviewFilterSelection = value.Select(x => x.Name).ToList();
                NotifyOfPropertyChange(nameof(OverviewFilterSelectionEnums));
            }
        }
        /// <summary>
        /// The selection of parameter overview filters
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapId(RefMappingIdentifier.ParameterOverviewFilterSelection)]
        public List<string> OverviewFilterSelection
        {
            get => _overviewFilterSelection;
            set
            {
                // The stored list of names is the source of the enum view, so both are notified.
                _overviewFilterSelection = value;

                NotifyOfPropertyChange(nameof(OverviewFilterSelectionEnums));
                NotifyOfPropertyChange(nameof(OverviewFilterSelection));
            }
        }
        /// <summary>
        /// Back field for <see cref="OverviewFilterSelection"/>.
        /// </summary>
        private List<string> _overviewFilterSelection;

        #endregion
    }
}
