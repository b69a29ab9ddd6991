/*
 * Holds one nutrient value of a company overlay, read from four columns.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientCompanyOverlayValues: IDataMigrationMappingMaster
    {
        public string Code { get; set; }
        public string CompanyCode { get; set; }
        public string NutrientCode { get; set; }
        public double? Value { get; set; }

        public void ReadData(IDataReader reader)
        {
            // There is no Id here, so column 0 holds Code rather than a numeric id as in the
            // sibling classes.
            this.Code = SqlDataReaderHelper.GetCode(reader, 0);
            this.CompanyCode = SqlDataReaderHelper.GetCode(reader, 1);
            this.NutrientCode = SqlDataReaderHelper.GetCode(reader, 2);
            // A null value column leaves Value null.
            this.Value = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
        }
    }
}
