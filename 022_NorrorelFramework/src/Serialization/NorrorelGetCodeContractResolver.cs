/*
 * Builds contracts for an autogenerate-code plugin request: only members marked with
 * IncludeInAutogenerateCodePluginRequestAttribute are read or written, under the JSON name the
 * attribute supplies.
 */
using System.Reflection;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Norrorel.Framework.Serialization;

public class NorrorelGetCodeContractResolver : NorrorelDefaultContractResolver
{
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        JsonProperty property = base.CreateProperty(member, memberSerialization);
        if (member.IsDefined(typeof(IncludeInAutogenerateCodePluginRequestAttribute)))
        {
            property.ShouldDeserialize = _ => true;
            property.ShouldSerialize = _ => true;
            // Clearing Ignored brings back a marked member the base resolver had excluded, such as
            // one carrying JsonIgnore.
            property.Ignored = false;
            property.PropertyName = member.GetCustomAttribute<IncludeInAutogenerateCodePluginRequestAttribute>()?.PropertyName;
        }
        else
        {
            // Unmarked members keep their base Ignored state but are never read or written.
            property.ShouldDeserialize = _ => false;
            property.ShouldSerialize = _ => false;
        }

        return property;
    }

}
