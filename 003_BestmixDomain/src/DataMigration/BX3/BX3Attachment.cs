/*
 * Holds an attachment's id, path and long description, read from a three-column row. Unlike most
 * sibling types, it implements only the mapping-master interface and has no audit fields.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Attachment : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Path { get; set; }
        public string DescriptionLong { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Path = reader.GetStringWithNullCheck(1);
            DescriptionLong = reader.GetStringWithNullCheck(2);
        }
    }
}
