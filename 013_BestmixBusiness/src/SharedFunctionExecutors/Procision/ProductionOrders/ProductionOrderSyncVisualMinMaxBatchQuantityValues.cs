/*
 * Applies one edited visual min/max batch quantity value to a row and returns that row. Execute
 * reads the edited field name, row, parent node and evaporation flag from the JSON argument, and
 * takes the client-side shared state from the pass-through object. It builds a material constraint
 * helper for the production order from unit and composition converters. A switch then passes the
 * row's value for the named field, together with the row itself, to the matching setter on that
 * helper.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
    // Return visual min max batch quantity values for the changed field.
    [ExecutesSharedFunction("ProductionOrderSyncVisualMinMaxBatchQuantityValues", false)]
    public class ProductionOrderSyncVisualMinMaxBatchQuantityValues : BestmixSharedFunctionExecutor<ProductionOrder>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "IProcisionSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderSyncVisualMinMaxBatchQuantityValues requires ProductionOrderSharedState");
            var sharedState = (IProcisionSharedState)args.PassThroughObject;
            var syncArg = args.Json.FromJson<ProductionOrderSyncVisualMinMaxBatchQuantityValuesArg>();
            // The batch count is required because the constraint helper below receives it as a
            // plain value; a null count stops execution here.
            Ensure.That(Entity.NrOfBatches.HasValue, "Can not build composition when number of batches for production order is not set.");
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
            var compositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            var compositionHelper = new ProductionOrderCompositionHelper(unitConverter, compositionConverter);
            // The helper is scoped to this order and the row's parent node. A missing visual
            // allocated quantity is passed as zero, and the shared state supplies the related
            // order data.
            var materialConstraintHelper = compositionHelper.CreateMaterialConstraintHelper(Entity.Id, syncArg.ParentNodeId, Entity.NrOfBatches.Value, Entity.IngoingQuantity, Entity.VisualAllocatedQuantity.GetValueOrDefault(), syncArg.RevertEvaporation, sharedState.ProductionOrdersRelatedData);

            // Case labels use nameof on the DTO properties, so FieldName must match a property
            // name exactly; for example, "VisualMaximumBatch" routes to SetVisualMaximumBatch with
            // the row's VisualMaximumBatch value.
            switch (syncArg.FieldName) {
                case nameof(VisualMinMaxBatchQuantityDto.VisualMinimum):
                    materialConstraintHelper.SetVisualMinimum(syncArg.Row.VisualMinimum, syncArg.Row);
                    break;
                case nameof(VisualMinMaxBatchQuantityDto.VisualMinimumQuantity):
                    materialConstraintHelper.SetVisualMinimumQuantity(syncArg.Row.VisualMinimumQuantity, syncArg.Row);
                    break;
                case nameof(VisualMinMaxBatchQuantityDto.VisualMinimumBatch):
                    materialConstraintHelper.SetVisualMinimumBatch(syncArg.Row.VisualMinimumBatch, syncArg.Row);
                    break;
                case nameof(VisualMinMaxBatchQuantityDto.VisualMaximum):
                    materialConstraintHelper.SetVisualMaximum(syncArg.Row.VisualMaximum, syncArg.Row);
                    break;
                case nameof(VisualMinMaxBatchQuantityDto.VisualMaximumQuantity):
                    materialConstraintHelper.SetVisualMaximumQuantity(syncArg.Row.VisualMaximumQuantity, syncArg.Row);
                    break;
                case nameof(VisualMinMaxBatchQuantityDto.VisualMaximumBatch):
                    materialConstraintHelper.SetVisualMaximumBatch(syncArg.Row.VisualMaximumBatch, syncArg.Row);
                    break;
                // Any other name, including null, ends here and throws with the name as the
                // message.
                default:
                    throw new NotImplementedException(syncArg.FieldName);
            }
            // The same row object that was handed to the setter is returned as the response
            // payload.
            return FunctionResponse.Ok(syncArg.Row);
        }
    }
}
