/*
 * Deserializes a visual parameter value from JSON according to the named data type. It converts
 * that value through the parameter value helper and returns the result without changing any
 * entity.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using System;
using System.Threading.Tasks;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Parameters;

[ExecutesSharedFunction(nameof(SharedFunction.GetParameterValueFromVisualValue))]
public class GetParameterValueFromVisualValue : BestmixSharedFunctionExecutor<object>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Reading Value on a null args.Int throws InvalidOperationException, before any data type
        // check runs.
        var parameterId = args.Int!.Value;
        var dataType = NorrorelDataType.GetByName(args.EnumName);
        RequireCondition(dataType != null, "Datatype cannot be null when setting a parameter value");

        var parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);

        object visualValue;
        // The data type decides the JSON shape. Field lists read a ParameterListValue, the table
        // type reads a TableParameterValue, and any other type is deserialized by the data type
        // itself.
        if (!dataType.IsFieldList)
        {
            visualValue = dataType.Name == NorrorelDataType.Table.Name
                ? args.Json.FromJson<TableParameterValue>()
                : args.Json.FromJson(dataType);
        }
        else
        {
            visualValue = args.Json.FromJson<ParameterListValue>();
        }

        // The converted value is the response payload, so callers read the result from it and not
        // from an entity.
        return FunctionResponse.Ok(parameterValueHelper.GetValueForVisualValue(parameterId, dataType, visualValue));
    }
}
