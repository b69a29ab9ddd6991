/*
 * Chooses which stored evaporation figure applies by matching the method name against the two
 * known evaporation methods, and scales that figure by 100.
 */
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Helpers
{
    public static class EvaporationValueHelper
    {
        public static double? GetEvaporationValue(string evaporationMethodName, double? evaporation, double? evaporationTill)
        {
            if (evaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name)
            {
                // Lifted multiplication keeps a null input null, and a value of 0.25 becomes 25;
                // an unmatched method name falls through to null.
                return evaporation * 100; 
            }
            if (evaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name)
            {
                return evaporationTill * 100; 
            }
            return null;
        }
    }
}
