/*
 * Checks the main rows produced by FormulaGetInternalConstraintsHelper for a recipe whose
 * ingredient constraint has no composition row. The recipe is initialised empty and given one used
 * constraint for ingredient 11, and the helper is given null for its services.
 */
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

[Collection("NorrorelCatalogues")]
public class FormulaInternalConstraintsTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void AnIngredientConstraintWithoutCompositionRowGivesARowWithoutAmounts()
    {
        var recipe = new Recipe { Id = 1 };
        recipe.InitializeFormula();
        recipe.MaterialConstraints.Add(new MaterialConstraint(BestmixDomainType.Ingredient.Name, 11, false) { Use = true });

        var rows = new FormulaGetInternalConstraintsHelper(null!, recipe, "", false).GetInternalMainMainRows();

        var row = Assert.Single(rows);
        Assert.Equal(11, row.MaterialId);
        // The row for ingredient 11 is present, but with no composition amount its percentage is
        // null rather than 0.
        Assert.Null(row.VisualAmountPercentage);
    }
}
