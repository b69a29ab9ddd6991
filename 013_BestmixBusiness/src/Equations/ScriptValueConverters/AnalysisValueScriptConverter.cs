/*
 * Converts nutrient analysis values between their stored form and the display form that scripts
 * see, and routes script assignments to the analysis calculator. A read runs the optional get hook
 * first and then converts the result to display units. A write takes one of two paths. With a
 * change hook, the value is converted back and the hook decides it. Without one, the value is
 * written through the calculator on the product or dry-matter basis chosen by the property name,
 * and any nutrients that expressions recalculated as a result are logged.
 */
using Norrorel.Framework.Scripting;
using Norrorel.Framework.Scripting.Converters;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Equations.ScriptValueConverters;

/// <summary>
/// The two hooks take their arguments in different orders: valueGetAction gets (nutrient id,
/// property name, value) and valueChangeAction gets (property name, nutrient id, value). Whether
/// valueChangeAction is null decides which path ConvertSet takes.
/// </summary>
public class AnalysisValueScriptConverter(
    IAnalysisCalculator analysisCalculator,
    bool executeExpressions,
    Func<int, string, double?, double?> valueGetAction,
    Func<string, int, double?, double?> valueChangeAction
)
    : NorrorelScriptValueConverter<AnalysisValue, double?>
        , IAnalysisValueScriptConverter
{
    public override double? ConvertGet(AnalysisValue row, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        // A null row returns the incoming value with no hook call and no display conversion.
        if (row == null)
        {
            return propvalue;
        }
        if (valueGetAction != null)
        {
            // The hook can replace the raw value, so its result, not the original value, is what
            // gets converted to display form.
            propvalue = valueGetAction(row.NutrientId, propname, propvalue);
        }
        return analysisCalculator.ConvertValueToDisplayValue(propvalue, row.NutrientId, propname);
    }

    public override double? ConvertSet(AnalysisValue row, string propname,
        double? value, Action<string> appendToOutputLog)
    {
        if (valueChangeAction != null)
        {
            // On this path the value is converted to stored units and handed to the hook.
            // SetAnalysisValue is not called here, so no expressions run and nothing is logged.
            value = analysisCalculator.ConvertDisplayValueToValue(value, row.NutrientId, propname);
            value = valueChangeAction(propname, row.NutrientId, value);
        }
        else
        {
            var nutrient = analysisCalculator.NutrientsById[row.NutrientId];
            // Sum and ratio nutrients cannot be assigned from a script on this path. The exception
            // message is the name of the translation token.
            if (nutrient.IsRatio || nutrient.IsSum)
            {
                throw new NotSupportedException(BestmixToken.ErrMsg_EquationOverlayNotAllowedForSumRatioNutrients
                    .Name);
            }
            // SetAnalysisValue fills this list with the ids of nutrients whose values expressions
            // recalculated.
            List<int> calculatedNutrientsByExpressions = [];
            // "PersistedValue" maps to whichever basis the calculator stores: product when
            // BaseOnDryMatter is false, dry matter when it is true. A property name that matches
            // neither branch writes nothing and returns the value as passed in.
            if (propname == "ValueOnProduct" || propname == "OnProduct" ||
                (!analysisCalculator.BaseOnDryMatter && propname == "PersistedValue"))
            {
                // set value on product
                value = analysisCalculator.SetAnalysisValue(BestmixAnalysisBase.OnProduct,
                            row.NutrientId, value, executeExpressions, calculatedNutrientsByExpressions)?.ValueOnProduct;
            }
            else if (propname == "ValueOnDryMatter" || propname == "OnDM" ||
                     (analysisCalculator.BaseOnDryMatter && propname == "PersistedValue"))
            {
                // set value on dry matter
                value = analysisCalculator.SetAnalysisValue(BestmixAnalysisBase.OnDryMatter,
                            row.NutrientId, value, executeExpressions, calculatedNutrientsByExpressions)
                    ?.ValueOnDryMatter;
            }
            // This runs after either branch, or after neither. The list is then empty and nothing
            // is logged.
            LogCalculatedAnalysisByExpressions(calculatedNutrientsByExpressions, appendToOutputLog);
        }
        
        return value;
    }
    
    /// <summary>
    /// Writes a header line, then the display values on both bases for each recalculated nutrient,
    /// labelled by nutrient code. Ids whose nutrient or analysis value is null are skipped.
    /// </summary>
    private void LogCalculatedAnalysisByExpressions(List<int> calculatedNutrientsByExpressions,
        Action<string> appendToOutputLog)
    {
        // No header is written when no expression recalculated anything.
        if (calculatedNutrientsByExpressions.Any())
        {
            appendToOutputLog(">> Expressions calculated:");
            foreach (var id in calculatedNutrientsByExpressions)
            {
                var nutrient = analysisCalculator.NutrientsById[id];
                var analysisValue = analysisCalculator.AnalysisValue(id);
                if (nutrient != null && analysisValue != null)
                {
                    appendToOutputLog($">> Analysis.OnProduct(\"{nutrient.Code}\") was set to {analysisValue.DisplayValueOnProduct.Value}");
                    appendToOutputLog($">> Analysis.OnDryMatter(\"{nutrient.Code}\") was set to {analysisValue.DisplayValueOnDryMatter.Value}");
                }
            }
        }
    }
}
