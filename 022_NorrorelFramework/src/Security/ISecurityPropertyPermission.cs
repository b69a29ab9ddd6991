/*
 * Ties a domain type, a security property field name and value, and a mode to an EntityPermission
 * level; both NorrorelDomainType properties are get-only.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;

namespace Norrorel.Framework.Security;

public interface ISecurityPropertyPermission
{
    SecurityPropertyMode Mode { get; set; }
    string DomainTypeName { get; set; }
    NorrorelDomainType DomainType { get; }
    string SecurityPropertyFieldName { get; set; }
    string SecurityPropertyValue { get; set; }
    NorrorelDomainType SecurityPropertyDomainType { get; }
    EntityPermission Permission { get; set; }
}
