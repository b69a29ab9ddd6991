/*
 * Holds one entry of a coefficient set: its id, the coefficient code and a nullable numeric value
 * read from columns 0 to 2. BX3CoefficientSet keeps these entries in its Values list.
 */
using System;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3CoefficientSetValues : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string CoefficientCode { get; set; }
        public double? CoefficientValue { get; set; }

        public void ReadData(System.Data.IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            CoefficientCode = reader.GetCode(1);
            CoefficientValue = reader.GetDoubleWithNullCheck(2);
        }
    }
}
