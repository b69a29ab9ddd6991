using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

[Collection("NorrorelCatalogues")]
public class OwnMaterialsTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void RecalculatingWithoutACustomerLeavesNoOwnMaterials()
    {
        // The customer of the ration could not be read, as the equation helper may pass it.
        var ration = new Ration { Id = 1, CustomerId = 4 };

        new OwnMaterialsHelper(null, ration, recalculateOwnMaterials: true);

        Assert.Null(ration.OwnMaterialValuesDictionary);
    }
}
