/*
 * Records, for one parameter, a list of field list codes. The key is built from ParameterId alone,
 * so the collection finds entries by parameter. Parameter looks up the list object from that id on
 * each read. The setters skip unchanged values and announce the properties that depend on them.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
namespace Bestmix.Domain.Blobs;

public class ParameterDeclarationValue : BlobValue
{
    private int parameterId;
    private List<string>? parameterFieldListCodes;

    public ParameterDeclarationValue()
    {
    }

    /// <summary>
    /// Uses the same key format as the temporary value that GetCodesByParameterId builds for its
    /// lookup.
    /// </summary>
    public override string DomainKey => OverwritableObject.CreateDomainKey(ParameterId);

    [DomainKeyField(1)]
    [DatabaseField]
    [JsonProperty("PId")]
    public int ParameterId
    {
        get => parameterId;
        set
        {
            if (parameterId == value)
            {
                return;
            }
            parameterId = value;
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("Parameter");
            NotifyOfPropertyChange("ParameterId");
        }
    }

    [JsonIgnore]
    public ListParameter? Parameter => GetListObject<ListParameter>(ParameterId);

    [DatabaseField]
    [JsonProperty("PFLC")]
    public List<string>? ParameterFieldListCodes 
    { 
        get => parameterFieldListCodes;
        set
        {
            // This compares list references, so adding codes to the current list raises no
            // notification.
            if (Equals(parameterFieldListCodes, value))
            {
                return;
            }
            parameterFieldListCodes = value;
            NotifyOfPropertyChange("ParameterFieldListCodes");
        }
    }
}
