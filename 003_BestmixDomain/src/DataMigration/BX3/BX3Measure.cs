/*
 * Maps the row of a measure from a data reader: identity, audit fields and a unit code. ReadData
 * does not read GroupCode, DomainKey or either description list. AllergenDescriptions starts
 * empty, while Descriptions stays null until assigned.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Measure : IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public string UnitCode { get; set; }
        public List<BX3DeclarationDescription> AllergenDescriptions { get; set; } = new List<BX3DeclarationDescription>();
        public string DomainKey { get; set; }
        public List<BX3Description> Descriptions { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            ModifiedOn = reader.GetDateTime(5);
            // The unit code is read as a plain string, not through GetCode as Code is at column 1.
            UnitCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 6);
        }
    }
}
