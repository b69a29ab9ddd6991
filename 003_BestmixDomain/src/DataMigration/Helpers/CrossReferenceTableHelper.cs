/*
 * Maps a stored cross-reference table type number, given as a short or as text, to its enum
 * member, and throws NorrorelException for anything outside 0 to 8.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.DataMigration.Helpers
{
	public static class CrossReferenceTableHelper
	{
		public static BestmixCrossReferenceTableType GetBestmixCrossReferenceTableType(short tableType)
		{
			// Formats the number and reuses the string switch, so 3 becomes "3" and maps to the
			// ingredient price list table.
			return GetBestmixCrossReferenceTableType(tableType.ToString());
		}

		public static BestmixCrossReferenceTableType GetBestmixCrossReferenceTableType(string tableType)
		{
			switch (tableType)
			{
				case "0":
					return BestmixCrossReferenceTableType.IngredientCrossReferenceTable;
				case "1":
					return BestmixCrossReferenceTableType.CustomerCrossReferenceTable;
				case "2":
					return BestmixCrossReferenceTableType.AnimalTypeCrossReferenceTable;
				case "3":
					return BestmixCrossReferenceTableType.IngredientPricelistCrossReferenceTable;
				case "4":
					return BestmixCrossReferenceTableType.CoefficientSetCrossReferenceTable;
				case "5":
					return BestmixCrossReferenceTableType.SiteCrossReferenceTable;
				case "6":
					return BestmixCrossReferenceTableType.NutrientCrossReferenceTable;
				case "7":
					return BestmixCrossReferenceTableType.RecipeCrossReferenceTable;
				case "8":
					return BestmixCrossReferenceTableType.ForecastListCrossReferenceTable;
			}
			// Reached for any other text, including padded forms such as "03" or " 3", because the
			// switch compares exact strings.
			throw new NorrorelException(NorrorelExceptionCode.Enums, "CrossReferenceTable type does not exist");
		}
	}
}
