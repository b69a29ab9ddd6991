/*
 * Two rows share material id and type, and only the first carries a historical weight and price.
 * The merged row must take those over, not lose them, and the source rows must keep their own
 * quantities.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Xunit;

namespace Bestmix.Tests.Domain;

// Consolidating packaging rows gives one entry per material with the quantities summed; the rows
// of the collection itself stay as they are.
[Collection("NorrorelCatalogues")]
public class PackagingValueCollectionTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void Consolidate_SumsRowsOfOneMaterial_WithoutChangingTheCollectionRows()
    {
        var first = new PackagingValue
        {
            MaterialId = 7,
            MaterialTypeName = BestmixDomainType.PackagingMaterial.Name,
            Quantity = 2,
            HistoricalWeight = 0.4,
            HistoricalPrice = 1.25
        };
        var second = new PackagingValue
        {
            MaterialId = 7,
            MaterialTypeName = BestmixDomainType.PackagingMaterial.Name,
            Quantity = 3
        };
        var collection = new PackagingValueCollection(new[] { first, second });

        var result = collection.ConsolidatePackagingValues();

        var consolidated = Assert.Single(result);
        // 2 + 3 = 5.
        Assert.Equal(5, consolidated.Quantity);
        Assert.Equal(0.4, consolidated.HistoricalWeight);
        Assert.Equal(1.25, consolidated.HistoricalPrice);
        // The first row still holds 2, so the sum went into a separate result row rather than
        // being added onto the first row.
        Assert.Equal(2, first.Quantity);
        Assert.Equal(3, second.Quantity);
    }
}
