/*
 * Sets the minimum bin allocation from a user value given in the display unit system, and raises
 * anything below the 500 base-unit floor up to that floor. The stored base amount and its visual
 * counterpart are always updated together.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.HasUseBinAllocation;

[ExecutesSharedFunction("SetMinimumBinAllocation", false)]
public class SetMinimumBinAllocation : BestmixSharedFunctionExecutor<IHasUseBinAllocation>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var unitConverterConsumption = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);

        double defaultValueBase = 500;

        // The floor is converted into display units so it can be compared with the input, which
        // arrives in those units; the converter's nullable result is unwrapped.
        var defaultValue = unitConverterConsumption.ConvertValueFromBaseToUnitSystem(defaultValueBase)!.Value;

        // For example, if the floor converts to 0.5 and the input is 0.3, the entity shows 0.5 and
        // stores exactly 500, with no round trip back through the converter.
        if (args.Double < defaultValue)
        {
            Entity.VisualMinimumAmountForBinAllocation =defaultValue;
            Entity.MinimumAmountForBinAllocation = defaultValueBase;
        }
        else
        {
            Entity.VisualMinimumAmountForBinAllocation =args.Double;
            // Input at or above the floor is shown as given and converted back to base units for
            // storage.
            Entity.MinimumAmountForBinAllocation = unitConverterConsumption.ConvertValueFromUnitSystemToBase(args.Double);
        }
        
        return FunctionResponse.Ok();
    }
}
