/*
 * Builds a declaration holding an included recipe row and a child row whose parent points at that
 * include. It then runs the replacement with only the include listed as outgoing and checks that
 * the new recipe id reaches both rows.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Core;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// Replacing an included recipe by another one moves its declaration rows to the new recipe, and
/// the rows of its own materials move with it.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ReplaceDeclarationTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void ReplacedIncludeTakesItsChildRowsAlong()
    {
        var include = new RecipeDeclarationCompositionValue { Id = 10, MaterialTypeName = BestmixDomainType.Recipe.Name, DeclareAsName = "Include" };
        var child = new RecipeDeclarationCompositionValue
        {
            Id = 20, MaterialTypeName = BestmixDomainType.Ingredient.Name, DeclareAsName = "Child",
            Parent = new HierarchicalCompositionItem(include.MaterialTypedId, null, null)
        };
        var value = new RecipeDeclarationValue(3);
        value.RecipeDeclarationCompositionValues.Add(include);
        value.RecipeDeclarationCompositionValues.Add(child);
        var settings = new RecipeDeclarationSettings { value };
        // The outgoing map is keyed by 3, the number the declaration value was built with, and
        // lists only the include as the row to replace.
        var outgoing = new Dictionary<int, List<RecipeDeclarationCompositionValue>> { [3] = [include] };

        ReplaceDeclarationDomainHelper.ReplaceSpecificRecipeDeclarationCompositionValueOccurrence(settings, outgoing, NorrorelTypedId.Create(BestmixDomainType.Recipe, 30));

        Assert.Equal(30, include.Id);
        // The child was never listed in outgoing, yet its parent reference follows the include to
        // the new id 30.
        Assert.Equal(30, child.Parent.MaterialId);
    }
}
