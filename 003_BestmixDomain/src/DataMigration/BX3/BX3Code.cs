/*
 * Holds a bare id and code pair read from the first two columns of a row; BX3CategorySet keeps its
 * parameters as these.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Code : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = reader.GetCode(1);
        }
    }
}
