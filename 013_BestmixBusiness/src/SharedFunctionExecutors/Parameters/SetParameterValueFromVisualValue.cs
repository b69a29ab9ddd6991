/*
 * Sets one parameter value on the entity from a JSON argument and, when one is supplied, from a
 * framework value. The parameter ids used by expressions are collected along the way. Those ids
 * are then used to refresh the parameter values that depend on them. The calculator is created
 * before the value because GetOrCreateParameterValue may add a new entry to the entity.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Parameters;

[ExecutesSharedFunction(nameof(SharedFunction.SetParameterValueFromVisualValue))]
public class SetParameterValueFromVisualValue : BestmixSharedFunctionExecutor<IHasParameterValues>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var customArgs = args.Json.FromJson<ParameterSetValueArg>();
        var parameterValueHelper = await ParameterValueHelperFactory.Create(BusinessServices);
        var paramCalculator =
            await ParameterCalculatorFactory.BuildParameterCalculator(Entity.ParameterValues, BusinessServices, parameterValueHelper);
        // Gets the entity's value for the parameter id, or creates one when none exists.
        var parameterValue = paramCalculator.GetOrCreateParameterValue(customArgs.ParameterId);

        var type = NorrorelDataType.GetByName(customArgs.DataTypeName);
        RequireCondition(type != null, "Datatype cannot be null when setting a parameter value");
        var serializedValue = customArgs.SerializedVisualValue;
        object? visualValue;
        if (!type.IsFieldList)
        {
            // Table values are read as a TableParameterRowCollection here, field lists as a
            // ParameterListValue, and other types are deserialized by the data type.
            visualValue = type.Name == NorrorelDataType.Table.Name
                ? serializedValue.FromJson<TableParameterRowCollection>()
                : serializedValue.FromJson(type);
        }
        else
        {
            visualValue = serializedValue.FromJson<ParameterListValue>();
        }

        // When args.Bool is absent the value is set, so only an explicit false suppresses that.
        var setValue = args.Bool ?? true;

        // The overwrite flag is copied before either branch runs, so both paths see it.
        parameterValue.IsFrameworkValueOverwritten = customArgs.IsFrameworkValueOverwritten;
        List<int> expressionSourceParameterIds;

        var frameworkValue = customArgs.FrameworkParameterValue;
        // A framework value bypasses the visual value entirely. Minimum, maximum and target are
        // set with the flag off and their source ids discarded. Only the final Value call, with
        // the flag on, supplies the expression source ids.
        if (frameworkValue != null)
        {
            paramCalculator.SetValueForTypeAndCalculateVisualValue(parameterValue, frameworkValue.MinimumValue, ParameterType.Min, false, out _);
            paramCalculator.SetValueForTypeAndCalculateVisualValue(parameterValue, frameworkValue.MaximumValue, ParameterType.Max, false, out _);
            paramCalculator.SetValueForTypeAndCalculateVisualValue(parameterValue, frameworkValue.TargetValue, ParameterType.Target, false, out _);
            paramCalculator.SetValueForTypeAndCalculateVisualValue(parameterValue, frameworkValue.Value, ParameterType.Value, true, out expressionSourceParameterIds);
        }
        else
        {
            // Without a framework value, the deserialized visual value is applied for the
            // requested parameter type and the source ids come from this call.
            paramCalculator.SetVisualValue(parameterValue, visualValue, setValue, customArgs.ParameterType, out expressionSourceParameterIds);
        }

        // Runs on either path, because both assign expressionSourceParameterIds.
        FormulaPushPullFrameworkHelper.UpdateParameterValuesAffectedByExpressions(expressionSourceParameterIds, Entity.ParameterValues);

        return FunctionResponse.Ok();
    }
}
