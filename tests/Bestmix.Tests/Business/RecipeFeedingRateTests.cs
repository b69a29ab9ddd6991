using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// A recipe fed on dry matter: 9 kg DM a day of a mix that is 90 % dry matter is 10 kg as fed, and an
/// ingredient making up the whole mix is fed at those 10 kg.
/// </summary>
[Collection("NorrorelCatalogues")]
public class RecipeFeedingRateTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void IngredientFeedingRateIsAsFedWhenTheRecipeIsFedOnDryMatter()
    {
        var recipe = new Recipe { FeedingRateTypeName = BestmixFormulaFeedingRateType.DM.Name, FeedingRateValue = 9, FormulaEvaporationFactor = 1 };
        var ingredient = new CompositionValue(NorrorelTypedId.Create(BestmixDomainType.Ingredient, 1), false)
        {
            VisualAmountAbsoluteMain = 100, VisualAmountAbsoluteDMMain = 90, VisualAmountPercentageMain = 100, VisualAmountPercentageDMMain = 100,
        };
        recipe.Composition.Add(ingredient);

        RecipeFeedingRateHelper.CalculateFeedingRateValues(recipe, new UnitConverterComposition(null, []), true);

        Assert.Equal(10, recipe.VisualFeedingRate!.Value, 6);
        Assert.Equal(10, ingredient.FeedingRate!.Value, 6);
    }
}
