/*
 * Holds one price of a compound, identified by the compound's code, company code and plant code.
 * ReadData reads ordinals 0 to 4. The price may come back null, but the id column must be non-null
 * for Convert.ToInt64.
 */
using System;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3CompoundPricelistPrice : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public double? Price { get; set; }
        public string? CompoundCode { get; set; }
        public string? CompoundCompanyCode { get; set; }
        public string? CompoundPlantCode { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Price = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 1);
            CompoundCode = SqlDataReaderHelper.GetCode(reader, 2);
            CompoundCompanyCode = SqlDataReaderHelper.GetCode(reader, 3);
            CompoundPlantCode = SqlDataReaderHelper.GetCode(reader, 4);
        }
    }
}
