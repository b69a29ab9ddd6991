/*
 * Row model for a migrated text analysis selection: nutrient, animal type and unit codes plus
 * decimals, rounding, threshold, guaranteed limits, deviation type and print and bold flags.
 * ReadData fills every property from one reader row by column ordinal 0 to 14. The query's column
 * order is therefore the contract, and a reordered select list would put values into the wrong
 * properties without any error. The nullable columns go through the helper's null-checking
 * readers, and the codes go through its code reader.
 */
using System;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3TextAnalysisSelection : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string NutrientCode { get; set; }
        public string AnimalTypeCode { get; set; }
        public string UnitCode { get; set; }
        public int? MinimumDecimals { get; set; }
        public int? MaximumDecimals { get; set; }
        public double? RoundingFactor { get; set; }
        public short? RoundingFactorSign { get; set; }
        public bool Print { get; set; }
        public double? Threshold { get; set; }
        public double? GuaranteedMinimum { get; set; }
        public double? GuaranteedMaximum { get; set; }
        public byte? DeviationType { get; set; }
        public string NutrientAltCode { get; set; }
        public bool Bold { get; set; }

        /// <summary>
        /// Reads ordinals, not column names, so the select statement must list its columns in
        /// exactly this order.
        /// </summary>
        public void ReadData(System.Data.IDataReader reader)
        {
            // Convert.ToInt64 accepts any integer column type but throws InvalidCastException on a
            // database null, so the id column must never be null.
            Id = Convert.ToInt64(reader[0]);
            NutrientCode = SqlDataReaderHelper.GetCode(reader, 1);
            AnimalTypeCode = SqlDataReaderHelper.GetCode(reader, 2);
            UnitCode = SqlDataReaderHelper.GetCode(reader, 3);
            MinimumDecimals = SqlDataReaderHelper.GetIntWithNullCheck(reader, 4);
            MaximumDecimals = SqlDataReaderHelper.GetIntWithNullCheck(reader, 5);
            RoundingFactor = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 6);
            RoundingFactorSign = SqlDataReaderHelper.GetShortWithNullCheck(reader, 7);
            // Print and Bold both come through the same boolean helper but pass different third
            // arguments, true for Print and false for Bold.
            Print = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 8, true);
            Threshold = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 9);
            GuaranteedMinimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 10);
            GuaranteedMaximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 11);
            DeviationType = SqlDataReaderHelper.GetByteWithNullCheck(reader, 12);
            NutrientAltCode = SqlDataReaderHelper.GetCode(reader, 13);
            Bold = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 14, false);
        }
    }
}
