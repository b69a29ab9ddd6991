/*
 * Sets the visual value of one parameter selection on the entity. The JSON argument carries the
 * parameter id, the data type name, the serialized value and the parameter type. The value is
 * deserialized in the shape the data type requires and then handed to a parameter calculator built
 * over all of the entity's selections.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.FunctionArguments.Parameters;
using System;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Parameters;

[ExecutesSharedFunction(nameof(SharedFunction.SetParameterSelectionValue))]
public class SetParameterSelectionValue : BestmixSharedFunctionExecutor<IHasParameterSelectionValues>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var customArgs = args.Json.FromJson<ParameterSetValueArg>();
        // First throws InvalidOperationException when the entity has no selection for the given
        // parameter id.
        var parameterValue = Entity.ParameterSelections.First(x => x.ParameterId == customArgs.ParameterId);

        var type = NorrorelDataType.GetByName(customArgs.DataTypeName);
        object visualValue;
        // Field lists read a ParameterListValue, while the table type reads a TableParameterValue
        // here rather than a row collection. Other types deserialize themselves.
        if (!type.IsFieldList)
        {
            visualValue = type.Name == NorrorelDataType.Table.Name
                ? customArgs.SerializedVisualValue.FromJson<TableParameterValue>()
                : customArgs.SerializedVisualValue.FromJson(type);
        }
        else
        {
            visualValue = customArgs.SerializedVisualValue.FromJson<ParameterListValue>();
        }

        var parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);

        // The calculator receives the full selection list, not just the target, so it can see the
        // other selections when setting the value.
        var paramCalculator = ParameterCalculatorFactory.BuildParameterCalculator(Entity.ParameterSelections, BusinessServices, parameterValueHelper);
        paramCalculator.SetVisualValue(parameterValue, visualValue, customArgs.ParameterType);

        return FunctionResponse.Ok();
    }
}
