/*
 * Sets a production order's ingoing quantity from a value given in the composition display unit
 * and converts it to the base unit. The order quantity is derived by dividing by the product
 * evaporation factor, with a missing factor treated as 1.0.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetIngoingQuantity))]
public class ProductionOrderSetIngoingQuantity : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var visualIngoingQuantity = args.Double;

        var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
        var newIngoingQuantity = unitConverter.ConvertValueFromUnitToBase(visualIngoingQuantity, WorkingDataSet.UnitSystem.CompositionUnitId);

        Entity.IngoingQuantity = newIngoingQuantity;

        var evaporationFactor = Entity.ProductEvaporationFactor ?? 1.0;
        // For example, an ingoing 1000 with a factor of 0.8 gives a quantity of 1250. The base
        // quantity and the visual quantity are divided the same way.
        Entity.Quantity = newIngoingQuantity / evaporationFactor;
        Entity.VisualQuantity = visualIngoingQuantity / evaporationFactor;

        return FunctionResponse.Ok();
    }
}
