/*
 * Maps one price line of an ingredient price list from a data reader: the id, a nullable price,
 * the ingredient and its company code, and a nullable fixed cost.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientPricelistPrice : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public double? Price { get; set; }
        public string IngredientCode { get; set; }
        public string IngredientCompanyCode { get; set; }
        public double? FixedCost { get; set; }

        public void ReadData(IDataReader reader)
        {
            // Throws if the id column is NULL, since Convert.ToInt64 does not accept a database
            // NULL.
            Id = Convert.ToInt64(reader[0]);
            Price = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 1);
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 2);
            IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 3);
            FixedCost = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 4);
        }
    }
}
