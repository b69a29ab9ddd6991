/*
 * Writes constraints with one set of framework serializer settings and inspects the result as a
 * JObject. It also reads a hand-written stored string and checks a full write-then-read round
 * trip.
 */
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Norrorel.Framework.Serialization;
using Xunit;

namespace Bestmix.Tests.Domain;

// A nutrient constraint is stored inside a formula's blob under short JSON names ("Id", "Min",
// "ConstraintType" ...). Stored formulas and the optimisation jobs read those names, so a rename of
// the C# property must never change what is written or what can be read back.
public class NutrientConstraintJsonTests
{
    /// <summary>
    /// Writing and reading use the same settings, so the tests exercise the stored format rather
    /// than Json.NET defaults.
    /// </summary>
    private static readonly JsonSerializerSettings BlobSettings = NorrorelJsonSettings.OnlyDatabaseFieldsAndFilterEmptyBlobValues;

    [Fact]
    public void Serialize_WritesTheStoredShortNames_NotThePropertyNames()
    {
        // The constructor takes the nutrient id and the constraint type name, which are written as
        // Id and ConstraintType.
        var constraint = new NutrientConstraint(7, "OnDryMatter")
        {
            Use = true,
            Minimum = 1.5,
            Maximum = 3.25,
            LowerLimit = 1.0,
            UpperLimit = 4.0,
            Target = 2.0,
        };

        // Parsing into a JObject lets each key be checked by name; a key that was not written
        // indexes to null.
        var json = JObject.Parse(JsonConvert.SerializeObject(constraint, BlobSettings));

        Assert.Equal(7, (int)json["Id"]);
        Assert.Equal("OnDryMatter", (string)json["ConstraintType"]);
        Assert.True((bool)json["Use"]);
        Assert.Equal(1.5, (double)json["Min"]);
        Assert.Equal(3.25, (double)json["Max"]);
        Assert.Equal(1.0, (double)json["LL"]);
        Assert.Equal(4.0, (double)json["UL"]);
        Assert.Equal(2.0, (double)json["Target"]);
        // The long property names must be absent too, so each value is written once, under its
        // short name only.
        Assert.Null(json["NutrientId"]);
        Assert.Null(json["Minimum"]);
        Assert.Null(json["ConstraintTypeName"]);
    }

    [Fact]
    public void Serialize_LeavesOutMembersThatAreNotDatabaseFields()
    {
        var constraint = new NutrientConstraint(7, "OnDryMatter") { Minimum = 1.5 };

        var json = JObject.Parse(JsonConvert.SerializeObject(constraint, BlobSettings));

        // DomainKey, SequenceId and the visual values are computed, never stored.
        Assert.Null(json["DomainKey"]);
        Assert.Null(json["SequenceId"]);
        Assert.Null(json["VisMin"]);
    }

    [Fact]
    public void StoredJson_ReadsBackIntoTheSameValues()
    {
        // The string has RMin, RMax and Supply but no LL, so the last assertion checks that an
        // absent key leaves LowerLimit null.
        const string stored = "{\"Id\":12,\"ConstraintType\":\"OnProduct\",\"Use\":true,\"Min\":0.5,\"Max\":0.75,\"RMin\":0.1,\"RMax\":0.9,\"Supply\":0.6}";

        var constraint = JsonConvert.DeserializeObject<NutrientConstraint>(stored, BlobSettings);

        Assert.Equal(12, constraint.NutrientId);
        Assert.Equal("OnProduct", constraint.ConstraintTypeName);
        Assert.True(constraint.Use);
        Assert.Equal(0.5, constraint.Minimum);
        Assert.Equal(0.75, constraint.Maximum);
        Assert.Equal(0.1, constraint.RootMinimum);
        Assert.Equal(0.9, constraint.RootMaximum);
        Assert.Equal(0.6, constraint.Supply);
        Assert.Null(constraint.LowerLimit);
    }

    [Fact]
    public void RoundTrip_KeepsEveryStoredValueAndTheDomainKey()
    {
        // Sets the root, guaranteed and supply values that the first test does not cover.
        var original = new NutrientConstraint(3, "OnDryMatter")
        {
            Minimum = 10,
            Maximum = 20,
            RootMinimum = 9,
            RootMaximum = 21,
            MinimumGuaranteed = 11,
            Supply = 15,
        };

        var copy = JsonConvert.DeserializeObject<NutrientConstraint>(JsonConvert.SerializeObject(original, BlobSettings), BlobSettings);

        // DomainKey is not written, as the previous test shows, so its equality here shows it is
        // rebuilt from the values that are.
        Assert.Equal(original.DomainKey, copy.DomainKey);
        Assert.Equal(original.Minimum, copy.Minimum);
        Assert.Equal(original.Maximum, copy.Maximum);
        Assert.Equal(original.RootMinimum, copy.RootMinimum);
        Assert.Equal(original.RootMaximum, copy.RootMaximum);
        Assert.Equal(original.MinimumGuaranteed, copy.MinimumGuaranteed);
        Assert.Equal(original.Supply, copy.Supply);
    }
}
