/*
 * Reads a nutrient swing row: the key, nutrient code, optional deviation type, and lower and upper
 * deviations at ordinals 0 to 4. It then derives an activation flag from ordinal 5.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NutrientSwing : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string NutrientCode { get; set; }
        public short? DeviationType { get; set; }
        public double? LowerDeviation { get; set; }
        public double? UpperDeviation { get; set; }
        public bool Activate { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
            DeviationType = SqlDataReaderHelper.GetShortWithNullCheck(reader, 2);
            LowerDeviation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
            UpperDeviation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 4);
            // The stored flag is negated. A true column gives Activate false, while false, or a
            // null turned into the false default passed here, gives Activate true.
            Activate = !SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 5, false);
        }
    }
}
