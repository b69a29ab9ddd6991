/*
 * Represents a parameter as a list object. Each of its value kinds (live, target, minimum and
 * maximum, each in a plain and a visual form) is held in its own CachedTypedValue. A typed
 * property and a JSON string property read and write that same cache, and setting either side
 * notifies both. The visual properties are masked and write-protected while BlockedBySecurity is
 * set. Unit system, unit, currency and analysis method are stored as ids and resolved through
 * GetListObject on each read. Decimal counts are looked up per parameter in the current unit
 * system, and the data type is derived from DomainSubTypeName.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.ListObjects
{
  public sealed class ListParameter : ListObjectWithCodeDescFolder<Parameter>, IParameter, IHasDisplayValueWithUnit
  {
    /// <summary>
    /// Each cache gets a handler for table parameters. The live and visual value caches turn null
    /// JSON into an empty TableParameterRowCollection. The target, minimum and maximum caches and
    /// their visual twins keep null, so an unset bound stays distinct from an empty table.
    /// </summary>
    public ListParameter()
    {
      _cachedValue =
        new CachedTypedValue
        {
          DeserializeHandlerForTableParameters =
            DeserializeNullJsonToEmptyTableParameterRowCollection
        };
      _cachedVisualValue =
        new CachedTypedValue
        {
          DeserializeHandlerForTableParameters =
            DeserializeNullJsonToEmptyTableParameterRowCollection
        };
      _cachedTargetValue =
        new CachedTypedValue
        {
          DeserializeHandlerForTableParameters = DeserializeNullJsonToNullTableParameterRowCollection
        };
      _cachedVisualTargetValue =
        new CachedTypedValue
        {
          DeserializeHandlerForTableParameters = DeserializeNullJsonToNullTableParameterRowCollection
        };
      _cachedMinimumValue =
        new CachedTypedValue
        {
          DeserializeHandlerForTableParameters = DeserializeNullJsonToNullTableParameterRowCollection
        };
      _cachedVisualMinimumValue =
        new CachedTypedValue
        {
          DeserializeHandlerForTableParameters = DeserializeNullJsonToNullTableParameterRowCollection
        };
      _cachedMaximumValue =
        new CachedTypedValue
        {
          DeserializeHandlerForTableParameters = DeserializeNullJsonToNullTableParameterRowCollection
        };

      _cachedVisualMaximumValue =
        new CachedTypedValue
        {
          DeserializeHandlerForTableParameters = DeserializeNullJsonToNullTableParameterRowCollection
        };
    }

    /// <summary>
    /// The domain key is built from Code alone, and the security key from FolderId, so moving the
    /// parameter to another folder changes its security key.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Code);

    [JsonIgnore]
    public override string SecurityKey => CreateSecurityKey(FolderId);

    /// <summary>
    /// Assigning the current id is a no-op. A new id is always stored, but when
    /// DisableUnitIdChangeNotification is set, CurrentUnitSystem and both decimal counts get no
    /// notification. No notification is raised for CurrentUnitSystemId itself.
    /// </summary>
    public int CurrentUnitSystemId
    {
      get => _currentUnitSystemId;
      set
      {
        if (_currentUnitSystemId == value) return;
        _currentUnitSystemId = value;
        if (DisableUnitIdChangeNotification) return;
        NotifyOfPropertyChange(nameof(CurrentUnitSystem));
        NotifyOfPropertyChange(nameof(NumberOfDecimals));
        NotifyOfPropertyChange(nameof(NumberOfDecimalsOnReport));
      }
    }

    /// <summary>
    /// Resolved from CurrentUnitSystemId on every read, not stored.
    /// </summary>
    [JsonIgnore]
    public IUnitSystem CurrentUnitSystem
    {
      get
      {
        return GetListObject<ListUnitSystem>(CurrentUnitSystemId);
      }
    }

    /// <summary>
    /// Looks up this parameter's entry in the unit system's ParameterDecimalsValues, keyed by Id as
    /// a string. If there is no unit system or no entry, it falls back to 2. For example, Id 42
    /// gives key "42", and a unit system without "42" yields 2.
    /// </summary>
    [JsonIgnore]
    public int NumberOfDecimals
    {
      get
      {
        IUnitSystem? currentUnitSystem = CurrentUnitSystem;
        int? nullable = currentUnitSystem != null ? currentUnitSystem.ParameterDecimalsValues.GetByDomainKey(Id.ToString())?.NumberOfDecimals : new int?();
        return nullable.HasValue ? nullable.GetValueOrDefault() : 2;
      }
    }

    /// <summary>
    /// Same lookup and fallback as NumberOfDecimals, reading NumberOfDecimalsOnReport instead.
    /// Although typed int?, it never returns null, because the fallback 2 is always wrapped. The
    /// interpolated key gives the same string as Id.ToString().
    /// </summary>
    [JsonIgnore]
    public int? NumberOfDecimalsOnReport
    {
      get
      {
        IUnitSystem? currentUnitSystem = CurrentUnitSystem;
        int? nullable = currentUnitSystem != null ? currentUnitSystem.ParameterDecimalsValues.GetByDomainKey($"{Id}")?.NumberOfDecimalsOnReport : new int?();
        return new int?(nullable.HasValue ? nullable.GetValueOrDefault() : 2);
      }
    }

    /// <summary>
    /// Notifies on every assignment, even when the value is unchanged.
    /// </summary>
    public string EquationCode
    {
      get => _equationCode;
      set
      {
        _equationCode = value;
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Used for the live and visual value caches: null JSON becomes a new empty collection, and any
    /// other JSON is deserialized with Json.NET.
    /// </summary>
    private object DeserializeNullJsonToEmptyTableParameterRowCollection(string json)
    {
      return json != null ? JsonConvert.DeserializeObject<TableParameterRowCollection>(json) : new TableParameterRowCollection();
    }

    /// <summary>
    /// Used for target, minimum and maximum caches: null JSON stays null instead of becoming an
    /// empty table.
    /// </summary>
    private object DeserializeNullJsonToNullTableParameterRowCollection(string json)
    {
      return json != null ? JsonConvert.DeserializeObject<TableParameterRowCollection>(json) : null;
    }

    /// <summary>
    /// Excluded from JSON. It is persisted through PersistedValue, which shares the same cache.
    /// </summary>
    [JsonIgnore]
    public object Value
    {
      get => _cachedValue.GetValue(this);
      set
      {
        _cachedValue.SetValue(value, this);
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Writing JSON replaces the cache content, so both Value and PersistedValue are announced and
    /// bindings to the typed side refresh too.
    /// </summary>
    public string PersistedValue
    {
      get => _cachedValue.GetJson(this);
      set
      {
        _cachedValue.SetJson(value);
        NotifyOfPropertyChange(nameof(Value));
        NotifyOfPropertyChange(nameof(PersistedValue));
      }
    }

    /// <summary>
    /// While BlockedBySecurity is set, the getter returns the translated security-blocked text
    /// instead of the cached value, and the setter throws a Security NorrorelException.
    /// </summary>
    [JsonIgnore]
    public object VisualValue
    {
      get
      {
        if (BlockedBySecurity) return NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue;
        return _cachedVisualValue.GetValue(this);
      }
      set
      {
        if (BlockedBySecurity) throw new NorrorelException(NorrorelExceptionCode.Security, "No permission to set parameter value!");
        _cachedVisualValue.SetValue(value, this);
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// JSON side of the visual value cache. Setting it also notifies VisualValue.
    /// </summary>
    public string SerializedVisualValue
    {
      get => _cachedVisualValue.GetJson(this);
      set
      {
        _cachedVisualValue.SetJson(value);
        NotifyOfPropertyChange(nameof(VisualValue));
        NotifyOfPropertyChange(nameof(SerializedVisualValue));
      }
    }

    /// <summary>
    /// Target, minimum and maximum repeat the same pattern: a JSON-ignored typed property, a
    /// persisted JSON string on the same cache, and a security-masked visual pair.
    /// </summary>
    [JsonIgnore]
    public object TargetValue
    {
      get => _cachedTargetValue.GetValue(this);
      set
      {
        _cachedTargetValue.SetValue(value, this);
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Notifies TargetValue as well, since both read the target cache.
    /// </summary>
    public string PersistedTargetValue
    {
      get => _cachedTargetValue.GetJson(this);
      set
      {
        _cachedTargetValue.SetJson(value);
        NotifyOfPropertyChange(nameof(TargetValue));
        NotifyOfPropertyChange(nameof(PersistedTargetValue));
      }
    }

    /// <summary>
    /// Masked and write-protected exactly like VisualValue.
    /// </summary>
    [JsonIgnore]
    public object TargetVisualValue
    {
      get
      {
        if (BlockedBySecurity) return NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue;
        return _cachedVisualTargetValue.GetValue(this);
      }
      set
      {
        if (BlockedBySecurity) throw new NorrorelException(NorrorelExceptionCode.Security, "No permission to set parameter value!");
        _cachedVisualTargetValue.SetValue(value, this);
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// JSON side of the visual target cache. Note that it notifies TargetVisualValue, the name this
    /// class uses.
    /// </summary>
    public string SerializedVisualTargetValue
    {
      get => _cachedVisualTargetValue.GetJson(this);
      set
      {
        _cachedVisualTargetValue.SetJson(value);
        NotifyOfPropertyChange(nameof(TargetVisualValue));
        NotifyOfPropertyChange(nameof(SerializedVisualTargetValue));
      }
    }

    [JsonIgnore]
    public object MinimumValue
    {
      get => _cachedMinimumValue.GetValue(this);
      set
      {
        _cachedMinimumValue.SetValue(value, this);
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Notifies MinimumValue as well, since both read the minimum cache.
    /// </summary>
    public string PersistedMinimumValue
    {
      get => _cachedMinimumValue.GetJson(this);
      set
      {
        _cachedMinimumValue.SetJson(value);
        NotifyOfPropertyChange(nameof(MinimumValue));
        NotifyOfPropertyChange(nameof(PersistedMinimumValue));
      }
    }

    /// <summary>
    /// Masked and write-protected exactly like VisualValue.
    /// </summary>
    [JsonIgnore]
    public object MinimumVisualValue
    {
      get
      {
        if (BlockedBySecurity) return NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue;
        return _cachedVisualMinimumValue.GetValue(this);
      }
      set
      {
        if (BlockedBySecurity) throw new NorrorelException(NorrorelExceptionCode.Security, "No permission to set parameter value!");
        _cachedVisualMinimumValue.SetValue(value, this);
        NotifyOfPropertyChange();
      }
    }

    public string SerializedVisualMinimumValue
    {
      get => _cachedVisualMinimumValue.GetJson(this);
      set
      {
        _cachedVisualMinimumValue.SetJson(value);
        NotifyOfPropertyChange(nameof(MinimumVisualValue));
        NotifyOfPropertyChange(nameof(SerializedVisualMinimumValue));
      }
    }

    [JsonIgnore]
    public object MaximumValue
    {
      get => _cachedMaximumValue.GetValue(this);
      set
      {
        _cachedMaximumValue.SetValue(value, this);
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Notifies MaximumValue as well, since both read the maximum cache.
    /// </summary>
    public string PersistedMaximumValue
    {
      get => _cachedMaximumValue.GetJson(this);
      set
      {
        _cachedMaximumValue.SetJson(value);
        NotifyOfPropertyChange(nameof(MaximumValue));
        NotifyOfPropertyChange(nameof(PersistedMaximumValue));
      }
    }

    /// <summary>
    /// Masked and write-protected exactly like VisualValue.
    /// </summary>
    [JsonIgnore]
    public object MaximumVisualValue
    {
      get
      {
        if (BlockedBySecurity) return NorrorelTranslateToken.Security_Blocked.TokenTranslatedValue;
        return _cachedVisualMaximumValue.GetValue(this);
      }
      set
      {
        if (BlockedBySecurity) throw new NorrorelException(NorrorelExceptionCode.Security, "No permission to set parameter value!");
        _cachedVisualMaximumValue.SetValue(value, this);
        NotifyOfPropertyChange();
      }
    }

    public string SerializedVisualMaximumValue
    {
      get => _cachedVisualMaximumValue.GetJson(this);
      set
      {
        _cachedVisualMaximumValue.SetJson(value);
        NotifyOfPropertyChange(nameof(MaximumVisualValue));
        NotifyOfPropertyChange(nameof(SerializedVisualMaximumValue));
      }
    }

    /// <summary>
    /// DomainSubType, DataTypeName, DataType, IsNumeric, IsFieldList and
    /// TypeHasMeaningfulDifference all derive from this name, so the setter announces each of them
    /// along with itself.
    /// </summary>
    public string DomainSubTypeName
    {
      get => _domainSubTypeName;
      set
      {
        _domainSubTypeName = value;
        NotifyOfPropertyChange(nameof(DomainSubType));
        NotifyOfPropertyChange(nameof(DataTypeName));
        NotifyOfPropertyChange(nameof(TypeHasMeaningfulDifference));
        NotifyOfPropertyChange(nameof(IsNumeric));
        NotifyOfPropertyChange(nameof(DataType));
        NotifyOfPropertyChange(nameof(IsFieldList));
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Resolved from DomainSubTypeName on each read.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

    /// <summary>
    /// The setter also notifies under the full interface-qualified name, so listeners of the
    /// explicit IHasListValues member refresh as well.
    /// </summary>
    public ParameterListValueCollection? ListValues
    {
      get => _listValues;
      set
      {
        _listValues = value;
        NotifyOfPropertyChange("Norrorel.Framework.Blobs.IHasListValues.ListValues");
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Explicit implementation exposing the same collection as a sequence of ITypedListValue.
    /// </summary>
    [JsonIgnore]
    IEnumerable<ITypedListValue> IHasListValues.ListValues => ListValues;

    /// <summary>
    /// While blocked, it reports Text, consistent with the text token the visual getters return.
    /// Otherwise it maps DomainSubTypeName through BestmixParameterType and yields null when no
    /// data type is returned. The setter always throws, so change DomainSubTypeName instead.
    /// </summary>
    [JsonIgnore]
    public string DataTypeName
    {
      get
      {
        return !BlockedBySecurity ? BestmixParameterType.GetNorrorelDataType(DomainSubTypeName)?.Name : NorrorelDataType.Text.Name;
      }
      set
      {
        throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set DataTypeName of ListParameter directly");
      }
    }

    [JsonIgnore]
    public bool IsFieldList => DataType.IsFieldList;

    [JsonIgnore]
    public bool IsNumeric => BestmixParameterType.IsNumeric(DomainSubTypeName);

    /// <summary>
    /// True only for the Numeric or Price data types. While blocked, DataTypeName is Text, so this
    /// is false.
    /// </summary>
    [JsonIgnore]
    public bool TypeHasMeaningfulDifference
    {
      get =>
        DataTypeName == NorrorelDataType.Numeric.Name ||
        DataTypeName == NorrorelDataType.Price.Name;
    }

    /// <summary>
    /// Follows the same security rule as DataTypeName.
    /// </summary>
    [JsonIgnore]
    public NorrorelDataType DataType
    {
      get
      {
        return !BlockedBySecurity ? BestmixParameterType.GetNorrorelDataType(DomainSubTypeName) : NorrorelDataType.Text;
      }
    }

    /// <summary>
    /// One switch silences dependant notifications for both CurrentUnitSystemId and UnitId; the
    /// values themselves are still stored. It is never serialized.
    /// </summary>
    [JsonIgnore]
    public bool DisableUnitIdChangeNotification { get; set; }
    
    /// <summary>
    /// Assigning the current id is a no-op. A change notifies Unit and the display text, but not
    /// UnitId itself.
    /// </summary>
    public int? UnitId
    {
      get => _unitId;
      set
      {
        if (_unitId == value) return;
        _unitId = value;
        if (DisableUnitIdChangeNotification) return;
        NotifyOfPropertyChange(nameof(Unit));
        NotifyOfPropertyChange(nameof(DisplayValueWithWeightBaseUnit));
      }
    }

    /// <summary>
    /// IHasUnit needs a non-nullable id, so a null UnitId is reported as 0.
    /// </summary>
    [JsonIgnore]
    int IHasUnit.UnitId => UnitId.GetValueOrDefault();
    
    [JsonIgnore]
    public ListUnit? Unit => GetListObject<ListUnit>(UnitId);

    /// <summary>
    /// Joins with an empty separator, so the result is DisplayValue followed by " - " and the unit
    /// description, or DisplayValue alone when there is no unit. For example, "12.5" with unit "kg"
    /// gives "12.5 - kg", and with no unit gives "12.5".
    /// </summary>
    [JsonIgnore]
    public string DisplayValueWithWeightBaseUnit
    {
      get
      {
        const string SEPARATOR = " - ";
        string s = string.Empty;
        return
          string.Join(s, DisplayValue, Unit != null ? $"{SEPARATOR}{Unit.DescriptionOrNoDescription}" : s);
      }
    }

    /// <summary>
    /// Notifies on every assignment. Currency is resolved as a ListUnit from this id.
    /// </summary>
    public int? CurrencyId
    {
      get => _currencyId;
      set
      {
        _currencyId = value;
        NotifyOfPropertyChange(nameof(Currency));
        NotifyOfPropertyChange(nameof(CurrencyId));
      }
    }

    [JsonIgnore]
    public ListUnit? Currency => GetListObject<ListUnit>(CurrencyId);

    /// <summary>
    /// UnitType is resolved from this name on each read, so the setter notifies it too.
    /// </summary>
    public string UnitTypeName
    {
      get => _unitTypeName;
      set
      {
        _unitTypeName = value;
        NotifyOfPropertyChange(nameof(UnitType));
        NotifyOfPropertyChange(nameof(UnitTypeName));
      }
    }

    [JsonIgnore]
    public BestmixUnitType UnitType => BestmixUnitType.GetByName(UnitTypeName);

    /// <summary>
    /// These three members are serialized under the short JSON names "Fix", "TD" and "TV".
    /// </summary>
    [Newtonsoft.Json.JsonProperty("Fix")]
    public bool HasFixedNumberOfRows
    {
      get => _hasFixedNumberOfRows;
      set
      {
        _hasFixedNumberOfRows = value;
        NotifyOfPropertyChange();
      }
    }

    [Newtonsoft.Json.JsonProperty("TD")]
    public ParameterTableData? TableData
    {
      get => _tableData;
      set
      {
        _tableData = value;
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// Starts as an empty collection from its field initializer, so it is non-null unless a caller
    /// assigns null.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("TV")]
    public TableParameterRowCollection TableValues
    {
      get => _tableValues;
      set
      {
        _tableValues = value;
        NotifyOfPropertyChange();
      }
    }

    public int? AnalysisMethodId
    {
      get => _analysisMethodId;
      set
      {
        _analysisMethodId = value;
        NotifyOfPropertyChange(nameof(AnalysisMethod));
        NotifyOfPropertyChange(nameof(AnalysisMethodId));
      }
    }

    [JsonIgnore]
    public ListAnalysisMethod? AnalysisMethod => GetListObject<ListAnalysisMethod>(AnalysisMethodId);

    /// <summary>
    /// UserExpressionInDb reads the Expression text of this object, so the setter notifies that
    /// property too. UserExpression is a separate, independently set string.
    /// </summary>
    public ParameterExpression UserExpressionStored
    {
      get => _userExpressionInDb;
      set
      {
        _userExpressionInDb = value;
        NotifyOfPropertyChange(nameof(UserExpressionInDb));
        NotifyOfPropertyChange(nameof(UserExpressionStored));
      }
    }

    public string UserExpression
    {
      get => _userExpression;
      set
      {
        _userExpression = value;
        NotifyOfPropertyChange();
      }
    }

    [JsonIgnore]
    public string UserExpressionInDb => UserExpressionStored.Expression;

    /// <summary>
    /// These forward the base Code, Description and ExtendedDescription under parameter-specific
    /// names.
    /// </summary>
    [JsonIgnore]
    public string ParameterCode => Code;

    [JsonIgnore]
    public IMultiLanguageTextRead ParameterDescription => Description;

    [JsonIgnore]
    public IMultiLanguageTextRead ParameterExtendedDescription => ExtendedDescription;

    public bool IsReportParameter
    {
      get => _isReportParameter;
      set
      {
        _isReportParameter = value;
        NotifyOfPropertyChange();
      }
    }
    
    public bool IsRecipeOverviewFilter
    {
      get => _isRecipeOverviewFilter;
      set
      {
        _isRecipeOverviewFilter = value;
        NotifyOfPropertyChange();
      }
    }

    public bool IsProductOverviewFilter
    {
      get => _isProductOverviewFilter;
      set
      {
        _isProductOverviewFilter = value;
        NotifyOfPropertyChange();
      }
    }

    public bool IsIngredientOverviewFilter
    {
      get => _isIngredientOverviewFilter;
      set
      {
        _isIngredientOverviewFilter = value;
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// The setter replaces the list reference. Adding to or removing from the list raises no
    /// notification.
    /// </summary>
    public List<string> OverviewFilterSelection
    {
      get => _overviewFilterSelection;
      set
      {
        _overviewFilterSelection = value;
        NotifyOfPropertyChange();
      }
    }

    /// <summary>
    /// The eight caches are assigned once in the constructor. _currentUnitSystemId starts at 0
    /// until set.
    /// </summary>
    private int _currentUnitSystemId;
    private string? _equationCode;
    private readonly CachedTypedValue _cachedValue;
    private readonly CachedTypedValue _cachedVisualValue;
    private readonly CachedTypedValue _cachedTargetValue;
    private readonly CachedTypedValue _cachedVisualTargetValue;
    private readonly CachedTypedValue _cachedMinimumValue;
    private readonly CachedTypedValue _cachedVisualMinimumValue;
    private readonly CachedTypedValue _cachedMaximumValue;
    private readonly CachedTypedValue _cachedVisualMaximumValue;
    private string? _domainSubTypeName;
    private ParameterListValueCollection? _listValues;
    private int? _unitId;
    private int? _currencyId;
    private string? _unitTypeName;
    private bool _hasFixedNumberOfRows;
    private TableParameterRowCollection _tableValues = new TableParameterRowCollection();
    private ParameterTableData? _tableData;
    private int? _analysisMethodId;
    private ParameterExpression _userExpressionInDb;
    private string _userExpression = null!;
    private bool _isReportParameter;
    private bool _isRecipeOverviewFilter;
    private bool _isProductOverviewFilter;
    private bool _isIngredientOverviewFilter;
    private List<string> _overviewFilterSelection;
  }
}
