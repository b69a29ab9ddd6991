/*
 * Maps one reader row of plant-level nutrient overlay data into four properties, reading the
 * columns by position.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientPlantOverlayValues : IDataMigrationMappingMaster
    {
        public string Code { get; set; }

        public string PlantCode { get; set; }

        public string NutrientCode { get; set; }

        public double? Value { get; set; }

        /// <summary>
        /// Expects columns 0 to 3 in the order code, plant, nutrient, value, so a reordered query
        /// would swap the codes without any error.
        /// </summary>
        public void ReadData(IDataReader reader)
        {
            Code = SqlDataReaderHelper.GetCode(reader, 0);
            PlantCode = SqlDataReaderHelper.GetCode(reader, 1);
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 2);
            Value = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
        }
    }
}
