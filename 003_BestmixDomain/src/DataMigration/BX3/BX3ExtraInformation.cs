/*
 * Holds one extra-information definition read from a data reader. ReadData fills nine columns,
 * Descriptions and FieldListValues start empty for other code to fill, and IsGhsText derives a
 * flag from the type.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3ExtraInformation : IDataMigrationItem
    {
        public long Id { get; set; }
        [DomainKeyField(1)] public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public string DomainKey { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public short? Type { get; set; }
        public bool IsParameter { get; set; }
        public List<BX3ParameterFieldListType> FieldListValues { get; set; } = new List<BX3ParameterFieldListType>();
        public string Identifier { get; set; }

        /// <summary>
        /// Computed on each access and skipped by Newtonsoft serialization. A null Type counts as
        /// 0, so only a Type of exactly 99 yields true.
        /// </summary>
        [JsonIgnore] public bool IsGhsText => (Type ?? 0) == 99;

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            this.Code = SqlDataReaderHelper.GetCode(reader, 1);
            this.CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 2);
            this.CreatedOn = reader.GetDateTime(3);
            this.ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            this.ModifiedOn = reader.GetDateTime(5);
            // Type stays nullable here, so a null column keeps Type null instead of turning it
            // into 0.
            this.Type = SqlDataReaderHelper.GetShortWithNullCheck(reader, 6);
            // Column 7 is read through the boolean helper, with false supplied alongside the
            // column index.
            this.IsParameter = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 7, false);
            // Identifier comes from column 8, the last column this method reads.
            this.Identifier = SqlDataReaderHelper.GetStringWithNullCheck(reader, 8);
        }
    }
}
