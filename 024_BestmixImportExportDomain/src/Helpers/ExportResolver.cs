/*
 * Takes the property contracts from the framework's default resolver and drops each one whose CLR
 * property carries ExportExcludeFromJsonAttribute; ExportSettings uses it.
 */
using Norrorel.Framework.Serialization;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Bestmix.ImportExport.Domain.Helpers;

public class ExportResolver : NorrorelDefaultContractResolver
{
    protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
    {
        IList<Newtonsoft.Json.Serialization.JsonProperty> properties = base.CreateProperties(type, memberSerialization);

        return properties.Where(p =>
        {
            // A member with no public property of that name, such as a field, gives null and is
            // kept.
            var prop = type.GetProperty(p.UnderlyingName);
            return prop == null || !Attribute.IsDefined(prop, typeof(Dtos.ExportExcludeFromJsonAttribute));
        }).ToList();
    }
}
