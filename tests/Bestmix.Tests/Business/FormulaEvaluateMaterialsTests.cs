/*
 * Calls FormulaOptimizer.EvaluateMaterials directly rather than through a shared function,
 * building its inputs by hand. The ingredient analysis comes from
 * FormulaCalculateCompositionAmountsHelper, the nutrients by id come from the domain-object cache,
 * and the linear solver is chosen from the application settings. The test checks the price on the
 * base row when the recipe has no reference nutrient value.
 */
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

[Collection("NorrorelCatalogues")]
public class FormulaEvaluateMaterialsTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task WithoutAReferenceNutrientValueTheBaseRowShowsTheBlendPrice()
    {
        // As in FormulaOptimizeTests: 2/3 of ingredient 11 and 1/3 of 12 at 2.00 per kg. No
        // reference nutrient value is set, so the price is not scaled.
        var recipe = FormulaOptimizeTests.Recipe(0.20, (11, 0.10, 1.00), (12, 0.40, 4.00));
        var services = new BestmixSharedBusinessServices(FormulaOptimizeTests.Services());
        // The analysis is derived from the recipe's constraints and its formula cache, which holds
        // the ingredients built by FormulaOptimizeTests.Recipe.
        var analysis = await new FormulaCalculateCompositionAmountsHelper(services, new FormulaHelper(services))
            .GetIngredientAnalysisFromConstraints(recipe, recipe.FormulaRelatedData.FormulaCache);
        var nutrients = (await services.DomainObjectCache.Cache<Nutrient>(true)).ToDictionary(x => x.Id);
        var solver = SolverHelper.GetSolver(SolverHelper.GetLinearSolverKind(services.ApplicationSettings));

        // Standard optimisation with no suboptimal search, an empty external constraint
        // dictionary, and the recipe's own prices.
        var result = await new FormulaOptimizer(services).EvaluateMaterials(solver, "", recipe, [], SubOptimal.None, false,
            new Dictionary<int, ExternalConstraint>(), nutrients, recipe.Prices, analysis, OptimizationType.Standard);

        // There is no global result, and the single evaluation row carries the blend price of 2.00
        // per kg, checked to 6 decimals.
        Assert.Null(result.GlobalResult);
        Assert.Equal(2.00, Assert.Single(result.EvaluationResults).VisualTotalPrice!.Value, 6);
    }
}
