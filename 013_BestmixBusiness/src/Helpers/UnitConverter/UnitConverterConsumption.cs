/*
 * Converts consumption values using a weight unit id supplied by the caller rather than read from
 * the unit system. Both directions delegate to the base conversions with that id.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.UnitConverter
{
    public class UnitConverterConsumption : UnitConverterBase
    {
        public int? ConsumptionWeightUnitId { get; set; }

        public UnitConverterConsumption(IUnitSystem unitSystem, int? consumptionWeightUnitId,
            IEnumerable<IUnit> units) : base(unitSystem, units)
        {
            // The id is stored as given, including null, and stays settable after construction.
            ConsumptionWeightUnitId = consumptionWeightUnitId;
        }

        public double? ConvertValueFromBaseToUnitSystem(double? value)
        {
            return ConvertValueFromBaseToUnitSystem(value, ConsumptionWeightUnitId);
        }

        public double? ConvertValueFromUnitSystemToBase(double? value)
        {
            return ConvertValueFromUnitSystemToBase(value, ConsumptionWeightUnitId);
        }
    }
}
