/*
 * Maps one row of a company-level price overlay from a data reader: the overlay code, company
 * code, ingredient code and its company code, currency code, and then a nullable value.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientPricelistCompanyOverlayValues : IDataMigrationMappingMaster
    {
        public string Code { get; set; }

        public string CompanyCode { get; set; }

        public string IngredientCode { get; set; }

        public string IngredientCompanyCode { get; set; }

        public string CurrencyCode { get; set; }

        public double? Value { get; set; }

        /// <summary>
        /// Ordinals 0 to 5 follow the property order, so the query that feeds the reader must list
        /// its columns in the same order.
        /// </summary>
        public void ReadData(IDataReader reader)
        {
            Code = SqlDataReaderHelper.GetCode(reader, 0);
            CompanyCode = SqlDataReaderHelper.GetCode(reader, 1);
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 2);
            IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 3);
            CurrencyCode = SqlDataReaderHelper.GetCode(reader, 4);
            Value = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 5);
        }
    }
}
