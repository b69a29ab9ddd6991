/*
 * Refreshes the displayed batch weight of the entity through BatchWeightHelper; it reads no
 * argument values and returns Ok.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.HasBatchWeight;

[ExecutesSharedFunction("VisualizeBatchWeight")]
public class VisualizeBatchWeight : BestmixSharedFunctionExecutor<IHasBatchWeight>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var helper = new BatchWeightHelper(BusinessServices);
        await helper.VisualizeBatchWeight(Entity);
        return FunctionResponse.Ok();
    }

}
