/*
 * The fixed expression "(N3) / (N7)" of a ratio nutrient is parsed by a helper built on services
 * holding only an executor factory and a fresh client context. The test expects numerator 3,
 * denominator 7 and a multiplication factor of 1 when no factor is written.
 */
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// The optimizer (Optimizer.cs, Optimizer.11/.14/.16) parses a ratio nutrient's fixed expression
/// through NutrientExpressionHelper.ParseFixedExpression before it builds its model.
/// </summary>
[Collection("NorrorelCatalogues")]
public class NutrientExpressionRatioTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void RatioWithoutWrittenFactorParsesAsFactorOne()
    {
        // Only the executor factory and a new client context are supplied; every other slot is
        // null.
        var services = new BestmixSharedBusinessServices(new SharedBusinessServices(new SharedFunctionExecutorFactory(), null, null, new NorrorelClientContext(), null, null, null));
        var nutrient = new Nutrient { DomainSubTypeName = BestmixNutrientType.RatioNutrient.Name, FixedExpression = new NutrientExpression { Expression = "(N3) / (N7)" } };

        // The outcome is read back from nutrient.Ratio below.
        new NutrientExpressionHelper(services).ParseFixedExpression(nutrient);

        Assert.Equal(1, nutrient.Ratio.MultiplicationFactor);
        Assert.Equal(3, nutrient.Ratio.NumeratorNutrientId);
        Assert.Equal(7, nutrient.Ratio.DenominatorNutrientId);
    }
}
