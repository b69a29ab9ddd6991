/*
 * Maps one internal material constraint row from a data reader: its ids, a type byte, minimum and
 * maximum bounds with their master counterparts, a nutrient code and a result type. Terms starts
 * as an empty list, and ReadData does not fill it.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3InternalMaterialConstraint: IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public int InternalConstraintId { get; set; }
        public byte Type { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public string NutrientCode { get; set; }
        public double? MasterMinimum { get; set; }
        public double? MasterMaximum { get; set; }
        public short? TypeRes { get; set; }
        public List<BX3InternalMaterialConstraintTerm> Terms { get; set; } = new List<BX3InternalMaterialConstraintTerm>();

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            InternalConstraintId = Convert.ToInt32(reader[1]);
            // GetByte needs a non-NULL byte column. Unlike the columns after it, the type column
            // has no null handling.
            Type = reader.GetByte(2);
            Minimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
            Maximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 4);
            // The nutrient code is read as a plain string rather than through GetCode.
            NutrientCode = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            MasterMinimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 6);
            MasterMaximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 7);
            // A byte result is widened to short, so byte 2 becomes short 2, and a null result
            // stays null.
            TypeRes = SqlDataReaderHelper.GetByteWithNullCheck(reader, 8) is byte b ? (short)b : null;
        }
    }
}
