/*
 * Row model for a migrated unit: code, audit fields, conversion factor, unit type and a base-unit
 * flag. UnitName is computed from UnitType through UnitTypeHelper. ReadData reads columns 0 to 8
 * by ordinal and fills the unit type twice, so OriginalUnitType keeps the value as read even if
 * UnitType is reassigned later. GroupCode, DomainKey and Descriptions are not touched by ReadData.
 */
using System;
using System.Collections.Generic;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Unit : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public short UnitType { get; set; }
        /// <summary>
        /// Computed on every read, so it follows later changes to UnitType rather than the value
        /// loaded from the row.
        /// </summary>
        public string UnitName => UnitTypeHelper.GetUnitType(this.UnitType);
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public double Factor { get; set; }
        public short OriginalUnitType { get; set; }
        public bool IsBaseUnit { get; set; }
        public string GroupCode { get; set; }
        public string DomainKey { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();

        public void ReadData(System.Data.IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            CreatedOn = reader.GetDateTime(3);
            // Direct unboxing needs the column to arrive as a double exactly; a float, decimal or
            // database null throws InvalidCastException.
            Factor = (double)reader[4];
            // Same column as OriginalUnitType below; the copy keeps the loaded type apart from any
            // later change to UnitType.
            this.UnitType = (short)reader[5];
            this.OriginalUnitType = (short)reader[5];
            // Also a direct unbox, so the column must be a non-null bit.
            this.IsBaseUnit = (bool)reader[6];
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 7);
            ModifiedOn = (DateTime)reader.GetDateTime(8);
        }
    }
}
