using Bestmix.Domain.Dtos;
using Norrorel.Framework.Blobs;
using Xunit;

namespace Bestmix.Tests.Domain;

// The declaration grid shows the inherited allergens and origins (grey) before the row's own ones.
// A collection whose list objects cannot be resolved (no domain type) has none to show.
[Collection("NorrorelCatalogues")]
public class IngredientDeclarationRowTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void DisplayAndToolTipValues_WithUnresolvedInheritedCollections_AreEmpty()
    {
        var row = new IngredientDeclarationRow
        {
            InheritedAllergens = new EntityIdBlobCollection(),
            Allergens = new EntityIdBlobCollection(),
            InheritedOrigins = new EntityIdBlobCollection(),
            Origins = new EntityIdBlobCollection(),
        };

        Assert.Equal("<color name=\"Grey\"></color>", row.AllergensDisplayValue);
        Assert.Equal("", row.AllergensToolTipValue);
        Assert.Equal("<color name=\"Grey\"></color>", row.OriginsDisplayValue);
        Assert.Equal("", row.OriginsToolTipValue);
    }
}
