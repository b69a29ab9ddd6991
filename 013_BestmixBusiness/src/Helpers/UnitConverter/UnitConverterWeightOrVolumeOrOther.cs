/*
 * Converts values whose unit, taken from an IHasUnit, must be a weight, volume or other unit type.
 * Each direction checks the unit's type in UnitMap with Ensure.That, then delegates to the base
 * conversion with that unit id.
 */
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.UnitConverter
{
    
    public class UnitConverterWeightOrVolumeOrOther : UnitConverterBase
    {
        public UnitConverterWeightOrVolumeOrOther(IUnitSystem unitSystem,
            IEnumerable<IUnit> units) : base(unitSystem, units)
        {
        }

        public double? ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(double? value, IHasUnit hasunit)
        {
            // The unit's type name must equal the weight, other or volume type name. A unit id
            // that UnitMap does not contain yields null through the null-conditional and fails all
            // three comparisons.
            Ensure.That(UnitMap.GetValueForKey(hasunit.UnitId)?.UnitTypeName == BestmixUnitType.WeightUnit.Name || UnitMap.GetValueForKey(hasunit.UnitId)?.UnitTypeName == BestmixUnitType.OtherUnit.Name
                || UnitMap.GetValueForKey(hasunit.UnitId)?.UnitTypeName == BestmixUnitType.VolumeUnit.Name,
                "Can only use this converter for Weight/Volume/Other unittypes");

          return ConvertValueFromBaseToUnitSystem(value, hasunit.UnitId);
        }
        
        public double? ConvertWeightOrVolumeOrOtherFromUnitSystemToBase(double? value, IHasUnit hasunit)
        {
            // Same three-type check as the base-to-system direction, performed before converting
            // back to base.
            Ensure.That(UnitMap.GetValueForKey(hasunit.UnitId)?.UnitTypeName == BestmixUnitType.WeightUnit.Name ||  UnitMap.GetValueForKey(hasunit.UnitId)?.UnitTypeName == BestmixUnitType.OtherUnit.Name
                        || UnitMap.GetValueForKey(hasunit.UnitId)?.UnitTypeName == BestmixUnitType.VolumeUnit.Name, "Can only use this converter for Weight/Volume/Other unittypes");

            return ConvertValueFromUnitSystemToBase(value, hasunit.UnitId);
        }
    }
}
