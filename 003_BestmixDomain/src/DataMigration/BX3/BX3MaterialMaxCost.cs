/*
 * Maps one maximum-cost row from a data reader: an id, the ingredient codes, the compound codes
 * with plant, and four nullable bounds for the minimum and maximum max cost and their relaxations.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3MaterialMaxCost : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string IngredientCode { get; set; }
        public string IngredientCompanyCode { get; set; }
        public string CompoundCode { get; set; }
        public string CompoundCompanyCode { get; set; }
        public string CompoundPlantCode { get; set; }
        public double? MinimumMaxCost { get; set; }
        public double? MaximumMaxCost { get; set; }
        public double? MinimumRelaxation { get; set; }
        public double? MaximumRelaxation { get; set; }

        public void ReadData(IDataReader reader)
        {
            // Throws on a NULL id, since Convert.ToInt64 rejects a database NULL.
            Id = Convert.ToInt64(reader[0]);
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
            IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 2);
            CompoundCode = SqlDataReaderHelper.GetCode(reader, 3);
            CompoundCompanyCode = SqlDataReaderHelper.GetCode(reader, 4);
            CompoundPlantCode = SqlDataReaderHelper.GetCode(reader, 5);
            // Columns 6 to 9 must come in the order minimum max cost, maximum max cost, minimum
            // relaxation, maximum relaxation. All four share a type, so a reordered query would
            // swap the values without any error.
            MinimumMaxCost = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 6);
            MaximumMaxCost = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 7);
            MinimumRelaxation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 8);
            MaximumRelaxation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 9);
        }
    }
}
