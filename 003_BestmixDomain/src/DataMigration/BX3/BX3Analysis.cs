/*
 * Holds one nutrient value row keyed by id and nutrient code; a database null value stays null
 * rather than becoming 0.
 */
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
	public class BX3Analysis : IDataMigrationMappingMaster
	{
		public long Id { get; set; }
		public string NutrientCode { get; set; }
		public double? NutritionalValue { get; set; }

		public void ReadData(IDataReader reader)
		{
			Id = Convert.ToInt64(reader[0]);
			NutrientCode = reader.GetCode(1);
			NutritionalValue = reader.GetDoubleWithNullCheck(2);
		}
	}
}
