/*
 * Reads one loss percentage for a nutrient, together with the loss type it belongs to, from
 * ordinals 0 to 3.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3NutrientLossTableValue : IDataMigrationMappingMaster
    {
        public (long, int) Key { get { return (Id, NutrientLossType); } }
        public long Id { get; set; }
        public string NutrientCode { get; set; }
        public double? Percentage { get; set; }
        public int NutrientLossType { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
            Percentage = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 2);
            // .Value throws InvalidOperationException if the helper returns null, so this column
            // must hold a value.
            NutrientLossType = SqlDataReaderHelper.GetIntWithNullCheck(reader, 3).Value;
        }
    }
}
