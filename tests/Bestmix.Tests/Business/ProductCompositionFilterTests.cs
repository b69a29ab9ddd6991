/*
 * A recipe includes two products, 21 and 22, of master 5, and holds both in its composition.
 * ProductCompositionFilterEvaluator.Evaluate is expected to return true for a percentage filter on
 * master 5 above 20.
 */
using Bestmix.Business.Helpers.QueryDefinitions.Evaluators;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// A query "product master 5 above 20 %" without a version, on a recipe holding two versions of that product:
/// version 21 at 30 % (10 kg) and version 22 at 5 % (60 kg). The recipe matches through version 21.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ProductCompositionFilterTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void FilterWithoutVersionMatchesTheVersionWhoseAmountOnBaseSatisfiesIt()
    {
        var recipe = new Recipe
        {
            IncludedSubProducts = new OverwritableCollection<Product> { new() { Id = 21, ProductMasterId = 5 }, new() { Id = 22, ProductMasterId = 5 } },
            FormulaComposition = new CompositionValueCollection(),
        };
        // The numbers are chosen so that only version 21's amount on base, 30, exceeds 20. Its
        // share of the 70 kg in total is 10 / 70, about 14 %.
        recipe.FormulaComposition.Add(new CompositionValue(BestmixDomainType.Product.Name, 21, false) { AmountOnBase = 30, AmountAbsolute = 10 });
        // Version 22 has the larger absolute amount, 60 kg, but its amount on base of 5 is below
        // the threshold.
        recipe.FormulaComposition.Add(new CompositionValue(BestmixDomainType.Product.Name, 22, false) { AmountOnBase = 5, AmountAbsolute = 60 });
        // MaterialId 5 is the product master's id, not a product id; no version is given.
        var filter = new ProductCompositionValueFilter
        {
            MaterialTypeName = "Product", MaterialId = 5, ValueTypeName = FormulaCompositionValueType.Percentage.Name,
            OperatorName = "IsGreaterThan", Value = 20,
        };

        Assert.True(ProductCompositionFilterEvaluator.Evaluate(recipe, filter, false));
    }
}
