/*
 * Recomputes an entity's net batch weight from a JSON-encoded SetNetBatchWeightArg and then
 * refreshes its displayed value. SetBatchWeight calls it the same way after changing the gross
 * weight.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.FunctionArguments.HasNetBatchWeight;
using Bestmix.Domain.SharedFunctions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.HasBatchWeight;

[ExecutesSharedFunction("SetNetBatchWeight")]
public class SetNetBatchWeight : BestmixSharedFunctionExecutor<IHasNetBatchWeight>
{
    public override  async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var setNetBatchWeightArg = args.Json.FromJson<SetNetBatchWeightArg>();
        var batchWeight = setNetBatchWeightArg.BatchWeight;
        var batchWeightHelper = new BatchWeightHelper(BusinessServices);
        // The IsVisualValue flag is forwarded unchanged to the helper.
        await batchWeightHelper.CalculateNetBatchWeight(Entity, batchWeight, setNetBatchWeightArg.IsVisualValue);
        // Visualization runs after the calculation so that it reads the newly computed net weight.
        await batchWeightHelper.VisualizeNetBatchWeight(Entity);
        return FunctionResponse.Ok();
    }
}
