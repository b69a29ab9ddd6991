/*
 * Creates a new script value converter for each requested converter interface. Each one gets the
 * calculator, hooks, unit converter or services it needs, plus the factory's current Runtime.
 * Runtime and SharedBusinessServices are copied into a converter when it is created, so they must
 * be set before Get is called. Reassigning them afterwards does not change converters already
 * handed out.
 */
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Equations.Converters;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Equations.ScriptValueConverters;

/// <summary>
/// The hooks and changedRestriction are nullable and are forwarded unchanged. The analysis and both
/// nutrient-constraint converters share one analysisCalculator and one changedRestriction callback.
/// </summary>
public class ScriptValueConverterFactory(
    IAnalysisCalculator analysisCalculator,
    bool executeExpressions,
    Func<int, string, double?, double?>? valueGetAction,
    Func<string, int, double?, double?>? valueChangeAction,
    Action? changedRestriction,
    ParameterCalculator parameterCalculator,
    UnitConverterCoefficient unitConverterCoefficient,
    UnitConverterPrice unitConverterPrice,
    UnitConverterWeightOrVolumeOrOther unitConverterWeightOrVolumeOrOther)
    : INorrorelScriptValueConverterFactory
{
    public NorrorelScriptRuntime Runtime { get; set; }

    /// <summary>
    /// Only code in this assembly can set this. The total-weight and recipe-price converters
    /// receive it as it stands when they are created.
    /// </summary>
    public ISharedBusinessServices SharedBusinessServices { get; internal set; }

    /// <summary>
    /// Matches the exact interface type with ==, so a concrete or derived type does not match.
    /// Every call builds a new instance, and an unknown type throws a scripting NorrorelException.
    /// </summary>
    public INorrorelScriptValueConverter Get(Type converterType)
    {
        if (converterType == typeof(IParameterValueScriptConverter))
        {
            return new ParameterValueScriptConverter(parameterCalculator) { Runtime = Runtime };
        }
        if (converterType == typeof(ITableParameterCellValueScriptConverter))
        {
            return new TableParameterCellValueScriptConverter(parameterCalculator) { Runtime = Runtime };
        }
        if (converterType == typeof(ICoefficientValueScriptConverter))
        {
            return new CoefficientValueScriptConverter(unitConverterCoefficient) { Runtime = Runtime };
        }
        if (converterType == typeof(IAnalysisValueScriptConverter))
        {
            return new AnalysisValueScriptConverter(
                analysisCalculator, executeExpressions, valueGetAction, valueChangeAction)
            { Runtime = Runtime };
        }
        if (converterType == typeof(INutrientConstraintScriptConverter))
        {
            return new NutrientConstraintScriptConverter(analysisCalculator, changedRestriction) { Runtime = Runtime };
        }
        if (converterType == typeof(INutrientConstraintForSameTypeScriptConverter))
        {
            return new NutrientConstraintForSameTypeScriptConverter(analysisCalculator, changedRestriction) { Runtime = Runtime };
        }
        if (converterType == typeof(ITotalWeightScriptConverter))
        {
            // If SharedBusinessServices has not been assigned yet, this converter receives null.
            return new TotalWeightScriptConverter(SharedBusinessServices) { Runtime = Runtime };
        }
        if (converterType == typeof(IRecipePriceValueScriptConverter))
        {
            return new RecipePriceValueScriptConverter(SharedBusinessServices, unitConverterPrice) { Runtime = Runtime };
        }
        if (converterType == typeof(IAllergensScriptConverter))
        {
            return new AllergensScriptConverter(unitConverterWeightOrVolumeOrOther) { Runtime = Runtime };
        }
        if (converterType == typeof(IClaimsScriptConverter))
        {
            return new ClaimsScriptConverter { Runtime = Runtime };
        }
        throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Scripting,
            "Could not find a ScriptValueConverter for " + converterType.Name);
    }

    /// <summary>
    /// Clears Runtime, so converters created afterwards get a null runtime. Converters already
    /// created keep the runtime they were given.
    /// </summary>
    public void Unregister()
    {
            Runtime = null!;
    }
}
