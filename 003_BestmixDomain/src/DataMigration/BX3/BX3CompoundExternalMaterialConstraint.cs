/*
 * Holds one external material constraint row, filled by ReadData from ordinals 0 to 10 of the
 * reader's current row. The column order differs from the property order: the constraint type sits
 * at ordinal 4, after minimum and maximum. Any change to the query's select list must be mirrored
 * here.
 */
using System;
using System.Data;

using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3CompoundExternalMaterialConstraint : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string? ExternalConstraintCode { get; set; }
        public short ExternalConstraintType { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public short? DeviationType { get; set; }
        public double? LowerDeviation { get; set; }
        public double? UpperDeviation { get; set; }
        public bool Activate { get; set; }
        public double? MasterMinimum { get; set; }
        public double? MasterMaximum { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            ExternalConstraintCode = SqlDataReaderHelper.GetCode(reader, 1);
            Minimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 2);
            Maximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
            // GetByte is called with no null check, so this column must hold a non-null byte. The
            // value widens to short, so a stored 3 becomes 3.
            ExternalConstraintType = reader.GetByte(4);
            DeviationType = SqlDataReaderHelper.GetShortWithNullCheck(reader, 5);
            LowerDeviation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 6);
            UpperDeviation = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 7);
            // The flag is inverted. False is passed as the helper's third argument and whatever
            // boolean it returns is negated, so a returned true gives Activate false and a
            // returned false gives true.
            Activate = !SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 8,false);
            MasterMinimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 9);
            MasterMaximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 10);
        }
    }
}
