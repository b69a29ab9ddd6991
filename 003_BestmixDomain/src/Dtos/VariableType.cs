/*
 * Describes a typed variable whose value lives in a CachedTypedValue and is exposed both as an
 * object (VisualValue) and as a JSON string (SerializedVisualValue). The
 * AddINotifyPropertyChangedInterface attribute has the PropertyChanged weaver add change
 * notifications to the setters, and DependsOn also raises VisualValue whenever
 * SerializedVisualValue changes. Value mirrors VisualValue read-only, and ListValues is also
 * offered to IHasListValues as ITypedListValue items.
 */
#region

using System;
using Norrorel.Framework.NorrorelEnums;
using System.Collections.Generic;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PropertyChanged;
using Bestmix.Domain.DomainObjectInterfaces;

#endregion

namespace Bestmix.Domain.Dtos
{
  [AddINotifyPropertyChangedInterface]
  public class VariableType : ITypedValueWithListValues, IHasDataType, IMetaModelObject
  {
    private readonly CachedTypedValue _cachedVisualValue = new CachedTypedValue();
    private int _id;
    private string _domainKey;
    private string _dataTypeName;

    public VariableType()
    {
    }

    public VariableType(NorrorelDataType dataType, int id, string domainKey)
    {
      DataTypeName = dataType.Name;
      Id = id;
      DomainKey = domainKey;
    }

    public int Id
    {
      get { return _id; }
      set
      {
        if (_id == value) return;
        _id = value;
      }
    }

    public string DomainKey
    {
      get { return _domainKey; }
      set
      {
        if (string.Equals(_domainKey, value, StringComparison.Ordinal)) return;
        _domainKey = value;
      }
    }

    [JsonIgnore]
    public object Value
    {
      get { return VisualValue; }
      set
      {
        // Assigning the value it already holds is a no-op; any other assignment throws, so writes
        // must go through VisualValue or SerializedVisualValue.
        if (Equals(Value, value)) return;
        throw new NorrorelException(NorrorelExceptionCode.DomainException,
          "Cannot set Value directly for VariableType", null, null, null);
      }
    }

    public string DataTypeName
    {
      get { return _dataTypeName; }
      set
      {
        if (string.Equals(_dataTypeName, value, StringComparison.Ordinal)) return;
        _dataTypeName = value;
      }
    }

    [JsonIgnore]
    public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);

    public List<ListValue> ListValues { get; set; }

    [JsonIgnore]
    [DependsOn(nameof(SerializedVisualValue))]
    public object VisualValue
    {
      get { return _cachedVisualValue.GetValue(this); }
      set
      {
        // Skipping equal values leaves the cache untouched when nothing changes.
        if (Equals(VisualValue, value)) return;
        _cachedVisualValue.SetValue(value, this);
      }
    }

    public string SerializedVisualValue
    {
      get { return _cachedVisualValue.GetJson(this); }
      set
      {
        if (string.Equals(SerializedVisualValue, value, StringComparison.Ordinal)) return;
        _cachedVisualValue.SetJson(value);
      }
    }

    /// <summary>
    /// Explicit implementation hands back the same list, or null when ListValues was never set.
    /// </summary>
    [JsonIgnore]
    IEnumerable<ITypedListValue> IHasListValues.ListValues => ListValues;

    public bool IsReadOnly { get; set; }
  }
}
