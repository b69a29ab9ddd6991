/*
 * Maps one row that pairs an ingredient code with a second code, read from a data reader as an id
 * at column 0 and the two codes at columns 1 and 2.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NameSystemIngredientCode : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string IngredientCode { get; set; }
        public string Code { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
            Code = SqlDataReaderHelper.GetCode(reader, 2);
        }
    }
}
