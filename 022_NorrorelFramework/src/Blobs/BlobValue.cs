/*
 * Abstract blob entry identified by a domain key. By default it shows that key as its display
 * text, and it sorts by its string form.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Runtime.CompilerServices;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Newtonsoft.Json;

namespace Norrorel.Framework.Blobs;
/// <summary>
/// Base type for blobvalues that implement domainkeys
/// </summary>
public abstract class BlobValue : OverwritableObjectWithListObjects, IBlobValue, IHasDomainKey, IHasDisplayValue, IMetaModelObject, IComparable 
{
    [JsonIgnore]
    public abstract string? DomainKey { get; }
    
    [JsonIgnore]
    public virtual string? DisplayValue => DomainKey;

    [JsonIgnore]
    public NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.FromText(DisplayValue);
    
    public int CompareTo(object? obj)
    {
        // Compares the ToString results with culture-aware string comparison. A null argument
        // gives 1, since any string sorts after null.
        return ToString().CompareTo(obj?.ToString());
    }
}
