/*
 * A chain of three recipes, each holding the next at absolute amount 1 with evaporation factor 1,
 * is passed to NutrientControlAnalysisCalculator. Analysis values are given only for the innermost
 * ingredient, and values for recipes 2 and 3 are expected to be added, scaled by the 0.5 factor
 * exactly once.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.ListObjects;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The nutrient control of a recipe's included recipes, with the services of FormulaOptimizeTests
/// (kg, protein nutrient 5).
/// </summary>
[Collection("NorrorelCatalogues")]
public class NutrientControlTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>
    /// Builds a recipe whose composition is one material at absolute amount 1 with evaporation
    /// factor 1.0. Passing through such a recipe leaves a value unchanged, so only the factor can
    /// scale it.
    /// </summary>
    static Recipe Holding(int id, string materialTypeName, int materialId)
    {
        var recipe = new Recipe { Id = id, Code = $"R{id}", CustomerId = -1, SiteId = -1 };
        recipe.InitializeFormula();
        recipe.EvaporationFactor = 1.0;
        recipe.Composition.Add(new CompositionValue(materialTypeName, materialId) { AmountAbsolute = 1 });
        return recipe;
    }

    [Fact]
    public async Task ANestedRecipeIsScaledByTheInclusionRateFactorOnce()
    {
        var services = new BestmixSharedBusinessServices(FormulaOptimizeTests.Services());
        // Recipe 1 holds recipe 2, which holds recipe 3, which is ingredient 11 alone at 0.10 protein.
        var main = Holding(1, BestmixDomainType.Recipe.Name, 2);
        // Both sub-recipes are listed flat on main, though only recipe 2 is named in main's own
        // composition.
        main.IncludedSubRecipes = [Holding(2, BestmixDomainType.Recipe.Name, 3), Holding(3, BestmixDomainType.Ingredient.Name, 11)];
        // The only input value: ingredient 11 inside formula 3, at 0.10 protein on product.
        var values = new List<NutrientControlCompositionAnalysisValue>
        {
            new() { FormulaId = 3, MaterialTypeName = BestmixDomainType.Ingredient.Name, MaterialId = 11, Analysis = [new() { NutrientId = 5, ValueOnProduct = 0.10 }] },
        };

        // Trace: recipe 3 gets 0.10 × 0.5 = 0.05. Recipe 2 holds recipe 3 at amount 1, so it also
        // gets 0.05; applying the factor again would give 0.025.
        await new NutrientControlAnalysisCalculator(services).CalculateNutrientControlIncludedFormulasAnalysis(main, values, services.ListObjectCache.Get<ListNutrient>(), 0.5);

        // At a factor of 0.5 both recipes hold 0.05 protein.
        Assert.Equal([0.05, 0.05], values.Where(x => x.MaterialId is 2 or 3).Select(x => Math.Round(x.Analysis.Single(y => y.NutrientId == 5).ValueOnProduct!.Value, 9)));
    }
}
