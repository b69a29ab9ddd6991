/*
 * Looks up attributes of type T on a member, for callers that want either one attribute or all of
 * them. Properties and fields are found by member name in per-type maps that AttributeMapper
 * builds for the declaring type. Any other kind of member is read directly through Attribute
 * reflection. When nothing is found, both methods return null, unless
 * forceThrowExceptionIfNotFound is set; then they throw a NorrorelException with the Enums code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Extensions;

public static class AttributeExtensions
{
    public static T GetAttribute<T>(this MemberInfo member, bool forceThrowExceptionIfNotFound = false) where T : Attribute
    {
        if (member.MemberType == MemberTypes.Property)
        {
            // A property is matched only through the declaring type's map; if its name is absent
            // there, the reflection branch below is skipped and the not-found path is taken.
            if (member.DeclaringType.GetPropertiesWithAttribute<T>().TryGetValue(member.Name, out var attValue))
            {
                // SingleOrDefault throws when the member carries more than one T, so use
                // GetAttributes for attributes that allow multiples. An override repeats the equal
                // attribute of the property it overrides when T allows multiples (ProtectedField,
                // AlwaysAvailableField): equal ones count once.
                return attValue.Distinct().SingleOrDefault();
            }
        }
        else if (member.MemberType == MemberTypes.Field)
        {
            if (member.DeclaringType.GetFieldsWithAttribute<T>().TryGetValue(member.Name, out var attValue))
            {
                // Field attributes are not merged with Distinct, so a field carrying more than one
                // T makes SingleOrDefault throw.
                return attValue.SingleOrDefault();
            }
        }
        else if (Attribute.IsDefined(member, typeof(T)))
        {
            // Attribute.GetCustomAttribute throws AmbiguousMatchException when the member has more
            // than one T, so this path also expects a single attribute.
            return (T)Attribute.GetCustomAttribute(member, typeof(T));
        }

        if (forceThrowExceptionIfNotFound)
        {
            throw new NorrorelException(NorrorelExceptionCode.Enums, $"{member.DeclaringType?.Name}.{member.Name} should have {typeof(T).Name} applied. !");
        }
        
        return null;
    }

    public static List<T> GetAttributes<T>(this MemberInfo member, bool forceThrowExceptionIfNotFound = false) where T : Attribute
    {
        if (member.MemberType == MemberTypes.Property)
        {
            if (member.DeclaringType.GetPropertiesWithAttribute<T>().TryGetValue(member.Name, out var attValue))
            {
                return attValue;
            }
        }
        else if (member.MemberType == MemberTypes.Field)
        {
            if (member.DeclaringType.GetFieldsWithAttribute<T>().TryGetValue(member.Name, out var attValue))
            {
                return attValue;
            }
        }
        else if (Attribute.IsDefined(member, typeof(T)))
        {
            // Each match comes back typed as Attribute and is cast to T to build the list.
            return Attribute.GetCustomAttributes(member, typeof(T)).Select(att => (T)att).ToList();
        }

        if (forceThrowExceptionIfNotFound)
        {
            throw new NorrorelException(NorrorelExceptionCode.Enums, $"{member.DeclaringType?.Name}.{member.Name} should have {typeof(T).Name} applied. !");
        }
        
        return null;
    }

    public static Dictionary<string, List<TAttribute>> GetPropertiesWithAttribute<TAttribute>(this Type objectType) where TAttribute:Attribute =>
        AttributeMapper.GetPropertiesWithAttributes<TAttribute>(objectType);
    public static Dictionary<string, List<TAttribute>> GetFieldsWithAttribute<TAttribute>(this Type objectType) where TAttribute:Attribute =>
        AttributeMapper.GetFieldsWithAttributes<TAttribute>(objectType);
}
