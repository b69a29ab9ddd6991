/*
 * Reads one pairing of a nutrient code at ordinal 1 with an animal type code at ordinal 2, both
 * through the same code helper, keyed by the id at ordinal 0.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NutrientSelectionTableAnimalType : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string NutrientCode { get; set; }
        public string AnimalTypeCode { get; set; }
        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
            AnimalTypeCode = SqlDataReaderHelper.GetCode(reader, 2);
        }
    }
}
