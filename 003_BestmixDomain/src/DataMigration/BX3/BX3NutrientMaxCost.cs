/*
 * Reads a nutrient maximum-cost row. It takes the key and nutrient code, then four optional
 * doubles at ordinals 2 to 5: the minimum and maximum cost, followed by their relaxations.
 * ReadData substitutes no default of its own for these values.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NutrientMaxCost : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string NutrientCode { get; set; }
        public double? MinimumMaxCost { get; set; }
        public double? MaximumMaxCost { get; set; }
        public double? MinimumRelaxation { get; set; }
        public double? MaximumRelaxation { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
            MinimumMaxCost = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 2);
            MaximumMaxCost = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
            MinimumRelaxation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 4);
            MaximumRelaxation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 5);
        }
    }
}
