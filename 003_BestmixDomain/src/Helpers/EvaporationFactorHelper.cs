/*
 * Turns evaporation settings into multiplication factors. A plain evaporation fraction e becomes
 * 1/(1-e), and Evaporation reverses that. An "evaporation till" value becomes till divided by the
 * dry matter value. The interface overloads return the neutral factor 1 unless the object's
 * evaporation method name matches one of the two methods for that kind.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Helpers
{
    public class EvaporationFactorHelper
    {
        public static double EvaporationFactor(double? evaporation)
        {
            // Example: evaporation 0.2 gives 1/0.8 = 1.25, while null counts as 0 and gives 1.
            return 1 / (1 - (evaporation ?? 0));
        }

        public static double EvaporationFactor(IHasEvaporation hasEvaporation)
        {
            if (hasEvaporation.EvaporationMethodName != BestmixFormulaEvaporationMethod.Evaporation.Name &&
                hasEvaporation.EvaporationMethodName != BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporation.Name)
            {
                return 1;
            }
            return EvaporationFactor(hasEvaporation.Evaporation);
        }

        public static double Evaporation(double evaporationFactor)
        {
            // Inverse of the factor formula: a factor of 1.25 gives 1 - 0.8 = 0.2.
            return 1 - (1 / evaporationFactor);
        }

        public static double EvaporationFactor(double? evaporationTill, double dryMatterValue)
        {
            // Example: till 0.9 with dry matter 0.6 gives 1.5, and a null till gives 0.
            return (evaporationTill ?? 0) / dryMatterValue;
        }

        public static double EvaporationFactor(IHasEvaporation hasEvaporation, double dryMatterValue)
        {
            // && binds tighter than ||, so this returns 1 when the method is neither till method,
            // or when EvaporationTill has no value.
            if (hasEvaporation.EvaporationMethodName != BestmixFormulaEvaporationMethod.EvaporationTill.Name &&
                hasEvaporation.EvaporationMethodName != BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporationTill.Name ||
                !hasEvaporation.EvaporationTill.HasValue)
            {
                return 1;
            }
            return EvaporationFactor(hasEvaporation.EvaporationTill, dryMatterValue);
        }

        /// <summary>
        /// Switch to turn evaporation on or off for absolute formulas consumption.
        /// </summary>
        public static bool AbsoluteFormulasConsumptionApplyEvaporation => true;

    }
}
