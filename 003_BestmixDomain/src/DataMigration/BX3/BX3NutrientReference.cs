/*
 * Reads one nutrient requirement entry: the key at ordinal 0, the nutrient code at 1 and an
 * optional requirement value at 2.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NutrientReference : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string NutrientCode { get; set; }
        public double? Requirement { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
            Requirement = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 2);
        }
    }
}
