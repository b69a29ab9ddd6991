/*
 * Reads a nutrient selection table header from the first six columns of the current row: key,
 * code, and the creation and modification user and time. NutrientSelections holds entries that
 * each pair a nutrient code with an animal type code. ReadData adds none of them and leaves
 * GroupCode, DomainKey and Descriptions as they were.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NutrientSelectionTable : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public string DomainKey { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3NutrientSelectionTableAnimalType> NutrientSelections { get; set; } = new List<BX3NutrientSelectionTableAnimalType>();
        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            ModifiedOn = reader.GetDateTime(5);
        }
    }
}
