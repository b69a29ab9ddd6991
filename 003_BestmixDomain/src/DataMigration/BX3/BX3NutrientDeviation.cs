/*
 * Reads a nutrient deviation row: the key through Convert.ToInt64 at ordinal 0, the nutrient code
 * at ordinal 1, and the optional minimum, maximum and deviation type at ordinals 2 to 4, each into
 * a nullable property.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NutrientDeviation : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string NutrientCode { get; set; }
        public double? MinimumDeviation { get; set; }
        public double? MaximumDeviation { get; set; }
        public short? DeviationType { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
            MinimumDeviation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 2);
            MaximumDeviation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
            DeviationType = SqlDataReaderHelper.GetShortWithNullCheck(reader, 4);
        }
    }
}
