/*
 * Turns a production order on or off within the project. It builds a typed id of the
 * ProductionOrder domain type from the integer argument, finds that order among the project's
 * orders, and sets its Use flag to the boolean argument.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
    [ExecutesSharedFunction("ProductionOrderProjectSetUseForProductionOrder")]
    public class ProductionOrderProjectSetUseForProductionOrder : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
    {
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
            /* ARGUMENTS */
            var productionOrderId = args.Int.Value;
            // Both Int and Bool are read through .Value, so the call throws if the argument lacks
            // either one.
            var setUse = args.Bool.Value;

            /* SERVER*/
            var productionOrderTypedId = NorrorelTypedId.Create(BestmixDomainType.ProductionOrder, productionOrderId);

            // The order is found by its typed id within this project's orders.
            Entity.ProductionOrders.Find(productionOrderTypedId).Use = setUse;

            /* RETURN RESULTS */
            return FunctionResponse.OkTask();
        }
    }
}
