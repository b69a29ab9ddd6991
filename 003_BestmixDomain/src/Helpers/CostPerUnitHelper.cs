/*
 * Converts a displayed cost into a standard cost per price weight unit, using unit factors read
 * once from the working data set in the constructor and reused for every call.
 */
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Linq;

namespace Bestmix.Domain.Helpers
{
    public class CostPerUnitHelper
    {
        private readonly double? _consumptionWeightUnitFactor;
        private readonly double? _priceWeightUnitFactor;

        public CostPerUnitHelper(WorkingDataSet workingDataSet)
        {
            Ensure.That(workingDataSet.PriceWeightUnit != null, "Price weight unit from the working data set must be cached!");

            _priceWeightUnitFactor = workingDataSet.PriceWeightUnit.Factor;
            // Without a consumption weight unit the factor is 1, so the forecast is used unscaled.
            _consumptionWeightUnitFactor = workingDataSet.ConsumptionWeightUnit?.Factor ?? 1;
        }

        public double? CalculateVisualStdCostPerUnit(double? visualCostPerUnit, double? visualForecast)
        {
            // Nullable arithmetic: any null input or factor makes the result null. Example: cost
            // 50, forecast 200 and consumption factor 1000 give 50 / 0.2 = 250; price factor 100
            // then returns 2.5.
            var rawCostPerUnit = visualCostPerUnit / (visualForecast / _consumptionWeightUnitFactor);
            return rawCostPerUnit / _priceWeightUnitFactor;
        }
    }
}
