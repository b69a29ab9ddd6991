using Bestmix.Domain.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.Domain;

// Production order approval checks the order's optimization status against the configured minimum
// (Loaded when none is stored); an infeasible order never reaches any minimum.
[Collection("NorrorelCatalogues")]
public class BestmixFormulaOptimizationStatusTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void CheckStatusForApproval_LoadedMinimum_AcceptsSolvedStatusesButNotInfeasible()
    {
        var loaded = BestmixFormulaOptimizationStatus.Loaded;

        Assert.True(BestmixFormulaOptimizationStatus.CheckStatusForApproval(loaded, BestmixFormulaOptimizationStatus.Loaded));
        Assert.True(BestmixFormulaOptimizationStatus.CheckStatusForApproval(loaded, BestmixFormulaOptimizationStatus.Suboptimal));
        Assert.True(BestmixFormulaOptimizationStatus.CheckStatusForApproval(loaded, BestmixFormulaOptimizationStatus.Optimal));
        Assert.False(BestmixFormulaOptimizationStatus.CheckStatusForApproval(loaded, BestmixFormulaOptimizationStatus.Infeasible));
    }
}
