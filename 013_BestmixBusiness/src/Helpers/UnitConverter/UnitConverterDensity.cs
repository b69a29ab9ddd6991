/*
 * Converts density values using the unit system's density unit id, captured at construction. Both
 * directions delegate to the base conversions with that id.
 */
using System.Collections.Generic;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.UnitConverter
{
    public class UnitConverterDensity : UnitConverterBase
    {
        public int? DensityUnitId { get; set; }

        public UnitConverterDensity(IUnitSystem unitSystem,
            IEnumerable<IUnit> units) : base(unitSystem, units)
        {
            // A null unit system yields a null DensityUnitId; reassigning the property redirects
            // later conversions.
            DensityUnitId = unitSystem?.DensityUnitId;
        }

        public double? ConvertValueFromBaseToUnitSystem(double? value)
        {
            return ConvertValueFromBaseToUnitSystem(value, DensityUnitId);
        }

        public double? ConvertValueFromUnitSystemToBase(double? value)
        {
            return ConvertValueFromUnitSystemToBase(value, DensityUnitId);
        }
    }
}
