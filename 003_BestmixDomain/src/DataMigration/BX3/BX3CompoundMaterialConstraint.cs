/*
 * Holds one material constraint on an ingredient within a compound as one flat row. The row
 * combines limits, inclusion and step values, amount, price, fixed flag, deviation settings and
 * master bounds. ReadData maps ordinals 0 to 21 of the current reader row in property declaration
 * order, so the producing query must select its columns in exactly that order. Inserting a column
 * there shifts every later property. Nullable numbers come from the null-checked helpers, while Id
 * and Activate are non-nullable.
 */
using System;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3CompoundMaterialConstraint : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string? IngredientCode { get; set; }
        public string? IngredientCompanyCode { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? LowerLimit { get; set; }
        public double? UpperLimit { get; set; }
        public double? MinimalInclusion { get; set; }
        public double? StepValue { get; set; }
        public short? TypeRes { get; set; }
        public double? Amount { get; set; }
        public double? Price { get; set; }
        public string? CompoundCode { get; set; }
        public string? CompoundCompanyCode { get; set; }
        public string? CompoundPlantCode { get; set; }
        public short? Fixed { get; set; }
        public short? DeviationType { get; set; }
        public double? LowerDeviation { get; set; }
        public double? UpperDeviation { get; set; }
        public bool Activate { get; set; }
        public double? MasterMinimum { get; set; }
        public double? MasterMaximum { get; set; }


        public void ReadData(IDataReader reader)
        {
            // Convert.ToInt64 widens any integer column type but throws on DBNull, so the id must
            // be present.
            Id = Convert.ToInt64(reader[0]);
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 1);
            IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 2);
            Minimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
            Maximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 4);
            LowerLimit = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 5);
            UpperLimit = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 6);
            MinimalInclusion = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 7);
            StepValue = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 8);
            byte? type = SqlDataReaderHelper.GetByteWithNullCheck(reader, 9);
            // The byte type code is widened to short?, so a stored 2 becomes 2. If the helper
            // returns null, TypeRes stays null instead of defaulting to 0.
            TypeRes = type is null ? null : (short?)type;
            Amount = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 10);
            Price = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 11);
            CompoundCode = SqlDataReaderHelper.GetCode(reader, 12);
            CompoundCompanyCode = SqlDataReaderHelper.GetCode(reader, 13);
            CompoundPlantCode = SqlDataReaderHelper.GetCode(reader, 14);
            byte? fixedByte = SqlDataReaderHelper.GetByteWithNullCheck(reader, 15);
            // Same widening as ordinal 9: a null byte leaves Fixed null, and any other value from
            // 0 to 255 fits in short unchanged.
            Fixed = fixedByte is null ? null : (short?)fixedByte;
            DeviationType = SqlDataReaderHelper.GetShortWithNullCheck(reader, 16);
            LowerDeviation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 17);
            UpperDeviation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 18);
            // Activate is the negation of the helper result for column 19, with false passed as
            // its third argument, so a returned true gives false and a returned false gives true.
            // BX3CompoundExternalMaterialConstraint uses the same inversion.
            Activate = !SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 19, false);
            MasterMinimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 20);
            MasterMaximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 21);
        }
    }
}
