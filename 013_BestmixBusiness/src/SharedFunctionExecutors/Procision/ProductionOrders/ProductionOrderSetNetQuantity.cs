/*
 * Sets the entity's net quantity from a value entered in the composition unit, and derives the
 * ingoing quantity by scaling the net amount with the product's evaporation factor.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects.Procision;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderSetNetQuantity))]
public class ProductionOrderSetNetQuantity : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var visualQuantity = args.Double;

        var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
        var quantity = unitConverter.ConvertValueFromUnitToBase(visualQuantity, WorkingDataSet.UnitSystem.CompositionUnitId); // From g to kg etc
        Entity.Quantity = quantity;
        // A missing factor counts as 1.0, so ingoing equals net. With a factor of 1.05 and a net
        // of 1000, ingoing is 1050.
        double evaporationFactor = Entity.ProductEvaporationFactor ?? 1.0;
        Entity.IngoingQuantity = quantity * evaporationFactor;
        // The visual ingoing value is scaled from the entered value, so it stays in the
        // composition unit.
        Entity.VisualIngoingQuantity = visualQuantity * evaporationFactor;

        return FunctionResponse.Ok();
    }
}
