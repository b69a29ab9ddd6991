/*
 * Rebuilds the visual value of every forecast entry from its stored base value with the
 * consumption unit converter, so the list shows its values in the current unit system. This is the
 * reverse of the conversion that ReplaceForecastValues applies to replaced values.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.SharedFunctionExecutors.ForecastLists
{
    [ExecutesSharedFunction("SetForecastVisualValues", false)]
    public class SetForecastVisualValues : BestmixSharedFunctionExecutor<ForecastList>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var unitConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);

            foreach (var entry in Entity.ForecastValues)
            {
                entry.VisualValue = unitConverter.ConvertValueFromBaseToUnitSystem(entry.Value);
            }

            return FunctionResponse.Ok();
        }
    }
}
