/*
 * Holds one allergen value row. ReadData maps columns 0 to 5 by position, trims the code through
 * GetCode and keeps the two particulate doubles null on a database null.
 */
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
	public class BX3AllergenValue : IDataMigrationMappingMaster
	{
		public long Id { get; set; }
		public string AllergenNutrientCode { get; set; }
		public short AllergenValue { get; set; }
		public short AllergenDeclarationValue { get; set; }
		public double? ParticulateWeight { get; set; }
		public double? ParticulateProtein { get; set; }

		public void ReadData(IDataReader reader)
		{
			Id = Convert.ToInt64(reader[0]);
			AllergenNutrientCode = reader.GetCode(1);
			AllergenValue = (short)reader.GetByte(2); // Object Int
			// A database null here becomes 0, while column 2 above is read without any null check.
			AllergenDeclarationValue = (short)reader.GetByteWithNullCheck(3).GetValueOrDefault(); // Object Int
			ParticulateWeight = reader.GetDoubleWithNullCheck(4);
			ParticulateProtein = reader.GetDoubleWithNullCheck(5);
		}
	}
}
