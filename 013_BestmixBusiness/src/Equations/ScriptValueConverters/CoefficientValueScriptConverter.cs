/*
 * Converts coefficient values for scripts: reads go from the base unit to the active unit system
 * and writes go back to base, both looked up by the row's coefficient id.
 */
using Norrorel.Framework.Scripting.Converters;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Business.Equations.ScriptValueConverters;

public class CoefficientValueScriptConverter(UnitConverterCoefficient unitConverterCoefficient)
    : NorrorelScriptValueConverter<CoefficientValue, double?>
        , ICoefficientValueScriptConverter
{
    public override double? ConvertGet(CoefficientValue row, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        // A null read stays null without calling the unit converter. ConvertSet has no such check
        // and passes null straight through.
        return propvalue == null ? null : unitConverterCoefficient.ConvertValueFromBaseToUnitSystem(propvalue, row.CoefficientId);
    }

    public override double? ConvertSet(CoefficientValue row, string propname, double? propvalue,
        Action<string> appendToOutputLog)
    {
        return unitConverterCoefficient.ConvertValueFromUnitSystemToBase(propvalue, row.CoefficientId);
    }
}
