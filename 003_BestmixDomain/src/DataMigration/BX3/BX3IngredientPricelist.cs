/*
 * Maps the header row of an ingredient price list from a data reader, reading identity, audit,
 * group, company and unit columns by position. ReadData leaves IngredientPriceValues, Descriptions
 * and DomainKey unset, so both lists stay null until assigned.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientPricelist : IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public string CompanyCode { get; set; }
        public List<BX3IngredientPricelistPrice> IngredientPriceValues { get; set; }
        public string UnitCode { get; set; }
        public List<BX3Description> Descriptions { get; set; }
        public string DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            // Convert.ToInt64 takes any integral column type but throws on a database NULL.
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            CreatedOn = reader.GetDateTime(3);
            GroupCode = SqlDataReaderHelper.GetCode(reader, 4);
            CompanyCode = SqlDataReaderHelper.GetCode(reader, 5);
            UnitCode = SqlDataReaderHelper.GetCode(reader, 6);
            // The modifier columns come at ordinals 7 and 8, after the unit code, not next to the
            // creation columns.
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 7);
            ModifiedOn = reader.GetDateTime(8);
        }
    }
}
