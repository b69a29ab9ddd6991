/*
 * Maps one measure value row from a data reader: an id, the measure code and a non-nullable double
 * read with GetDouble, so a NULL value column makes the read fail.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3MeasureValue : IDataMigrationMappingMaster
    {
        public long Id { get; set; }

        public string MeasureCode { get; set; }

        public double Value { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = System.Convert.ToInt64(reader[0]);
            MeasureCode = SqlDataReaderHelper.GetCode(reader, 1);
            Value = reader.GetDouble(2);
        }
    }
}
