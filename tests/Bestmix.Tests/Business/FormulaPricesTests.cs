using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// FormulaCalculate, as the client runs it after an edit of the composition: amounts from the
/// amounts on their base, then shares and the price of the recipe from its ingredient prices.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaPricesTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task AmountsOnTheirBaseGiveTheCompositionAndItsPrice()
    {
        // A 0.5 kg as is; B 0.44 kg of dry matter at 0.88 dry matter per kg is 0.5 kg.
        // Price per kg: 0.5 × 1.00 + 0.5 × 4.00 = 2.50.
        var recipe = FormulaOptimizeTests.Recipe(0.20, (11, 0.10, 1.00), (12, 0.40, 4.00));
        recipe.Composition.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 11, false) { AmountOnBase = 0.5, AmountBaseName = BestmixAmountBase.Absolute.Name });
        recipe.Composition.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 12, false) { AmountOnBase = 0.44, AmountBaseName = BestmixAmountBase.AbsoluteOnDryMatter.Name });

        var response = await FormulaOptimizeTests.Services().ExecuteSharedFunction(SharedFunction.FormulaCalculate, recipe,
            new FunctionArgument { Json = new FormulaCalculateArg(false, true).ToJson() });

        Assert.True(response.Success);
        Assert.Equal([0.5, 0.5], recipe.Composition.Select(x => Math.Round(x.AmountAbsolute!.Value, 6)));
        Assert.Equal([50.0, 50.0], recipe.Composition.Select(x => Math.Round(x.VisualAmountPercentage!.Value, 6)));
        Assert.Equal([1.00, 4.00], recipe.Composition.Select(x => x.VisualPrice!.Value));
        Assert.Equal(2.50, recipe.VisualTotalPriceOnProduct!.Value, 6);
    }
}
