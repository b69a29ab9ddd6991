/*
 * Holds a nutrient loss table header read from ordinals 0 to 5, plus a required loss type at
 * ordinal 6. ReadData sets none of GroupCode, DomainKey, Descriptions or NutrientLosses, so the
 * two lists stay empty unless other code adds to them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NutrientLossTable : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public int NutrientLossType { get; set; }
        public string GroupCode { get; set; }
        public string DomainKey { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3NutrientLossTableValue> NutrientLosses { get; set; } = new List<BX3NutrientLossTableValue>();

        /// <summary>
        /// Composite of Id and NutrientLossType, built afresh on each read, with the same shape as
        /// BX3NutrientLossTableValue.Key.
        /// </summary>
        public (long, int) Key { get { return (Id, NutrientLossType); } }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            CreatedOn = reader.GetDateTime(3);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            ModifiedOn = reader.GetDateTime(5);
            // .Value throws InvalidOperationException when the helper returns null, so a row with
            // no loss type stops the read instead of becoming zero.
            NutrientLossType = SqlDataReaderHelper.GetIntWithNullCheck(reader, 6).Value;
        }
    }
}
