/*
 * ParametricsHelper.CalculateSteps is asked for X axis values from 0 to 0.3 in steps of 0.1, and
 * the test expects four values ending at 0.3.
 */
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// A parametrics run (CreateParametricsEquationEnumerator) solves one column per value that
/// ParametricsHelper.CalculateSteps gives for the X axis.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ParametricsStepsTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void FractionalStepReachesTheTillValue()
    {
        var services = new BestmixSharedBusinessServices(new SharedBusinessServices(new SharedFunctionExecutorFactory(), null, null, new NorrorelClientContext(), null, null, null));
        // 0.1 has no exact binary form: adding it three times gives 0.30000000000000004, just
        // above the till value. The exact comparison below expects 0.2 and 0.3 exactly.
        var parametrics = new Parametrics { VisualFromXaxis = 0, VisualStepXaxis = 0.1, VisualTillXaxis = 0.3 };

        var steps = new ParametricsHelper(services).CalculateSteps(parametrics, BestmixParametricsAxis.Xaxis.Name);

        Assert.Equal(new double?[] { 0, 0.1, 0.2, 0.3 }, steps);
    }
}
