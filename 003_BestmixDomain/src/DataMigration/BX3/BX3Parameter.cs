/*
 * Holds a parameter definition read from ordinals 0 to 8. The type, group code and multi-language
 * flag come after the modification columns, at ordinals 6, 7 and 8. DomainKey and DomainTypeName
 * are not read here, and the Descriptions and FieldListValues lists stay empty unless other code
 * fills them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Parameter : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public short Type { get; set; }
        public string DomainKey { get; set; }
        public string DomainTypeName { get; set; }
        public bool MultiLanguage { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3ParameterFieldList> FieldListValues { get; set; } = new List<BX3ParameterFieldList>();
        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            ModifiedOn = reader.GetDateTime(5);
            // GetByte requires the column to come back as a byte. The value widens implicitly to
            // the short property, so Type stays within 0 to 255.
            Type = reader.GetByte(6);
            GroupCode = SqlDataReaderHelper.GetCode(reader, 7);
            MultiLanguage = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 8, false);
        }
    }
}
