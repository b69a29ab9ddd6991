/*
 * Builds JSON contracts that keep only members marked with DatabaseFieldAttribute. When
 * constructed with alwaysWithoutEmpty set, it also routes blob collection properties through
 * NorrorelBlobWithoutEmptyValuesConverter so that empty blob values are dropped on write.
 */
using System.Reflection;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.BlobInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Norrorel.Framework.Serialization;

public class NorrorelBlobConvertContractResolver : NorrorelDefaultContractResolver
{
    /// <summary>
    /// Stays null unless the constructor flag is true; a single instance is shared by every
    /// matching property.
    /// </summary>
    private readonly NorrorelBlobWithoutEmptyValuesConverter? _norrorelBlobConverter;

    public NorrorelBlobConvertContractResolver(bool alwaysWithoutEmpty=false)
    {
        if (alwaysWithoutEmpty)
        {
            this._norrorelBlobConverter= new NorrorelBlobWithoutEmptyValuesConverter();
        }
    }

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        JsonProperty property = base.CreateProperty(member, memberSerialization);

        if (!member.IsDefined(typeof(DatabaseFieldAttribute)))
        {
            property.ShouldDeserialize = _ => false;
            property.ShouldSerialize = _ => false;
        }

        // Matches when the declared property type is IBlobValueCollection or a type it can be
        // assigned to, such as object.
        if(_norrorelBlobConverter!=null && property.PropertyType!.IsAssignableFrom(typeof(IBlobValueCollection)))
            property.Converter = _norrorelBlobConverter;
        return property;
    }
}
