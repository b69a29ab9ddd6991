/*
 * Sets a recipe's feeding rate on dry matter through the shared FormulaSetFeedingRate function,
 * then checks the rate as fed when the composition carries no dry matter. The recipe comes from
 * the FormulaOptimizeTests builder, and one composition row is added by hand before the call.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.EntityLocks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// A recipe fed by its dry matter: the rate as fed follows from the dry matter share of its composition.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FeedingRateOnDryMatterTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task ACompositionWithoutDryMatterGivesNoRateAsFedRatherThanInfinity()
    {
        var recipe = FormulaOptimizeTests.Recipe(0.20, (11, 0.10, 1.00));
        // The row is 1 as fed but 0 dry matter, so the dry matter share is zero and dividing by it
        // would give infinity.
        recipe.Composition.Add(new CompositionValue(BestmixDomainType.Ingredient.Name, 11) { VisualAmountAbsoluteMain = 1, VisualAmountAbsoluteDMMain = 0 });

        var response = await FormulaOptimizeTests.Services().ExecuteSharedFunction(SharedFunction.FormulaSetFeedingRate, recipe,
            new FunctionArgument { Json = new FormulaSetFeedingRateArgs(BestmixFormulaFeedingRateType.DM, 10).ToJson() });

        // The call still succeeds. The dry matter rate of 10 is kept, and the rate as fed stays
        // null rather than infinite.
        Assert.True(response.Success);
        Assert.Equal(10, recipe.VisualFeedingRateDM);
        Assert.Null(recipe.VisualFeedingRate);
    }
}
