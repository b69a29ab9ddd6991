/*
 * Keeps only members marked with DatabaseFieldAttribute or ParticipatesInHasChangesAttribute; all
 * other members are neither written nor read.
 */
using System.Reflection;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Norrorel.Framework.Serialization;

public class NorrorelViewModelContractResolver : NorrorelDefaultContractResolver
{
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        JsonProperty property = base.CreateProperty(member, memberSerialization);
        // Compares exact attribute types, so an attribute class derived from either marker would
        // not keep the member.
        var attributes = new HashSet<Type>(member.CustomAttributes.Select(x => x.AttributeType));
        if (!attributes.Contains(typeof(DatabaseFieldAttribute)) && !attributes.Contains(typeof(ParticipatesInHasChangesAttribute)))
        {
            property.ShouldDeserialize = _ => false;
            property.ShouldSerialize = _ => false;
        }

        return property;
    }
}
