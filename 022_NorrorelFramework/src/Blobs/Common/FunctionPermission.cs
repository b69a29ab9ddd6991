/*
 * Represents one named function permission as a blob value: PermissionName identifies it and feeds
 * the domain key, Allowed grants or denies it, and ReadOnly is serialized but has no database
 * field attribute. Type, Function and FunctionOnly are recomputed on every read by resolving the
 * name through NorrorelFunctionPermission.GetByName and splitting its display value at the first
 * dash. Because all of them depend on the name, its setter raises change notifications for each
 * derived member as well as for itself. Each setter returns early on an unchanged value, so no
 * notification is raised then.
 */
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Newtonsoft.Json;

namespace Norrorel.Framework.Blobs.Common;

public class FunctionPermission : BlobValue, IFunctionPermission
{
    private string _permissionName;
    private bool _allowed;
    private bool _readOnly;

    [JsonProperty("P")]
    [DomainKeyField(1)]
    [DatabaseField]
    public string PermissionName
    {
        get => _permissionName;
        set 
        {
            if(string.Equals(_permissionName,value))
            {
                return;
            }
            
            _permissionName = value; 
            NotifyOfPropertyChange(nameof(Enum));
            NotifyOfPropertyChange(nameof(_functionPermissionDefaultTranslation));
            NotifyOfPropertyChange(nameof(Type));
            NotifyOfPropertyChange(nameof(Function));
            NotifyOfPropertyChange(nameof(FunctionOnly));
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(PermissionName));
        }
    }
    
    [JsonProperty("A")]
    [DatabaseField]
    public bool Allowed
    {
        get => _allowed;
        set
        {
            if(_allowed == value)
            {
                return;
            }

            _allowed = value;
            NotifyOfPropertyChange(nameof(Allowed));
        }
    }
    
    [JsonProperty("RO")]
    public bool ReadOnly
    {
        get => _readOnly;
        set
        {
            if(_readOnly == value)
            {
                return;
            }

            _readOnly = value;
            NotifyOfPropertyChange(nameof(ReadOnly));
        }
    }

    [JsonIgnore]
    public NorrorelFunctionPermission Enum => NorrorelFunctionPermission.GetByName(PermissionName);

    [JsonIgnore]
    public override string DomainKey => Core.OverwritableObject.CreateDomainKey(PermissionName);
    
    [JsonIgnore]
    public string Type => _functionPermissionDefaultTranslation[0];
    
    [JsonIgnore]
    public string Function => _functionPermissionDefaultTranslation.Length > 1 ? _functionPermissionDefaultTranslation[1] : null;

    [JsonIgnore]
    public string FunctionOnly => _functionPermissionDefaultTranslation.Length > 1 ? _functionPermissionDefaultTranslation[1] : _functionPermissionDefaultTranslation[0];
    
    [JsonIgnore]
    private string[] _functionPermissionDefaultTranslation => SetFunctionPermissionDefaultTranslation();
   
    private string[] SetFunctionPermissionDefaultTranslation()
    {
        // Split with a count of 2 yields at most two parts, and only leading quotes and spaces are
        // trimmed. Example: "Orders - Edit" gives "Orders " and "Edit", keeping the trailing space
        // on the first part; a value without a dash gives one part, so Function is null and
        // FunctionOnly returns the whole value.
        var functionPermissionDefaultTranslation = Enum.DisplayValue.Split('-', 2)
            .Select(x => x.TrimStart('\'', ' '))
            .ToArray();

        return functionPermissionDefaultTranslation;
    }
} 
