using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The ingoing analysis the food feature adds for a recipe that evaporates, worked out by
/// FormulaHelper.CalculateAnalysis with the services of FormulaOptimizeTests (protein nutrient 5).
/// </summary>
[Collection("NorrorelCatalogues")]
public class IngoingAnalysisTests : IClassFixture<DomainCatalogueFixture>
{
    const int ProteinId = 5;

    [Fact]
    public async Task WithAFeedingRateTheIngoingAnalysisTakesTheCompositionScaledOnceLikeTheFullAnalysis()
    {
        // Half ingredient 11 (0.10 protein) and half ingredient 12 (0.40 protein), evaporation factor
        // 1.25, fed at 250 of a total of 1000: each half is 0.5 / 1.25 * 0.25 = 0.1 outgoing, so
        // 0.1 * 0.10 + 0.1 * 0.40 = 0.05 protein in both analyses.
        var services = FormulaOptimizeTests.Services();
        services.Context.Permissions.Features.Add(BestmixFeature.Food.Name);
        var business = new BestmixSharedBusinessServices(services);
        var recipe = FormulaOptimizeTests.Recipe(0.20, (11, 0.10, 1.00), (12, 0.40, 4.00));
        recipe.Composition.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 11) { AmountAbsolute = 0.5 });
        recipe.Composition.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 12) { AmountAbsolute = 0.5 });
        recipe.EvaporationFactor = 1.25;
        recipe.TotalWeight = 1000;
        recipe.FeedingRate = 250;

        new FormulaHelper(business).CalculateAnalysis(recipe, recipe.FormulaRelatedData.FormulaCache, new CompositionAnalysisCalculator(business),
            await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(business));

        Assert.Equal(0.05, recipe.Analysis.GetByNutrientId(ProteinId).CalculatedValue!.Value, 9);
        Assert.Equal(0.05, recipe.IngoingAnalysis.GetByNutrientId(ProteinId).CalculatedValue!.Value, 9);
    }
}
