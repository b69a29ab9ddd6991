/*
 * Extends NorrorelDefaultContractResolver so that any member marked DoNotSendToClient is left out
 * of JSON in both directions. Every other property is kept exactly as the base resolver builds it.
 */
using System.Reflection;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Norrorel.Framework.Serialization
{
    public class NorrorelWebApiContractResolver : NorrorelDefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);


            var skip = member.IsDefined(typeof(Attributes.DomainPropertyAttributes.DoNotSendToClientAttribute));

            if (skip)
            {
                // Both predicates return false, so the member is never written to the client and
                // any value the client sends for it is ignored.
                property.ShouldDeserialize = obj => false;
                property.ShouldSerialize = obj => false;
            }


            return property;
        }
    }
}
