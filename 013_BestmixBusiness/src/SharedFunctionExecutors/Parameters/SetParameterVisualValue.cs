/*
 * Deserializes a visual value from the JSON argument according to the named data type and applies
 * it directly to the Parameter entity through the parameter value helper.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Parameters;

[ExecutesSharedFunction(nameof(SharedFunction.SetParameterVisualValue))]
public class SetParameterVisualValue : BestmixSharedFunctionExecutor<Parameter>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var helper = await ParameterValueHelperFactory.Create(BusinessServices);
        var customArgs = args.Json.FromJson<ParameterSetValueArg>();
        var type = NorrorelDataType.GetByName(customArgs.DataTypeName);
        var serializedValue = customArgs.SerializedVisualValue;

        object? visualValue;
        // Field lists read a ParameterListValue, the table type reads a
        // TableParameterRowCollection, and every other type deserializes itself.
        if (!type.IsFieldList)
        {
            visualValue = type.Name == NorrorelDataType.Table.Name
                ? serializedValue.FromJson<TableParameterRowCollection>()
                : serializedValue.FromJson(type);
        }
        else
        {
            visualValue = serializedValue.FromJson<ParameterListValue>();
        }

        // The helper writes onto the parameter itself, for the parameter type given in the
        // argument, rather than onto a parameter value collection.
        helper.SetVisualValue(Entity, visualValue, customArgs.ParameterType);

        return FunctionResponse.Ok();
    }
}
