/*
 * Holds one group record read from a data reader, including a nullable link to a parent group.
 * ReadData fills seven columns. GroupCode, DomainKey, DomainTypeName, ApplyPrefix and PrefixIndex
 * are not set by it and keep their defaults until other code assigns them.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Group: IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public List<BX3Description> Descriptions { get; set; }  =new List<BX3Description>();
        public long? IdOfParent { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public string DomainKey { get; set; }
        public string DomainTypeName { get; set; }
        public bool ApplyPrefix { get; set; }
        public int PrefixIndex { get; set; }

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            // The parent id sits at column 1, before the code at column 2, which differs from the
            // sibling classes. The nullable int read is widened to long?, so a null column leaves
            // IdOfParent null.
            this.IdOfParent = SqlDataReaderHelper.GetIntWithNullCheck(reader, 1);
            this.Code = SqlDataReaderHelper.GetCode(reader, 2);
            this.CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            this.CreatedOn = reader.GetDateTime(4);
            this.ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            this.ModifiedOn = reader.GetDateTime(6);
        }
    }
}
