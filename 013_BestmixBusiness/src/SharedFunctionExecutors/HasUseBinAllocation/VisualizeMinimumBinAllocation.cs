/*
 * Recomputes the visual minimum bin allocation from the stored base-unit amount using the
 * consumption unit converter. Unlike the two setters, it leaves the stored amount unchanged.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.HasUseBinAllocation;

[ExecutesSharedFunction("VisualizeMinimumBinAllocation", false)]
public class VisualizeMinimumBinAllocation : BestmixSharedFunctionExecutor<IHasUseBinAllocation>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        
        var unitConverterConsumption = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);
        // The converter's nullable result is assigned as returned, whereas SetMinimumBinAllocation
        // unwraps it.
        Entity.VisualMinimumAmountForBinAllocation = unitConverterConsumption.ConvertValueFromBaseToUnitSystem(Entity.MinimumAmountForBinAllocation);
        
        return FunctionResponse.Ok();
    }
}
