/*
 * Groups the byte nutrient type codes into three kinds: 0, 1, 3, 4 and 6 are quantitative, 2 is
 * ratio and 5 is sum. Any other value throws NorrorelException.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.DataMigration.Helpers
{
	public static class NutrientTypeHelper
	{
		public static BestmixNutrientType GetBX3Type(byte nutrientType)
		{
			switch (nutrientType)
			{
				case 0:
				case 1:
				case 3:
				case 4:
				case 6:
					return BestmixNutrientType.QuantitativeNutrient;
				case 2:
					return BestmixNutrientType.RatioNutrient;
				case 5:
					return BestmixNutrientType.SumNutrient;
			}
			throw new NorrorelException(NorrorelExceptionCode.Enums, "Nutrient type does not exist");
		}
	}
}
