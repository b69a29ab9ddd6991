/*
 * Resolves the display formatter for a nutrient and formats numbers for display. A formatter
 * configured in the unit system is used when one exists. Otherwise a temporary formatter with two
 * decimals everywhere is built, using the unit system's base unit for the nutrient's unit type.
 */
using System;
using System.Data.Common;
using System.Globalization;

namespace Bestmix.Domain.Helpers
{
    public static class FormatterHelper
    {
        public static Blobs.NutrientDisplayFormatter GetFormatter(DomainObjectInterfaces.IUnitSystem unitSystem, int? nutrientId, Func<int, DomainObjectInterfaces.INutrient> nutrientGetter)
        {
            // Without a nutrient id there is nothing to look up, so null is returned and
            // nutrientGetter is not called.
            if (!nutrientId.HasValue) return null;

            // A unit system with no formatter collection is treated the same as a collection with
            // no match for this nutrient.
            var formatter = unitSystem.NutrientDisplayFormatters?.GetByNutrientId(nutrientId.Value);
            if (formatter == null)
            {
                // The nutrient is fetched only on this fallback path, because its unit type is
                // needed to choose the base unit.
                var nutrient = nutrientGetter(nutrientId.Value);
                int unitId;

                if (nutrient.UnitTypeName == NorrorelEnums.BestmixUnitType.WeightUnit.Name)
                {
                    unitId = unitSystem.BaseUnitWeightId;
                }
                else if(nutrient.UnitTypeName == NorrorelEnums.BestmixUnitType.VolumeUnit.Name)
                {
                    // The volume base unit is optional, and 0 is used when it is unset.
                    unitId = unitSystem.BaseUnitVolumeId ?? 0;
                }
                else if (nutrient.UnitTypeName == NorrorelEnums.BestmixUnitType.CurrencyUnit.Name)
                {
                    unitId = unitSystem.BaseUnitCurrencyId;
                }
                else
                {
                    // Every unit type other than weight, volume or currency uses the "other" base
                    // unit.
                    unitId = unitSystem.BaseUnitOtherId;
                }
                

                // If no formatter exist, create an new temporary formatter
                formatter = new Blobs.NutrientDisplayFormatter
                {
                    NutrientId = nutrient.Id,
                    AbsoluteNumberOfDecimals = 2,
                    AbsoluteNumberOfDecimalsOnReport = 2,

                    WeightBaseNumberOfDecimals = 2,
                    WeightBaseNumberOfDecimalsOnReport = 2,
                    WeightBaseUnitId = unitId,

                    AbsoluteUnitId = unitId,

                    VolumeBaseNumberOfDecimals = 2,
                    VolumeBaseNumberOfDecimalsOnReport = 2,
                    VolumeBaseUnitId = unitId
                };
            }

            // The fallback formatter is not stored anywhere, so a new one is built on every call
            // for the same nutrient.
            return formatter;
        }

        public static string Format(double? value, int nrOfDecimals = 2)
        {
            var format = $"N{nrOfDecimals}";

            // Midpoints are rounded away from zero before formatting, so 0.125 with two decimals
            // becomes "0.13". The invariant culture uses a comma for thousands and a dot for
            // decimals, so 1234.5 gives "1,234.50". A null value returns null.
            return value == null
                ? null
                : Math.Round(value.Value, nrOfDecimals, MidpointRounding.AwayFromZero)
                    .ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
