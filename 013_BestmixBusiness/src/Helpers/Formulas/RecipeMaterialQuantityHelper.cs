/*
 * Converts a recipe material's visual absolute main amount to and from a quantity, either in a
 * quantity unit or as a count of measures, and each forward method has an inverse that reverses
 * its steps. Every method builds a new unit composition converter from the shared services, and
 * the measure methods also read the base volume unit from application settings for liquids.
 * Nullable arithmetic is lifted, so a null amount, quantity or factor gives null instead of
 * throwing.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Helpers.Formulas
{
    public class RecipeMaterialQuantityHelper
    {
        private readonly IBestmixSharedBusinessServices _services;
        private readonly ApplicationSettings _appSettings;

        /// <summary>
        /// Wraps the generic services in the Bestmix-specific service set and reads application
        /// settings from the same context, so both fields are ready before any conversion runs.
        /// </summary>
        public RecipeMaterialQuantityHelper(ISharedBusinessServices services)
        {
            _services = new BestmixSharedBusinessServices(services);
            _appSettings = new ApplicationSettings(services.Context);
        }

        public async Task<double?> CalculateVisualQuantityForQuantityUnit(double? visualAmountAbsoluteMain, int? quantityUnitId, double? factor)
        {
            var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_services);
            // The factor is divided out before unit conversion: an amount of 10 with factor 2
            // sends 5 to the converter, and a zero factor gives an infinite or NaN double.
            var valueInQuantityUnit = visualAmountAbsoluteMain / factor;
            var valueInExternalUnit = unitConverter.ConvertValueFromUnitSystemToBase(valueInQuantityUnit);
            return unitConverter.ConvertFromUnitToUnit(valueInExternalUnit, null, quantityUnitId);
        }

        public async Task<double?> CalculateVisualAmountAbsoluteMainForQuantityUnit(double? quantity, int? quantityUnitId, double? factor)
        {
            var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_services);
            // Mirror of the quantity-unit method above: it converts first and multiplies by the
            // factor last, so 5 in the unit system with factor 2 returns 10.
            var valueInBaseUnit = unitConverter.ConvertFromUnitToUnit(quantity, quantityUnitId, null);
            var valueInQuantityUnit = unitConverter.ConvertValueFromBaseToUnitSystem(valueInBaseUnit);
            return valueInQuantityUnit * factor;
        }
        
        public async Task<double?> CalculateVisualQuantityForMeasure(double? visualAmountAbsoluteMain, MeasureValue measureValue, double? density, double? factor)
        {
            var unitConverter =  await UnitConverterFactory.BuildUnitCompositionConverter(_services);
            var valueInBaseUnit = unitConverter.ConvertValueFromUnitSystemToBase(visualAmountAbsoluteMain / factor);
            double? valueInMeasureUnit = unitConverter.ConvertFromUnitToUnit(valueInBaseUnit, null, unitConverter.CompositionUnitId, null);

            // A liquid measure needs a density to turn its volume into a weight, and without a
            // composition unit there is nothing to divide by, so both cases return null.
            if ((measureValue.IsLiquid && density == null) || unitConverter.CompositionUnitId == null) return null;
            // Weight of one measure in the composition unit; for a liquid the measure is taken as
            // a volume in the base volume unit, and BaseUnitVolumeId must be set or .Value throws.
            var weightOfBaseUnitInMeasureUnit = !measureValue.IsLiquid
                ? unitConverter.ConvertFromUnitToUnit(measureValue.Weight, null, unitConverter.CompositionUnitId, null)
                : unitConverter.ConvertFromVolumeUnitToWeightUnit(measureValue.Weight, _appSettings.BaseUnitVolumeId.Value, unitConverter.CompositionUnitId.Value, density.Value);

            // Count of measures: an amount that converts to 100 with a measure weighing 25 gives
            // 4.
            return valueInMeasureUnit / weightOfBaseUnitInMeasureUnit;
        }

        public async Task<double?> CalculateVisualAmountAbsoluteMainForMeasure(double?quantity, MeasureValue measureValue, double? density, double? factor)
        {
            var unitConverter =  await UnitConverterFactory.BuildUnitCompositionConverter(_services);

            if ((measureValue.IsLiquid && density == null) || unitConverter.CompositionUnitId == null) return null;
            var weightOfBaseUnitInMeasureUnit = !measureValue.IsLiquid
                ? unitConverter.ConvertFromUnitToUnit(measureValue.Weight, null, unitConverter.CompositionUnitId, null)
                : unitConverter.ConvertFromVolumeUnitToWeightUnit(measureValue.Weight, _appSettings.BaseUnitVolumeId.Value, unitConverter.CompositionUnitId.Value, density.Value);
            // Inverse of the division in the method above: 4 measures of 25 give 100, which is
            // then scaled by the factor.
            double? valueInBaseUnit = quantity * weightOfBaseUnitInMeasureUnit;
            return valueInBaseUnit * factor;
        }
    }
}
