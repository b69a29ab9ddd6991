/*
 * Copies the argument's integer value onto the project's production line id and returns Ok;
 * awaiting the completed task only gives the async body something to await.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
    [ExecutesSharedFunction("ProductionOrderProjectSetProductionLine")]
    public class ProductionOrderProjectSetProductionLine : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            await Task.CompletedTask;

            Entity.ProductionLineId = args.Int;

            return FunctionResponse.Ok();
        }
    }
}
