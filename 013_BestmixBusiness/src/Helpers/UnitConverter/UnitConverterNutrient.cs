/*
 * Converts nutrient values between the base and the unit system. For each nutrient id it asks the
 * unit system's formatter for a weight-base, absolute or volume-base unit id, then delegates to
 * the base conversion. The combined methods first bring a value from a caller-chosen unit into
 * base and then into the nutrient's unit. Null and zero values are returned unchanged with no
 * formatter lookup.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.UnitConverter
{
    public class UnitConverterNutrient : UnitConverterBase
    {
        public UnitConverterNutrient(IUnitSystem unitSystem, IEnumerable<IUnit> units) : base(unitSystem, units)
        {
        }

        public double? ConvertValueFromBaseToUnitSystemWeightBase(double? value, int nutrientId, bool perBaseForAnalysisUnit = false)
        {
            // Skipping zero and null also avoids calling GetFormatter, so an unknown nutrientId
            // only matters for non-zero values.
            if (value.HasValue && value != 0)
            {
                return ConvertValueFromBaseToUnitSystem(value, _unitSystem.GetFormatter(nutrientId).WeightBaseUnitId, perBaseForAnalysisUnit);
            }

            return value;
        }

        public double? ConvertValueFromUnitSystemWeightBaseToBase(double? value, int nutrientId, bool perBaseForAnalysisUnit = false)
        {
            if (value.HasValue && value != 0)
            {
                return ConvertValueFromUnitSystemToBase(value, _unitSystem.GetFormatter(nutrientId).WeightBaseUnitId, perBaseForAnalysisUnit);
            }

            return value;
        }

        public double? ConvertValueFromBaseToUnitSystemAbsolute(double? value, int nutrientId, bool perBaseForAnalysisUnit)
        {
            if (value.HasValue && value != 0)
            {
                return ConvertValueFromBaseToUnitSystem(value, _unitSystem.GetFormatter(nutrientId).AbsoluteUnitId, perBaseForAnalysisUnit);
            }

            return value;
        }

        public double? ConvertValueFromUnitSystemAbsoluteToBase(double? value, int nutrientId, bool perBaseForAnalysisUnit)
        {
            if (value.HasValue && value != 0)
            {
                return ConvertValueFromUnitSystemToBase(value, _unitSystem.GetFormatter(nutrientId).AbsoluteUnitId, perBaseForAnalysisUnit);
            }

            return value;
        }

        public double? ConvertValueFromBaseToUnitSystemVolumeBase(double? value, int nutrientId, bool perBaseForAnalysisUnit)
        {
            if (value.HasValue && value != 0)
            {
                return ConvertValueFromBaseToUnitSystem(value, _unitSystem.GetFormatter(nutrientId).VolumeBaseUnitId, perBaseForAnalysisUnit);
            }

            return value;
        }

        public double? ConvertValueFromUnitSystemVolumeBaseToBase(double? value, int nutrientId, bool perBaseForAnalysisUnit)
        {
            if (value.HasValue && value != 0)
            {
                return ConvertValueFromUnitSystemToBase(value, _unitSystem.GetFormatter(nutrientId).VolumeBaseUnitId, perBaseForAnalysisUnit);
            }

            return value;
        }

        /// <summary>
        /// Two-step conversion: requestedUnitId to base, then base to the nutrient's weight-base
        /// unit, with the same perBaseForAnalysisUnit flag on both steps.
        /// </summary>
        public double? ConvertValueFromUnitToNutrientUnitSystemWeightBase(double? value, 
            int requestedUnitId, int nutrientId, bool perBaseForAnalysisUnit)
        {
            // Zero or null short-circuits before either step, so requestedUnitId is not consulted.
            if (!value.HasValue || value == 0) return value;

            var valueInBase = ConvertValueFromUnitSystemToBase(value, requestedUnitId, perBaseForAnalysisUnit);
            return ConvertValueFromBaseToUnitSystem(valueInBase, _unitSystem.GetFormatter(nutrientId).WeightBaseUnitId, perBaseForAnalysisUnit);
        }
        
        /// <summary>
        /// Same two-step path as the weight-base variant, but the target is the nutrient's absolute
        /// unit.
        /// </summary>
        public double? ConvertValueFromUnitToNutrientUnitSystemAbsolute(double? value, 
            int requestedUnitId, int nutrientId, bool perBaseForAnalysisUnit)
        {
            if (!value.HasValue || value == 0) return value;

            var valueInBase = ConvertValueFromUnitSystemToBase(value, requestedUnitId, perBaseForAnalysisUnit);
            return ConvertValueFromBaseToUnitSystem(valueInBase, _unitSystem.GetFormatter(nutrientId).AbsoluteUnitId, perBaseForAnalysisUnit);
        }

        /// <summary>
        /// Same two-step path, targeting the nutrient's volume-base unit.
        /// </summary>
        public double? ConvertValueFromUnitToNutrientUnitSystemVolumeBase(double? value, 
            int requestedUnitId, int nutrientId, bool perBaseForAnalysisUnit)
        {
            if (!value.HasValue || value == 0) return value;

            var valueInBase = ConvertValueFromUnitSystemToBase(value, requestedUnitId, perBaseForAnalysisUnit);
            return ConvertValueFromBaseToUnitSystem(valueInBase, _unitSystem.GetFormatter(nutrientId).VolumeBaseUnitId, perBaseForAnalysisUnit);
        }
        
        /// <summary>
        /// Takes the weight-base unit id directly instead of looking it up through a nutrient
        /// formatter; null and zero pass through unchanged.
        /// </summary>
        public double? ConvertValueFromUnitSystemWeightBaseToBaseByWeightBaseUnit(double? value, int weightBaseUnitId,bool perBaseForAnalysisUnit)
        {
            if (value.HasValue && value != 0)
            {
                return ConvertValueFromUnitSystemToBase(value, weightBaseUnitId,perBaseForAnalysisUnit);
            }

            return value;
        }
    }
}
