/*
 * Holds a plant record read from ordinals 0 to 16. The fields are the key, code, optional parent
 * id, creation and modification stamps, and optional batch weight. Then come four address lines,
 * phone, mobile, email, website and a production parameters site code. Every text column goes
 * through the same string helper. GroupCode, DomainKey and Descriptions are not set by ReadData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Plant : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public long? IdOfParent { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public double? BatchWeight { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string Telephone { get; set; }
        public string Mobile { get; set; }
        public string EmailAddress { get; set; }
        public string Website { get; set; }
        public string ProductionParametersSiteCode { get; set; }
        public string DomainKey { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            // The helper yields an int?, which converts implicitly to the long? property, so this
            // column is read as an int, unlike Id, which goes through Convert.ToInt64.
            IdOfParent = SqlDataReaderHelper.GetIntWithNullCheck(reader, 2);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            // Both timestamps use GetDateTime with no null handling, so ordinals 4 and 6 must hold
            // a value.
            CreatedOn = reader.GetDateTime(4);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            ModifiedOn = reader.GetDateTime(6);
            // Ordinal 7 is the last numeric column; ordinals 8 to 16 are all text.
            BatchWeight = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 7);
            Address1 = SqlDataReaderHelper.GetStringWithNullCheck(reader, 8);
            Address2 = SqlDataReaderHelper.GetStringWithNullCheck(reader, 9);
            Address3 = SqlDataReaderHelper.GetStringWithNullCheck(reader, 10);
            Address4 = SqlDataReaderHelper.GetStringWithNullCheck(reader, 11);
            Telephone = SqlDataReaderHelper.GetStringWithNullCheck(reader, 12);
            Mobile = SqlDataReaderHelper.GetStringWithNullCheck(reader, 13);
            EmailAddress = SqlDataReaderHelper.GetStringWithNullCheck(reader, 14);
            Website = SqlDataReaderHelper.GetStringWithNullCheck(reader, 15);
            ProductionParametersSiteCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 16);
        }
    }
}
