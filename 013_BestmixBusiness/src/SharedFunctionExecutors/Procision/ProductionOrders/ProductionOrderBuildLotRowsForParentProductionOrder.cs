/*
 * Builds the lot composition rows of a parent production order, measured against the current
 * order's own batch data. It reads an IProcisionSharedState handed over in memory as
 * PassThroughObject, so it runs only in a client context. A JSON argument supplies the parent node
 * id and the parent production order id. Unit converters feed a composition helper, which creates
 * a material constraint helper from this order's quantities. That helper and the parent order's
 * lot composition, constraints and optimization infos go into BuildLotComposition, whose result is
 * returned together with the parent order.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
    [ExecutesSharedFunction("ProductionOrderBuildLotRowsForParentProductionOrder")]
    public class ProductionOrderBuildLotRowsForParentProductionOrder : BestmixSharedFunctionExecutor<ProductionOrder>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The context check comes before the pass-through check because, outside a client
            // context, the shared state object would not be present at all.
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderBuildLotRowsForParentProductionOrder requires IProcisionSharedState");
            ProductionOrderBuildLotRowsForParentProductionOrderArg? arg = args.Json.FromJson<ProductionOrderBuildLotRowsForParentProductionOrderArg>();
            Ensure.NotNull(arg, "SharedFunction ProductionOrderBuildLotRowsForParentProductionOrder requires ProductionOrderBuildLotRowsForParentProductionOrderArg");
            // NrOfBatches must be set, because the unguarded .Value read further down depends on
            // it.
            Ensure.That(Entity.NrOfBatches.HasValue, "Can not build composition when number of batches for production order is not set.");

            var sharedState = (IProcisionSharedState)args.PassThroughObject;
            // The product is that of this order, not the parent's; only its VisualAddedCost is
            // used later.
            Domain.DomainObjects.Formulas.Product product = sharedState.ProductsById.GetValueForKey(Entity.ProductId);
            var lotsById = sharedState.LotsById;
            var productionOrdersById = sharedState.ProductionOrdersById;


            int parentNodeId = arg.ParentNodeId;
            int parentProductionOrderId = arg.ParentProductionOrderId;
            // The parent order must already be loaded in the shared state; its composition,
            // constraints and approval supply most of the result.
            ProductionOrder parentProductionOrder = productionOrdersById.GetValueForKey(parentProductionOrderId); 
            
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
            var unitCompositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            // Both converters are awaited before the helper is created, because the helper takes
            // them in its constructor.
            var productionOrderCompositionHelper = new ProductionOrderCompositionHelper(unitConverter, unitCompositionConverter);
            
            int nrOfProductionBatches = Entity.NrOfBatches.Value;
            double? nrOfProductionBatchesVolume = Entity.IngoingQuantity;
            // A missing allocated quantity counts as a preview weight of 0 kg.
            double previewWeightInKg = Entity.VisualAllocatedQuantity ?? 0;
            // The constraint helper always gets approved = true. The approval passed to
            // BuildLotComposition is the parent order's own IsApproved.
            bool isApproved = true;
            
            // The helper is keyed by this order's Id and the parent node. It combines this order's
            // batch count, ingoing quantity and preview weight with the related data held in the
            // shared state.
            var constraintHelper = productionOrderCompositionHelper.CreateMaterialConstraintHelper(Entity.Id, parentNodeId, nrOfProductionBatches, nrOfProductionBatchesVolume, previewWeightInKg, isApproved, sharedState.ProductionOrdersRelatedData);
            
            return FunctionResponse.Ok(new ProductionOrderBuildLotRowsForParentProductionOrderResult(
                    ProductionOrderCompositionHelper.BuildLotComposition(
                        Permissions,
                        parentProductionOrder.ProductionOrderLotComposition,
                        parentProductionOrder.ProductionOrderLotConstraints,
                        parentProductionOrder.ProductionOrderOptimizationInfos,
                        lotsById,
                        constraintHelper,
                        product.VisualAddedCost,
                        parentProductionOrder.IsApproved
                    ), parentProductionOrder)
            );
        }
    }
}
