/*
 * Maps one row of a plant-level price overlay from a data reader, carrying four codes, a nullable
 * value and a nullable fixed cost.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientPricelistPlantOverlayValues : IDataMigrationMappingMaster
    {
        public string Code { get; set; }

        public string PlantCode { get; set; }

        public string IngredientCode { get; set; }

        public string CurrencyCode { get; set; }

        public double? Value { get; set; }

        public double? FixedCost { get; set; }

        public void ReadData(IDataReader reader)
        {
            Code = SqlDataReaderHelper.GetCode(reader, 0);
            // The ingredient code is column 1 and the plant code is column 2, the reverse of the
            // order in which the properties are declared.
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
            PlantCode = SqlDataReaderHelper.GetCode(reader, 2);
            CurrencyCode = SqlDataReaderHelper.GetCode(reader, 3);
            Value = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 4);
            FixedCost = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 5);
        }
    }
}
