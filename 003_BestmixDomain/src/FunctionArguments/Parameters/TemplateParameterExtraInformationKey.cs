/*
 * Keys a template parameter's extra information by parameter id and value type, and raises change
 * notifications so the derived domain key stays current. Both parts are set only through the
 * constructor or by JSON, which uses the short names Id and PVT.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.FunctionArguments.Parameters;

public class TemplateParameterExtraInformationKey : OverwritableObject, IHasDomainKey
{
    public TemplateParameterExtraInformationKey(){}
    
    public TemplateParameterExtraInformationKey(int parameterId, string parameterValueType)
    {
        ParameterId = parameterId;
        ParameterValueType = parameterValueType;
    }

    /// <summary>
    /// Parameter Id
    /// </summary>
    [JsonProperty("Id")]
    public int ParameterId
    {
        get { return _parameterId; }
        private set
        {
            // Returns without notifying when the value is unchanged, for example when 5 is set on
            // a key that already holds 5.
            if (_parameterId == value) return;
            
            _parameterId = value;
            // DomainKey is derived from both parts, so it is announced as changed as well.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ParameterId));
        }
    }
    private int _parameterId;

    /// <summary>
    /// Parameter ValueType
    /// </summary>
    [JsonProperty("PVT")]
    public string ParameterValueType
    {
        get { return _parameterValueType; }
        private set
        {
            // Ordinal comparison is case-sensitive, so "PVT" and "pvt" count as different values
            // and both notifications are raised.
            if (string.Equals(_parameterValueType, value, StringComparison.Ordinal)) return;

            _parameterValueType = value;
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(ParameterValueType));
        }
    }
    private string _parameterValueType;

    [JsonIgnore]
    public string DomainKey
    {
        // Recomputed on every read from the two parts, and never serialized.
        get { return CreateDomainKey(ParameterId, ParameterValueType); }
    }
}
