/*
 * Maps one internal-constraint term row from a data reader: a factor, ingredient codes, compound
 * codes with plant and version, and fixed and basis flags, all read by column position.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3InternalMaterialConstraintTerm : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public long InternalConstraintId { get; set; }
        public double Factor { get; set; }
        public string IngredientCode { get; set; }
        public string IngredientCompanyCode { get; set; }
        public string CompoundCode { get; set; }
        public string CompoundCompanyCode { get; set; }
        public string CompoundPlantCode { get; set; }
        public int? Version { get; set; }
        public short? Fixed { get; set; }
        public bool Basis { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            InternalConstraintId = Convert.ToInt64(reader[1]);
            // Factor is read with GetDouble into a non-nullable double, so a NULL factor column
            // makes the read fail.
            Factor = reader.GetDouble(2);
            IngredientCode = SqlDataReaderHelper.GetCode(reader, 3);
            IngredientCompanyCode = SqlDataReaderHelper.GetCode(reader, 4);
            CompoundCode = SqlDataReaderHelper.GetCode(reader, 5);
            CompoundCompanyCode = SqlDataReaderHelper.GetCode(reader, 6);
            CompoundPlantCode = SqlDataReaderHelper.GetCode(reader, 7);
            Version = SqlDataReaderHelper.GetIntWithNullCheck(reader, 8);
            // The fixed flag is read as a nullable byte and widened to short, and a null result
            // stays null.
            Fixed = SqlDataReaderHelper.GetByteWithNullCheck(reader, 9) is byte b ? (short)b : null;
            // Unlike the other boolean reads in these mappings, Basis passes true as the helper's
            // extra argument.
            Basis = SqlDataReaderHelper.GetBooleanWithNullCheck(reader, 10, true);
        }
    }
}
