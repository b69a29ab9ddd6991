/*
 * Computes the "info on top" values for the multiblend recipe view on the client and returns them
 * together with the last total and average prices, in both multiblend and single-blend variants.
 * Execute checks for a client context and the shared state, then reads its JSON argument. The
 * helper computes results filtered by the selected dimension and site, and turns them into typed
 * values for the given dimension and ingredient pricelist.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendBuildInfoOnTopTypedValues", false)]
public class RecipeMultiblendBuildInfoOnTopTypedValues : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument? args)
    {
        // The shared state arrives as an unserialized in-memory object, so this check rejects any
        // non-client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args!.PassThroughObject, "SharedFunction RecipeMultiblendBuildInfoOnTopTypedValues requires RecipeMultiblendSharedState");

        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
        var infoOnTopArg = args.Json.FromJson<RecipeMultiblendBuildInfoOnTopTypedValuesArg>();
        Ensure.That(infoOnTopArg != null, "SharedFunction RecipeMultiblendBuildInfoOnTopTypedValues requires RecipeMultiblendBuildInfoOnTopTypedValuesArg");

        // A single helper result feeds both the typed values and the four price figures in the
        // response.
        var helper = new MultiblendExtraInfoOnTopHelper(Entity!, BusinessServices);
        var infoOnTopResult = await helper.CalculateInfoOnTopResults(sharedState, infoOnTopArg.InfoOnTopHelperData, infoOnTopArg.SelectedDimensionForFilterId, infoOnTopArg.SelectedSiteForFilterId);

        return FunctionResponse.Ok(new RecipeMultiblendBuildInfoOnTopTypedValuesResult(helper.BuildInfoOnTopTypedValues(infoOnTopResult, infoOnTopArg.Dimension, infoOnTopArg.IngredientPricelist), infoOnTopResult.LastTotalPrice, infoOnTopResult.LastTotalPriceSingleblend, infoOnTopResult.LastAveragePrice, infoOnTopResult.LastAveragePriceSingleblend));
    }
}
