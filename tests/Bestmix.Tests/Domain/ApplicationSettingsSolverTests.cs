using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// Single blend optimisation takes its solvers from the application settings; with none stored it
/// falls back to lp_solve and scip.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ApplicationSettingsSolverTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void WithNoStoredSolversTheDefaultsAreFound()
    {
        var settings = new ApplicationSettings(new Dictionary<string, IApplicationSetting>());

        Assert.Same(BestmixSingleblendLinearSolver.LpSolve, settings.SingleblendLinearSolver);
        Assert.Same(BestmixNonLinearSolver.Scip, settings.SingleblendNonLinearSolver);
    }
}
