/*
 * Maps a unit type number to a unit type name: 0 is weight, 4 is volume, 99 is currency, and every
 * other number goes to OtherUnit without throwing.
 */
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.DataMigration.Helpers
{
	public static class UnitTypeHelper
	{
		public static string GetUnitType(short unittype)
		{
			switch (unittype)
			{
				case 0:
					return BestmixUnitType.WeightUnit.Name;
				case 99:
					return BestmixUnitType.CurrencyUnit.Name;
				case 4:
					//BX3 volume is not the same as weight
					return BestmixUnitType.VolumeUnit.Name;
				default:
					return BestmixUnitType.OtherUnit.Name;
			}
		}
	}
}
