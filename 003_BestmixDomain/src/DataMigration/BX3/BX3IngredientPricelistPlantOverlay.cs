/*
 * Maps the header row of a plant-level overlay on an ingredient price list from a data reader, by
 * column position. OverlayValues starts as an empty list, so value rows can be added at once.
 * Descriptions stays null, and GroupCode and DomainKey stay unset, because ReadData does not read
 * them.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientPricelistPlantOverlay : IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string PlantCode { get; set; }
        public List<BX3IngredientPricelistPlantOverlayValues> OverlayValues { get; set; } = new List<BX3IngredientPricelistPlantOverlayValues>();
        public string GroupCode { get; set; }
        public List<BX3Description> Descriptions { get; set; }
        public string DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            // Column 0 must hold a non-NULL integral id, since Convert.ToInt64 throws on a
            // database NULL.
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            PlantCode = SqlDataReaderHelper.GetCode(reader, 2);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            CreatedOn = reader.GetDateTime(4);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            ModifiedOn = reader.GetDateTime(6);
        }
    }
}
