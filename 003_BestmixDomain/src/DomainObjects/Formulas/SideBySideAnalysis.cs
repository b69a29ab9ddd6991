/*
 * Holds one side-by-side analysis table as serializable rows and cells: each SideBySideAnalysisRow
 * is keyed by a nutrient id plus a nutrient value type name, carries display settings and holds a
 * collection of SideBySideAnalysisValue cells, each keyed by a formula id. Stored fields go to
 * JSON under short names, while lookups such as Nutrient, Unit and NutrientValueType are marked
 * JsonIgnore and recomputed from the stored ids and names on every read. Each setter raises change
 * notifications for its own property and for the derived properties that read it, so bound views
 * refresh the lookups too. A cell's SideBySide reference is not serialized, so it must be assigned
 * again after loading before IsReadOnly can see the column type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjects.Formulas;

/// <summary>
/// Row security is not stored: BlockedBySecurity, Permission and the three Has...Permission flags
/// all read through to the nutrient resolved from NutrientId.
/// </summary>
public class SideBySideAnalysisRow : BlobValue, IHasCustomRowColor, ISecurityItem, ICanBeBlockedBySecurity
{
    private int _nutrientId;
    private int _unitId;
    private string _nutrientValueTypeName;
    private bool _hasConstraints;
    private HashSet<int> _hasConstraintsIds;
    private bool _hasValue;
    private HashSet<int> _hasValueIds;
    private int? _nrOfDecimals;
    private NorrorelColor _rowColor;
    private NorrorelColor _alternateRowColor;

    public SideBySideAnalysisRow()
    {
    }

    /// <summary>
    /// Sets the two parts of the row's domain key; other fields keep their defaults, and Values
    /// still starts as an empty collection from its field initializer.
    /// </summary>
    public SideBySideAnalysisRow(int nutrientId, string nutrientValueTypeName)
    {
        NutrientId = nutrientId;
        NutrientValueTypeName = nutrientValueTypeName;
    }

    /// <summary>
    /// Combines the value type name and the nutrient id, which is why the setters of both
    /// NutrientId and NutrientValueTypeName raise DomainKey.
    /// </summary>
    public override string DomainKey => OverwritableObject.CreateDomainKey(NutrientValueTypeName, NutrientId);

    [DomainKeyField(1)]
    [JsonProperty("NId")]
    public int NutrientId
    {
        get => _nutrientId;
        set
        {
            // Returning early on an unchanged id avoids a burst of notifications; a real change
            // must refresh Nutrient and every security member, because all of them resolve through
            // the nutrient.
            if (_nutrientId == value)
                return;

            _nutrientId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Nutrient));
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
            NotifyOfPropertyChange(nameof(Permission));
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));
            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }

    [JsonIgnore]
    public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId, true);

    [JsonProperty("UId")]
    public int UnitId
    {
        get => _unitId;
        set
        {
            // Changing the unit id also raises Unit, whose lookup depends on it.
            if (_unitId == value)
                return;

            _unitId = value;
            NotifyOfPropertyChange(nameof(Unit));
            NotifyOfPropertyChange(nameof(UnitId));
        }
    }

    [JsonIgnore]
    public ListUnit Unit => GetListObject<ListUnit>(UnitId, true);

    [JsonProperty("T")]
    [EnumNameField(nameof(NutrientValueType))]
    public string NutrientValueTypeName
    {
        get => _nutrientValueTypeName;
        set
        {
            // Ordinal comparison: names that differ only by case count as a change and raise
            // DomainKey and NutrientValueType.
            if (string.Equals(_nutrientValueTypeName, value, StringComparison.Ordinal))
                return;

            _nutrientValueTypeName = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(NutrientValueType));
            NotifyOfPropertyChange(nameof(NutrientValueTypeName));
        }
    }

    /// <summary>
    /// Looked up by name on every read; only the stored name goes to JSON.
    /// </summary>
    [JsonIgnore]
    public BestmixFormulaNutrientValueType NutrientValueType => BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName);

    [JsonProperty("C")]
    public bool HasConstraints
    {
        get => _hasConstraints;
        set
        {
            if (_hasConstraints == value)
                return;

            _hasConstraints = value;
            NotifyOfPropertyChange(nameof(HasConstraints));
        }
    }

    [JsonProperty("CIds")]
    public HashSet<int> HasConstraintsIds
    {
        get => _hasConstraintsIds;
        set
        {
            // HashSet does not override Equals, so this is a reference check: assigning a new set
            // with the same ids still notifies, while adding or removing ids in the existing set
            // raises nothing.
            if (Equals(_hasConstraintsIds, value))
                return;

            _hasConstraintsIds = value;
            NotifyOfPropertyChange(nameof(HasConstraintsIds));
        }
    }

    [JsonProperty("HV")]
    public bool HasValue
    {
        get => _hasValue;
        set
        {
            if (_hasValue == value)
                return;

            _hasValue = value;
            NotifyOfPropertyChange(nameof(HasValue));
        }
    }

    [JsonProperty("HVIds")]
    public HashSet<int> HasValueIds
    {
        get => _hasValueIds;
        set
        {
            if (Equals(_hasValueIds, value))
                return;

            _hasValueIds = value;
            NotifyOfPropertyChange(nameof(HasValueIds));
        }
    }

    [JsonProperty("Dec")]
    public int? NrOfDecimals
    {
        get => _nrOfDecimals;
        set
        {
            // Nullable comparison: null to null counts as unchanged, null to 2 as a change.
            if (_nrOfDecimals == value)
                return;

            _nrOfDecimals = value;
            NotifyOfPropertyChange(nameof(NrOfDecimals));
        }
    }

    [JsonProperty("Values")]
    public OverwritableCollection<SideBySideAnalysisValue> Values
    {
        get => _values;
        set
        {
            if (Equals(_values, value))
                return;

            _values = value;
            NotifyOfPropertyChange(nameof(Values));
        }
    }

    /// <summary>
    /// Initialized to an empty collection so a row built in code can take cells at once; the setter
    /// still accepts any replacement, null included.
    /// </summary>
    private OverwritableCollection<SideBySideAnalysisValue> _values = new();

    /// <summary>
    /// Not serialized, so colors must be applied again after a row is loaded from JSON.
    /// </summary>
    [JsonIgnore]
    public NorrorelColor RowColor
    {
        get => _rowColor;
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
        get => _alternateRowColor;
        set
        {
            if (Equals(_alternateRowColor, value))
                return;

            _alternateRowColor = value;
            NotifyOfPropertyChange(nameof(AlternateRowColor));
        }
    }

    [JsonIgnore]
    public bool BlockedBySecurity
    {
        get => Nutrient.BlockedBySecurity;
        set
        {
            // Security cannot be set on the row itself: assigning the value it already reports is
            // a no-op, any other value throws NotSupportedException.
            if (BlockedBySecurity == value)
                return;

            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public EntityPermission Permission
    {
        get => Nutrient.Permission;
        set
        {
            if (Permission == value)
                return;

            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public bool HasReadPermission => Nutrient.HasReadPermission;

    [JsonIgnore]
    public bool HasUpdatePermission => Nutrient.HasUpdatePermission;

    [JsonIgnore]
    public bool HasDeletePermission => Nutrient.HasDeletePermission;
}

/// <summary>
/// One cell of a row, identified only by FormulaId; unlike the row, its setters do not check for an
/// unchanged value and notify on every assignment.
/// </summary>
public class SideBySideAnalysisValue : BlobValue, ITypedValue, IHasDataType, IHasNutrientConstraintsDecoration
{
    private int _formulaId;
    private bool _isReadOnlyValues;
    private string _dataTypeName;
    private object _value;
    private SideBySide _sideBySide;
    private string _fieldName;
    private double? _visualAmountOnType;
    private double? _visualMinimum;
    private double? _visualMaximum;
    private double? _visualLowerLimit;
    private double? _visualUpperLimit;
    private bool? _minimumFromEquation;
    private bool? _maximumFromEquation;
    private bool? _lowerLimitFromEquation;
    private bool? _upperLimitFromEquation;
    private bool? _targetFromEquation;
    private bool? _supplyFromEquation;

    [DomainKeyField(1)]
    [JsonProperty("Id")]
    public int FormulaId
    {
        get => _formulaId;
        set
        {
            // Notifies even when the id is unchanged; DomainKey is raised because the key is this
            // id alone.
            _formulaId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(FormulaId));
        }
    }

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(FormulaId);

    /// <summary>
    /// Example: a cell whose SideBySide reports the name of BestmixSideBySideAnalysisColumn.Value
    /// is read-only even when IsReadOnlyValues is false; while SideBySide is still unset,
    /// AnalysisValueTypeName is null.
    /// </summary>
    [JsonIgnore]
    public bool IsReadOnly => AnalysisValueTypeName == BestmixSideBySideAnalysisColumn.Value.Name || IsReadOnlyValues;

    [JsonProperty("RR")]
    public bool IsReadOnlyValues
    {
        get => _isReadOnlyValues;
        set
        {
            // Raises IsReadOnly too, because that property ORs this flag with the column-type
            // test.
            _isReadOnlyValues = value;
            NotifyOfPropertyChange(nameof(IsReadOnly));
            NotifyOfPropertyChange(nameof(IsReadOnlyValues));
        }
    }

    [JsonProperty("T")]
    [EnumNameField(nameof(DataType))]
    public string DataTypeName
    {
        get => _dataTypeName;
        set
        {
            _dataTypeName = value;
            NotifyOfPropertyChange(nameof(DataType));
            NotifyOfPropertyChange(nameof(DataTypeName));
        }
    }

    [JsonIgnore]
    public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);

    /// <summary>
    /// Explicit interface implementation backed by a plain field that is never written to JSON; the
    /// notification uses the interface-qualified name because an explicit implementation is named
    /// with its interface.
    /// </summary>
    [JsonIgnore]
    object ITypedValue.Value
    {
        get => _value;
        set
        {
            _value = value;
            NotifyOfPropertyChange("Norrorel.Framework.Blobs.ITypedValue.Value");
        }
    }

    /// <summary>
    /// VisualValue and SerializedVisualValue are two views of the one CachedTypedValue; only the
    /// JSON string is serialized, under "V".
    /// </summary>
    [JsonIgnore]
    public object VisualValue
    {
        get => _cachedVisualValue.GetValue(this);
        set
        {
            _cachedVisualValue.SetValue(value, this);
            NotifyOfPropertyChange(nameof(VisualValue));
        }
    }

    [JsonProperty("V")]
    public string SerializedVisualValue
    {
        get => _cachedVisualValue.GetJson(this);
        set
        {
            // Setting the JSON changes what VisualValue returns, so both properties are raised.
            _cachedVisualValue.SetJson(value);
            NotifyOfPropertyChange(nameof(VisualValue));
            NotifyOfPropertyChange(nameof(SerializedVisualValue));
        }
    }

    private readonly CachedTypedValue _cachedVisualValue = new();

    [JsonIgnore]
    public SideBySide SideBySide
    {
        get => _sideBySide;
        set
        {
            // Raises AnalysisValueTypeName and IsReadOnly, which are both computed from this
            // reference.
            _sideBySide = value;
            NotifyOfPropertyChange(nameof(AnalysisValueTypeName));
            NotifyOfPropertyChange(nameof(IsReadOnly));
            NotifyOfPropertyChange(nameof(SideBySide));
        }
    }

    [JsonIgnore]
    public string? AnalysisValueTypeName => SideBySide?.AnalysisValueTypeName;

    [JsonProperty("Fn")]
    public string FieldName
    {
        get => _fieldName;
        set
        {
            _fieldName = value;
            NotifyOfPropertyChange(nameof(FieldName));
        }
    }

    [JsonProperty("Vaot")]
    public double? VisualAmountOnType
    {
        get => _visualAmountOnType;
        set
        {
            _visualAmountOnType = value;
            NotifyOfPropertyChange(nameof(VisualAmountOnType));
        }
    }

    [JsonProperty("VMin")]
    public double? VisualMinimum
    {
        get => _visualMinimum;
        set
        {
            _visualMinimum = value;
            NotifyOfPropertyChange(nameof(VisualMinimum));
        }
    }

    [JsonProperty("VMax")]
    public double? VisualMaximum
    {
        get => _visualMaximum;
        set
        {
            _visualMaximum = value;
            NotifyOfPropertyChange(nameof(VisualMaximum));
        }
    }

    [JsonProperty("VLow")]
    public double? VisualLowerLimit
    {
        get => _visualLowerLimit;
        set
        {
            _visualLowerLimit = value;
            NotifyOfPropertyChange(nameof(VisualLowerLimit));
        }
    }

    [JsonProperty("VUp")]
    public double? VisualUpperLimit
    {
        get => _visualUpperLimit;
        set
        {
            _visualUpperLimit = value;
            NotifyOfPropertyChange(nameof(VisualUpperLimit));
        }
    }

    /// <summary>
    /// The six ...FromEquation flags are nullable, so a cell can hold true, false or no value for
    /// each of them.
    /// </summary>
    [JsonProperty("MinEq")]
    public bool? MinimumFromEquation
    {
        get => _minimumFromEquation;
        set
        {
            _minimumFromEquation = value;
            NotifyOfPropertyChange(nameof(MinimumFromEquation));
        }
    }

    [JsonProperty("MaxEq")]
    public bool? MaximumFromEquation
    {
        get => _maximumFromEquation;
        set
        {
            _maximumFromEquation = value;
            NotifyOfPropertyChange(nameof(MaximumFromEquation));
        }
    }

    [JsonProperty("LowEq")]
    public bool? LowerLimitFromEquation
    {
        get => _lowerLimitFromEquation;
        set
        {
            _lowerLimitFromEquation = value;
            NotifyOfPropertyChange(nameof(LowerLimitFromEquation));
        }
    }

    [JsonProperty("UpEq")]
    public bool? UpperLimitFromEquation
    {
        get => _upperLimitFromEquation;
        set
        {
            _upperLimitFromEquation = value;
            NotifyOfPropertyChange(nameof(UpperLimitFromEquation));
        }
    }

    [JsonProperty("TEq")]
    public bool? TargetFromEquation
    {
        get => _targetFromEquation;
        set
        {
            _targetFromEquation = value;
            NotifyOfPropertyChange(nameof(TargetFromEquation));
        }
    }

    [JsonProperty("SEq")]
    public bool? SupplyFromEquation
    {
        get => _supplyFromEquation;
        set
        {
            _supplyFromEquation = value;
            NotifyOfPropertyChange(nameof(SupplyFromEquation));
        }
    }
}
