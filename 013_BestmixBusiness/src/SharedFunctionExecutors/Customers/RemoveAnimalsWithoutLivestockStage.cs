/*
 * Removes every customer livestock animal parameter value whose CurrentLivestockStageId is 0. The
 * work is synchronous, so a completed task is returned.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Exceptions;

namespace Bestmix.Business.SharedFunctionExecutors.Customers;

[ExecutesSharedFunction(nameof(RemoveAnimalsWithoutLivestockStage), false)]
public class RemoveAnimalsWithoutLivestockStage : BestmixSharedFunctionExecutor<Customer>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Entity.LivestockData.AnimalParameterValues.RemoveAll(x => x.CurrentLivestockStageId == 0);

        return FunctionResponse.OkTask();
    }
}
