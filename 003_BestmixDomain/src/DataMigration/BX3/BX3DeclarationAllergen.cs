/*
 * Holds one allergen entry of the type held in BX3DeclarationValue.Allergens: two ids and a
 * nutrient code. Both ids go through Convert.ToInt64 and must not be null.
 */
using System;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3DeclarationAllergen : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public string? AllergenNutrientCode { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            ParentId = Convert.ToInt64(reader[1]);
            AllergenNutrientCode = SqlDataReaderHelper.GetCode(reader, 2);
        }
    }
}
