/*
 * Holds a cascade-delete reference as read-only values set once by the constructor: a domain
 * object type, an id field name, and an optional extra field name and value pair.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Backend.RefMappings;

/// <summary>
/// AllowMultiple lets one class carry several of these references.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class CascadeDeleteSubEntityReferenceAttribute : Attribute
{
    public CascadeDeleteSubEntityReferenceAttribute(Type domainObjectType, string idFieldName, string? extraPredicateFieldName = null, string? extraPredicateValue = null)
    {
        DomainObjectType = domainObjectType;
        IdFieldName = idFieldName;
        ExtraPredicateFieldName = extraPredicateFieldName;
        ExtraPredicateValue = extraPredicateValue;
    }

    public Type DomainObjectType { get; }
    public string IdFieldName { get; }
    public string? ExtraPredicateFieldName { get; }
    public string? ExtraPredicateValue { get; }
}
