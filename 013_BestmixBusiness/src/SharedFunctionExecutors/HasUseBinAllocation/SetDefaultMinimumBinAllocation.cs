/*
 * Resets the entity's minimum bin allocation to a fixed default of 500 base units. It then
 * refreshes the display value by converting that default into the current consumption unit system.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.HasUseBinAllocation;

[ExecutesSharedFunction("SetDefaultMinimumBinAllocation", false)]
public class SetDefaultMinimumBinAllocation : BestmixSharedFunctionExecutor<IHasUseBinAllocation>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The default is a base-unit amount; only the visual field receives the converted figure.
        double defaultValue = 500;

        var unitConverterConsumption = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);

        // The base value is stored first because the visual value is converted from the stored
        // property, not from the local.
        Entity.MinimumAmountForBinAllocation = defaultValue;
        Entity.VisualMinimumAmountForBinAllocation =
            unitConverterConsumption.ConvertValueFromBaseToUnitSystem(Entity.MinimumAmountForBinAllocation);
        return FunctionResponse.Ok();
    }
}
