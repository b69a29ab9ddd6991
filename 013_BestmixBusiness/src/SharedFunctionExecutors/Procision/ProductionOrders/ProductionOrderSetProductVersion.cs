/*
 * Writes the chosen product id and evaporation factor onto the production order. Only if the order
 * already has a quantity does it then run the visual-quantity calculation, passing that same
 * factor as a double argument.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderSetProductVersion))]
public class ProductionOrderSetProductVersion : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        ProductionOrderSetProductVersionArg arguments = args.Json.FromJson<ProductionOrderSetProductVersionArg>();

        Entity.ProductId = arguments.ProductId;
        Entity.ProductEvaporationFactor = arguments.ProductEvaporationFactor;

        // Without a quantity there is nothing to derive, so the visual quantities are left
        // untouched.
        if (Entity.Quantity != null)
        {
            await ExecuteSharedFunction(SharedFunction.ProductionOrderCalculateVisualQuantities, Entity, new FunctionArgument()
                .WithDouble(arguments.ProductEvaporationFactor));
        }

        return FunctionResponse.Ok();
    }
}
