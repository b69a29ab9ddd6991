/*
 * Holds one plant-specific overlay of an ingredient, laid out like the company overlay but with a
 * plant code in column 2 where that class has a company code. OverlayValues starts empty and is
 * filled by other code, and GroupCode and DomainKey are not set by ReadData.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientPlantOverlay: IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string PlantCode { get; set; }
        public short? DefaultBase { get; set; }
        public string GroupCode { get; set; }
        /// <summary>
        /// Descriptions starts null and must be assigned before use.
        /// </summary>
        public List<BX3Description> Descriptions { get; set; }
        public List<BX3IngredientPlantOverlayValues> OverlayValues { get; set; } = new List<BX3IngredientPlantOverlayValues>();
        public string DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            this.Code = SqlDataReaderHelper.GetCode(reader, 1);
            this.PlantCode = SqlDataReaderHelper.GetCode(reader, 2);
            this.CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            this.CreatedOn = reader.GetDateTime(4);
            this.ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            this.ModifiedOn = reader.GetDateTime(6);
            // A null column 7 keeps DefaultBase null, while a value such as byte 2 becomes short
            // 2.
            this.DefaultBase = SqlDataReaderHelper.GetByteWithNullCheck(reader, 7);
        }
    }
}
