/*
 * Holds the parameter rows of a side-by-side table in the same shape as the analysis rows: each
 * SideBySideParameterRow is keyed by a parameter id, has an optional decimal count and a
 * collection of SideBySideParameterValue cells keyed by formula id. Security and the ListParameter
 * lookup are read through the parameter id on every access rather than stored. Each cell keeps its
 * value as a JSON string under "V" and exposes the parameter's list values, which needs the cell's
 * own ParameterId; that id is not serialized and must be set again after loading.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainObjects.Formulas;

public class SideBySideParameterRow : BlobValue, ISecurityItem, ICanBeBlockedBySecurity
{
    private int _parameterId;
    private int? _nrOfDecimals;

    [DomainKeyField(1)]
    [JsonProperty("Id")]
    public int ParameterId
    {
        get => _parameterId;
        set
        {
            // Skips unchanged ids; otherwise raises Parameter, all security members and DomainKey,
            // since each is derived from this id.
            if (_parameterId == value)
                return;

            _parameterId = value;
            NotifyOfPropertyChange(nameof(Parameter));
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
            NotifyOfPropertyChange(nameof(Permission));
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ParameterId));
        }
    }

    [JsonIgnore]
    public ListParameter Parameter => GetListObject<ListParameter>(ParameterId, true);

    [JsonProperty("Dec")]
    public int? NrOfDecimals
    {
        get => _nrOfDecimals;
        set
        {
            if (_nrOfDecimals == value)
                return;

            _nrOfDecimals = value;
            NotifyOfPropertyChange(nameof(NrOfDecimals));
        }
    }

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(ParameterId);

    [JsonProperty("Values")]
    public OverwritableCollection<SideBySideParameterValue> Values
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
    /// Starts empty so cells can be added to a new row without first assigning a collection.
    /// </summary>
    private OverwritableCollection<SideBySideParameterValue> _values = new();

    [JsonIgnore]
    public bool BlockedBySecurity
    {
        get => Parameter.BlockedBySecurity;
        set
        {
            // Assigning the current value is a no-op; any other value throws
            // NotSupportedException, as the value comes from the parameter.
            if (BlockedBySecurity == value)
                return;

            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public EntityPermission Permission
    {
        get => Parameter.Permission;
        set
        {
            if (Permission == value)
                return;

            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public bool HasReadPermission => Parameter.HasReadPermission;

    [JsonIgnore]
    public bool HasUpdatePermission => Parameter.HasUpdatePermission;

    [JsonIgnore]
    public bool HasDeletePermission => Parameter.HasDeletePermission;
}

/// <summary>
/// Cell setters notify on every assignment without an equality check.
/// </summary>
public class SideBySideParameterValue : BlobValue, ITypedValue, IHasDataType, IHasListValues
{
    private int _formulaId;
    private string _dataTypeName;
    private int _parameterId;
    private object _value;

    [DomainKeyField(1)]
    [JsonProperty("Id")]
    public int FormulaId
    {
        get => _formulaId;
        set
        {
            _formulaId = value;
            // DomainKey is raised as well because the key is this id alone.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(FormulaId));
        }
    }

    [JsonIgnore]
    public override string DomainKey => OverwritableObject.CreateDomainKey(FormulaId);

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
    /// JsonIgnore: after deserialization this is 0 until the owner sets it, and Parameter and
    /// ListValues resolve from that id.
    /// </summary>
    [JsonIgnore]
    public int ParameterId
    {
        get => _parameterId;
        set
        {
            // Raises Parameter and ListValues, both derived from this id.
            _parameterId = value;
            NotifyOfPropertyChange(nameof(Parameter));
            NotifyOfPropertyChange(nameof(ListValues));
            NotifyOfPropertyChange(nameof(ParameterId));
        }
    }

    [JsonIgnore]
    public ListParameter Parameter => GetListObject<ListParameter>(ParameterId, true);

    /// <summary>
    /// Reads the parameter's list values afresh on each access; nothing is cached here.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<ITypedListValue> ListValues => Parameter.ListValues;

    /// <summary>
    /// The raw value lives in a field that is not serialized; only the cached visual value reaches
    /// JSON.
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
            // The JSON setter raises VisualValue too, as both properties read the same cache.
            _cachedVisualValue.SetJson(value);
            NotifyOfPropertyChange(nameof(VisualValue));
            NotifyOfPropertyChange(nameof(SerializedVisualValue));
        }
    }

    private readonly CachedTypedValue _cachedVisualValue = new();
}
