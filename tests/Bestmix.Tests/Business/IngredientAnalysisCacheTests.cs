/*
 * Checks that IngredientAnalysisCalculator, given a composition that lists ingredient 11 twice
 * under lots 1 and 2, returns a separate analysis for each lot, taken from that lot's overlay. It
 * also checks that this still holds on a second call that reuses the dictionary the first call
 * filled. The same cache dictionary and overlays are passed to both calls, and only the second
 * result is asserted.
 */
using System.Collections.Concurrent;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

[Collection("NorrorelCatalogues")]
public class IngredientAnalysisCacheTests : IClassFixture<DomainCatalogueFixture>
{
    const int ProteinId = 5;

    /// <summary>
    /// Builds a one-entry analysis for nutrient 5. It is used for the ingredient's own value (0.1)
    /// and for each lot's overlay (0.2 and 0.3).
    /// </summary>
    static AnalysisValueCollection Protein(double value) => [new AnalysisValue { NutrientId = ProteinId, PersistedValue = value }];

    [Fact]
    public void SharedCache_KeepsTheValuesOfEachLotOfAnIngredient()
    {
        // Ingredient 11 in lot 1 and lot 2, each with its own protein overlay; the second call reads the shared cache.
        var services = new BestmixSharedBusinessServices(FormulaOptimizeTests.Services());
        var formulaCache = new FormulaCache
        {
            IngredientsById = new() { [11] = new Ingredient { Id = 11, CustomerId = -1, AnalysisBaseName = BestmixAnalysisBase.OnProduct.Name, Analysis = Protein(0.1) } },
        };
        var overlays = new EntityIngredientOverlaysCollection
        {
            new EntityIngredientOverlays { IngredientId = 11, LotId = 1, Analysis = Protein(0.2) },
            new EntityIngredientOverlays { IngredientId = 11, LotId = 2, Analysis = Protein(0.3) },
        };
        // A local function, so each call gets a fresh list. Both entries name ingredient 11 with
        // customer and site -1 and differ only in the lot.
        List<CompositionValueWithCustomerSite> Composition() =>
            [.. new int?[] { 1, 2 }.Select(lot => new CompositionValueWithCustomerSite { Id = 11, MaterialTypeName = "Ingredient", CustomerId = -1, SiteId = -1, LotId = lot })];
        var cache = new ConcurrentDictionary<CustomerWithSiteKey, ConcurrentDictionary<int, IngredientAnalysisValues>>();
        var calculator = new IngredientAnalysisCalculator(services);
        // This first call fills the cache; its result is discarded.
        calculator.CalculateAnalysis(Composition(), formulaCache, overlays, cache);

        var result = calculator.CalculateAnalysis(Composition(), formulaCache, overlays, cache);

        // Lot 1 must read 0.2 and lot 2 must read 0.3, not the ingredient's own 0.1. Ordering by
        // lot makes the check independent of the result's order, and Single requires exactly one
        // analysis value per row.
        Assert.Equal([(1, 0.2), (2, 0.3)], result.OrderBy(x => x.LotId).Select(x => (x.LotId, x.Analysis.Single().PersistedValue)));
    }
}
