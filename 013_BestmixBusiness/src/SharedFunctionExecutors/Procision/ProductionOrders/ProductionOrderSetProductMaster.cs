/*
 * Sets the production order's product master and copies that master's site onto the order. A null
 * or zero argument clears the master id and leaves the site as it was.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction(nameof(ProductionOrderSetProductMaster))]
public class ProductionOrderSetProductMaster : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        if (args.Int is null || args.Int == 0)
        {
            Entity.ProductMasterId = 0;
        }
        else
        {
            var productMasterId = args.Int.Value;

            Entity.ProductMasterId = productMasterId;

            // The master is read from the list-object cache, and its SiteId replaces the order's
            // site.
            var productMaster = BusinessServices.ListObjectCache.Get<ListProductMaster>(productMasterId);

            Entity.SiteId = productMaster.SiteId;
        }

        // No work is awaited, so a completed task is returned directly.
        return Task.FromResult(FunctionResponse.Ok());
    }
}
