/*
 * Connects script access to parameter values. Reads return the visual (display) form and writes go
 * through ParameterCalculator, which can recalculate dependent parameters via expressions. A read
 * computes the visual value only when it is missing. A write maps the property name to a
 * ParameterType, sets the visual value, and returns the stored raw value for that property. Text
 * and boolean values pass through untouched on reads.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Scripting.Converters;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Business.Equations.ScriptValueConverters;

public class ParameterValueScriptConverter(
        ParameterCalculator parameterCalculator)
        : NorrorelScriptValueConverter<ParameterValue, object>
        , IParameterValueScriptConverter
{
    public override object ConvertGet(ParameterValue parameterValue, string propname, object propvalue, Action<string> appendToOutputLog)
    {
        // A null parameter value reads as null.
        if (parameterValue == null) { return null; }
        // Multi-language text and boolean parameters are returned as given, with no visual
        // conversion.
        if (parameterValue.DataType.ValueDataType == NorrorelDataType.MultiLanguageText
            || parameterValue.DataType.ValueDataType == NorrorelDataType.Bool)
        {
            return propvalue;
        }
        // The visual value is computed only when it is missing; once the calculator fills it, the
        // second lookup returns it. An unsupported property name throws here before any
        // calculation.
        if (GetVisualValue(parameterValue, propname) == null)
        {
            parameterCalculator.CalculateAndSetVisualValue(parameterValue);
        }
        return GetVisualValue(parameterValue, propname);
    }

    /// <summary>
    /// Maps the four supported property names to their display-form fields; any other name throws.
    /// </summary>
    private static object GetVisualValue(ParameterValue parameterValue, string propname)
    {
        switch (propname)
        {   case "Value": { return parameterValue.VisualValue; }
            case "TargetValue": { return parameterValue.TargetVisualValue; }
            case "MinimumValue": { return parameterValue.MinimumVisualValue; }
            case "MaximumValue": { return parameterValue.MaximumVisualValue; }
            default: { throw new Exception("parameter name not supported; " + propname); }
        }
    }
    /// <summary>
    /// Maps the same names to the stored fields; used for the value that ConvertSet returns.
    /// </summary>
    private static object GetValue(ParameterValue parameterValue, string propname)
    {
        switch (propname)
        {
            case "Value": { return parameterValue.Value; }
            case "TargetValue": { return parameterValue.TargetValue; }
            case "MinimumValue": { return parameterValue.MinimumValue; }
            case "MaximumValue": { return parameterValue.MaximumValue; }
            default: { throw new Exception("parameter name not supported; " + propname); }
        }
    }

    public override object ConvertSet(ParameterValue parameterValue, string propname, object propvalue, Action<string> appendToOutputLog)
    {
        ParameterType parameterType;
        // An unsupported name throws before anything is written.
        switch (propname)
        {
            case "Value":
                {
                    parameterType = ParameterType.Value;
                    break;
                }
            case "TargetValue":
                {
                    parameterType = ParameterType.Target;
                    break;
                }
            case "MinimumValue":
                {
                    parameterType = ParameterType.Minimum;
                    break;
                }
            case "MaximumValue":
                {
                    parameterType = ParameterType.Maximum;
                    break;
                }
            default: { throw new Exception("parameter name not supported; " + propname); }
        }
        // Value and Target are always written. Minimum and Maximum are written only for numeric,
        // integer and price parameters. For example, setting MinimumValue on a parameter of
        // another data type writes nothing and returns the current stored minimum.
        if (parameterType == ParameterType.Value || parameterType == ParameterType.Target ||
            parameterValue.Parameter.DataType == NorrorelDataType.Numeric ||
            parameterValue.Parameter.DataType == NorrorelDataType.NumericInt ||
            parameterValue.Parameter.DataType == NorrorelDataType.Price)
        {
            parameterCalculator.SetVisualValue(parameterValue, propvalue, parameterType, out var calculatedParamatersByExpressions);
            // Only Value writes log the parameters that expressions recalculated; for the other
            // types the list is discarded.
            if (parameterType == ParameterType.Value)
            {
                LogCalculatedParametersByExpressions(calculatedParamatersByExpressions, appendToOutputLog);
            }
        }
        // Returns the stored value after the write, not the incoming visual value.
        return GetValue(parameterValue, propname);
    }

    /// <summary>
    /// Refreshes each recalculated parameter's visual value before logging it, so the log shows the
    /// display form. Ids with no parameter or value are skipped, and no header is written when the
    /// list is empty.
    /// </summary>
    private void LogCalculatedParametersByExpressions(List<int> calculatedParametersByExpressions,
        Action<string> appendToOutputLog)
    {
        if (calculatedParametersByExpressions.Any())
        {
            appendToOutputLog(">> Expressions calculated:");
            foreach (var id in calculatedParametersByExpressions)
            {
                var parameter = parameterCalculator.Parameter(id);
                var value = parameterCalculator.ParameterValue(id);
                if (parameter != null && value != null)
                {
                    parameterCalculator.CalculateAndSetVisualValue(value);
                    appendToOutputLog($">> Parameter.Value(\"{parameter.Code}\") was set to {value.VisualValue}");
                }
            }
        }
    }
}
