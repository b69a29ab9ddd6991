using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The products step (ProductsLegacyViewModel.AdjustToBatch) runs ProductAdjustToBatch after the user typed a new batch
/// weight, to spread the change over the chosen materials in proportion to their weights.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ProductsAdjustToBatchTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task ChosenMaterialsWithoutWeightLeaveTheProductAsItIs()
    {
        var material = NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, 11);
        var product = new Product { Id = 5, VisualBatchWeight = 1000 };
        product.Composition.Add(new CompositionValue(material) { VisualRoundedWeight = 0 });
        var recipe = FormulaOptimizeTests.Recipe(0.20, (11, 0.10, 1.00));
        recipe.Products = [product];

        var response = await FormulaOptimizeTests.Services().ExecuteSharedFunction(SharedFunction.ProductAdjustToBatch, recipe,
            new FunctionArgument().WithJsonObject(new FormulaAdjustToBatchArg(false, false, [material], 800, product.Id)));

        Assert.True(response.Success, response.ReasonFailure?.Token);
        Assert.Equal(0, product.Composition.Single().VisualRoundedWeight);
    }
}
