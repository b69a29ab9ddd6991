using System.Collections.Generic;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.UnitConverter
{
    /// <summary>
    /// Converts volume values using the composition volume unit of the unit system.
    /// </summary>
    public class UnitConverterVolume : UnitConverterBase
    {
        public int? VolumeUnitId { get; set; }

        public UnitConverterVolume(IUnitSystem unitSystem,
            IEnumerable<IUnit> units) : base(unitSystem, units)
        {
            // With a null unit system, VolumeUnitId is null.
            VolumeUnitId = unitSystem?.CompositionVolumeUnitId;
        }

        public double? ConvertValueFromBaseToUnitSystem(double? value)
        {
            return ConvertValueFromBaseToUnitSystem(value, VolumeUnitId);
        }

        public double? ConvertValueFromUnitSystemToBase(double? value)
        {
            return ConvertValueFromUnitSystemToBase(value, VolumeUnitId);
        }
    }
}
