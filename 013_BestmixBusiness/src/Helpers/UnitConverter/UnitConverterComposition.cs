/*
 * Converts composition values using the unit system's composition unit id. The id is captured at
 * construction and passed to the base conversions in both directions.
 */
using System.Collections.Generic;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.UnitConverter
{
    public sealed class UnitConverterComposition : UnitConverterBase
    {
        public int? CompositionUnitId { get; set; }

        public UnitConverterComposition(IUnitSystem unitSystem,
            IEnumerable<IUnit> units) : base(unitSystem, units)
        {
            // A null unit system leaves CompositionUnitId null; the property is settable, so later
            // changes affect subsequent conversions.
            CompositionUnitId = unitSystem?.CompositionUnitId;
        }

        public double? ConvertValueFromBaseToUnitSystem(double? value)
        {
            return ConvertValueFromBaseToUnitSystem(value, CompositionUnitId);
        }

        public double? ConvertValueFromUnitSystemToBase(double? value)
        {
            return ConvertValueFromUnitSystemToBase(value, CompositionUnitId);
        }
    }
}
