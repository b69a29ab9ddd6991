/*
 * Sets the IgnoreCompletePackaging flag for one lot on a parent production order held in the
 * client-side shared state. The parent order is looked up by the id in the argument. Its
 * optimization info for the lot is then found or created, and the flag is written to it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Dtos.Procision;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetIgnoreCompletePackaging))]
public class ProductionOrderSetIgnoreCompletePackaging : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject,
            $"SharedFunction {nameof(SharedFunction.ProductionOrderSetIgnoreCompletePackaging)} requires {nameof(IProcisionSharedState)}");
        var sharedState = (IProcisionSharedState)args.PassThroughObject;

        var arg = args.Json.FromJson<ProductionOrderSetIgnoreCompletePackagingArg>();
        
        int parentProductionOrderId = arg.ParentProductionOrderId;
        int lotId = arg.LotId;
        bool value = arg.IgnoreCompletePackaging;

        // The parent order comes from the shared state rather than from Entity, so the flag lands
        // on the order named by the argument.
        var parentPO = sharedState.ProductionOrdersById.GetValueForKey(parentProductionOrderId);

        var poOptiInfo = parentPO.ProductionOrderOptimizationInfos.Find(lotId);
        // A lot without optimization info gets one created and added, so repeated calls for the
        // same lot update a single entry.
        if (poOptiInfo == null)
        {
            poOptiInfo = new ProductionOrderOptimizationInfo(lotId);
            parentPO.ProductionOrderOptimizationInfos.Add(poOptiInfo);
        }

        poOptiInfo.IgnoreCompletePackaging = value;
        return FunctionResponse.OkTask();
    }
}
