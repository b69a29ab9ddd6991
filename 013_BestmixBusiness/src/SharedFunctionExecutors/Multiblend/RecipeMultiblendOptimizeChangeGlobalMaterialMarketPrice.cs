/*
 * Sets the global market price for a material at one site and dimension in the multiblend
 * optimizer. A new MultiblendOptimizer is built over the entity and the client-side shared state.
 * The identifiers, with a constant true flag, are then passed to the awaited
 * SetGlobalMaterialMarketPrice, and Ok is returned afterwards.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using System;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialMarketPrice", false)]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialMarketPrice : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialMarketPrice requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialMarketPriceArg>();

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            // The optimizer wraps the entity and the shared state, and the price call below is the
            // only change this executor makes through it.
            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);
            var materialTypedId = arg.MaterialTypedId;
            var isConcentrate = arg.IsConcentrate;
            int siteId = arg.SiteId;
            int dimensionId = arg.DimensionId;

            // Only identifiers and the constant true reach the optimizer; no price value is taken
            // from the argument.
            await optimizer.SetGlobalMaterialMarketPrice(materialTypedId, siteId, dimensionId, true);
            return FunctionResponse.Ok();
        }
    }
}
