using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// The included-recipe dialog syncs a recipe's constraints into its other copies with removeAdditionalItems: false:
/// rows the copy has and the source lacks stay, shared rows take the source's values.
/// </summary>
[Collection("NorrorelCatalogues")]
public class CompositionOverwriteTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void OverwriteWithoutRemovingAdditionalItemsKeepsTheTargetsOwnRows()
    {
        var source = new CompositionValueCollection();
        source.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 11, false) { AmountAbsolute = 0.7 });

        var target = new CompositionValueCollection();
        target.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 11, false) { AmountAbsolute = 0.5 });
        target.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 12, false) { AmountAbsolute = 0.5 });

        target.OverwriteFrom(source, removeAdditionalItems: false);

        Assert.Equal(2, target.Count);
        Assert.Equal(0.7, target.Single(x => x.MaterialTypedId.Id == 11).AmountAbsolute);

        target.OverwriteFrom(source);

        Assert.Equal(11, Assert.Single(target).MaterialTypedId.Id);
    }
}
