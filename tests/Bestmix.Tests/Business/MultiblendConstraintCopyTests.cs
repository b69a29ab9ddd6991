using System.Reflection;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// MultiblendOptimizer.CopyConstraintValuesFromUpdatedList brings the constraint values of an updated list (as a
/// solve leaves them) into the project's list: a market constraint is the same entry for the same material, site
/// and dimension.
/// </summary>
[Collection("NorrorelCatalogues")]
public class MultiblendConstraintCopyTests : IClassFixture<DomainCatalogueFixture>
{
    static FormulaProjectMaterialMarketConstraint Market(int ingredientId, double consumption, double? costUnit) =>
        new(BestmixDomainType.Ingredient.Name, ingredientId, 6, 8) { Consumption = consumption, VisualConsumption = consumption, CostUnit = costUnit };

    [Fact]
    public void AnEntryAlreadyInTheListTakesTheUpdatedConsumptionAndSensitivityAndAMissingOneIsAdded()
    {
        var present = Market(11, 5, 0.1);
        var constraints = new FormulaProjectMaterialMarketConstraintCollection { present };
        var updated = new FormulaProjectMaterialMarketConstraintCollection { Market(11, 8, 0.3), Market(12, 2, null) };

        typeof(MultiblendOptimizer).GetMethod("CopyConstraintValuesFromUpdatedList", BindingFlags.NonPublic | BindingFlags.Static)!
            .MakeGenericMethod(typeof(FormulaProjectMaterialMarketConstraint)).Invoke(null, [constraints, updated]);

        Assert.Equal([11, 12], constraints.Select(x => x.Id));
        Assert.Same(present, constraints[0]);
        Assert.Equal((8.0, 8.0, 0.3), (present.Consumption, present.VisualConsumption, present.CostUnit));
    }
}
