/*
 * Stores the integer argument as the entity's ingredient price list id.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Procision;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderSetPricelist))]
public class ProductionOrderSetPricelist : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Awaits an already completed task, so the method completes synchronously.
        await Task.CompletedTask;

        Entity.IngredientPricelistId = args.Int;

        return FunctionResponse.Ok();
    }
}
