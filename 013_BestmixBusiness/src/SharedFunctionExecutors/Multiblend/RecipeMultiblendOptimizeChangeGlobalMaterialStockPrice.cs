/*
 * Refreshes the global stock price of one material at one site. The call must run client side with
 * a shared state attached. The material and site are then taken from the JSON argument, and the
 * awaited SetGlobalMaterialStockPrice is called on a new optimizer built over Entity and that
 * state.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialStockPrice")]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialStockPrice : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        /// <summary>
        /// Executes the function handler
        /// </summary>
        /// <param name="args">FunctionArgument.Json is expected to parse into RecipeMultiblendOptimizeChangeGlobalMaterialStockPriceArg and also contain a RecipeMultiblendSharedState</param>
        /// <returns>Empty function response</returns>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The shared state is reachable only through PassThroughObject, so these guards must
            // pass before the optimizer can be built.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialStockPrice requires RecipeMultiblendSharedState");

            RecipeMultiblendOptimizeChangeGlobalMaterialStockPriceArg arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialStockPriceArg>();
            // Any other PassThroughObject type makes this cast throw.
            RecipeMultiblendSharedState sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            MultiblendOptimizer optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);

            NorrorelTypedId materialTypedId = arg.MaterialTypedId;
            int siteId = arg.SiteId;
            bool isConcentrate = arg.IsConcentrate;

            // Only material and site feed this call, and both trailing flags are fixed to true. No
            // field name or new value is read from the argument.
            await optimizer.SetGlobalMaterialStockPrice(materialTypedId, siteId, true, true);

            return FunctionResponse.Ok();
        }
    }
}
