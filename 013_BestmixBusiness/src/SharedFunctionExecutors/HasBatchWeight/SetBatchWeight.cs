/*
 * Sets an entity's batch weight through BatchWeightHelper. When the entity also has a net batch
 * weight, it then chains into the SetNetBatchWeight shared function.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.HasNetBatchWeight;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.HasBatchWeight;

[ExecutesSharedFunction("SetBatchWeight")]
public class SetBatchWeight : BestmixSharedFunctionExecutor<IHasBatchWeight>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var batchWeight = args.Double;
        var helper = new BatchWeightHelper(BusinessServices);
        await helper.SetBatchWeight(Entity,batchWeight);
        if (Entity is IHasNetBatchWeight)
        {
            // This passes Entity.BatchWeight as it stands after the helper has run, not the raw
            // argument, so the net weight builds on the stored result.
            await ExecuteSharedFunction(SharedFunction.SetNetBatchWeight, Entity, new SetNetBatchWeightArg(Entity.BatchWeight,false));
        }
        

        return FunctionResponse.Ok();
    }

}
