/*
 * Builds two GHS classifications that share library text 7 and checks how RemoveBlobReference
 * handles a deleted reference by its domain type: a library id is taken out of each
 * classification's text list and the number of removals is returned, while an ingredient id
 * removes the whole row.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.DomainMetaModel;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// Deleting a library text or ingredient that a recipe's GHS classifications name clears the
/// reference (the Nullify delete action) instead of failing the delete.
/// </summary>
[Collection("NorrorelCatalogues")]
public class GhsClassificationCollectionTests : IClassFixture<DomainCatalogueFixture>
{
    private static GhsClassificationCollection TwoClassifications()
    {
        var first = new GhsClassification { IngredientId = 1 };
        first.Texts.EntityIds.AddRange(new[] { 7, 8 });
        var second = new GhsClassification { IngredientId = 2 };
        second.Texts.EntityIds.Add(7);
        return new GhsClassificationCollection { first, second };
    }

    [Fact]
    public void DeletedTextLeavesEveryClassification()
    {
        var classifications = TwoClassifications();

        // Text 7 sits in both classifications, so two references go: the first keeps text 8 and
        // the second is left with no texts.
        var removed = classifications.RemoveBlobReference(BestmixDomainType.Library, 7);

        Assert.Equal(2, removed);
        Assert.Equal(new[] { 8 }, classifications[0].Texts.EntityIds);
        Assert.Empty(classifications[1].Texts.EntityIds);
    }

    [Fact]
    public void DeletedIngredientTakesItsRow()
    {
        var classifications = TwoClassifications();

        classifications.RemoveBlobReference(BestmixDomainType.Ingredient, 1);

        // Ingredient 1 is named only by the first row, so the row for ingredient 2 is all that
        // remains.
        Assert.Equal(2, Assert.Single(classifications).IngredientId);
    }
}
