using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Xunit;

namespace Bestmix.Tests.Domain;

// When a nutrient is deleted, the lookup table must drop the nutrient constraint values that refer
// to it and leave the parameter values alone, even when a parameter has the same id.
[Collection("NorrorelCatalogues")]
public class LookupTableParameterValuesCollectionTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void RemovingADeletedNutrient_DropsItsConstraintValues_AndKeepsParametersWithTheSameId()
    {
        var row = new LookupTableParameterValues { Index = 1 };
        row.InputParameterValues.Add(new ParameterValue(5));
        row.ResultParameterValues.Add(new ParameterValue(5));
        row.NutrientConstraintValues.Add(new LookupTableNutrientConstraintValue(new LookupTableNutrientConstraint { NutrientId = 5 }));
        var table = new LookupTableParameterValuesCollection(new[] { row });

        var removed = table.RemoveCustomBlobReference(BestmixDomainType.Nutrient, 5);

        Assert.Equal(1, removed);
        Assert.Empty(row.NutrientConstraintValues);
        Assert.Single(row.InputParameterValues);
        Assert.Single(row.ResultParameterValues);
    }
}
