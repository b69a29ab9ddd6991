/*
 * Maps one library value row from a data reader: an id, the library code and an identifier string,
 * read at column positions 0 to 2.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3LibraryValues : IDataMigrationMappingMaster
    {
        public long Id { get; set; }

        public string LibraryCode { get; set; }

        public string Identifier { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = System.Convert.ToInt64(reader[0]);
            LibraryCode = SqlDataReaderHelper.GetCode(reader, 1);
            Identifier = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
        }
    }
}
