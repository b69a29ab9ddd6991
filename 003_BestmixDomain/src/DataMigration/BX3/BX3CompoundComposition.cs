/*
 * Holds one ingredient-amount row of a compound, filled by ReadData from ordinals 0 to 7 of the
 * reader's current row. The ordinals must match the select order of the query that produced the
 * reader. Codes go through the helper's GetCode, and the amount and fixed flag go through its
 * null-checked readers.
 */
using System;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3CompoundComposition : IDataMigrationMappingMaster {
        public long Id { get; set; }
        public string? IngredientCode { get; set; }
        public string? IngredientCompanyCode { get; set; }
        public double? Amount { get; set; }
        public string? CompoundCode { get; set; }
        public string? CompoundCompanyCode { get; set; }
        public string? CompoundPlantCode { get; set; }
        public short? Fixed { get; set; }

        public void ReadData(IDataReader reader)
        {
            // Convert.ToInt64 accepts any numeric column type but throws on DBNull, so the id
            // column must be filled.
            Id = Convert.ToInt64(reader[0]);
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
            IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 2);
            Amount = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
            CompoundCode = SqlDataReaderHelper.GetCode(reader, 4);
            CompoundCompanyCode = SqlDataReaderHelper.GetCode(reader, 5);
            CompoundPlantCode = SqlDataReaderHelper.GetCode(reader, 6);
            byte? fixedByte = SqlDataReaderHelper.GetByteWithNullCheck(reader, 7);
            // The byte is widened to short, and a null result stays null instead of becoming 0.
            Fixed = fixedByte is null ? (short?)null : (short)fixedByte;
        }
    }
}
