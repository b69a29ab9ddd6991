/*
 * Records optimization results on production orders that live in client-side shared state. The
 * executor first requires a client context and a pass-through `ProductionOrderProjectSharedState`,
 * then reads a JSON argument holding a status name and one result per production order. It
 * resolves each result's order from the shared state and checks update permission on those orders.
 * On failure it returns a Fail response and changes nothing. An Infeasible status marks every
 * order in the shared state as Infeasible; any other status gives each listed order Optimal or
 * Suboptimal from its own result.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
    [ExecutesSharedFunction("ProductionOrderProjectSetOptimizationStatus")]
    public class ProductionOrderProjectSetOptimizationStatus : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(ProductionOrderProjectSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(ProductionOrderProjectSetOptimizationStatus)} requires {nameof(ProductionOrderProjectSharedState)}");

            /* SHARED FUNCTION */
            var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
            var setOptimizationStatusArg = args.Json?.FromJson<ProductionOrderProjectSetOptimizationStatusArg>();
            Ensure.That(setOptimizationStatusArg != null, $"SharedFunction {nameof(ProductionOrderProjectSetOptimizationStatus)} requires {nameof(ProductionOrderProjectSetOptimizationStatusArg)}");

            /* SERVER */
            var response = FunctionResponse.Ok();
            // Orders are resolved from the shared state by each result's production order id,
            // keeping the order of the results list.
            var productionOrders = setOptimizationStatusArg.ProductionOrderOptimizationResults
                .Select(x => sharedState.ProductionOrdersById.GetValueForKey(x.ProductionOrderId)).ToList();

            // The permission check covers only the orders named in the results, while the
            // Infeasible branch below writes to every order held in the shared state.
            if (!await UserHasPermissionToUpdateEntities(productionOrders.OfType<IDomainObject>().ToList()))
            {
                // Neither branch below runs, so no order is changed and this Fail response is what
                // gets returned.
                response = FunctionResponse.Fail(new TokenWithParameters(BestmixToken.ErrMsg_NoPermissionForEntity)
                    .WithParameter("ProductionOrder"));
            }
            else if (setOptimizationStatusArg.OptimizationStatusName == BestmixFormulaOptimizationStatus.Infeasible.Name)
            {
                // The per-order results are ignored here; the whole shared state takes the
                // Infeasible status.
                foreach (var productionOrder in sharedState.ProductionOrdersById.Values)
                {
                    productionOrder.OptimizationStatusName = BestmixFormulaOptimizationStatus.Infeasible.Name;
                }
            }
            else
            {
                // ToDictionary throws if the same production order id appears twice in the
                // results. Example: a result with IsSubOptimal true maps its id to the Suboptimal
                // name, and one with false maps to Optimal.
                var productionOrderOptimizationStatusByProductionOrderId = setOptimizationStatusArg.ProductionOrderOptimizationResults
                    .ToDictionary(x => x.ProductionOrderId, x => x.IsSubOptimal ? BestmixFormulaOptimizationStatus.Suboptimal.Name : BestmixFormulaOptimizationStatus.Optimal.Name);

                foreach (var productionOrder in productionOrders)
                {
                    productionOrder.OptimizationStatusName = productionOrderOptimizationStatusByProductionOrderId.GetValueForKey(productionOrder.Id);
                }
            }

            // Ok unless the permission check failed.
            return response;
        }

        private async Task<bool> UserHasPermissionToUpdateEntities(List<IDomainObject> entities)
        {
            return await BusinessServices.SecurityManager.HasEntityPermissionForAll(entities, EntityPermission.Update);
        }
    }
}
