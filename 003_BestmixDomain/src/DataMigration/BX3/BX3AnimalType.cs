/*
 * Holds one animal-type row with audit fields, a group code and three child lists (descriptions,
 * nutrient swings and ingredient swings). The lists start empty, so items can be appended without
 * null checks. ReadData sets only the seven scalar columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3AnimalType : IDataMigrationItem, IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string GroupCode { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public List<BX3NutrientSwing> NutrientSwings { get; set; } = new List<BX3NutrientSwing>();
        public List<BX3IngredientSwing> IngredientSwings { get; set; } = new List<BX3IngredientSwing>();

        public string DomainKey { get; set; }

        /// <summary>
        /// Column 4 is GroupCode, placed between CreatedOn and ModifiedBy, so this layout differs
        /// from the analysis-method reader, where ModifiedBy sits at column 4.
        /// </summary>
        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = reader.GetCode(1);
            CreatedBy = reader.GetStringWithNullCheck(2);
            CreatedOn = reader.GetDateTime(3);
            GroupCode = reader.GetCode(4);
            ModifiedBy = reader.GetStringWithNullCheck(5);
            ModifiedOn = reader.GetDateTime(6);
        }
    }
}
