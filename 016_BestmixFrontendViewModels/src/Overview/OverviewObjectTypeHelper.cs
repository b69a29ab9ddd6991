/*
 * Pairs each list object type with the overview object type named after it, once, when the class
 * is first used. The static constructor scans one assembly for types assignable to
 * ICanHaveOverviewObject and another for types whose names start with "Overview", then matches
 * them by name. The result is a fixed dictionary keyed by list object type, whose value is null
 * when no overview type matches; the public methods only read it, so they share it without further
 * setup.
 */
using System.Reflection;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview;

public static class OverviewObjectTypeHelper
{
    private const string OverviewPrefix = "Overview";
    private const string ListPrefix = "List";

    private static readonly Dictionary<Type, Type> ObjectTypesByOverviewType;

    static OverviewObjectTypeHelper()
    {
        var allListObjectTypes = typeof(ListRation).Assembly
            .DefinedTypes
            .Where(typeInfo => typeof(ICanHaveOverviewObject).IsAssignableFrom(typeInfo.AsType())).Select(x => x.AsType());

        List<Type> overviewObjectTypes = typeof(OverviewRation).Assembly
            .DefinedTypes
            .Where(typeInfo => typeInfo.Name.StartsWith(OverviewPrefix))
            .Select(x => x.AsType())
            .ToList();

        // Every candidate list type becomes a key, even one without a match, so a lookup can tell
        // a known type with no overview object (null value) apart from the matched ones.
        ObjectTypesByOverviewType = allListObjectTypes
            .Select((objectType) =>
            {
                Type? overviewObjectType = GetMatchingOverviewTypeOrNull(overviewObjectTypes, objectType);
                return (objectType, overviewObjectType);
            })
            .ToDictionary(
                x => x.objectType,
                x => x.overviewObjectType
            );
    }

    public static Type? GetOverviewObjectTypeOrNull(Type listObjectType)
    {
        return ObjectTypesByOverviewType.GetValueForKey(listObjectType);
    }

    /// <summary>
    /// Filters out the null entries, so only list types with a matching overview object are
    /// returned.
    /// </summary>
    public static List<Type> GetObjectTypesWithMatchingOverviewObjectType()
    {
        return ObjectTypesByOverviewType
            .Where(x => x.Value != null)
            .Select(keyValuePair => keyValuePair.Key).ToList();
    }

    public static List<Type> GetOverviewObjectTypes()
    {
        return ObjectTypesByOverviewType
            .Where(x => x.Value != null)
            .Select(keyValuePair => keyValuePair.Value)
            .ToList();
    }

    public static bool OverviewObjectExists(Type objectType) =>
        GetOverviewObjectTypeOrNull(objectType) != null;

    /// <summary>
    /// Strips a leading "List" and adds "Overview": ListRation gives OverviewRation, while a type
    /// named Lot, with no prefix, gives OverviewLot. The match is by simple name only, so if two
    /// overview types in different namespaces share that name, the first one found wins.
    /// </summary>
    private static Type? GetMatchingOverviewTypeOrNull(List<Type> overviewObjectTypes, Type objectType)
    {
        var overviewTypeName = objectType.Name.StartsWith(ListPrefix)
            ? OverviewPrefix + objectType.Name.Substring(ListPrefix.Length)
            : OverviewPrefix + objectType.Name;

        return overviewObjectTypes.FirstOrDefault(ot => ot.Name == overviewTypeName);
    }
}
