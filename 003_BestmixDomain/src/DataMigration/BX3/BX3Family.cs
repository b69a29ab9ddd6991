/*
 * Holds one family record read from a data reader. ReadData fills the code, audit fields and type
 * from seven columns. SelectionValues and Descriptions start empty, and GroupCode and DomainKey
 * are set elsewhere.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Family : IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public byte Type { get; set; }
        public string GroupCode { get; set; }
        public string DomainKey { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3FamilyMember> SelectionValues { get; set; } = new List<BX3FamilyMember>();

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            this.Code = SqlDataReaderHelper.GetCode(reader, 1);
            this.CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            // CreatedOn and ModifiedOn are read with GetDateTime directly, so columns 3 and 5 need
            // values.
            this.CreatedOn = reader.GetDateTime(3);
            this.ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            this.ModifiedOn = reader.GetDateTime(5);
            // A null type column falls back to 0 through ??; for example, null gives 0 and 3 gives
            // 3.
            this.Type = SqlDataReaderHelper.GetByteWithNullCheck(reader, 6) ?? 0;
        }
    }
}
