/*
 * Describes one parameter of a label table: whether it is an index, its id, code, localized
 * description, data type name, and its unit's id, code and localized description. Setters store
 * and notify only on a changed value. ParameterId alone forms DomainKey, so its setter also
 * signals that key. Newtonsoft.Json writes each property under its short JsonProperty name and
 * skips the derived DomainKey.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Labeling;

public class LabelTableParameterParameter : OverwritableObject, IHasDomainKey, IMetaModelObject
{
    public LabelTableParameterParameter()
    {

    }

    /// <summary>
    /// Each argument goes through its setter, so arguments equal to the field defaults (false, 0,
    /// null) raise no notification and the others do. For example, index true with paramId 0
    /// notifies IsIndex but not ParameterId or DomainKey.
    /// </summary>
    public LabelTableParameterParameter(bool index, int paramId, string paramCode, LabelLocaleValues? description, string dataTypeName, int? parameterUnitId, string parameterUnitCode, LabelLocaleValues? parameterUnitDescription)
    {
        IsIndex = index;
        ParameterId = paramId;
        ParameterCode = paramCode;
        ParameterDescription = description;
        ParameterDataTypeName = dataTypeName;
        ParameterUnitId = parameterUnitId;
        ParameterUnitCode = parameterUnitCode;
        ParameterUnitDescription = parameterUnitDescription;
    }

    /// <summary>
    /// IsIndex is not part of the key, so two parameters that differ only in this flag share a
    /// DomainKey.
    /// </summary>
    [JsonProperty("I")]
    public bool IsIndex
    {
        get => _isIndex;
        set
        {
            if (_isIndex == value)
                return;

            _isIndex = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// The only DomainKeyField, matching the single argument given to CreateDomainKey.
    /// </summary>
    [DomainKeyField(1)]
    [JsonProperty("Id")]
    public int ParameterId
    {
        get => _parameterId;
        set
        {
            if (_parameterId == value)
                return;

            _parameterId = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("C")]
    public string ParameterCode
    {
        get => _parameterCode;
        set
        {
            if (Equals(_parameterCode, value))
                return;

            _parameterCode = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("D")]
    public LabelLocaleValues? ParameterDescription
    {
        get => _parameterDescription;
        set
        {
            if (Equals(_parameterDescription, value))
                return;

            _parameterDescription = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("T")]
    public string ParameterDataTypeName
    {
        get => _parameterDataTypeName;
        set
        {
            if (Equals(_parameterDataTypeName, value))
                return;

            _parameterDataTypeName = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Nullable unit id; object.Equals treats null and null as equal and compares boxed ints by
    /// value, so reassigning null or the same number raises nothing.
    /// </summary>
    [JsonProperty("U")]
    public int? ParameterUnitId
    {
        get => _parameterUnitId;
        set
        {
            if (Equals(_parameterUnitId, value))
                return;

            _parameterUnitId = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("UC")]
    public string ParameterUnitCode
    {
        get => _parameterUnitCode;
        set
        {
            if (Equals(_parameterUnitCode, value))
                return;

            _parameterUnitCode = value;
            NotifyOfPropertyChange();
        }
    }

    [JsonProperty("UD")]
    public LabelLocaleValues? ParameterUnitDescription
    {
        get => _parameterUnitDescription;
        set
        {
            if (Equals(_parameterUnitDescription, value))
                return;

            _parameterUnitDescription = value;
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Recomputed from ParameterId on each read and excluded from JSON by JsonIgnore.
    /// </summary>
    [JsonIgnore] public string DomainKey => CreateDomainKey(ParameterId);

    private bool _isIndex;
    private int _parameterId;
    private string _parameterCode;
    private LabelLocaleValues? _parameterDescription;
    private string _parameterDataTypeName;
    private int? _parameterUnitId;
    private string _parameterUnitCode;
    private LabelLocaleValues? _parameterUnitDescription;
}
