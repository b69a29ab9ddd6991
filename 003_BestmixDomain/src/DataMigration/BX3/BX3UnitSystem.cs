/*
 * Row model for a migrated unit system: id, code and audit fields read by ReadData from columns 0
 * to 5. Two list properties start empty and ReadData never fills them, and the same holds for
 * GroupCode and DomainKey. The dates are read with GetDateTime and no null check, unlike the two
 * user-name columns.
 */
using System;
using System.Collections.Generic;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3UnitSystem : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public string DomainKey { get; set; }

        public void ReadData(System.Data.IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            // The cast is redundant because GetDateTime already returns DateTime; a null date
            // column is not handled here.
            CreatedOn = (DateTime)reader.GetDateTime(3);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            ModifiedOn = (DateTime)reader.GetDateTime(5);
        }

        /// <summary>
        /// Initialized to empty lists, so callers can add to them without a null check.
        /// </summary>
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3UnitSystemNutrient> UnitSystemNutrients { get; set; } = new List<BX3UnitSystemNutrient>();
    }
}
