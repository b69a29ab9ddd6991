/*
 * Converts table parameter cell values for scripts. A read returns the calculator's visual form,
 * except for multi-language text, which passes through. A write sets the visual value through the
 * calculator, logs any parameters recalculated by expressions, and returns the stored cell value.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Scripting.Converters;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Business.Equations.ScriptValueConverters;

public class TableParameterCellValueScriptConverter(
    ParameterCalculator parameterCalculator)
    : NorrorelScriptValueConverter<TableParameterCellValue, object>
        , ITableParameterCellValueScriptConverter
{
    public override object ConvertGet(TableParameterCellValue parameterValue, string propname, object propvalue,
        Action<string> appendToOutputLog)
    {
        if (parameterValue == null)
        {
            // A null cell reads as null.
            return null!;
        }
        if (parameterValue.DataType.ValueDataType != NorrorelDataType.MultiLanguageText)
        {
            // The visual value is requested from the calculator on every read rather than taken
            // from a cached field.
            return parameterCalculator.GetVisualValueForValue(parameterValue);
        }
        return propvalue;
    }

    public override object ConvertSet(TableParameterCellValue parameterValue, string propname, object propvalue,
        Action<string> appendToOutputLog)
    {
        // Unlike parameter values, there is no property-name mapping: propname is ignored and
        // every write goes through and is logged.
        parameterCalculator.SetVisualValue(parameterValue, propvalue, out var calculatedParamatersByExpressions);
        LogCalculatedParametersByExpressions(calculatedParamatersByExpressions, appendToOutputLog);
        return parameterValue.Value;
    }

    /// <summary>
    /// Refreshes each recalculated parameter's visual value before writing its log line. Ids with
    /// no parameter or value are skipped, and an empty list writes no header.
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
