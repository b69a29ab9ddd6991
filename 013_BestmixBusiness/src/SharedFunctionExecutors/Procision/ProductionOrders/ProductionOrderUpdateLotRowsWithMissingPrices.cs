/*
 * Fills in prices on the composition lot rows passed in JSON for lots whose price in the shared
 * state is missing, and returns those rows. It requires an entity, a client context and an
 * IProcisionSharedState pass-through. The prices per lot id are computed for this order by
 * ProductionOrderCalculatePricesHelper.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;


namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderUpdateLotRowsWithMissingPrices), false)]
public class ProductionOrderUpdateLotRowsWithMissingPrices : BestmixSharedFunctionExecutor<ProductionOrder>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.NotNull(Entity, "SharedFunction ProductionOrderUpdateLotRowsWithMissingPrices requires Entity");
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderUpdateLotRowsWithMissingPrices requires IProcisionSharedState");
            var sharedState = (IProcisionSharedState)args.PassThroughObject;
            var arg = args.Json.FromJson<ProductionOrderUpdateLotRowsWithMissingPricesArg>();
            Ensure.That(arg != null, "SharedFunction ProductionOrderUpdateLotRowsWithMissingPrices requires ProductionOrderUpdateLotRowsWithMissingPricesArg");

            var compositionLotRows = arg.CompositionLotRows;
            var productionOrder = Entity;
            var productionOrderCalculatePricesHelper = new ProductionOrderCalculatePricesHelper(BusinessServices);

            var visualPricesByLotIds = await productionOrderCalculatePricesHelper.GetVisualPricesByLotIds(sharedState, productionOrder);

            // The join keeps only rows whose Id matches a shared-state lot with a null
            // VisualPrice, so every other row keeps its price. The rows are changed in place on
            // the deserialized argument and then returned as they are.
            sharedState.LotsById.Values.Where(x => x.VisualPrice is null).Join(compositionLotRows, lot => lot.Id, lotRow => lotRow.Id, (_, lotRow) => lotRow).ForEach(lotRow =>
            {
                lotRow.VisualPrice = visualPricesByLotIds.GetValueForKey(lotRow.Id);
            });
            return FunctionResponse.Ok(compositionLotRows);
        }
}
