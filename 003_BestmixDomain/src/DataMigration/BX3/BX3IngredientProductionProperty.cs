/*
 * Maps one row of an ingredient's production properties for a company and plant from a data
 * reader, by column position. Besides the identity and audit fields, it reads an availability
 * flag, a threshold, and a rounding factor with its sign. ReadData does not read GroupCode,
 * Descriptions or DomainKey.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3IngredientProductionProperty : IDataMigrationItem
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string CompanyCode { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public DateTime CreatedOn { get; set; }
        public string PlantCode { get; set; }
        public bool Available { get; set; }
        public double? Threshold { get; set; }
        public double? RoundingFactor { get; set; }
        public short? RoundingFactorSign { get; set; }
        public string GroupCode { get; set; }
        public List<BX3Description> Descriptions { get; set; }
        public string DomainKey { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = SqlDataReaderHelper.GetCode(reader, 1);
            CompanyCode = SqlDataReaderHelper.GetCode(reader, 2);
            CreatedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 3);
            CreatedOn = reader.GetDateTime(4);
            ModifiedBy = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            ModifiedOn = reader.GetDateTime(6);
            PlantCode = SqlDataReaderHelper.GetCode(reader, 7);
            // The helper gets false as its extra argument, and the result is stored in a
            // non-nullable bool.
            Available = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 8, false);
            Threshold = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 9);
            RoundingFactor = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 10);
            // The sign column is read as a nullable byte and widened to short. For example, byte 1
            // becomes short 1, and a null result stays null.
            RoundingFactorSign = SqlDataReaderHelper.GetByteWithNullCheck(reader, 11) is byte b ? (short)b : null;
        }
    }
}
