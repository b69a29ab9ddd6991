/*
 * Holds a category-set row with audit fields, a group code and two initially empty lists:
 * descriptions, and parameter codes of type BX3Code. ReadData reads six columns by ordinal, and
 * GroupCode is not among them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3CategorySet : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3Code> Parameters { get; set; } = new List<BX3Code>();

        public string DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = reader.GetCode(1);
            CreatedBy = reader.GetStringWithNullCheck(2);
            // CreatedOn and ModifiedOn use the reader's own GetDateTime rather than a
            // null-checking helper, so those columns are expected to hold values.
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = reader.GetStringWithNullCheck(4);
            ModifiedOn = reader.GetDateTime(5);
        }
    }
}
