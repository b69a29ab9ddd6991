/*
 * Applies an edited field of a global contract-stock transfer constraint. It is the target that
 * RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionTransferConstraint runs for
 * "ContractStock". A transfer is keyed by material, site and a pair of from and to dimensions.
 * Both optimizer calls are tagged with MaterialContractStockUnitTransferConstraint: "Use" goes to
 * SetGlobalTransferMaterialUse, and other fields go to the awaited
 * SetGlobalTransferMaterialConstraint with a nullable bound.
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
using System.Globalization;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendOptimizeChangeGlobalMaterialContractStockTransferConstraint", false)]
    public class RecipeMultiblendOptimizeChangeGlobalMaterialContractStockTransferConstraint : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendOptimizeChangeGlobalMaterialContractStockTransferConstraint requires RecipeMultiblendSharedState");

            var arg = args.Json.FromJson<RecipeMultiblendOptimizeChangeGlobalMaterialContractStockTransferConstraintArg>();

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var optimizer = new MultiblendOptimizer(BusinessServices, Entity, sharedState);

            var materialTypedId = arg.MaterialTypedId;
            var isConcentrate = arg.IsConcentrate;

            int siteId = arg.SiteId;
            int fromDimensionId = arg.FromDimensionId;
            int toDimensionId = arg.ToDimensionId;
            string fieldName = arg.FieldName;
            double? boundValue = null;
            bool use = false;

            if (fieldName == "Use")
            {
                // NewValue arrives untouched from the dispatcher, so for "Use" it must still be a
                // boxed bool or the unboxing throws.
                use = (bool)arg.NewValue!;
                // The same data type value is passed in both branches, so the flag and the bound
                // address the same kind of transfer.
                optimizer.SetGlobalTransferMaterialUse(
                    MultiblendOptimizerGlobalConsumptionMaterialDataType.MaterialContractStockUnitTransferConstraint,
                    materialTypedId, siteId, fromDimensionId, toDimensionId, use);
            }
            else
            {
                // For example, a NewValue of 100 for a bound field becomes 100.0 for the from and
                // to dimension pair. A null NewValue passes through as null instead of becoming 0.
                boundValue = arg.NewValue != null ? Convert.ToDouble(arg.NewValue, CultureInfo.InvariantCulture) : null;
                await optimizer.SetGlobalTransferMaterialConstraint(
                    MultiblendOptimizerGlobalConsumptionMaterialDataType.MaterialContractStockUnitTransferConstraint,
                    materialTypedId, siteId, fromDimensionId, toDimensionId, fieldName, boundValue);
            }
            return FunctionResponse.Ok();
        }
    }
}
