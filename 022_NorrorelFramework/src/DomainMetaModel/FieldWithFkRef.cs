/*
 * Identifies a field of a domain type by two strings, the type name and the field name, so the
 * value serializes with Newtonsoft.Json. DomainType and FieldInfo are resolved from those names on
 * each access and are excluded from JSON. Equality and hashing use only the two strings, compared
 * ordinally, so this type can serve as a dictionary key.
 */
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DomainMetaModel;

public class FieldWithFkRef : IHasDomainType
{
    public string DomainTypeName { get; set; }

    public string FieldName { get; set; }

    [JsonIgnore]
    public NorrorelDomainType DomainType => NorrorelDomainType.GetByName(DomainTypeName);

    public FieldWithFkRef() { }

    public FieldWithFkRef(string fieldName, NorrorelDomainType referencedDomainType)
    {
        FieldName = fieldName;
        // referencedDomainType must not be null; only its Name is stored.
        DomainTypeName = referencedDomainType.Name;
    }

    public override string ToString()
    {
        // Gives the field first and then the type, for example "Amount.Invoice".
        return FieldName + "." + DomainTypeName;
    }

    [JsonIgnore]
    public MetaModelFieldInfo FieldInfo => NorrorelMetaModel.GetClassInfo(DomainTypeName)?.GetFieldInfo(FieldName);

    public override bool Equals(object obj)
    {
        return Equals(obj as FieldWithFkRef);
    }

    public bool Equals(FieldWithFkRef other)
    {
        return string.Equals(DomainTypeName, other?.DomainTypeName) && string.Equals(FieldName, other?.FieldName);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Multiplying by 397 makes swapped name values hash differently, and unchecked lets
            // the arithmetic wrap on overflow.
            return ((DomainTypeName?.GetHashCode() ?? 0) * 397) ^ (FieldName?.GetHashCode() ?? 0);
        }
    }

    public static bool operator ==(FieldWithFkRef a, FieldWithFkRef b)
    {
        // Two nulls compare equal; otherwise the comparison goes to the string-based Equals.
        return a is null ? b is null : a.Equals(b);
    }

    public static bool operator !=(FieldWithFkRef a, FieldWithFkRef b)
    {
        return !(a == b);
    }
}
