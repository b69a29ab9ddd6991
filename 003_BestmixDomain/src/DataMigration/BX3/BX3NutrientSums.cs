/*
 * Reads one term of a nutrient sum: the key at ordinal 0, the code of the term nutrient at ordinal
 * 1 and its optional factor at ordinal 2.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NutrientSums : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string TermNutrientCode { get; set; }
        public double? Factor { get; set; }
        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            TermNutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
            Factor = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 2);
        }
    }
}
