/*
 * Dispatches an edited global material transfer constraint to the shared function for its transfer
 * type. It reads the generic transfer argument and accepts "Market", "Stock" or "ContractStock".
 * It packs the same material, concentrate flag, site, from and to dimensions, field name and raw
 * new value into that type's argument. It then runs the matching shared function with the same
 * shared state as the pass-through object. Other type names throw, and no value conversion happens
 * here.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionTransferConstraint", false)]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionTransferConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {

            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            // The shared state has to be present because it is handed on unchanged to whichever
            // shared function handles the transfer type.
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionTransferConstraint requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionTransferConstraintArg>();

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);

            var materialTypedId = arg.MaterialTypedId;
            var isConcentrate = arg.IsConcentrate;

            string transferTypeName = arg.TransferTypeName;
            int siteId = arg.SiteId;
            int fromDimensionId = arg.FromDimensionId;
            int toDimensionId = arg.ToDimensionId;
            string fieldName = arg.FieldName;
            // NewValue stays an untyped object. Converting it, to a bool for "Use" or to a double
            // bound otherwise, is left to the target executor, as the ContractStock one does.
            object? newValue = arg.NewValue;

            // The match is exact and case-sensitive, so "market" or an empty name falls to the
            // default case and throws.
            switch (transferTypeName)
            {
                case "Market":
                    // Only the Json payload is built from the new argument, so the shared state
                    // has to be attached again as the pass-through object.
                    FunctionArgument functionArgsMarket = new FunctionArgument()
                        .WithPassThroughObject(sharedState)
                        .WithJsonObject(new RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraintArg(materialTypedId, isConcentrate,
                                        siteId, fromDimensionId, toDimensionId, fieldName, newValue));
                    // The nested call is awaited, so Ok is returned only after the market executor
                    // has run.
                    await ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialMarketTransferConstraint, functionArgsMarket);
                    break;
                case "Stock":
                    FunctionArgument functionArgsStock = new FunctionArgument()
                        .WithPassThroughObject(sharedState)
                        .WithJsonObject(new RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraintArg(materialTypedId, isConcentrate,
                                        siteId, fromDimensionId, toDimensionId, fieldName, newValue));
                    await ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialStockTransferConstraint, functionArgsStock);
                    break;
                case "ContractStock":
                    // As in the other branches, the shared state travels as the pass-through
                    // object. The ContractStock executor checks that it is non-null and casts it
                    // before building its own optimizer.
                    FunctionArgument functionArgsContractStock = new FunctionArgument()
                        .WithPassThroughObject(sharedState)
                        .WithJsonObject(new RecipeMultiblendOptimizeChangeGlobalMaterialContractStockTransferConstraintArg(materialTypedId, isConcentrate,
                                        siteId, fromDimensionId, toDimensionId, fieldName, newValue));
                    await ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialContractStockTransferConstraint, functionArgsContractStock);
                    break;
                default:
                    // Any name other than the three above ends here, before any shared function
                    // runs.
                    throw new Exception("Unsupported transfer type");
            }
            return FunctionResponse.Ok();
        }
    }
}
