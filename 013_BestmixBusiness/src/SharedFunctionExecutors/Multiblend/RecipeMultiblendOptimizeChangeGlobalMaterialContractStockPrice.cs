/*
 * Sets the global contract-stock price for one material, site and dimension in the multiblend
 * optimizer. No price value is read from the argument. Only the identifiers are passed, with a
 * fixed true flag, to SetGlobalMaterialContractStockPrice, which is awaited before Ok is returned.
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
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialContractStockPrice", false)]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialContractStockPrice : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            // Casting null to the shared-state type would succeed without error, so this NotNull
            // guard is what stops a missing state here.
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialContractStockPrice requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialContractStockPriceArg>();

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);
            var materialTypedId = arg.MaterialTypedId;
            var isConcentrate = arg.IsConcentrate;
            int siteId = arg.SiteId;
            int dimensionId = arg.DimensionId;

            // The literal true is the only flag value this executor sends.
            await optimizer.SetGlobalMaterialContractStockPrice(materialTypedId, siteId, dimensionId, true);
            return FunctionResponse.Ok();
        }
    }
}
