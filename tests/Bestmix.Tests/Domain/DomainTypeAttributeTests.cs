/*
 * Each test reflects over the BestmixDomainType fields, collects the names of those that break one
 * attribute rule and asserts the list is empty, so a failure names every offending field. Known
 * categories and features are the public static field names of the category and feature classes,
 * compared as plain strings with the names in the attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Domain;

// The navigation, the security screens and the reference map are built from the attributes on the
// BestmixDomainType fields (category, display sequence, required features, list object, RefMapId).
// These tests read the attributes the way the enum initializer does, without starting the app.
public class DomainTypeAttributeTests
{
    /// <summary>
    /// DeclaredOnly skips inherited fields, and the type filter drops static fields that are not
    /// domain types.
    /// </summary>
    private static IEnumerable<FieldInfo> DomainTypeFields() =>
        typeof(BestmixDomainType).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
            .Where(f => f.FieldType == typeof(NorrorelDomainType));

    /// <summary>
    /// FlattenHierarchy adds the public static fields of base classes, so inherited categories
    /// count as known.
    /// </summary>
    private static HashSet<string> PublicStaticFieldNames(params Type[] types) =>
        types.SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            .Select(f => f.Name)
            .ToHashSet();

    [Fact]
    public void Catalogue_HasItsDomainTypes()
    {
        // Guards the other tests: if reflection found no fields, their empty-list assertions would
        // pass trivially.
        Assert.True(DomainTypeFields().Count() > 100);
    }

    [Fact]
    public void EveryDomainType_MapsToADomainObjectOfTheSameName()
    {
        // A field without the attribute gives a null name and so is listed as wrong.
        var wrong = DomainTypeFields()
            .Where(f => f.GetCustomAttribute<MapsToDomainObjectAttribute>(true)?.DomainObjectType.Name != f.Name)
            .Select(f => f.Name)
            .ToList();

        Assert.Empty(wrong);
    }

    [Fact]
    public void EveryDomainType_HasAKnownCategory()
    {
        var categories = PublicStaticFieldNames(typeof(BestmixDomainCategory), typeof(NorrorelDomainCategory));

        var wrong = DomainTypeFields()
            .Where(f => f.GetCustomAttribute<DomainCategoryAttribute>(true) is not { } category || !categories.Contains(category.DomainCategoryName))
            .Select(f => f.Name)
            .ToList();

        Assert.Empty(wrong);
    }

    [Fact]
    public void EveryListedDomainType_MapsToItsListObject()
    {
        // Only "DomainOnly" types may go without a list object; the others must map to List<Name>.
        var wrong = DomainTypeFields()
            .Where(f => f.GetCustomAttribute<DomainCategoryAttribute>(true)?.DomainCategoryName != "DomainOnly")
            .Where(f => f.GetCustomAttribute<MapsToListObjectAttribute>(true)?.ListObjectType.Name != "List" + f.Name)
            .Select(f => f.Name)
            .ToList();

        Assert.Empty(wrong);
    }

    [Fact]
    public void EveryRequiredFeature_IsAKnownFeature()
    {
        var features = PublicStaticFieldNames(typeof(BestmixFeature));

        var unknown = DomainTypeFields()
            .SelectMany(f => f.GetCustomAttributes<RequiredFeatureAttribute>(false)
                .SelectMany(a => a.FeatureNames ?? new List<string>())
                .Select(name => (Field: f.Name, Feature: name)))
            .Where(x => !features.Contains(x.Feature))
            .Select(x => $"{x.Field}:{x.Feature}")
            .ToList();

        Assert.Empty(unknown);
    }

    [Fact]
    public void NoDomainType_ListsTheSameFeatureTwice()
    {
        // The initializer builds a dictionary keyed on the feature name, which throws on a repeat.
        var repeated = DomainTypeFields()
            .Where(f => f.GetCustomAttributes<RequiredFeatureAttribute>(false)
                .SelectMany(a => a.FeatureNames ?? new List<string>())
                .GroupBy(x => x)
                .Any(g => g.Count() > 1))
            .Select(f => f.Name)
            .ToList();

        Assert.Empty(repeated);
    }

    [Fact]
    public void RefMapIds_AreUnique()
    {
        // Types without a RefMapId are skipped; each repeat is reported as the id followed by the
        // fields that share it.
        var repeated = DomainTypeFields()
            .Select(f => (f.Name, Id: f.GetCustomAttribute<RefMapIdAttribute>()?.RefMapId))
            .Where(x => x.Id.HasValue)
            .GroupBy(x => x.Id)
            .Where(g => g.Count() > 1)
            .Select(g => $"{g.Key}: {string.Join(", ", g.Select(x => x.Name))}")
            .ToList();

        Assert.Empty(repeated);
    }
}
