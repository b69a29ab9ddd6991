using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// FormulaHelper steps the client runs around a formula: refreshing its related data from the
/// server.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaHelperTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task AFailedRefreshOfTheRelatedDataLeavesTheFormulaItsOwnData()
    {
        var recipe = FormulaOptimizeTests.Recipe(0.20, (11, 0.10, 1.00));
        var relatedData = recipe.FormulaRelatedData;
        // There is no server here, so the refresh call fails as it does on a network error.
        var helper = new FormulaHelper(new BestmixSharedBusinessServices(FormulaOptimizeTests.Services()));

        await Assert.ThrowsAnyAsync<Exception>(() => helper.RefreshFormulaRelatedData(recipe));

        Assert.Same(relatedData, recipe.FormulaRelatedData);
    }
}
