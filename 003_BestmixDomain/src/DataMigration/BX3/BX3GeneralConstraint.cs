/*
 * Holds one general constraint row: a constraint code with an optional minimum and maximum, read
 * from four columns.
 */
using Bestmix.Domain.DataMigration.Helpers;
using System;
using System.Data;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3GeneralConstraint : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string ConstraintCode { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }

        public void ReadData(IDataReader reader)
        {
            this.Id = Convert.ToInt64(reader[0]);
            this.ConstraintCode = SqlDataReaderHelper.GetCode(reader, 1);
            // Both bounds use the nullable double read, so a null bound stays null instead of
            // becoming 0.
            this.Minimum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 2);
            this.Maximum = SqlDataReaderHelper.GetDoubleWithNullCheck(reader, 3);
        }
    }
}
