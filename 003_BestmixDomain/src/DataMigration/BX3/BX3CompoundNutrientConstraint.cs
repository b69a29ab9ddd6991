/*
 * Holds one nutrient constraint of a compound: set limits, target, calculated, reference,
 * guaranteed and master bounds, plus a value. ReadData copies ordinals 0 to 15 of the current
 * reader row. It reads the nutrient code through GetCode and every later column through the same
 * null-checked double reader, so each bound can be absent independently of the others. The ordinal
 * order is the contract with the producing query, and a column added in the middle shifts every
 * property after it.
 */
using System;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3CompoundNutrientConstraint : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string? NutrientCode { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? LowerLimit { get; set; }
        public double? UpperLimit { get; set; }
        public double? Target { get; set; }
        public double? CalculatedMinimum { get; set; }
        public double? CalculatedMaximum { get; set; }
        public double? Value { get; set; }
        public double? ReferenceMinimum { get; set; }
        public double? ReferenceMaximum { get; set; }
        public double? GuaranteedMinimum { get; set; }
        public double? GuaranteedMaximum { get; set; }
        public double? MasterMinimum { get; set; }
        public double? MasterMaximum { get; set; }

        public void ReadData(IDataReader reader)
        {
            // The id is the only column read without a null-checked helper. Convert.ToInt64 widens
            // any integer type but throws if the column is DBNull.
            Id = Convert.ToInt64(reader[0]);
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
            Minimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 2);
            Maximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
            LowerLimit = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 4);
            UpperLimit = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 5);
            Target = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 6);
            CalculatedMinimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 7);
            CalculatedMaximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 8);
            Value = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 9);
            ReferenceMinimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 10);
            ReferenceMaximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 11);
            GuaranteedMinimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 12);
            GuaranteedMaximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 13);
            MasterMinimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 14);
            MasterMaximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 15);
        }
    }
}
