/*
 * Holds one extra-ingredient row: an ingredient with its company code, a nutrient code, and three
 * nullable amounts (nutrient value, percentage, weight), read from seven columns in fixed order.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3ExtraIngredients : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string IngredientCode { get; set; }
        public string IngredientCompanyCode { get; set; }
        public string NutrientCode { get; set; }
        public double? NutrientValue { get; set; }
        public double? Percentage { get; set; }
        public double? Weight { get; set; }

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            this.IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
            this.IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 2);
            this.NutrientCode = SqlDataReaderHelper.GetCode(reader, 3);
            // Each amount goes through the null-checking double read, so a null column leaves that
            // property null rather than 0.
            this.NutrientValue = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 4);
            this.Percentage = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 5);
            this.Weight = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 6);
        }
    }
}
