/*
 * Holds a compound price list header read from ordinals 0 to 6 of a reader row. ReadData sets only
 * the scalar columns. GroupCode, DomainKey, Descriptions and PriceValues keep their initial values
 * after the call: Descriptions starts as an empty list and PriceValues as null.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3CompoundPricelist : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string? Code { get; set; }
        public string? CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string? ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string? GroupCode { get; set; }
        public string? UnitCode { get; set; }

        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3CompoundPricelistPrice>? PriceValues { get; set; }

        public string? DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            // Both timestamps use GetDateTime with no null check, so ordinals 3 and 5 must be
            // filled.
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            ModifiedOn = reader.GetDateTime(5);
            UnitCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 6);
        }
    }
}
