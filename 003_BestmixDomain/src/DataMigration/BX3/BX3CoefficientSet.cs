/*
 * Holds a coefficient-set row with audit fields, a group code, descriptions and a list of
 * BX3CoefficientSetValues entries. Both lists start empty so they can be filled after the row is
 * read. ReadData reads seven scalar columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3CoefficientSet : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public string GroupCode { get; set; }
        public List<BX3CoefficientSetValues> Values { get; set; } = new List<BX3CoefficientSetValues>();

        public string DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = reader.GetCode(1);
            CreatedBy = reader.GetStringWithNullCheck(2);
            CreatedOn = reader.GetDateTime(3);
            // Uses the same layout as the article reader: GroupCode at column 4, then ModifiedBy
            // and ModifiedOn at columns 5 and 6.
            GroupCode = reader.GetCode(4);
            ModifiedBy = reader.GetStringWithNullCheck(5);
            ModifiedOn = reader.GetDateTime(6);
        }
    }
}
