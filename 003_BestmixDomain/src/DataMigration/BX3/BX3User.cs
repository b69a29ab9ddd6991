/*
 * Row model for a migrated user, read from columns 0 to 7 by ordinal. The column order here
 * differs from the unit and unit-system rows: the group code sits at ordinal 4 and the email at
 * ordinal 7. ReadData does not touch DomainKey or Descriptions.
 */
using System;
using System.Collections.Generic;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3User : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public string Email { get; set; }
        public string DomainKey { get; set; }
        /// <summary>
        /// Has no initializer, unlike the lists in the unit and unit-system rows, so it stays null
        /// until assigned.
        /// </summary>
        public List<BX3Description> Descriptions { get; set; }

        public void ReadData(System.Data.IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            // Code is read with the plain string reader rather than GetCode, while GroupCode below
            // uses GetCode.
            Code = SqlDataReaderHelper.GetStringWithNullCheck(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            CreatedOn = (DateTime)reader.GetDateTime(3);
            GroupCode = SqlDataReaderHelper.GetCode(reader, 4);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            ModifiedOn = (DateTime)reader.GetDateTime(6);
            Email = SqlDataReaderHelper.GetStringWithNullCheck(reader, 7);
        }
    }
}
