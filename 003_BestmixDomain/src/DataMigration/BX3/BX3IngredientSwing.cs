/*
 * Maps one ingredient swing row from a data reader: the ingredient and its company code, a
 * deviation type, lower and upper deviations, and an activation flag.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientSwing : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string IngredientCode { get; set; }
        public string IngredientCompanyCode { get; set; }
        public short? DeviationType { get; set; }
        public double? LowerDeviation { get; set; }
        public double? UpperDeviation { get; set; }
        public bool Activate { get; set; }

        public void ReadData(IDataReader reader)
        {
            // A NULL id column throws, since Convert.ToInt64 rejects a database NULL.
            Id = Convert.ToInt64(reader[0]);
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
            IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 2);
            DeviationType = SqlDataReaderHelper.GetShortWithNullCheck(reader, 3);
            LowerDeviation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 4);
            UpperDeviation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 5);
            // The boolean helper gets false as its extra argument here.
            Activate = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 6, false);
        }
    }
}
