/*
 * Holds a reduction amount for a company in a given currency, read from four columns. Reduction
 * uses the plain GetDouble with no null check, so column 2 is expected to hold a value.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3CompanyReductionValue : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string CompanyCode { get; set; }
        public double Reduction { get; set; }
        public string CurrencyCode { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            CompanyCode = reader.GetCode(1);
            Reduction = reader.GetDouble(2);
            CurrencyCode = reader.GetCode(3);
        }
    }
}
