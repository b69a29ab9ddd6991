/*
 * Removes every member marked with DoNotSendToServerAttribute from both writing and reading; all
 * other members stay as the default resolver sets them.
 */
using System.Reflection;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Norrorel.Framework.Serialization;

public class NorrorelClientToServerContractResolver : NorrorelDefaultContractResolver
{
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        JsonProperty property = base.CreateProperty(member, memberSerialization);

        // IsDefined also matches attribute types derived from DoNotSendToServerAttribute.
        if (member.IsDefined(typeof(DoNotSendToServerAttribute)))
        {
            property.ShouldDeserialize = _ => false;
            property.ShouldSerialize = _ => false;
        }

        return property;
    }
}
