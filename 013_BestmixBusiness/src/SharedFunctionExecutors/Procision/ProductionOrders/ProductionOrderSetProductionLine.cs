/*
 * Assigns the production order's line and preloads that line and the production rules it selects
 * into the domain object cache. A null argument clears the line and loads nothing.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderSetProductionLine))]
public class ProductionOrderSetProductionLine : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Entity.ProductionLineId = args.Int;

        if (Entity.ProductionLineId.HasValue)
        {
            // The line must be cached first, because its rule selections supply the ids of the
            // rules to load.
            var productionLine = await BusinessServices.DomainObjectCache.Cache<ProductionLine>(Entity.ProductionLineId.Value);

            // Every rule referenced by the line's selections is cached in a single call; the
            // entity itself keeps only the line id.
            await BusinessServices.DomainObjectCache.Cache<ProductionRule>(productionLine.ProductionRuleSelections.Select(x => x.EntityId));
        }

        return FunctionResponse.Ok();
    }
}
