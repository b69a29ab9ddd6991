/*
 * Maps the header row of a name system from a data reader, reading only the identity and audit
 * columns 0 to 5. Sites, Descriptions, IngredientCodes and IngredientDescriptions all start as
 * empty lists, so related rows can be appended without null checks. GroupCode and DomainKey are
 * not read here.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NameSystem : IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public List<BX3Code> Sites { get; set; } = new List<BX3Code>();
        public string DomainKey { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3NameSystemIngredientCode> IngredientCodes { get; set; } = new List<BX3NameSystemIngredientCode>();
        public List<BX3NameSystemIngredientDescription> IngredientDescriptions { get; set; } = new List<BX3NameSystemIngredientDescription>();

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            // Creation and modification dates use GetDateTime, which has no null handling, so a
            // NULL date makes the read fail.
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            ModifiedOn = reader.GetDateTime(5);
        }
    }
}
