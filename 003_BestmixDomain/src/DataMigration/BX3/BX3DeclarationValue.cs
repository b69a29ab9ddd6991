/*
 * Holds one ingredient line of a declaration with a percentage, two flags and allergen and origin
 * lists that start empty. ReadData reads ordinals 0 to 6 and does not set ParentCode or the lists.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3DeclarationValue : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string? IngredientCode { get; set; }
        public string? IngredientCompanyCode { get; set; }
        public bool ProcessingAid { get; set; }
        public bool Warning { get; set; }
        public double Percentage { get; set; }
        public long ParentId { get; set; }
        public string? ParentCode { get; set; }

        public List<BX3DeclarationAllergen> Allergens { get; set; } = new List<BX3DeclarationAllergen>();
        public List<BX3DeclarationOrigin> Origins { get; set; } = new List<BX3DeclarationOrigin>();

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
            // The company code is read as a plain string, not through GetCode as the ingredient
            // code at ordinal 1 is.
            IngredientCompanyCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            ProcessingAid = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 3, false);
            Warning = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 4, false);
            // GetDouble has no null check, so the percentage column must hold a non-null double.
            Percentage = reader.GetDouble(5);
            ParentId = Convert.ToInt64(reader[6]);
        }
    }
}
