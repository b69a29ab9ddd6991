/*
 * Sets the IgnoreLotAnalysis flag for one lot on a parent production order from the client-side
 * shared state, creating the lot's optimization info when needed. It then marks the executing
 * order's extra-constraint-value calculation phase as dirty.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetIgnoreLotAnalysis))]
public sealed class ProductionOrderSetIgnoreLotAnalysis : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject,
            $"SharedFunction {nameof(SharedFunction.ProductionOrderSetIgnoreLotAnalysis)} requires {nameof(IProcisionSharedState)}");
        var sharedState = (IProcisionSharedState)args.PassThroughObject;

        var arg = args.Json.FromJson<ProductionOrderSetIgnoreLotAnalysisArg>();

        int parentProductionOrderId = arg.ParentProductionOrderId;
        int lotId = arg.LotId;
        bool value = arg.IgnoreLotAnalysis;

        // The parent order is taken from the shared state by the argument's id, so it may be a
        // different order from Entity.
        var parentPO = sharedState.ProductionOrdersById[parentProductionOrderId];

        // A lot without optimization info gets a new entry, so later calls for that lot update the
        // same object.
        var poOptiInfo = parentPO.ProductionOrderOptimizationInfos.Find(lotId);
        if (poOptiInfo == null)
        {
            poOptiInfo = new ProductionOrderOptimizationInfo(lotId);
            parentPO.ProductionOrderOptimizationInfos.Add(poOptiInfo);
        }

        poOptiInfo.IgnoreLotAnalysis = value;
        // The dirty mark goes on Entity's CalculateExtraConstraintValues phase, not on the parent
        // order's. When Entity has no InitializationPhase, nothing is marked.
        Entity.InitializationPhase?.MakeDirty(ProductionOrderInitializationPhase.CalculateExtraConstraintValues);
        return FunctionResponse.OkTask();
    }
}
