/*
 * Holds one company-specific overlay of an ingredient, read from nine columns. Its per-nutrient
 * values are kept in OverlayValues, which starts empty and is filled by other code. GroupCode and
 * DomainKey are not set by ReadData.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientCompanyOverlay: IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string CompanyCode { get; set; }
        public string GroupCode { get; set; }
        public string OverLayDescription { get; set; }
        public short? DefaultBase { get; set; }
        /// <summary>
        /// Descriptions starts null, unlike OverlayValues, so it must be assigned before items are
        /// added.
        /// </summary>
        public List<BX3Description> Descriptions { get; set; }
        public List<BX3IngredientCompanyOverlayValues> OverlayValues { get; set; } = new List<BX3IngredientCompanyOverlayValues>();
        public string DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            this.Code = SqlDataReaderHelper.GetCode(reader, 1);
            this.CompanyCode = SqlDataReaderHelper.GetCode(reader, 2);
            this.CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            this.CreatedOn = reader.GetDateTime(4);
            this.ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            this.ModifiedOn = reader.GetDateTime(6);
            this.OverLayDescription = SqlDataReaderHelper.GetStringWithNullCheck(reader, 7);
            // The nullable byte read is widened to short?, so a null column keeps DefaultBase
            // null. In BX3Ingredient, by contrast, the base column is read directly and must be
            // present.
            this.DefaultBase = SqlDataReaderHelper.GetByteWithNullCheck(reader, 8);
        }
    }
}
