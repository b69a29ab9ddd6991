/*
 * Checks that NutrientConstraint.DomainKey is built from the constraint type and nutrient id alone
 * and follows later changes, and that ManualCompositionComponentsKey compares by component id plus
 * language set, whatever the order.
 */
using System.Collections.Generic;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Xunit;

namespace Bestmix.Tests.Domain;

// Blob rows are matched between versions of a formula by their domain key; the manual composition
// key is used as a dictionary key.
public class DomainKeyTests
{
    [Fact]
    public void NutrientConstraintKey_IsTheConstraintTypeThenTheNutrient()
    {
        var constraint = new NutrientConstraint(42, "OnDryMatter");

        // The key is "key_", then the type name, then "|", then the nutrient id.
        Assert.Equal("key_OnDryMatter|42", constraint.DomainKey);
    }

    [Fact]
    public void NutrientConstraintKey_SameNutrientOtherTypeIsAnotherRow()
    {
        var onProduct = new NutrientConstraint(42, "OnProduct");
        var onDryMatter = new NutrientConstraint(42, "OnDryMatter");

        // Same nutrient 42 with a different constraint type gives two distinct rows.
        Assert.NotEqual(onProduct.DomainKey, onDryMatter.DomainKey);
    }

    [Fact]
    public void NutrientConstraintKey_IgnoresTheLimits()
    {
        var a = new NutrientConstraint(42, "OnProduct") { Minimum = 1, Maximum = 2 };
        var b = new NutrientConstraint(42, "OnProduct") { Minimum = 5 };

        // Minimum and Maximum are not part of the key, so rows still match across versions when
        // only the limits change.
        Assert.Equal(a.DomainKey, b.DomainKey);
    }

    [Fact]
    public void NutrientConstraintKey_FollowsTheNutrient()
    {
        var constraint = new NutrientConstraint(42, "OnProduct");
        var before = constraint.DomainKey;

        // The key reflects the current NutrientId rather than one fixed at construction.
        constraint.NutrientId = 43;

        Assert.NotEqual(before, constraint.DomainKey);
        Assert.Equal("key_OnProduct|43", constraint.DomainKey);
    }

    [Fact]
    public void ManualCompositionKey_LanguagesCompareAsASet()
    {
        var a = new ManualCompositionComponentsKey(5, new HashSet<int> { 1, 2 });
        var b = new ManualCompositionComponentsKey(5, new HashSet<int> { 2, 1 });

        // Equal keys must also hash equally, or the dictionary lookup below would miss.
        Assert.Equal(a, b);
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
    }

    [Fact]
    public void ManualCompositionKey_FindsTheSameEntryWhateverTheLanguageOrder()
    {
        var dictionary = new Dictionary<ManualCompositionComponentsKey, string>
        {
            [new ManualCompositionComponentsKey(5, new HashSet<int> { 3, 1, 2 })] = "layout 5",
        };

        // The key was inserted as {3,1,2} and is looked up as {1,2,3}.
        Assert.True(dictionary.TryGetValue(new ManualCompositionComponentsKey(5, new HashSet<int> { 1, 2, 3 }), out var value));
        Assert.Equal("layout 5", value);
    }

    [Fact]
    public void ManualCompositionKey_OtherComponentOrLanguagesAreOtherKeys()
    {
        var key = new ManualCompositionComponentsKey(5, new HashSet<int> { 1, 2 });

        Assert.NotEqual(key, new ManualCompositionComponentsKey(6, new HashSet<int> { 1, 2 }));
        Assert.NotEqual(key, new ManualCompositionComponentsKey(5, new HashSet<int> { 1 }));
        // Comparison with null returns false instead of throwing.
        Assert.False(key.Equals(null));
    }
}
