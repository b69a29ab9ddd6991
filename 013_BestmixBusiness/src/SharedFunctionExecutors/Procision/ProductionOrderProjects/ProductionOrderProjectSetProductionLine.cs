using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Core.Domain;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
    [ExecutesSharedFunction("ProductionOrderProjectSetProductionLine")]
    public class ProductionOrderProjectSetProductionLine : BestmixSharedFunctionExecutor<BestmixDomain.Procision.ProductionOrderProject>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Nothing is awaited; this keeps the async signature of the override.
            await Task.CompletedTask;

            // The value is taken as given, so a null Int is stored as is on the entity.
            Entity.ProductionLineId = args.Int;

            return FunctionResponse.Ok();
        }
    }
}
