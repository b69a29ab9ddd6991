/*
 * Holds a coefficient row with audit fields, group and unit codes, an optional sequence and an
 * initially empty description list. ReadData reads nine columns by ordinal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Coefficient : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public int? Sequence { get; set; }
        public string GroupCode { get; set; }
        public string UnitCode { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();

        public string DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = reader.GetCode(1);
            CreatedBy = reader.GetStringWithNullCheck(2);
            CreatedOn = reader.GetDateTime(3);
            // GroupCode and UnitCode sit at columns 4 and 5, between CreatedOn and ModifiedBy,
            // which pushes the modification fields to columns 6 and 7.
            GroupCode = reader.GetCode(4);
            UnitCode = reader.GetCode(5);
            ModifiedBy = reader.GetStringWithNullCheck(6);
            ModifiedOn = reader.GetDateTime(7);
            // Sequence is nullable and is read last, from column 8, after the modification fields.
            Sequence = reader.GetIntWithNullCheck(8);
        }
    }
}
